using Game;
using UnityEngine;

/// <summary>
/// A coin on a road, or one of the group thrown in front of the car after a ride. The player's car picks it through its
/// "Item" trigger.
/// </summary>
public class Coin : MonoBehaviour, IPickable
{
    public int coinsValue = 1;

    [HideInInspector]
    public Road roadReference;

    private bool isGroupCoin;

    private void OnEnable()
    {
        isGroupCoin = false;
    }

    public void SetAsGroupCoin()
    {
        isGroupCoin = true;
        roadReference = null;
    }

    /// <summary>
    /// A group coin picked by the car collects the whole group; a road coin adds its value and is placed again elsewhere.
    /// Coins taken by anything else just go.
    /// </summary>
    public void PickUp(bool pickedByPlayer)
    {
        if (!gameObject.activeSelf)
            return;

        gameObject.SetActive(false);

        if (isGroupCoin)
        {
            if (pickedByPlayer)
            {
                CoinsManager.instance.OnGroupCoinPicked();
            }
            return;
        }

        if (pickedByPlayer)
        {
            AudioHandler.PlayCoinSound();
            CoinsManager.instance.AddSomeCoins(coinsValue);
            CoinsManager.instance.GeneratePickedCoin(transform.position);
            CoinsManager.instance.CheckCoinsPicking();
        }

        if (roadReference != null)
        {
            SpawnController.instance.OnCoinPickedUp(roadReference);
        }
    }
}
