using Game;
using UnityEngine;

/// <summary>
/// A bag thrown by the criminals in the money-gathering police mission; only the player's pickups count.
/// </summary>
public class MoneyBag : MonoBehaviour, IPickable
{
    [HideInInspector]
    public Road roadReference;

    public void PickUp(bool pickedByPlayer)
    {
        if (!gameObject.activeSelf)
            return;

        gameObject.SetActive(false);

        if (pickedByPlayer)
        {
            AudioHandler.PlayMoneyBagPicked();
            SpawnController.instance.OnMoneyBagPicked(roadReference);
        }
    }
}
