using Game;
using UnityEngine;

/// <summary>
/// A chest beside a road line: the player's car opens it for its coins, and another chest is placed elsewhere.
/// </summary>
public class Chest : MonoBehaviour, IPickable
{
    public int coinsAmount = 10;

    [HideInInspector]
    public Road roadReference;

    public void PickUp(bool pickedByPlayer)
    {
        if (!gameObject.activeSelf)
            return;

        gameObject.SetActive(false);

        if (pickedByPlayer)
        {
            AudioHandler.PlayCoinSound();
            CoinsManager.instance.AddSomeCoins(coinsAmount);
            CoinsManager.instance.GeneratePickedCoin(transform.position);
            CoinsManager.instance.CheckCoinsPicking();
        }

        if (roadReference != null)
        {
            SpawnController.instance.OnChestPickedUp(roadReference);
        }
    }
}
