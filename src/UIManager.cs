/*
 * Drives the in-game HUD as a scene singleton: the mission selection panels, the start, failed and
 * complete windows, pause, the speedometer, the timer, the water and money-bag counters, and
 * screen fades. Offering missions runs as a cycle. MakeAvailableNextMission resets and reorders
 * the CarPanel list, highlights one available mission and starts ResetMissionCoroutine. That
 * coroutine reminds the player periodically and calls MakeAvailableNextMission again once
 * missionChangeDelay runs out with no mission in progress. Picking a panel goes through
 * SelectMissionHolder to the start window, whose buttons stop that cycle and raise
 * OnMissionConfirmed. Closing the complete window counts the success and raises
 * OnMissionCompleteClosed, either after a rating dialogue or after a simulated scene transition.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RateMePlugin;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Extensions;
using Game;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using OBTAVEL;
using OBTAVEL.ADS.TargetAd;
using OBTAVEL.Audio;
using Scenes = OBTAVEL.Scenes;
using Random = UnityEngine.Random;

public class UIManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake. Other scripts reach the HUD through it, so only one UIManager is expected per
    /// scene.
    /// </summary>
    public static UIManager instance;
    
    [Header("General settings")]
    public float averageDelayBeforeNewMission = 5;
    /// <summary>
    /// Seconds an offered mission stays available before ResetMissionCoroutine rotates to the next
    /// one, measured from lastMissionBecameAvailableTime.
    /// </summary>
    public float missionChangeDelay = 60;
    /// <summary>
    /// Seconds between reminder highlights of the offered mission while the player has not started
    /// it.
    /// </summary>
    public float missionRemindDelay = 21;
    
    [Header("References")]
    [SerializeField] private CoinsPanel _coinsPanel;
    public CoinsManager coinsManager;

    
    public Image waterDropImage;
    public Transform carControllerTransform;
    [SerializeField] private List<CarPanel> _missionsPanelsList;
    public GameObject missionsIndicatorsPanel;
    public Text missionsIndicatorsTimerText;
    public RectTransform missionsButtonsPanel;
    public GameObject pausePanel;
    public GameObject waterGatheringPanel;
    public GameObject moneyBagsGatheringPanel;
    public RectTransform pickedBagsTarget;
    public Slider waterGatheringSlider;
    public GameObject outOfWaterObject;
    public Text moneyGatheringText;
    public Text missionsAmountText;
    public Transform notificationImageTransform;
    [SerializeField] private Image _fader;
    [SerializeField] private MissionCompletePanel _missionCompletePanel;
    public MissionCompletePanel MissionCompletePanel => _missionCompletePanel;
    public RectTransform PickedCoinsTarget => _coinsPanel.CoinsImage.rectTransform;


    [Header("MissionFailedWindow")]
    [SerializeField] private GameObject missionFailedPanel;
    [SerializeField] private Button failedMissionPanelFader;
    [SerializeField] private Image failedMissionImage;
    [SerializeField] private Sprite policeMissionFailedSprite;
    [SerializeField] private Sprite taxiMissionFailedSprite;
    [SerializeField] private Sprite firerscueMissionFailedSprite;
    [SerializeField] private Button confirmMissionFailedButton;

    
    [Header("Timer")]
    [SerializeField] private GameObject timerPanel;
    [SerializeField] private Text timerText;
    [SerializeField] private Image timerPanelImage;
    [SerializeField] private Sprite criminalCarTimerSprite;
    [SerializeField] private Sprite taxiMissionTimerSprite;
    
    
    [Header("Start mission panel")]
    public GameObject startMissionPanel;
    public GameObject startButton;
    public GameObject startByCoinsButton;
    public Text startByCoinsPriceText;
    public Image startMissionImage;
    [SerializeField] private PurchasePanel _purchsePanel;

    [Space(5)]
    public Sprite taxiMissionSprite;
    public Sprite policeMissionSprite;
    public Sprite fireFightMissionSprite;

    public UnityEngine.UI.Image speedometerBackImage;
    public UnityEngine.UI.Image arrow1Object;
    public UnityEngine.UI.Image arrow2Object;
    public UnityEngine.UI.Image arrow3Object;
    public UnityEngine.UI.Image glass1Object;
    public UnityEngine.UI.Image glass2Object;
    public UnityEngine.UI.Image glass3Object;
    public RectTransform speedometerArrow;
    
    [Space(5)]
    public UnityEngine.Sprite taxiSpeedometerBackSprite;
    public Sprite policeSpeedometerBackSprite;
    public Sprite firefightSpeedometerBackSprite;
    
    private bool isSpeedometerActive;
    [Header("Speedometer settings")]
    public float speedometerUpdateTime = 0.2f;
    /// <summary>
    /// Starts at -1 so the first speedometer poll always rotates the arrow, whatever the car's
    /// current coefficient is.
    /// </summary>
    private float prevMovingSpeedCoef = -1;

    private bool isProgressBarActive;
    private float progressBarCurrentState;

    /// <summary>
    /// Price passed to the last ShowStartMissionPanel call. StartMissionByCoinsButton charges this
    /// amount.
    /// </summary>
    private int lastOpenedMissionPrice;
    
    [Space(5)]
    private Pool waterDropUIPool;
    private Pool moneyBagUIPool;
    
    private CarPanel currentActiveMissionPanel;
    public System.Action OnSomeButtonClicked;
    public System.Action OnMissionCompleteClosed;
    public System.Action<MissionType> OnMissionConfirmed;
    
    
    /// <summary>
    /// Handle of the running ResetMissionCoroutine, kept so that starting a mission or offering a
    /// new one can stop the pending rotation.
    /// </summary>
    private Coroutine resetMissionCorotine;
    /// <summary>
    /// Time.timeSinceLevelLoad when the current mission was offered. It is the base of the
    /// missionChangeDelay countdown.
    /// </summary>
    private float lastMissionBecameAvailableTime;
    /// <summary>
    /// Time.timeSinceLevelLoad of the last reminder. It is the base of the missionRemindDelay
    /// check.
    /// </summary>
    private float lastMissionRemindTime;
    /// <summary>
    /// Pending DOVirtual delayed calls from the staggered show or hide of the panels.
    /// StopPanelsTweens empties the stack.
    /// </summary>
    private Stack<Tween> missionsPanelsAnimationsList = new Stack<Tween>();
    /// <summary>
    /// Mission type chosen in SelectMissionHolder. It is raised through OnMissionConfirmed when a
    /// start button is pressed.
    /// </summary>
    private MissionType _missionToConfirm;
    /// <summary>
    /// True while panels are being shown ahead of a highlight. HideMissionsButtons does nothing
    /// while it is set, so a touch cannot collapse the panels mid-sequence.
    /// </summary>
    public bool _blockMissionsPanelsAnimations;
    /// <summary>
    /// Delay in seconds between consecutive panels in a staggered show or hide. With four panels,
    /// panels 1 to 3 act at 0, 0.07 and 0.14 s.
    /// </summary>
    private float _missionsPanelsScaleDelta = 0.07f;

    private void Awake()
    {
        // Each time the scene loads, the PlayerPrefs value "TempMusicVolume" is overwritten with
        // 1.
        PlayerPrefs.SetFloat("TempMusicVolume", 1);

        instance = this;
        
        missionsIndicatorsPanel.SetActive(true);
        pausePanel.SetActive(false);
        // Subscribed here and removed in OnDisable. OnPause resumes the game when a pause ends
        // while the pause panel is open.
        PauseManager.OnPause += OnPause;
        waterGatheringPanel.SetActive(false);
        moneyBagsGatheringPanel.SetActive(false);

        InitFailedMissionWindow();
    }

    void Start()
    {
        waterDropUIPool = PoolManager.GetPoolByName("WaterDropUI");
        moneyBagUIPool = PoolManager.GetPoolByName("MoneyBagUI");
        ActivateSpeedometer();

        foreach (CarPanel panel in _missionsPanelsList)
        {
            // A click on any mission panel is forwarded as OnSomeButtonClicked to outside
            // listeners.
            panel.OnClicked += CheckMissionButtonsClick;
        }
        
        _missionCompletePanel.OnPanelHidden += OnCompleteMissionPanelClosed;

        foreach (CarPanel missionPanel in _missionsPanelsList)
        {
            // Panel selection events all go to SelectMissionHolder, which ignores them while a
            // mission is running.
            missionPanel.OnMissionSelected += SelectMissionHolder;
        }
    }

    private void OnDisable()
    {
        // The complete-panel and pause handlers are removed. Panel handlers added in Start stay attached.
        _missionCompletePanel.OnPanelHidden -= OnCompleteMissionPanelClosed;
        PauseManager.OnPause -= OnPause;
    }

    private void CheckMissionButtonsClick()
    {
        OnSomeButtonClicked?.Invoke();
    }
    
    public void ShowCoinsPanel()
    {
        CoinsManager.instance.ShowCoinsPanel();
    }

    public void HideCoinsPanel()
    {
        CoinsManager.instance.HideCoinsPanel();
    }

    private void InitFailedMissionWindow()
    {
        // The background fader and the confirm button both close the window, and each close calls
        // MissionsController.FinishMission.
        failedMissionPanelFader.onClick.AddListener(DisabaleFailedMissionWindow);
        confirmMissionFailedButton.onClick.AddListener(DisabaleFailedMissionWindow);
        missionFailedPanel.SetActive(false);
    }

    public void EnableFailedMissionWindow(MissionType failedMission)
    {
        // Touch input is switched off while the failed window is shown.
        TouchController.Active = false;
        string failedMissionAnalyticsKey = string.Empty;
        // Each mission type pairs a failure sprite with an analytics key. For any other type the
        // sprite is left as it was and an empty key is logged.
        switch (failedMission)
        {
            case MissionType.Taxi:
                failedMissionAnalyticsKey = "TaxiMissionFailed";
                failedMissionImage.overrideSprite = taxiMissionFailedSprite;
                break;
            case MissionType.Police:
                failedMissionImage.overrideSprite = policeMissionFailedSprite;
                failedMissionAnalyticsKey = "PoliceMissionFailed";
                break;
            case MissionType.FireFight:
                failedMissionAnalyticsKey = "FirerescueMissionFailed";
                failedMissionImage.overrideSprite = firerscueMissionFailedSprite;
                break;
        }
        
        HideMissionsIndicatorsPanel();
        missionFailedPanel.SetActive(true);
        
        AnalyticsManager.LogEvent(GameEvents.MissionState.ToString(), failedMissionAnalyticsKey);
    }

    public void DisabaleFailedMissionWindow()
    {
        MissionsController.instance.FinishMission();
        missionFailedPanel.SetActive(false);
    }

    public void ShowMissionsIndicatorsPanel(bool showOpened = true)
    {
        Debug.Log("show missions indicators panel: " + showOpened);
        if (showOpened)
        {
            missionsIndicatorsPanel.SetActive(true);
            ShowMissionsButtons();
        }
        else
        {
            // Starts at child 1, so the first child stays visible while every other mission button
            // is collapsed to zero scale. ShowMissionsButtons later grows them back.
            for (int i = 1; i < missionsButtonsPanel.childCount; i++)
            {
                missionsButtonsPanel.GetChild(i).localScale = Vector3.zero;
            }

            missionsIndicatorsPanel.SetActive(true);
        }

    }

    [ContextMenu("MoveListForvard")]
    public void MoveListForvard()
    {
        // Moves the last button to the front, which rotates the visible order by one.
        missionsButtonsPanel.GetChild(missionsButtonsPanel.childCount-1).SetAsFirstSibling();
    }

    public void HideMissionsIndicatorsPanel()
    {
        missionsIndicatorsPanel.SetActive(false);
    }

    public void UpdateMissionsIndicatorTimer(float timeToMissionChange)
    {
        // Converts the remaining seconds for display, for example 75 s shows as "1:15". Only the
        // Minutes and Seconds components are used.
        var timeLeft = System.TimeSpan.FromSeconds(timeToMissionChange);
        if (currentActiveMissionPanel != null)
        {
            // Only the panel registered through OnNewMissionIsActive shows the countdown. Nothing
            // is drawn before one is set.
            currentActiveMissionPanel.UpdateTimer(string.Format("{0:D1}:{1:D2}", timeLeft.Minutes, timeLeft.Seconds));
        }
    }
    
    
    public void OnNewMissionIsActive(CarPanel activeMissionPanel)
    {
        currentActiveMissionPanel = activeMissionPanel;
        UpdateMissionsPanel();
    }

    public void ShowWaterGatheringPanel()
    {
        waterGatheringPanel.SetActive(true);
        // The slider is reset to 0 on every show, so each gathering run starts empty.
        waterGatheringPanel.transform.DOPunchScale(new Vector3(0.3f, 0.3f, 0.3f), 0.5f);
        waterGatheringSlider.value = 0;
    }

    public void HideWaterGatheringPanel()
    {
        waterGatheringPanel.SetActive(false);
    }

    public void UpdateWaterGatheringPanel(float newValue)
    {
        waterGatheringSlider.value = newValue;
    }

    public void ShowLowWaterLevelWarning()
    {
        StartCoroutine(OutOfWaterCoroutine());
    }

    private IEnumerator OutOfWaterCoroutine()
    {
        float waitTime = 0.3f;

        outOfWaterObject.SetActive(true);
        outOfWaterObject.transform.DOPunchScale(new Vector3(0.6f, 0.6f, 0.6f), waitTime);

        int blinksAmount = 30;
        // The loop toggles the warning every 0.3 s, up to 30 times, which is about 9 s. It stops
        // early as soon as the water gathering panel is hidden.
        for (int i = 0; i < blinksAmount && waterGatheringPanel.activeSelf; i++)
        {
            yield return new WaitForSeconds(waitTime);
            // The object is active when the loop starts, so the first toggle hides it. A punch
            // plays only when it turns visible.
            outOfWaterObject.SetActive(!outOfWaterObject.activeSelf);
            if (outOfWaterObject.activeSelf)
            {
                outOfWaterObject.transform.DOPunchScale(new Vector3(0.6f, 0.6f, 0.6f), waitTime);
            }
        }
        
        // The warning always ends hidden, whether the loop ran to completion or the water panel
        // closed.
        outOfWaterObject.SetActive(false);
    }
    
    public void GeneratePickedByCarWaterDrop()
    {
        // Spawns a pooled drop at the car's screen position plus an integer offset: x in -50..49
        // and y in 0..49 pixels, since Random.Range(int,int) excludes its maximum. The gathering
        // panel pulses when the drop arrives.
        waterDropUIPool.GetPooledObject(Camera.main.WorldToScreenPoint(carControllerTransform.position).AddToX(Random.Range(-50,50)).AddToY(Random.Range(0,50)))
            .GetComponent<UIPickedItem>().MoveToUI(() =>
            {
                waterGatheringPanel.transform.DOPunchScale(Vector3.one * 0.1f, 0.5f);
            });
    }

    public void ShowMoneyBagsGatheringPanel(int currentlyGatheredMoneyBags, int totalBagsAmount)
    {
        // The timer panel is hidden while the money-bag counter is shown.
        timerPanel.SetActive(false);
        moneyBagsGatheringPanel.SetActive(true);
        moneyBagsGatheringPanel.transform.DOPunchScale(new Vector3(0.3f, 0.3f, 0.3f), 0.5f);
        moneyGatheringText.text = currentlyGatheredMoneyBags + " / " + totalBagsAmount;
    }

    public void HideMoneyBagsGatheringPanel()
    {
        moneyBagsGatheringPanel.SetActive(false);
    }

    public void UpdateMoneyBagsGatheringPanel(int currentlyGatheredMoneyBags, int totalBagsAmount)
    {
        moneyGatheringText.text = currentlyGatheredMoneyBags + " / " + totalBagsAmount;
        moneyBagsGatheringPanel.transform.DOPunchScale(Vector3.one * 0.1f, 0.5f);
        
        // The bag sound is delayed by 0.5 s, which matches the length of the punch tween just
        // started.
        StartCoroutine(Waiter(0.5f,()=>
        {
            AudioHandler.PlayMoneyBagUI();
        }));
    }
    public void GeneratePickedByCarMoneyBag(Action onBagReachedTarget = null)
    {
        // Uses the same random screen offset around the car as the water drops. onBagReachedTarget
        // is handed to MoveToUI.
        Vector3 position = Camera.main.WorldToScreenPoint(carControllerTransform.position).AddToX(Random.Range(-50,50)).AddToY(Random.Range(0,50));
        UIPickedItem pickedBag = moneyBagUIPool.GetPooledObject(position).GetComponent<UIPickedItem>();
        
        pickedBag.MoveToUI(onBagReachedTarget);
    }

    [ContextMenu("RemingAboutCurrentMission")]
    public void RemingAboutCurrentMission()
    {
        // Any panel not at unit scale means the list is collapsed. The panels are then shown
        // first, and the highlight starts only from the completion callback of the last panel.
        if (_missionsPanelsList.Any(panel => panel.transform.localScale != Vector3.one))
        {
            // Blocks HideMissionsButtons until the show sequence finishes, so touch-driven hiding
            // cannot interrupt it.
            _blockMissionsPanelsAnimations = true;
            ShowMissionsButtons(() =>
            {
                _blockMissionsPanelsAnimations = false;
                currentActiveMissionPanel.HighlightPanel(() =>
                {
                    // After the highlight, the panels are hidden if a touch is in progress and
                    // shown otherwise.
                    CheckMissionsPanelsOpened();
                });
            });
        }
        else
        {
            _blockMissionsPanelsAnimations = false;
            currentActiveMissionPanel.HighlightPanel(() =>
            {
                CheckMissionsPanelsOpened();
            });
        }
    }

    public void ShowStartMissionPanel(MissionType missionToStart, int price)
    {
        startMissionPanel.SetActive(true);
        lastOpenedMissionPrice = price;
        // Freezes scaled time while the window is open. WaitForSeconds-based coroutines, such as
        // the mission rotation timer, and Time.timeSinceLevelLoad stop advancing.
        Time.timeScale = 0;
        CarController.instance.MuteEngine(true);
        
        if (missionToStart == MissionType.Police)
        {
            startMissionImage.sprite = policeMissionSprite;
        }
        else if (missionToStart == MissionType.FireFight)
        {
            startMissionImage.sprite = fireFightMissionSprite;
        }
        else
        {
            startMissionImage.sprite = taxiMissionSprite;
        }
        startMissionImage.SetNativeSize();
        

        // A price of 0 offers the free start button. Any other price shows the coins button with
        // the price as its label.
        if (price == 0)
        {
            startButton.SetActive(true);
            startByCoinsButton.SetActive(false);
        }
        else
        {
            startButton.SetActive(false);
            startByCoinsButton.SetActive(true);
            startByCoinsPriceText.text = price.ToString();
        }
    }

    public void ShowMissionCompletePanel(MissionType completedMission)
    {
        string analyticsEventKey = string.Empty;
        // Tutorial has its own analytics key here. For any type without a case, an empty key is
        // logged.
        switch (completedMission)
        {
            case MissionType.Taxi:
                analyticsEventKey = "TaxiMissionComplete";
                break;
            case MissionType.Police:
                analyticsEventKey = "PoliceMissionComplete";
                break;
            case MissionType.FireFight:
                analyticsEventKey = "FirerescueMissionComplete";
                break;
            case MissionType.Tutorial:
                analyticsEventKey = "TutorialComplete";
                break;
        }
        AnalyticsManager.LogEvent(GameEvents.MissionState.ToString(), analyticsEventKey);
        _missionCompletePanel.ShowPanel(completedMission);
    }

    [ContextMenu("TestCallCompletePanel")]
    public void TestCallCompletePanel()
    {
        _missionCompletePanel.ShowPanel(MissionType.Tutorial);
    }

    private void OnCompleteMissionPanelClosed()
    {
        // Adds this completion to the stored success counter. For example, a stored 2 becomes 3,
        // which triggers the rating dialogue.
        var completedMissionsCount = BufferManager.GetVar<int>(BufferedData.SuccessfulMissionsCount.ToString()) + 1;
        BufferManager.SetVar(BufferedData.SuccessfulMissionsCount.ToString(), completedMissionsCount);

        // On the third and sixth successes, OnMissionCompleteClosed waits for the rating dialogue
        // to close. Every other time it follows a simulated transition.
        if (completedMissionsCount == 3 || completedMissionsCount == 6)
        {
            RateMeModule.ShowDialogue(true, true, false);
            // Subscribed after ShowDialogue. OnRated removes itself after firing, so the handler
            // runs once per dialogue.
            RateMeModule.OnCloseDialogue += OnRated;
        }
        else
        {
            // Audio is released before the simulated transition and released again with true
            // inside its callback, bracketing the transition.
            AudioControllerBase.ReleaseOnChangeScene();
            SceneLoader.SimulateTransition(() =>
            {
                AudioControllerBase.ReleaseOnChangeScene(true);
                OnCloseMissionCompletePanel();
            });
        }
    }
    
    private void OnRated(bool rateResult)
    {
        OnCloseMissionCompletePanel();
        RateMeModule.OnCloseDialogue -= OnRated;
    }
    
    private void OnCloseMissionCompletePanel()
    {
        OnMissionCompleteClosed?.Invoke();
    }

    public void HideStartMissionPanel()
    {
        startMissionPanel.SetActive(false);
    }

    public void StartMissionButton()
    {
        HideStartMissionPanel();
        // Confirming a mission stops the rotation coroutine, so the chosen mission is not replaced
        // while it starts.
        if (resetMissionCorotine != null)
        {
            StopCoroutine(resetMissionCorotine);
        }
        OnMissionConfirmed?.Invoke(_missionToConfirm);
    }

    public void StartMissionByCoinsButton()
    {
        // The start window closes before the balance check. If there are too few coins, the
        // purchase panel opens instead, no mission is confirmed, and the rotation keeps running.
        HideStartMissionPanel();

        // Example: 40 coins against a price of 50 opens the purchase panel, while 50 or more
        // deducts the price and confirms.
        if (coinsManager.Coins >= lastOpenedMissionPrice)
        {        
            coinsManager.LoseSomeCoins(lastOpenedMissionPrice);
            if (resetMissionCorotine != null)
            {
                StopCoroutine(resetMissionCorotine);
            }

            OnMissionConfirmed?.Invoke(_missionToConfirm);
        }
        else
        {
            _purchsePanel.Show();
        }
    }

    public void SelectMissionHolder(MissionType missionType, int price)
    {
        // Selections are ignored while a mission is in progress, so _missionToConfirm cannot
        // change mid-mission.
        if (MissionsController.CurrentMission != MissionType.None)
        {
            return;
        }

        _missionToConfirm = missionType;
        HideMissionsIndicatorsPanel();
        ShowStartMissionPanel(missionType, price);
        TouchController.Active = false;
    }

    public void CloseStartMissionPanelButton()
    {
        HideStartMissionPanel();
        MissionsController.OnStartMissionCanceled();
    }
    
    public void PauseButton()
    {
        pausePanel.SetActive(true);
        PauseManager.SetPause(true);
        TouchController.Active = false;
    }

    public void ResumeButton()
    {
        // When ManagerGoogle.IsInterDelayPassed returns true, resuming goes through
        // SceneLoader.SimulateTransition with audio released around it. Otherwise the game resumes
        // at once.
        if (ManagerGoogle.IsInterDelayPassed())
        {
            AudioControllerBase.ReleaseOnChangeScene();
            SceneLoader.SimulateTransition(() =>
            {
                AudioControllerBase.ReleaseOnChangeScene(true);
                ResumeGame();
            });
            
        }
        else
        {
            ResumeGame();
        }
        
    }

    // A pause ended by Esc or the pause panel's blocker (PausePanel) while this panel is up resumes as ResumeGame does.
    private void OnPause(bool pause)
    {
        if (!pause && pausePanel.activeSelf)
            ResumeGame();
    }

    private void ResumeGame()
    {
        pausePanel.SetActive(false);
        PauseManager.SetPause(false);
        TouchController.Active = true;
    }
    
    /// <summary>
    /// Метод для полной перезагрузки уровня
    /// </summary>
    public void ReloadButton()
    {
        SceneManager.LoadScene(SceneManager.GetSceneByName("Game").buildIndex);
    }
    
    /// <summary>
    /// Метод для перехода в сцену главного меню
    /// </summary>
    public void MenuButton()
    {
        // The pause is cleared before switching scenes, so PauseManager is not left in the paused
        // state.
        PauseManager.SetPause(false);
        SceneLoader.SwitchToScene(Scenes.MainMenu);
    }

    public void ShowSpeedometer()
    {
        speedometerBackImage.gameObject.SetActive(true);
    }

    /// <summary>
    /// Exactly one arrow and glass pair is enabled per car type: Taxi uses 1, Police uses 3, and
    /// any other type uses 2. speedometerArrow is retargeted so the update coroutine rotates the
    /// visible arrow.
    /// </summary>
    public void UpdateSpeedometer(CarController.CarType carType)
    {
        if (carType == CarController.CarType.Taxi)
        {
            speedometerBackImage.sprite = taxiSpeedometerBackSprite;
            
            arrow1Object.gameObject.SetActive(true);
            arrow2Object.gameObject.SetActive(false);
            arrow3Object.gameObject.SetActive(false);
            
            glass1Object.gameObject.SetActive(true);
            glass2Object.gameObject.SetActive(false);
            glass3Object.gameObject.SetActive(false);

            speedometerArrow = arrow1Object.GetComponent<RectTransform>();
        }
        else if (carType == CarController.CarType.Police)
        {
            speedometerBackImage.sprite = policeSpeedometerBackSprite;

            arrow1Object.gameObject.SetActive(false);
            arrow2Object.gameObject.SetActive(false);
            arrow3Object.gameObject.SetActive(true);
            
            glass1Object.gameObject.SetActive(false);
            glass2Object.gameObject.SetActive(false);
            glass3Object.gameObject.SetActive(true);

            speedometerArrow = arrow3Object.GetComponent<RectTransform>();
        }
        else
        {
            speedometerBackImage.sprite = firefightSpeedometerBackSprite;

            arrow1Object.gameObject.SetActive(false);
            arrow2Object.gameObject.SetActive(true);
            arrow3Object.gameObject.SetActive(false);
            
            glass1Object.gameObject.SetActive(false);
            glass2Object.gameObject.SetActive(true);
            glass3Object.gameObject.SetActive(false);
            
            speedometerArrow = arrow2Object.GetComponent<RectTransform>();
        }
    }

    public void HideSpeedometer()
    {
        speedometerBackImage.gameObject.SetActive(false);
    }

    private void ActivateSpeedometer()
    {
        // StartCoroutine runs the coroutine up to its first yield at once, so isSpeedometerActive
        // is already true when this returns, and a second call does nothing.
        if (!isSpeedometerActive)
        {
            StartCoroutine(SpeedometerUpdateCoroutine());
        }
    }

    private void DisableSpeedometer()
    {
        isSpeedometerActive = false;
    }

    IEnumerator SpeedometerUpdateCoroutine()
    {
        isSpeedometerActive = true;

        while (isSpeedometerActive)
        {
            float currentSpeedCoef = CarController.instance.movingCoef;
            
            // The arrow is rotated only when the coefficient changed since the last poll, which
            // avoids setting the same angle again.
            if (prevMovingSpeedCoef != currentSpeedCoef)
            {
                // Scales speed against the boosted maximum. For example, movingCoef 0.5 with no
                // boost gives 0.5, which maps to 0 degrees.
                float normalizedCoef = currentSpeedCoef / (1 + CarController.instance.CurrentMaxSpeedBoost);
                
                // Mathf.Lerp clamps t to 0..1, so the arrow stays between 118 and -118 degrees on
                // z, and coefficients above 1 + boost stick at -118.
                speedometerArrow.eulerAngles = new Vector3(0,0, Mathf.Lerp(118,-118, normalizedCoef));
                prevMovingSpeedCoef = currentSpeedCoef;
            }
            
            // Polls every speedometerUpdateTime seconds of scaled time.
            yield return new WaitForSeconds(speedometerUpdateTime);
        }
    }


    public void ResetProgressBar()
    {
    }

    public void ActivateProgressBar()
    {
        // The bar runs only during a police mission, and the flag prevents a second coroutine from
        // starting.
        if (!isProgressBarActive && MissionsController.CurrentMission == MissionType.Police)
        {
            StartCoroutine(ProgressBarPoliceUpdateCoroutine());
        }
    }

    public void DisableProgressBar()
    {
        isProgressBarActive = false;
        ResetProgressBar();
    }

    IEnumerator ProgressBarPoliceUpdateCoroutine()
    {
        isProgressBarActive = true;
        while (isProgressBarActive)
        {
            MissionsController.State currentState = MissionsController.CurrentState;
            
            if (currentState == MissionsController.State.PoliceCatchACriminalChasing || currentState == MissionsController.State.PoliceCatchACriminalHighwayCatching)
            {
                float distToPlayerState = CriminalsAutopilot.instance.distanceToPlayerState;
                
                // A reading of -1 is skipped, so the smoothed value keeps its last state.
                if (distToPlayerState != -1)
                {
                    // Moves 30% of the way toward the target on each poll. From 0 toward 1 this
                    // gives 0.3, 0.51, then 0.657.
                    progressBarCurrentState = Mathf.Lerp(progressBarCurrentState, distToPlayerState, 0.3f);
                }
            }

            
            yield return new WaitForSeconds(speedometerUpdateTime);
        }
    }

    public void ShowTimerPanel()
    {
        // Does nothing when the panel is already visible, so repeated calls do not restart the
        // fade, the punch or the text reset.
        if (!timerPanel.activeSelf)
        {
            timerPanel.gameObject.SetActive(true);
            
            // Tweens the timer text color to opaque white over 0.4 s.
            DOTween.To(() => timerText.color, x => timerText.color = x, new Color(1, 1, 1, 1), 0.4f);

            timerText.text = string.Empty;

            // A police money-gathering mission in the chasing state puts the panel at one fixed
            // local position. Every other case uses the other position.
            if (MissionsController.CurrentMission == MissionType.Police &&
                MissionsController.CurrentPoliceMissionType == MissionsController.PoliceMissionType.MoneyGathering &&
                MissionsController.CurrentState == MissionsController.State.PoliceCatchACriminalChasing)
            {
                timerPanel.transform.localPosition = new Vector3(-187,-543);
            }
            else
            {
                timerPanel.transform.localPosition = new Vector3(-187,-390);
            }
            
            
            timerPanel.transform.DOPunchScale(new Vector3(0.3f, 0.3f, 0.3f), 0.5f);

            timerPanelImage.sprite = MissionsController.CurrentMission == MissionType.Taxi ? taxiMissionTimerSprite : criminalCarTimerSprite;
            timerPanelImage.color = Color.white;
        }
    }    

    public void HideTimerPanel()
    {
        timerPanel.gameObject.SetActive(false);
    }

    public void UpdateTimerPanel(float secondsLeft)
    {
        // Rounds up so the display reaches 0 only when the time is fully spent. For example, 4.2 s
        // shows "5".
        timerText.text = Mathf.CeilToInt(secondsLeft).ToString();
    }

    public void FadeTransition(float duration, Action OnFadeStart = null, Action OnFadeTop = null, Action OnFadeFinish = null)
    {
        StartCoroutine(FadeTransitionCoroutine(duration, OnFadeStart, OnFadeTop, OnFadeFinish));
    }

    private IEnumerator FadeTransitionCoroutine(float duration, Action OnFadeStart = null, Action OnFadeTop = null, Action OnFadeFinish = null)
    {
        _fader.gameObject.SetActive(true);
        float halfDuration = duration / 2;
        
        OnFadeStart?.Invoke();
        // Each wait uses the duration of the tween just started, which is half the total. With
        // duration 1, the screen fades in over 0.5 s, OnFadeTop runs, and it fades out over 0.5 s.
        yield return new WaitForSeconds(_fader.DOFade(1, halfDuration).SetEase(Ease.Linear).Duration());
        OnFadeTop?.Invoke();
        yield return new WaitForSeconds(_fader.DOFade(0, halfDuration).SetEase(Ease.Linear).Duration());
        OnFadeFinish?.Invoke();

        _fader.gameObject.SetActive(false);

    }

    public void UpdateMissionsPanel()
    {
        // Re-sorts the list to match the hierarchy order, so index 0 is the first sibling. The
        // show and hide loops rely on this when they skip index 0.
        _missionsPanelsList = _missionsPanelsList.OrderBy(panel => panel.transform.GetSiblingIndex()).ToList();
        foreach (CarPanel missionPanel in _missionsPanelsList)
        {
            missionPanel.UpdatePanelState();
        }
    }

    public void ResetAllMissionsPanels()
    {
        foreach (CarPanel missionPanel in _missionsPanelsList)
        {
            missionPanel.ResetPanelState();
        }
    }
    
    IEnumerator Waiter(float timeToWait, Action OnWaitEnd)
    {
        yield return new WaitForSeconds(timeToWait);
        OnWaitEnd?.Invoke();
    }

    public void HideMissionsButtons()
    {
        if (missionsIndicatorsPanel.activeSelf && !_blockMissionsPanelsAnimations && !CheckHighlightedMissionPanel())
        {
            // Kills pending show calls first, so the most recent show or hide request wins.
            StopPanelsTweens();

            float panelsScalingDelay = 0;
            // Index 0 is skipped, so the first panel stays visible. Each further panel hides
            // _missionsPanelsScaleDelta seconds after the previous one.
            for (int i = 1; i < _missionsPanelsList.Count; i++)
            {
                CarPanel panel = _missionsPanelsList[i];
                missionsPanelsAnimationsList.Push(DOVirtual.DelayedCall(panelsScalingDelay, () =>
                {
                    panel.HidePanel();
                }));
                panelsScalingDelay += _missionsPanelsScaleDelta;
            }
        }
    }

    public void ShowMissionsButtons(Action onButtonsShown = null)
    {
        if (missionsIndicatorsPanel.activeSelf && !CheckHighlightedMissionPanel())
        {
            StopPanelsTweens();
            
            float panelsScalingDelay = 0;
            for (int i = 1; i < _missionsPanelsList.Count; i++)
            {
                CarPanel panel = _missionsPanelsList[i];
                // onButtonsShown goes only to the last panel's ShowPanel, so it runs when the
                // staggered sequence finishes. If the guard fails or the list has fewer than two
                // panels, it is never passed on.
                Action onPanelShown = i == _missionsPanelsList.Count - 1 ? onButtonsShown : null;
                missionsPanelsAnimationsList.Push(DOVirtual.DelayedCall(panelsScalingDelay, () =>
                {
                    panel.ShowPanel(onPanelShown);
                }));
                panelsScalingDelay += _missionsPanelsScaleDelta;
            }
        }
    }

    private void CheckMissionsPanelsOpened()
    {
        if (TouchController.IsTouchActive)
        {
            HideMissionsButtons();
        }
        else if (!TouchController.IsTouchActive)
        {
            ShowMissionsButtons();
        }
    }

    private bool CheckHighlightedMissionPanel()
    {
        return _missionsPanelsList.Any(panel => panel.IsHighlighted);
    }

    IEnumerator WaitForCondition(Func<bool> condition, Action onWaitingEnd)
    {
        while (condition.Invoke())
        {
            yield return null;
        }
        onWaitingEnd?.Invoke();
    }
    
    public void StopPanelsTweens()
    {
        // Pops every stored tween and passes it to KillIfPlaying, leaving the stack empty for the
        // next sequence.
        while (missionsPanelsAnimationsList.Count > 0)
        {
            missionsPanelsAnimationsList.Pop().KillIfPlaying();
        }
    }

    public void ReorderMissionsButtons()
    {
        // Each panel is moved to its mission's QueueIndex in the hierarchy. Missions without a
        // matching panel are skipped. _missionsPanelsList is re-sorted only in
        // UpdateMissionsPanel.
        for (int i = 0; i < GameSettings.AllMissions.Count; i++)
        {
            Mission mission = GameSettings.AllMissions[i];
            
            CarPanel panel = _missionsPanelsList.FirstOrDefault(p => p.MissionType == mission.MissionType);
            if (panel != null)
            {
                panel.transform.SetSiblingIndex(mission.QueueIndex);
            }
        }
    }

    public void MakeAvailableMission(MissionType missionType)
    {
        CarPanel availablePanel = _missionsPanelsList.FirstOrDefault(panel => panel.MissionType == missionType);
        // If no panel matches the type, an error is logged and the first panel in the list is made
        // available instead.
        if (availablePanel == null)
        {
            Debug.LogError("There is no mission panel with type " + missionType);
            availablePanel = _missionsPanelsList.First();
        }

        availablePanel.MakeAvailable();

        // Same sequence as the reminder: collapsed panels are shown first, then the active panel
        // is highlighted, then the panels open or close according to touch.
        if (_missionsPanelsList.Any(panel => panel.transform.localScale != Vector3.one))
        {
            _blockMissionsPanelsAnimations = true;
            ShowMissionsButtons(() =>
            {
                _blockMissionsPanelsAnimations = false;
                currentActiveMissionPanel.HighlightPanel(() =>
                {
                    CheckMissionsPanelsOpened();
                });
            });
        }
        else
        {
            _blockMissionsPanelsAnimations = false;
            currentActiveMissionPanel.HighlightPanel(() =>
            {
                CheckMissionsPanelsOpened();
            });
        }
    }

    public void MakeAvailableNextMission(bool openMissionsPanel = true)
    {
        // Returns without restarting the rotation coroutine, so missions only start rotating again
        // after another call to this method.
        if (MissionsController.CurrentMission != MissionType.None)
        {
            //Can't change missions during one of them
            return;
        }

        if (resetMissionCorotine != null)
        {
            StopCoroutine(resetMissionCorotine);
        }


        
        // Both timestamps restart, so the change countdown and the reminder interval are measured
        // from now.
        lastMissionBecameAvailableTime = Time.timeSinceLevelLoad;
        lastMissionRemindTime = Time.timeSinceLevelLoad;

        GameSettings.ResetPriceIenumerator();
        ResetAllMissionsPanels();
        ReorderMissionsButtons();
        // The panel opens with all but the first button collapsed. MakeAvailableMission then takes
        // the show-then-highlight branch.
        ShowMissionsIndicatorsPanel(false);
        // Once every mission is completed, the sequence is cycled: the next mission is offered and
        // the sequence moves forward. Otherwise the uncompleted mission from GameSettings is
        // offered.
        if (GameSettings.AreAllMissionsCompleted())
        {
            MissionType next = GameSettings.GetNextMission().MissionType;
            MakeAvailableMission(next);
            GameSettings.MoveMissionsSequenceForward();
        }
        else
        {
            Mission mission = GameSettings.GetUncompletedMission();
            MakeAvailableMission(mission.MissionType);
        }

        resetMissionCorotine = StartCoroutine(ResetMissionCoroutine());
    }

    IEnumerator ResetMissionCoroutine()
    {
        // Runs once per second of scaled time until missionChangeDelay has passed or a mission
        // starts. For example, offered at t=100 with the defaults, reminders come around t=122 and
        // t=143, and rotation around t=160.
        while (Time.timeSinceLevelLoad < missionChangeDelay + lastMissionBecameAvailableTime && MissionsController.CurrentMission == MissionType.None)
        {
            if (Time.timeSinceLevelLoad > missionRemindDelay + lastMissionRemindTime && MissionsController.CurrentMission == MissionType.None)
            {
                lastMissionRemindTime = Time.timeSinceLevelLoad;
                RemingAboutCurrentMission();
            }

            // The countdown on the active panel is updated only once all missions are completed.
            if (GameSettings.AreAllMissionsCompleted())
            {
                UpdateMissionsIndicatorTimer(missionChangeDelay + lastMissionBecameAvailableTime - Time.timeSinceLevelLoad);
            }

            yield return new WaitForSeconds(1);
        }
        
        // Reached by timeout or because a mission started. In the second case,
        // MakeAvailableNextMission returns at once and no new offer is made.
        MakeAvailableNextMission();
    }
}
