/*
 * A mission-selection panel that turns a mission's status into one of several visual states and
 * reports presses to listeners. UpdatePanelState chooses between the paid and disabled states from
 * mission completion and coin count, while MakeAvailable chooses one of the two available states
 * and tells UIManager. SetPanelState redraws only when the state actually changes, so
 * ResetPanelState must run first if the same state has to be drawn again. ShowPanel, HidePanel and
 * HighlightPanel share the transform's scale, so each kills the running DOTween scale and punch
 * tweens before starting its own.
 */
using System;
using DG.Tweening;
using Extensions;
using UnityEngine;
using UnityEngine.UI;

public class CarPanel : MonoBehaviour
{
    public enum PanelState
    {
        None,
        AvaliableWithoutTimer,
        AvaliableWithTimer,
        PaidEnoughMoney,
        PaidNotEnoughMoney,
        Disabled
    }

    [SerializeField]
    private MissionType _missionType;
    [SerializeField]
    private Image _panelBackground;
    [SerializeField]
    private Image _missionPriceImage;
    [SerializeField]
    private Text _missionAvaliableTimerText;
    [SerializeField]
    private Text _priceText;
    [SerializeField]
    private GameObject _defaultMissionImage;
    [SerializeField]
    private GameObject _avaliableMissionImage;
    [SerializeField]
    private GameObject _disabledCover;
    [SerializeField]
    private Sprite _avaliableMissionPanelSprite;
    [SerializeField]
    private Sprite _enoughMoneyPanelSprite;
    [SerializeField]
    private Sprite _notEnoughMoneyPanelSprite;
    [SerializeField]
    private Sprite _enoughMoneyPriceSprite;
    [SerializeField]
    private Sprite _notEnoughMoneyPriceSprite;

    public Action<MissionType,int> OnMissionSelected;

    public int Priority { get; set; }

    public bool IsHighlighted { get; private set; }

    public MissionType MissionType
    {
        get
        {
            return this._missionType;
        }
    }

    /// <summary>
    /// Starts as None, the enum's default value, so the first SetPanelState call always passes the
    /// equality check and draws the panel.
    /// </summary>
    private PanelState _currentState;
    [SerializeField]
    private int price;
    private Tween _highlightTween;
    private Tween _scalingTween;

    public Action OnClicked;

    public void OnPressed()
    {
        // Passes when the panel is in either available state or its mission type is completed. For
        // example, Disabled with an uncompleted mission returns here, while PaidNotEnoughMoney for
        // a completed mission goes on to the callbacks with the stored price.
        if (_currentState != PanelState.AvaliableWithTimer &&
            _currentState != PanelState.AvaliableWithoutTimer &&
            !GameSettings.IsMissionOfTypeCompleted(MissionType))
        {
            return;
        }

        // Available states report a price of 0; every other state that passes the guard reports
        // the stored price, e.g. 150 after SetPrice(150).
        int price = _currentState == PanelState.AvaliableWithTimer || _currentState == PanelState.AvaliableWithoutTimer ? 0 : this.price;

        if (OnMissionSelected != null)
        {
            OnMissionSelected(MissionType, price);
        }

        if (OnClicked != null)
        {
            OnClicked();
        }
    }

    public void MakeAvailable()
    {
        // The timer variant is chosen once every mission is completed; otherwise the panel becomes
        // available without a timer.
        PanelState panelState = GameSettings.AreAllMissionsCompleted() ? PanelState.AvaliableWithTimer : PanelState.AvaliableWithoutTimer;
        SetPanelState(panelState);

        UIManager.instance.OnNewMissionIsActive(this);
    }

    public void UpdatePanelState()
    {
        // Available states are sticky: once in one, this method changes nothing until
        // ResetPanelState clears the state.
        if (_currentState == PanelState.AvaliableWithTimer || _currentState == PanelState.AvaliableWithoutTimer)
        {
            return;
        }

        if (GameSettings.IsMissionOfTypeCompleted(MissionType))
        {
           

            // The price is stored before the comparison because the comparison reads the price
            // field. Example: price 200 with 150 coins gives PaidNotEnoughMoney, and with 250
            // coins gives PaidEnoughMoney.
            SetPrice(GameSettings.GetMissionPrice());
            PanelState panelState = CoinsManager.instance.Coins >= price ? PanelState.PaidEnoughMoney : PanelState.PaidNotEnoughMoney;

            SetPanelState(panelState);
        }
        else
        {
            SetPanelState(PanelState.Disabled);
        }
    }

    public void ResetPanelState()
    {
        _currentState = PanelState.None;
    }


    void SetPanelState(PanelState stateToSet)
    {
        // Skipping a repeated state also keeps the audio cue in the AvaliableWithoutTimer case
        // from replaying on every update.
        if (_currentState == stateToSet)
        {
            return;
        }

        _currentState = stateToSet;

        switch (stateToSet)
        {
            // Every case sets the timer text, background sprite, both mission images, the cover
            // and the price image, so the result never depends on the previous state.
            case PanelState.AvaliableWithTimer:

                _missionAvaliableTimerText.gameObject.SetActive(true);
                _panelBackground.sprite = _avaliableMissionPanelSprite;
                _avaliableMissionImage.SetActive(true);
                _defaultMissionImage.SetActive(false);
                _disabledCover.SetActive(false);
                _missionPriceImage.gameObject.SetActive(false);
                break;

            case PanelState.AvaliableWithoutTimer:

                // Plays only on entering this state, because a repeated state returns earlier.
                Game.AudioHandler.OnNewMissionAvailable();

                _missionAvaliableTimerText.gameObject.SetActive(false);
                _panelBackground.sprite = _enoughMoneyPanelSprite;
                _avaliableMissionImage.SetActive(false);
                _defaultMissionImage.SetActive(true);
                _disabledCover.SetActive(false);
                _missionPriceImage.gameObject.SetActive(false);
                break;

            case PanelState.PaidEnoughMoney:


                _missionAvaliableTimerText.gameObject.SetActive(false);
                _panelBackground.sprite = _enoughMoneyPanelSprite;
                _avaliableMissionImage.SetActive(false);
                _defaultMissionImage.SetActive(true);
                _disabledCover.SetActive(false);
                _missionPriceImage.gameObject.SetActive(true);
                _missionPriceImage.sprite = _enoughMoneyPriceSprite;
                break;

            case PanelState.PaidNotEnoughMoney:

                _missionAvaliableTimerText.gameObject.SetActive(false);
                _panelBackground.sprite = _notEnoughMoneyPanelSprite;
                _avaliableMissionImage.SetActive(false);
                _defaultMissionImage.SetActive(true);
                _disabledCover.SetActive(false);
                _missionPriceImage.gameObject.SetActive(true);
                _missionPriceImage.sprite = _notEnoughMoneyPriceSprite;
                break;

            // Only Disabled shows the cover; it reuses the not-enough-money background and hides
            // the price.
            case PanelState.Disabled:

                _missionAvaliableTimerText.gameObject.SetActive(false);
                _panelBackground.sprite = _notEnoughMoneyPanelSprite;
                _avaliableMissionImage.SetActive(false);
                _defaultMissionImage.SetActive(true);
                _disabledCover.SetActive(true);
                _missionPriceImage.gameObject.SetActive(false);

                break;

            default:
                break;
        }
    }

    public void HidePanel(Action onPanelHidden = null, bool tween = true, float duration = 0.2f)
    {
        // Both tweens drive the transform's scale, so both are killed before hiding.
        _scalingTween.KillIfPlaying();
        _highlightTween.KillIfPlaying();

        if (tween)
        {
            // A panel already at zero scale skips the tween and gets its callback at once.
            if (transform.localScale != Vector3.zero)
            {
                // A scale above 1, e.g. left over from a highlight punch, is snapped back to 1 so
                // the shrink starts from normal size; only the x component is checked.
                if (transform.localScale.x > 1)
                {
                    transform.localScale = Vector3.one;
                }

                // InBack pulls slightly outward before shrinking to zero; the callback runs only
                // when the tween completes.
                _scalingTween = transform.DOScale(0, duration)
                    .SetEase(Ease.InBack)
                    .OnComplete(() =>
                    {
                        if (onPanelHidden != null)
                        {
                            onPanelHidden();
                        }
                    });
            }
            else if (onPanelHidden != null)
            {
                onPanelHidden();
            }
        }
        else
        {
            transform.localScale = Vector3.zero;

            if (onPanelHidden != null)
            {
                onPanelHidden();
            }
        }
    }

    public void ShowPanel(Action onPanelShown = null, bool tween = true, float duration = 0.2f)
    {
        _scalingTween.KillIfPlaying();
        _highlightTween.KillIfPlaying(true);

        if (tween)
        {
            // A panel already at full scale skips the tween and gets its callback at once.
            if (transform.localScale != Vector3.one)
            {
                _scalingTween = transform.DOScale(1f, duration)
                    .SetEase(Ease.OutBack)
                    .OnComplete(() =>
                    {
                        if (onPanelShown != null)
                        {
                            onPanelShown();
                        }
                    });
            }
            else if (onPanelShown != null)
            {
                onPanelShown();
            }
        }
        else
        {
            transform.localScale = Vector3.one;

            if (onPanelShown != null)
            {
                onPanelShown();
            }
        }
    }

    public void HighlightPanel(Action onHighlightEnd = null)
    {
        // An inactive panel returns here without setting IsHighlighted or invoking onHighlightEnd.
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        IsHighlighted = true;

        _scalingTween.KillIfPlaying();
        _highlightTween.KillIfPlaying();

        // The punch starts from scale 1 so repeated highlights do not add up.
        transform.localScale = Vector3.one;
        // Punches the scale by 0.2 on each axis over 2 seconds with 4 vibrations and elasticity 1;
        // IsHighlighted is cleared only when this tween completes.
        _highlightTween = transform.DOPunchScale(new Vector3(0.2f,0.2f,0.2f), 2, 4, 1).OnComplete(() =>
                                                                                    {
                                                                                        IsHighlighted = false;

                                                                                        if (onHighlightEnd != null)
                                                                                        {
                                                                                            onHighlightEnd();
                                                                                        }
                                                                                    });

        // A completed mission type gets the new-mission cue instead of the voice helper.
        if (!GameSettings.IsMissionOfTypeCompleted(MissionType))
        {
            // We announce this mission but doesnt matter if it's active (this*) or if there is an active mission.
            Game.AudioHandler.PlayMissionVoiceHelper(MissionType);
        }
        else
        {
            Game.AudioHandler.OnNewMissionAvailable();
        }
    }

    public void SetPrice(int price)
    {
        this.price = price;
        // Only the displayed text changes here; the price image's visibility follows the panel
        // state.
        _priceText.text = price.ToString();
    }

    public void UpdateTimer(string timeString)
    {
        // The text is visible only in AvaliableWithTimer, the only state that activates it.
        _missionAvaliableTimerText.text = timeString;
    }
}
