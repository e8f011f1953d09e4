using UnityEngine;

/// <summary>
/// The offer to buy coins, opened when a mission costs more than the balance. Closing it goes back to the game as a
/// cancelled mission start does.
/// </summary>
public class PurchasePanel : MonoBehaviour
{
    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void CloseButton()
    {
        gameObject.SetActive(false);
        MissionsController.OnStartMissionCanceled();
    }
}
