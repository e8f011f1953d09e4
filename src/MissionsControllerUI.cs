/*
 * Swaps visibility between a missions panel and a missions button, so opening shows the panel and
 * hides the button, and closing reverses both.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class MissionsControllerUI : MonoBehaviour
{
    [Header("References")]
    public GameObject missionsButton;
    public GameObject generalMissionsIndicator;
    public Text generalMissionsIndicatorText;
    public GameObject missionsPanel;

    public void UpdateUI()
    {
        return;
    }  

    public void OpenMissionsPanel()
    {
        // Both references must be assigned in the Inspector, or this call throws.
        missionsPanel.SetActive(true);
        missionsButton.SetActive(false);
    }

    public void CloseMissionsPanel()
    {
        missionsPanel.SetActive(false);
        missionsButton.SetActive(true);
    }
}
