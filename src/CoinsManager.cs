/*
 * Keeps the player's coin balance, which GameSettings saves on every change, and drives the UI
 * coin effects around it. Spending and rewards go through a coroutine that moves the balance a
 * little each frame, while the panel text and a looping counter sound follow; it then runs a
 * callback. Flying UI coins come from the CoinsUI pool and refresh the panel text when they land,
 * often after the balance has already changed. A coin group spawned in the world and coins
 * scattered on screen for tapping each have flags that make their payout happen once.
 */
using DG.Tweening;
using Game;
using OBTAVEL;
using OBTAVEL.Audio;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CoinsManager : MonoBehaviour
{
    public static CoinsManager instance;
    [SerializeField] float _timeToGroupAutoPicking;

    [Header("Refernces")]
    [SerializeField] CoinsPanel _coinsPanel;
    public UIManager uiManager;
    public MissionsController missionsController;
    public NavigationController navigationController;
    public RectTransform coinsHolderTransform;
    private Pool coinsPool;
    private Pool coinsUIPool;

    [HideInInspector]
    public int screenCoinsAmount;

    private Coroutine coinsGenerationCoroutine;
    /// <summary>
    /// Turns true only after GenerateCoins has placed every on-screen coin; until then each tap
    /// collects just one coin.
    /// </summary>
    public bool allowedToCollectAllCoins = false;
    private bool collectedAllScreenCoins = false;

    public System.Action OnSomeCoinsPicked;

    private Coroutine _groupAutoPickingCoroutine;

    /// <summary>
    /// True from when a coin group spawns until it is picked up, by the car or by the auto-pick
    /// coroutine; it makes the group reward pay out once.
    /// </summary>
    private bool groupCoinsNotPicked;
    private List<Coin> groupCoinsList = new List<Coin>();

    int coinsAmount;

    public int Coins
    {
        get
        {
            return coinsAmount;
        }

        private set
        {
            coinsAmount = value;
            // Negative results are clamped: with 3 coins, Coins -= 5 stores 0. Every assignment,
            // even one with no change, is written to GameSettings.
            if (coinsAmount < 0) coinsAmount = 0;
            GameSettings.SetCoinsAmount(coinsAmount);
        }
    }

    private void Awake()
    {
        instance = this;
        // Reads the saved balance into the backing field, skipping the setter and its save.
        coinsAmount = GameSettings.GetCoinsAmount();
    }

    private void Start()
    {
        coinsUIPool = PoolManager.GetPoolByName("CoinsUI");
        coinsPool = PoolManager.GetPoolByName("Coins");
        
        // Points each pooled UI coin at the panel's coin image as its flight target.
        foreach (var item in coinsUIPool.pooledObjects)
        {
            item.GetComponent<CoinUI>().Init(_coinsPanel.CoinsImage.rectTransform);
        }
    }

    public void CheckCoinsPicking()
    {
        if (OnSomeCoinsPicked != null)
        {
            OnSomeCoinsPicked();
        }
    }

    public void AddSomeCoins(int coinsToAdd)
    {
        // The += goes through the setter, so the sum is clamped at zero and saved before the text
        // refreshes.
        Coins += coinsToAdd;
        _coinsPanel.UpdateCoinsText(Coins);
    }

    void GeneratePickedByCarCoin(Transform carTransform)
    {
        // Converts the car's position to screen space and jitters it by up to 50 pixels sideways
        // and up to 50 upward, so repeated coins don't stack.
        Vector3 coinStartPosition = Camera.main.WorldToScreenPoint(carTransform.position).AddToX(UnityEngine.Random.Range(-50, 50)).AddToY(UnityEngine.Random.Range(0, 50));
        CoinUI item = coinsUIPool.GetPooledObject(coinStartPosition).GetComponent<CoinUI>();
        // The text updates only when the flying coin lands, so the counter catches up with a
        // balance the caller has already changed.
        item.MoveCoin(() =>
        {
            _coinsPanel.UpdateCoinsText(Coins);
            Game.AudioHandler.PlayCoinSound2();
        }, _coinsPanel.CoinsImage.transform.position, 1f);
    }

    public void GenerateLoosedCoin()
    {
        Vector3 coinStartPosition = _coinsPanel.CoinsImage.transform.position + Vector3.left * 25;
        CoinUI item = coinsUIPool.GetPooledObject(coinStartPosition).GetComponent<CoinUI>();
        // Starts 25 units left of the coin image and falls to a point 150 to 250 units below it,
        // with up to 50 units of sideways spread, in half a second. It has no arrival callback.
        item.MoveCoin(null, _coinsPanel.CoinsImage.transform.position.AddToX(UnityEngine.Random.Range(-50f, 50f)).AddToY(UnityEngine.Random.Range(-250f, -150f)), 0.5f);
    }

    public void GeneratePickedCoin(Vector3 worldPosition)
    {
        // Leaves Coins unchanged; the flying coin only refreshes the text and plays a sound on
        // arrival.
        Vector3 spawnPosition = Camera.main.WorldToScreenPoint(worldPosition).AddToX(UnityEngine.Random.Range(-50, 50)).AddToY(UnityEngine.Random.Range(0, 50));

        CoinUI item = coinsUIPool.GetPooledObject(spawnPosition).GetComponent<CoinUI>();
        item.MoveCoin(() =>
        {
            _coinsPanel.UpdateCoinsText(Coins);
            Game.AudioHandler.PlayCoinSound2();
        }, _coinsPanel.CoinsImage.transform.position, 1f);
    }

    public void GenerateCrossroadMonsterCoins(int coinsAmount)
    {
        StartCoroutine(GenerateCrossroadMonsterCoinsCoroutine(coinsAmount));
    }

    /// <summary>
    /// Only animates coins and refreshes text; the balance itself is not changed here.
    /// </summary>
    private IEnumerator GenerateCrossroadMonsterCoinsCoroutine(int coinsAmount)
    {
        // The delay is taken before the cap. So 10 coins fly 0.05 s apart over 0.5 s, while 40
        // gives 0.0125 s and the 20 capped coins fit into 0.25 s. Zero coins gives an infinite
        // delay, but the loop never runs.
        float delay = 0.5f / coinsAmount;
        if (coinsAmount > 20) coinsAmount = 20;

        for (int i = 0; i < coinsAmount; i++)
        {
            // Picks a point inside the holder's rect and shifts it by half the screen size to get
            // a screen position.
            Vector2 randPos = new Vector2().SetX(UnityEngine.Random.Range(coinsHolderTransform.rect.xMin, coinsHolderTransform.rect.xMax) + Screen.width * 0.5f).SetY(UnityEngine.Random.Range(coinsHolderTransform.rect.yMin, coinsHolderTransform.rect.yMax) + Screen.height * 0.5f);
            CoinUI item = coinsUIPool.GetPooledObject().GetComponent<CoinUI>();
            item.rectTransform.position = randPos;
            item.MoveCoin(() =>
            {
                _coinsPanel.UpdateCoinsText(Coins, false);
            }, _coinsPanel.CoinsImage.transform.position, 1f);
            yield return new WaitForSeconds(delay);
        }

        _coinsPanel.UpdateCoinsText(Coins);
    }

    public void GenerateCoinsInFrontOfCar()
    {
        // The spawn point is 7 units ahead of the car. Around it, 20 world coins are scattered
        // within 3 units, with the vertical part of each offset zeroed. They are marked as a
        // group, and a coroutine starts watching for the car to pass the point.
        Vector3 spawnPoint = CarController.instance.transform.position + CarController.instance.transform.forward * 7f;
        Debug.Log(spawnPoint);
        for (int i = 0; i < 20; i++)
        {
            Coin c = coinsPool.GetPooledObject(spawnPoint + UnityEngine.Random.insideUnitSphere.SetY(0) * 3).GetComponent<Coin>();
            c.SetAsGroupCoin();
            groupCoinsList.Add(c);
        }

        groupCoinsNotPicked = true;
        // The handle is kept so OnGroupCoinPicked can stop the watcher when the car collects the
        // group first.
        _groupAutoPickingCoroutine = StartCoroutine(CoinsGroupAutoPicking(spawnPoint, CarController.instance));

    }

    public void AddCoinForOvertake(Transform carTransform)
    {
        // Adds one coin to the balance right away; the flying coin only updates the text.
        Coins++;
        GeneratePickedByCarCoin(carTransform);
    }

    public void LoseSomeCoins(int coinsToLoose, bool animated = true, bool mute = false)
    {
        // An empty balance makes this a no-op: no sound and no animation.
        if ((Coins) == 0)
        {
            return;
        }

        // Caps the loss at the balance: with 30 coins, losing 50 takes 30.
        int coinValue = coinsToLoose < Coins ? coinsToLoose : Coins;

        if (!mute)
        {
            Game.AudioHandler.PlayCoinsSpendSound();
        }

        // The falling-coin effect can last up to 2.5 s (50 coins at 0.05 s each), longer than the
        // one-second count, so the count's callback stops it once the balance is done.
        Coroutine spentCoinsAnimation = animated ? 
                                        StartCoroutine(LooseCoinsAnimation(coinValue)) : 
                                        null;

        _coinsPanel.StartCoinsScaleAnimation(true);
        // Passes mute as true, so no counter sound plays during the drop.
        StartCoroutine(ChangeValueGradualyCoroutine(-coinValue, 1, true, () =>
        {
            _coinsPanel.StopCoinsScaleAnimation();
            uiManager.UpdateMissionsPanel();

            if (spentCoinsAnimation != null)
                StopCoroutine(spentCoinsAnimation);
        }));
    }

    private IEnumerator LooseCoinsAnimation(int coinsToLoose)
    {
        float delay = 0.05f;
        // At most 50 falling coins are drawn, whatever the loss.
        int animationCoins = Mathf.Clamp(coinsToLoose, 0, 50);

        for (int i = 0; i < animationCoins; i++)
        {
            GenerateLoosedCoin();
            yield return new WaitForSeconds(delay);
        }
    }

    public void ChangeValueGradualy(int coinsToAdd, float duration, bool mute, Action OnCoinsChanged)
    {
        StartCoroutine(ChangeValueGradualyCoroutine(coinsToAdd, duration, mute, OnCoinsChanged));
    }

    private IEnumerator ChangeValueGradualyCoroutine(int valueToAdd, float duration, bool mute = false, Action OnCoinsCountChanged = null)
    {
        // This target is used only when duration is zero or less, where the balance jumps straight
        // to it.
        int targetCoinsValue = Coins + valueToAdd;
        
        if (duration > 0)
        {
            if (!mute)
                AudioControllerBase.Play("coin_counter").Group(StreamGroup.FX).Loop(true).Start();

            // The rate in coins per second equals |valueToAdd| / duration. For example, 5000 coins
            // over 2 s counts 2500 a second, about 41.7 per frame at 60 frames.
            float multiplier = 1f / duration * Mathf.Abs(Coins - targetCoinsValue);
            float countedCoins = 0;

            // MoveTowards lands exactly on valueToAdd, which ends the loop; an amount of 0 gives a
            // rate of 0 and exits at once.
            while (countedCoins != valueToAdd)
            {
                // The count keeps its fraction between frames, so steps smaller than one coin add
                // up; only the whole coins counted this frame change Coins, so coins earned or lost
                // meanwhile stay in the balance.
                float counted = Mathf.MoveTowards(countedCoins, valueToAdd, Time.deltaTime * multiplier);
                // Moving the count from 2.6 to 3.1 adds 3 - 2 = 1 coin. Negative amounts truncate
                // toward zero the same way: -2.6 to -3.1 adds -1.
                Coins += (int)counted - (int)countedCoins;
                countedCoins = counted;
                _coinsPanel.UpdateCoinsText(Coins, false);
                yield return null;
            }

            if (!mute)
                AudioControllerBase.StopSound("coin_counter");
        }
        else
        {
            // Without a duration the balance jumps at once and is still clamped by the setter.
            Coins = targetCoinsValue;
            _coinsPanel.UpdateCoinsText(Coins);
        }

        // The callback runs after either branch has finished.
        if (OnCoinsCountChanged != null) OnCoinsCountChanged();
    }

    [ContextMenu("BuyCoins")]
    public void BuyCoins(OBTAVEL.IAP.ProductProperties prop)
    {
        // Compares the purchased product id with the SKU_COINS enum name; any other product is
        // ignored. A match counts in 5000 coins over 2 s with sound.
        if (prop.product == OBTAVEL.IAP.Products.SKU_COINS.ToString())
        {
            _coinsPanel.StartCoinsScaleAnimation(true);
            StartCoroutine(ChangeValueGradualyCoroutine(5000, 2, false, () =>
            {
                _coinsPanel.StopCoinsScaleAnimation();
                uiManager.UpdateMissionsPanel();
            }));
        }
    }

    public void AddCoinsWithAnimation(int coinsToAdd, float duration)
    {
        _coinsPanel.StartCoinsScaleAnimation(true);
        StartCoroutine(ChangeValueGradualyCoroutine(coinsToAdd, duration, false, () =>
        {
            _coinsPanel.StopCoinsScaleAnimation();
            uiManager.UpdateMissionsPanel();
        }));
    }

    public static void OnScreenCoinTaped()
    {
        // Before generation finishes, each tap adds one coin; after it, the first tap collects
        // every remaining coin at once. Once everything is collected, further taps do nothing.
        if (instance.allowedToCollectAllCoins && !instance.collectedAllScreenCoins)
        {
            instance.OnAllScreenCoinsTapped();
        }
        else if(!instance.collectedAllScreenCoins)
        {
            instance.screenCoinsAmount -= 1;
            instance.Coins++;
            instance._coinsPanel.UpdateCoinsText(instance.Coins);
            // At zero the missions controller is told all coins are tapped; the <= also covers a
            // count that went below zero.
            if (instance.screenCoinsAmount <= 0)
            {
                instance.missionsController.OnAllCoinsTapped();
            }
        }
    }

    private void OnAllScreenCoinsTapped()
    {
        // Set first, so taps that arrive while the coins fly away cannot count them again.
        collectedAllScreenCoins = true;

        Coins += screenCoinsAmount;
        _coinsPanel.UpdateCoinsText(instance.Coins);
        // Stops generation if it is still running, then sends every child of the holder flying to
        // the coin UI.
        BreakCoinsGenerationCoroutine();

        for (int i = 0; i < coinsHolderTransform.childCount; i++)
        {
            coinsHolderTransform.GetChild(i).GetComponent<CoinUI>().MoveToCoinsUI(null);
        }

        missionsController.OnAllCoinsTapped();
    }

    IEnumerator CoinsGroupAutoPicking(Vector3 coinsGroupPosition, CarController carToChek)
    {
        // The check is chosen once, from the car's direction when the group spawns. In city mode
        // the group counts as passed when the car's coordinate on its travel axis goes beyond the
        // group's point; heading S, for example, fires once the car's z drops below the group's z.
        // Other drive modes compare only z.
        Direction currentCarDirection = CarController.instance.movingDirection;
        Func<bool> conditionsToAutoPicking = null;

        if(carToChek.CurrentDriveMode == CarController.DriveMode.City)
        {
            switch (currentCarDirection)
            {
                case Direction.N:
                    conditionsToAutoPicking = () => { return carToChek.transform.position.z > coinsGroupPosition.z; };
                    break;
                case Direction.E:
                    conditionsToAutoPicking = () => { return carToChek.transform.position.x > coinsGroupPosition.x; };
                    break;
                case Direction.S:
                    conditionsToAutoPicking = () => { return carToChek.transform.position.z < coinsGroupPosition.z; };
                    break;
                case Direction.W:
                    conditionsToAutoPicking = () => { return carToChek.transform.position.x < coinsGroupPosition.x; };
                    break;
                default:
                    break;
            }
        }
        else
        {
            conditionsToAutoPicking = () => { return carToChek.transform.position.z > coinsGroupPosition.z; };
        }

        // Waits frame by frame until the group is picked some other way or the car passes it.
        while (groupCoinsNotPicked && !conditionsToAutoPicking())
        {
            yield return null;
        }

        Debug.Log("Autopick coins group");

        OnGroupCoinPicked();

    }

    public void OnGroupCoinPicked()
    {
        // The flag makes this pay once per group, whether the car touches a coin or the coroutine
        // calls it.
        if (groupCoinsNotPicked)
        {
            if (_groupAutoPickingCoroutine != null)
            {
                StopCoroutine(_groupAutoPickingCoroutine);
            }

            _groupAutoPickingCoroutine = null;
            groupCoinsNotPicked = false;
            // Calls PickUp(true) on every group coin, then empties the list for the next group.
            // The reward is a flat 80 coins, not one per coin.
            for (int i = 0; i < groupCoinsList.Count; i++)
            {
                groupCoinsList[i].PickUp(true);
            }
            groupCoinsList.Clear();
            AddSomeCoins(80);
        } 
    }

    public void ResetCoinsAmount()
    {
        Coins = 0;
    }

    public void GenerateCoins(int coinsAmount)
    {
        coinsGenerationCoroutine = StartCoroutine(CoinsGenerationCoroutine(coinsAmount));
    }

    IEnumerator CoinsGenerationCoroutine(int coinsToGenerateAmount)
    {
        // Taps during spawning count single coins.
        allowedToCollectAllCoins = false;

        for (int i = 0; i < coinsToGenerateAmount; i++)
        {
            Vector2 randPos = new Vector2().SetX(UnityEngine.Random.Range(coinsHolderTransform.rect.xMin, coinsHolderTransform.rect.xMax)).SetY(UnityEngine.Random.Range(coinsHolderTransform.rect.yMin, coinsHolderTransform.rect.yMax));
            GameObject coin = coinsUIPool.GetPooledObject();
            // Each coin starts 30 units left of the panel icon at half size. Over 2 s it tweens to
            // a random point in the holder, bouncing on Y and growing to 1.5 scale.
            coin.transform.position = _coinsPanel.CoinsImage.transform.position.AddToX(-30f);
            coin.transform.localScale = new Vector3().Set(0.5f);
            coin.transform.DOLocalMoveX((coinsHolderTransform.rect.center + randPos).x, 2f);
            coin.transform.DOLocalMoveY((coinsHolderTransform.rect.center + randPos).y, 2f).SetEase(Ease.OutBounce);
            coin.transform.DOScale(1.5f, 2f);
            // The panel counts down the coins still to spawn: with 5 coins it shows 4, 3, 2, 1, 0,
            // then the real balance after the loop.
            _coinsPanel.UpdateCoinsText(coinsToGenerateAmount - i - 1, false);
            yield return new WaitForSeconds(0.1f);
        }

        _coinsPanel.UpdateCoinsText(CoinsManager.instance.Coins);

        allowedToCollectAllCoins = true;

        // Touch input turns on only after every coin has been placed.
        TouchController.Active = true;
    }

    public void BreakCoinsGenerationCoroutine()
    {
        // Does nothing if generation was never started.
        if (coinsGenerationCoroutine != null)
        {
            StopCoroutine(coinsGenerationCoroutine);
        }
    }

    public void UpdateCoinsOnPanel()
    {
        _coinsPanel.UpdateCoinsText(Coins);
    }

    public void ShowCoinsPanel()
    {
        _coinsPanel.Show();
    }

    public void HideCoinsPanel()
    {
        _coinsPanel.Hide();
    }
}
