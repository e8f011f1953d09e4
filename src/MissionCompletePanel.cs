/*
 * Shows a mission-complete popup. ShowPanel activates the object, grows the panel from 0 to 1.3
 * scale over 0.4 seconds, then plays a sound, settles to scale 1 over 0.2 seconds and lets Update
 * spin the shine. Sprites for the completed mission come from two MissionsImagesSet fields, and an
 * image is hidden when its set has no sprite for that type. OnPanelShown fires as soon as
 * ShowPanel starts the tween, before the grow-in finishes.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System;
using OBTAVEL;

public class MissionCompletePanel : MonoBehaviour
{
    #pragma warning disable 649
    [SerializeField]
    private RectTransform _panel;
    [SerializeField]
    private Image _missionCompleteImage;
    [SerializeField]
    private Image _missionText;
    [SerializeField]
    private MissionsImagesSet _missionsImages;
    [SerializeField]
    private MissionsImagesSet _missionsText;
    [SerializeField]
    private RectTransform _mainShining;
    #pragma warning restore 649
    
    /// <summary>
    /// Set only when the grow-in completes and cleared by HidePanel; Update rotates the shine only
    /// while it is true.
    /// </summary>
    private bool _canShinigRotate;

    public Action OnPanelShown;
    public Action OnPanelHidden;
    
    public void ShowPanel(MissionType completedMission)
    {
        gameObject.SetActive(true);

        // Starting from zero makes every show replay the full grow-in, whatever scale a previous
        // show left behind.
        _panel.localScale = Vector3.zero;

        _panel.DOScale(Vector3.one * 1.3f , 0.4f)
              .SetEase(Ease.Linear)
              .OnComplete(() => 
        {       
            AudioController.PlaySound("tadam4", StreamGroup.FX, 1.0f);
            _panel.DOScale(Vector3.one * 1f, 0.2f).SetEase(Ease.Linear);
            _canShinigRotate = true;
        });
         
        // A null sprite, returned for mission types the set does not map, hides the image instead
        // of showing an empty one.
        Sprite missionCompleteImage = _missionsImages.GetMissionImage(completedMission);
        if(missionCompleteImage != null)
        {
            _missionCompleteImage.sprite = missionCompleteImage;
            
            if(!_missionCompleteImage.gameObject.activeSelf)
            {
                _missionCompleteImage.gameObject.SetActive(true);
            }
        }
        else
        {
            _missionCompleteImage.gameObject.SetActive(false);
        }

        Sprite missionText = _missionsText.GetMissionImage(completedMission);
        if(missionText != null)
        {
            _missionText.sprite = missionText;
            
            if(!_missionText.gameObject.activeSelf)
            {
                _missionText.gameObject.SetActive(true);
            }
        }
        else
        {
            _missionText.gameObject.SetActive(false);
        }
        
        OnPanelShown?.Invoke();
    }

    public void HidePanel()
    {
        gameObject.SetActive(false);
        // Stops the grow-in and the rotation so a later show waits again for the grow-in.
        _panel.DOKill();
        _canShinigRotate = false;

        OnPanelHidden?.Invoke();
    }

    
    private void Update()
    {
        if(_canShinigRotate)
        {
            // The rotation is a fixed 0.3 degrees clockwise per frame, so the spin speed follows
            // the frame rate.
            _mainShining.transform.Rotate(new Vector3(0, 0, -0.3f));
        }
    }
}
