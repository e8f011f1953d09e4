/*
 * Places one monster at a crossroad and sequences the encounter from the player car's z position.
 * Init picks and resets a monster. Update then waits until the car is within 62 units to start the
 * slow-motion appearance coroutine, and afterwards watches for the car passing the controller's z.
 * A pass awards the monster's coin bonus and shuts everything down, while a hit plays the
 * monster's death, whose completion returns through DisableMonster. All lane colliders stay off
 * until the monster's jump lands and calls InitMonsterColliders.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class CrossroadMonstersController : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so the last controller to wake is the one the monsters call back through.
    /// </summary>
    public static CrossroadMonstersController instance;
    
    [Header("References")]
    public Transform playerCarTransform;

    public GameObject destroyParticle;
    public CameraController cameraController;
    
    [Space(5)]
    public CrossroadMonster[] monstersList;

    [Space(5)] public GameObject leftCollider;
    public GameObject centralCollider;
    public GameObject rightCollider;


    [HideInInspector]
    public CrossroadMonster currentMonster;

    private bool trackPlayer;
    private bool waitForAnimation;

    void Awake()
    {
        instance = this;
    }

    public void Init(Vector3 position, int monsterId = -1)
    {
        transform.position = position;

        // An id of -1 or outside 0..Length-1 picks a random monster. Random.Range's int upper
        // bound is exclusive, so every index can be chosen, and monstersList must not be empty.
        if (monsterId == -1 || monstersList.Length <= monsterId || monsterId < 0)
        {
            currentMonster = monstersList[Random.Range(0, monstersList.Length)];
        }
        else
        {
            currentMonster = monstersList[monsterId];
        }

        currentMonster.gameObject.SetActive(true);
        currentMonster.Init();
        DeactivateColliders();
        trackPlayer = true;
        waitForAnimation = true;
        InitDestroyParticle();
    }

    void Update()
    {
        if (waitForAnimation)
        {
            if (playerCarTransform.position.z > transform.position.z - 62f)
            {
                waitForAnimation = false;
                StartCoroutine(MonsterAppearingCoroutine());
            }
        }
        else if (trackPlayer)
        {
            // OnMonsterHitted clears trackPlayer first, so a monster that was hit is never also
            // counted as passed.
            if (playerCarTransform.position.z > transform.position.z)
            {
                OnMonsterPassed();
            }
        }
    }

    IEnumerator MonsterAppearingCoroutine()
    {
        // Captured once, so every step adds the same fixed amount to timer. WaitForSeconds counts
        // scaled time, so as timeScale drops, the real wait per step grows.
        float frameTime = Time.deltaTime;
        bool checkForAnimationStart = true;
        
        Game.AudioHandler.PlayFearEmotion();
        
        cameraController.LookAtHighwayMonster(1);
        HighwayTraficControler.FreezeTrafic();
        float timer = 0f;
        // timeScale ramps from 1 down toward about 0.3, and music pitch follows but never goes
        // below 0.6. The appearance animation starts on the first step where timer exceeds 0.2,
        // roughly 0.2 / frameTime steps in.
        while (timer < 0.7f)
        {
            Time.timeScale = 1 - timer;
            Game.AudioHandler.SetMusicPitch(Time.timeScale > 0.6?Time.timeScale: 0.6f);
            timer += frameTime;
            if (checkForAnimationStart && timer > 0.2f)
            {
                checkForAnimationStart = false;
                RunAppearingAnimation();
            }
            yield return new WaitForSeconds(frameTime);
        }
        timer = 0f;
        // timeScale climbs back from 0.3 to 1, one step per frame.
        while (timer < 0.7f)
        {
            Time.timeScale = 0.3f + timer;
            Game.AudioHandler.SetMusicPitch(Time.timeScale > 0.6?Time.timeScale: 0.6f);
            timer += frameTime;
            yield return null;
        }
        // Restores exact normal speed, since the stepped ramp stops just short of 1.
        Time.timeScale = 1;
        Game.AudioHandler.SetMusicPitch(1);
        cameraController.StopLookingAtHighwayMonster();
        HighwayTraficControler.UnfreezeTrafic();
    }

    private void DeactivateColliders()
    {
        ActivateColliders(false,false,false);
    }

    /// <summary>
    /// The passable lane's collider stays off and the other two turn on; Left, for example, enables
    /// central and right. Any other Line value changes nothing.
    /// </summary>
    public void InitMonsterColliders(Line passableLine)
    {
        switch (passableLine)
        {
            case Line.Left:
                ActivateColliders(false, true,true);
                break;
            case Line.Central:
                ActivateColliders(true, false,true);
                break;
            case Line.Right:
                ActivateColliders(true ,true ,false);
                break;
        }
    }

    private void ActivateColliders(bool leftColl, bool centrallColl, bool rightColl)
    {
       leftCollider.SetActive(leftColl);
       centralCollider.SetActive(centrallColl);
       rightCollider.SetActive(rightColl);

    }

    void InitDestroyParticle()
    {
        // Hides the effect root but re-enables every child, so the next hit's SetActive(true)
        // shows the whole effect.
        destroyParticle.SetActive(false);
        for (int i = 0; i < destroyParticle.transform.childCount; i++)
        {
            destroyParticle.transform.GetChild(i).gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Also runnable from the Inspector context menu. The monster's death clip later completes and
    /// calls DisableMonster.
    /// </summary>
    [ContextMenu("Hit")]
    public void OnMonsterHitted()
    {
        Debug.Log("Monster hitted");
        trackPlayer = false;
        currentMonster.OnMonsterHitted();
        destroyParticle.SetActive(true);
        DeactivateColliders();
    }

    [ContextMenu("Passed")]
    void OnMonsterPassed()
    {
        Debug.Log("Monster passed");
        trackPlayer = false;
        currentMonster.OnMonsterPassed();
        // coinsBonus, 50 unless changed in the Inspector, is passed both to
        // GenerateCrossroadMonsterCoins and to AddSomeCoins.
        CoinsManager.instance.GenerateCrossroadMonsterCoins(currentMonster.coinsBonus);
        CoinsManager.instance.AddSomeCoins(currentMonster.coinsBonus);
        currentMonster.gameObject.SetActive(false);
        HighwayController.instance.OnCrossroadMonsterPassed();
        DeactivateColliders();
        gameObject.SetActive(false);
    }

    /// <summary>
    /// The same teardown as a pass but without coins; each monster calls this when a clip
    /// containing Death completes.
    /// </summary>
    public void DisableMonster()
    {
        DeactivateColliders();
        currentMonster.gameObject.SetActive(false);
        HighwayController.instance.OnCrossroadMonsterPassed();
        gameObject.SetActive(false);
    }

    void RunAppearingAnimation()
    {
        // The callback runs when the monster's horizontal jump move ends and shakes the camera at
        // strength 1.5.
        currentMonster.RunAppearAnimation(() => { cameraController.ShakeCamera(1.5f); });
    }
    
    public enum Monster
    {
        Cookie,
        Godzilla,
        Robot
    }
}
