/*
 * Runs one fire-rescue mission for the fire truck. It picks a burning house at least 100 units
 * from the car, parks the car beside it and turns the crane toward it. Each window tap then slides
 * the car level with that window and sends the crane there. Once all animals are saved, touch
 * handlers let the player drag a clamped hose while a water fraction drains. Putting out every
 * fire leads to the success cutscene and running dry leads to failure. Both endings hide the hose,
 * return pooled characters, reset the house and report to MissionsController, and missionFinished
 * lets only the first ending run.
 */
using DG.Tweening;
using EasyTouchBundle;
using Game;
using OBTAVEL;
using OBTAVEL.Audio;
using Spine;
using Spine.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Extensions;

/// <summary>
/// Other scripts reach this component through the static instance. Awake assigns it, so the last
/// one to wake wins.
/// </summary>
public class FireMissionController : MonoBehaviour
{
    [HideInInspector]
    public Pool fireParticlePool;
    [HideInInspector]
    public Pool fireMissionCharacterPool;

    public static FireMissionController instance;
    /// <summary>
    /// Used as a rotating queue: InitHouseWithFire takes the front house and appends it to the
    /// back, so houses come up in turn.
    /// </summary>
    public List<HouseWithFire> housesWithFire;

    [Header("References")]
    public CameraController cameraController;
    public CarController carController;
    public FireCarCrane fireCarCrane;
    public FireHose hose;
    public FloatingText floatingText;
    public GameObject starsParticleObject;
    public SkeletonAnimation hippoSkeletonAnimation;

    /// <summary>
    /// Depth from the camera used for ScreenToWorldPoint when computing hose bounds and touch
    /// points, and the forward distance when placing the hose.
    /// </summary>
    public float hoseOffset = 10f;
    /// <summary>
    /// Seconds of held hose budgeted per fire. For example, 7 seconds and 3 fires give
    /// waterSpentForSecond = 1/21, so a full tank lasts 21 seconds of touching.
    /// </summary>
    public float maxTimeForWindowExt = 7f;
    string[] phrases = new string[] { "great", "wow", "well done", "good", "excellent" };

    private Vector3 hosePositionOffset;

    private HouseWithFire currentHouseWithFire;
    /// <summary>
    /// Once set, OnTouchDown still drains water but skips the panel update, the low-water warning
    /// and the empty check, so a finished fight cannot fail.
    /// </summary>
    private bool _areAllFireExtinguished;
    private bool houseOnRightSide;
    public bool HouseOnRightSide
    {
        get
        {
            return houseOnRightSide;
        }
    }
    public HouseWithFire CurrentHouseWithFire
    {
        get
        {
            return currentHouseWithFire;
        }
    }
    /// <summary>
    /// Shared guard for OnWaterEnd and StartFinalCutscene, so only whichever ending comes first
    /// tears the mission down.
    /// </summary>
    private bool missionFinished;
    private bool showedWarnig;
    private PlayingSound fireSound;
    /// <summary>
    /// World-space clamp box for the hose, filled in StartFireExtinguishing and read by
    /// OnTouchDown.
    /// </summary>
    private float maxHoseOriginY;
    private float maxHoseOriginX;
    private float minHoseOriginY;
    private float minHoseOriginX;
    /// <summary>
    /// Fraction of water left: 1 at mission start, and the mission fails once it drops below 0.
    /// </summary>
    private float waterLeft;
    /// <summary>
    /// Overwritten in InitHouseWithFire, so any Inspector value is replaced per mission.
    /// </summary>
    public float waterSpentForSecond;

    private int starsEarned;

    /// <summary>
    /// Returns the side's path points plus one extra end point. That point is the last one moved up
    /// to 1 unit along the car's forward and up to 1.5 units toward the house's side. A new random
    /// point is drawn on every read.
    /// </summary>
    public Vector3[] CharactersSavePathFull
    {
        get
        {
            if (houseOnRightSide)
            {
                List<Vector3> positions = new List<Vector3>();
                positions = charactersSavePathRightTransforms.Select(t => t.position).ToList();
                positions.Add(positions[charactersSavePathRightTransforms.Length - 1] + carController.transformRef.forward * UnityEngine.Random.Range(-1f, 1f) + carController.transformRef.right * UnityEngine.Random.Range(0f, 1.5f));
                return positions.ToArray();
            }
            else
            {
                List<Vector3> positions = new List<Vector3>();
                positions = charactersSavePathLeftTransforms.Select(t => t.position).ToList();
                positions.Add(positions[charactersSavePathLeftTransforms.Length - 1] + carController.transformRef.forward * UnityEngine.Random.Range(-1f, 1f) + carController.transformRef.right * UnityEngine.Random.Range(-1.5f, 0f));
                return positions.ToArray();
            }
        }
    }
    /// <summary>
    /// Takes the first two points of the left-side path whichever side the house is on.
    /// </summary>
    public Vector3[] CharacterLadderPath
    {
        get
        {
            return new Vector3[] { charactersSavePathLeftTransforms[0].position, charactersSavePathLeftTransforms[1].position };
        }
    }
    /// <summary>
    /// Same as CharactersSavePathFull but without the first two points. The side array therefore
    /// needs at least three transforms, or reading the last point goes out of range.
    /// </summary>
    public Vector3[] CharacterOnCarPath
    {
        get
        {
            if (houseOnRightSide)
            {
                List<Vector3> positions = new List<Vector3>();
                positions = charactersSavePathRightTransforms.Select(t => t.position).ToList();
                positions.RemoveRange(0, 2);
                positions.Add(positions[positions.Count - 1] + carController.transformRef.forward * UnityEngine.Random.Range(-1f, 1f) + carController.transformRef.right * UnityEngine.Random.Range(0f, 1.5f));
                return positions.ToArray();
            }
            else
            {
                List<Vector3> positions = new List<Vector3>();
                positions = charactersSavePathLeftTransforms.Select(t => t.position).ToList();
                positions.RemoveRange(0, 2);
                positions.Add(positions[positions.Count - 1] + carController.transformRef.forward * UnityEngine.Random.Range(-1f, 1f) + carController.transformRef.right * UnityEngine.Random.Range(-1.5f, 0f));
                return positions.ToArray();
            }
        }
    }
    /// <summary>
    /// Invoked only after a null check, so leaving them unassigned is allowed.
    /// </summary>
    public Action OnAllAnimalsSaved;
    public Action OnMissionSuccesful;
    public Action OnMissionFailed;

    [SerializeField]
    private Transform[] charactersSavePathRightTransforms, charactersSavePathLeftTransforms, hippoPathTransforms, charactersSpotsTransforms;

    /// <summary>
    /// Captured from nextDirection when the fire fight starts. It decides whether window alignment
    /// moves the car along Z (N/S) or X (E/W).
    /// </summary>
    private Direction carFacingDirection; 
    
    void Awake()
    {
        instance = this;
    }
    
    void Start ()
    {
        fireParticlePool = PoolManager.GetPoolByName("FireParticle");
        fireMissionCharacterPool = PoolManager.GetPoolByName("FireMissionCharacter");
        // The hose stays hidden until every animal has been rescued.
        hose.IsEnabled = false;

    }

    /// <summary>
    /// Fire progress is passed straight through as the looping fire sound's volume. It is
    /// subscribed per house in InitHouseWithFire and removed in OnAllFiresExtinguished.
    /// </summary>
    void SetFireSoundToProgress(float progress)
    {
        fireSound.Volume(progress);
    }

    public void InitHouseWithFire()
    {
        // Rotates the first house to the back and makes it current before the distance check.
        currentHouseWithFire = housesWithFire[0];
        housesWithFire.RemoveAt(0);
        housesWithFire.Add(currentHouseWithFire);
        
        Debug.Log("dist to house with fire: " + Vector3.Distance(currentHouseWithFire.transform.position, carController.transformRef.position));

        var counter = 0;
        // Keeps rotating until the current house is at least 100 units away. The counter stops
        // after one full pass: with houses A, B, C all within 100, it cycles B, C, A and ends on
        // A.
        while (Vector3.Distance(currentHouseWithFire.transform.position, carController.transformRef.position) < 100f)
        {
            if (counter >= housesWithFire.Count) break;
            currentHouseWithFire = housesWithFire[0];
            housesWithFire.RemoveAt(0);
            housesWithFire.Add(currentHouseWithFire);
            counter++;

            Debug.Log("dist to house with fire: " + Vector3.Distance(currentHouseWithFire.transform.position, carController.transformRef.position));
        }
        currentHouseWithFire.Init();
        currentHouseWithFire.OnFireProgressChanged += SetFireSoundToProgress;
        waterLeft = 1f;
        starsEarned = 0;
        showedWarnig = false;
        missionFinished = false;

        // Example: maxTimeForWindowExt 7 and FiresAmount 4 give 1/28, so a full tank lasts 28
        // seconds of hose use.
        waterSpentForSecond = 1f / (maxTimeForWindowExt * currentHouseWithFire.FiresAmount);
    }
    public void AddFireHouse(HouseWithFire houseWithFire)
    {
        housesWithFire.Add(houseWithFire);
        // Reorders the queue through the Shuffle extension, so rotation order changes after each
        // addition.
        housesWithFire.Shuffle();
    }
    public void StartFireExtinguishing()
    {
        cameraController.InitializeFireFightCamera(CurrentHouseWithFire);
        currentHouseWithFire.DisableSmoke();
        UIManager.instance.HideSpeedometer();
        ManagerGoogle.HideSmallBanner();

        // Projects 90%/90% and 10%/20% of the screen at hoseOffset depth. On 1920×1080 these are
        // pixels (1728, 972) and (192, 216), the top-right and bottom-left corners of the hose
        // box.
        Vector3 hoseBoundPosition = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width * 0.9f, Screen.height * 0.9f,hoseOffset));
        maxHoseOriginY = hoseBoundPosition.y;
        maxHoseOriginX = hoseBoundPosition.x;

        hoseBoundPosition = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width * 0.1f, Screen.height * 0.2f, hoseOffset));
        minHoseOriginY = hoseBoundPosition.y;
        minHoseOriginX = hoseBoundPosition.x;

        // With the camera past the house on Z or X, the screen's right edge can project to the
        // smaller world X. The swap keeps minHoseOriginX the lower bound that Mathf.Clamp in
        // OnTouchDown is given.
        if (cameraController.transform.position.z> currentHouseWithFire.transform.position.z)
        {
            var t = maxHoseOriginX;
            maxHoseOriginX = minHoseOriginX;
            minHoseOriginX = t;
        }
        else if (cameraController.transform.position.x > currentHouseWithFire.transform.position.x)
        {
            var t = maxHoseOriginX;
            maxHoseOriginX = minHoseOriginX;
            minHoseOriginX = t;
        }

        carFacingDirection = carController.nextDirection;
        if (carFacingDirection == Direction.N || carFacingDirection == Direction.S)
        {
            // Slides the car over 1 second onto the house's carPosition, keeping the car's own
            // height.
            carController.transformRef.DOMove(currentHouseWithFire.carPosition.position.SetY(carController.transformRef.position.y), 1f);
            // Decides the house side from where the car sits and which way it moves. Heading N
            // with the car's X greater than the house's X puts the house on the left, so the crane
            // turns -90.
            if ((carController.transformRef.position.x > currentHouseWithFire.transform.position.x && carController.movingDirection == Direction.N) || (carController.transformRef.position.x < currentHouseWithFire.transform.position.x && carController.movingDirection == Direction.S))
            {
                houseOnRightSide = false;
                fireCarCrane.RotateCraneBase(new Vector3(0f, -90f));
            }
            else
            {
                houseOnRightSide = true;
                fireCarCrane.RotateCraneBase(new Vector3(0f, 90f));
            }

        }
        else
        {
            carController.transformRef.DOMove(currentHouseWithFire.carPosition.position.SetY(carController.transformRef.position.y), 1f);

            // Same rule on the Z axis for E/W travel: heading W with the car's Z greater than the
            // house's Z puts the house on the left.
            if ((carController.transformRef.position.z > currentHouseWithFire.transform.position.z && carController.movingDirection == Direction.W)
                || (carController.transformRef.position.z < currentHouseWithFire.transform.position.z && carController.movingDirection == Direction.E))            {
                houseOnRightSide = false;
                fireCarCrane.RotateCraneBase(new Vector3(0f, -90f));
            }
            else
            {
                houseOnRightSide = true;
                fireCarCrane.RotateCraneBase(new Vector3(0f, 90f));
            }
        }

        // Opens the window-tap phase and turns off normal driving input until the success cutscene
        // ends.
        waitingForTap = true;
        TouchController.Active = false;
        Game.AudioHandler.StartScreaming();
        Game.AudioHandler.StopFireCarSiren();
        Game.AudioHandler.PlayCarBreakSound();
        // Kept so SetFireSoundToProgress can change this loop's volume.
        fireSound = AudioController.Play("fire_burning").Group(StreamGroup.FX).Loop(true).Start();
    }
    /// <summary>
    /// True while a window tap is expected. A tap clears it, each saved animal sets it again, and
    /// the all-saved handler clears it for the hose phase.
    /// </summary>
    public bool waitingForTap;
    /// <summary>
    /// Moves the car along its travel axis by the gap between the window and the crane. For
    /// example, window Z 12.3 and crane Z 10 slide the car +2.3 over 0.5 seconds. The move sound
    /// plays only when the gap exceeds 0.1.
    /// </summary>
    public void OnAnimalWindowTapped(FireWindow window)
    {
        waitingForTap = false;

        if (carFacingDirection == Direction.N || carFacingDirection == Direction.S)
        {
            float dif = window.transform.position.z - fireCarCrane.transform.position.z;
            if (Mathf.Abs(dif) > 0.1f)
            {
                Game.AudioHandler.PlayFireCarSideMovingSound();
            }

            carController.transformRef.DOMoveZ(carController.transformRef.position.z + dif, 0.5f);
        }
        else
        {
            float dif = window.transform.position.x - fireCarCrane.transform.position.x;
            if (Mathf.Abs(dif) > 0.1f)
            {
                Game.AudioHandler.PlayFireCarSideMovingSound();
            }

            carController.transformRef.DOMoveX(carController.transformRef.position.x + dif, 0.5f);
        }

        // Waits the same 0.5 seconds as the slide so the crane moves from its aligned spot. The
        // true argument makes the wait ignore timeScale.
        DOVirtual.DelayedCall(0.5f, () =>
        {
            fireCarCrane.MoveToWindow(window);
        }, true);
    }
    public void OnAnimalSaved()
    {
        currentHouseWithFire.OnAnimalSaved();
        waitingForTap = true;
    }
    /// <summary>
    /// Switches from the rescue phase to the hose phase. It resets the crane, shows the hose and
    /// subscribes the touch handlers.
    /// </summary>
    public void OnAllAnimalsSavedHandler()
    {
        _areAllFireExtinguished = false;
        waitingForTap = false;
        fireCarCrane.ResetCraneBase();
        // Places the hose 2 units below the house's camera point and hoseOffset ahead along the
        // camera's forward. The hose is then turned to face the house with pitch and roll zeroed
        // so it only yaws.
        hose.transform.position = currentHouseWithFire.cameraPosition.position.AddToY(-2f) + cameraController.transform.forward * hoseOffset;
        hose.transform.LookAt(currentHouseWithFire.transform);
        hose.transform.eulerAngles = hose.transform.eulerAngles.SetX(0f).SetZ(0f);
        hose.IsEnabled = true;
        EnableEasyTouch();

        // Rescuing every animal is worth the first star.
        starsEarned = 1;

        Game.AudioHandler.StopScreaming();
        StartCoroutine(Waiter(1f, () =>
        {
            Game.AudioHandler.PlayFireCarSideMovingSound();
            // After 1 second the car moves back to carPosition, undoing the sideways slides made
            // for each window.
            carController.transformRef.DOMove(currentHouseWithFire.carPosition.position.SetY(carController.transformRef.position.y), 1f);
        }));


        if(OnAllAnimalsSaved!=null)
        {
            OnAllAnimalsSaved();
        }
    }
    /// <summary>
    /// Shows the stars effect and a random phrase at the window's screen position.
    /// </summary>
    public void OnFireExtinguished(Vector3 windowPosition)
    {
        starsParticleObject.transform.position = windowPosition;
        starsParticleObject.SetActive(true);
        floatingText.SetPosition(Camera.main.WorldToScreenPoint(windowPosition));
        floatingText.Show(phrases[UnityEngine.Random.Range(0, phrases.Length)], 100f, 1f);

        // Only raises 1 to 2, so the second star comes from the first fire put out after the
        // rescue and later fires add nothing.
        if (starsEarned == 1) starsEarned++;
    }
    public void OnAnimalWashed(Vector3 animalPosition)
    {
        starsParticleObject.transform.position = animalPosition;
        starsParticleObject.SetActive(true);
        floatingText.SetPosition(Camera.main.WorldToScreenPoint(animalPosition));
        floatingText.Show("washed!", 100f, 1f);
    }
    public void OnAllFiresExtinguished()
    {
        // Setting this first stops OnTouchDown's empty-water check, so the 1-second wait below
        // cannot turn into a failure.
        _areAllFireExtinguished = true;
        Game.AudioHandler.StopFireSound();
        currentHouseWithFire.OnFireProgressChanged -= SetFireSoundToProgress;
        StartCoroutine(Waiter(1f, () =>
        {
            // The third star in the normal flow (1 for the rescue, 1 for the first fire, 1 here).
            starsEarned++;
            StartFinalCutscene();
        }));
    }
    public void OnWaterEnd()
    {
        if (missionFinished)
            return;

        // Listeners are told before teardown starts.
        if (OnMissionFailed != null)
            OnMissionFailed();

        DisableEasyTouch();
        missionFinished = true;
        Game.AudioHandler.StopHoseSound();
        UIManager.instance.HideWaterGatheringPanel();
        hose.StopParticles();
        // FailMission runs only after the hose has slid off screen.
        HideHose(FailMission);
    }
    private void FailMission()
    {
        hose.IsEnabled = false;
        // Drops the near clip to 12, then sets it to 15 after 0.5 seconds, as in the success
        // ending.
        cameraController.cameraRef.nearClipPlane = 12f;
        StartCoroutine(Waiter(0.5f, () =>
        {
            cameraController.cameraRef.nearClipPlane = 15f;
        })
        );
        cameraController.CameraMode = CameraMode.City;
        fireMissionCharacterPool.ReturnToPoolEverything();

        // Reverts the house and reports failure to MissionsController. Unlike the success path,
        // this does not set TouchController.Active.
        currentHouseWithFire.ResetHouse();
        hippoSkeletonAnimation.gameObject.SetActive(false);
        MissionsController.instance.OnFireMissionFinished(false);
        UIManager.instance.ShowSpeedometer();
        UIManager.instance.ShowCoinsPanel();
        ManagerGoogle.ShowSmallBanner();
    }
    // debug
    [ContextMenu("start cutscene")]
    void StartFinalCutscene()
    {
        // Blocks a second run, including one started from the context menu.
        if (missionFinished)
            return;

        DisableEasyTouch();
        missionFinished = true;
        Game.AudioHandler.StopHoseSound();
        UIManager.instance.HideWaterGatheringPanel();

        if (OnMissionSuccesful != null)
            OnMissionSuccesful();

        hose.StopParticles();
        // The hippo and cutscene start only after the hose has slid off screen.
        HideHose(() =>
        {
            hose.IsEnabled = false;
            hippoSkeletonAnimation.gameObject.SetActive(true);
            StartCoroutine(FinalCutsceneCoroutine());
        });
    }
    /// <summary>
    /// Timeline: the camera moves for 1.7 s. At 1 s the hippo walks its path for 4 s. At 4 s four
    /// characters walk in, and at 7.2 s everyone walks off. At 9.5 s the mission is torn down and
    /// success is reported.
    /// </summary>
    IEnumerator FinalCutsceneCoroutine()
    {
        cameraController.CameraMode = CameraMode.FireFight;
        // Puts the camera 7 units up and 20 units sideways on the side away from the house,
        // looking back across the car with 10 degrees of pitch.
        Vector3 targetPosition = (carController.transformRef.position.AddToY(7f)) + carController.transformRef.right * 20f * (houseOnRightSide ? -1 : 1)+ carController.transformRef.forward*0.4f;
        cameraController.transform.DOMove(targetPosition, 1.7f);
        cameraController.transform.DORotate(CarController.GetRotationForDirection(houseOnRightSide? CarController.GetRightDirection(carController.movingDirection) : CarController.GetLeftDirection(carController.movingDirection)).SetX(10f), 1.7f);
        cameraController.cameraRef.nearClipPlane = 13.5f;
        yield return new WaitForSeconds(1f);

        AudioController.Play("fire_end_persons_happines").Start();
        Vector3[] positions = hippoPathTransforms.Select(t => t.position).ToArray();
        if (houseOnRightSide)
        {
            // The hippo path is authored for a left-side house, so reversing it makes the hippo
            // walk the same route from the other end.
            positions = positions.Reverse().ToArray();
        }
        hippoSkeletonAnimation.Initialize(false);
        hippoSkeletonAnimation.state.SetAnimation(0, "walk_2_main", loop: true);
        // Starts facing the other way, then after 0.7 seconds flips to its final facing.
        hippoSkeletonAnimation.skeleton.flipX = !GetCutsceneHippoFlipState();
        hippoSkeletonAnimation.gameObject.transform.position = positions[0];
        hippoSkeletonAnimation.gameObject.transform.eulerAngles = CharactersController.instance.GetRotationForDirection(CarController.GetLeftDirection(carController.movingDirection));
        hippoSkeletonAnimation.transform.DOPath(positions, 4f, PathType.Linear);
        DOVirtual.DelayedCall(0.7f, () =>
        {
            hippoSkeletonAnimation.skeleton.flipX = GetCutsceneHippoFlipState();
        }, true);
        yield return new WaitForSeconds(3f);
        // Sets the sign of each spot's local X: positive for a left-side house and negative for a
        // right-side one. Using Abs means repeated runs give the same result.
        charactersSpotsTransforms[0].localPosition = charactersSpotsTransforms[0].localPosition.SetX(Mathf.Abs(charactersSpotsTransforms[0].localPosition.x) * (houseOnRightSide ? -1 : 1));
        charactersSpotsTransforms[1].localPosition = charactersSpotsTransforms[1].localPosition.SetX(Mathf.Abs(charactersSpotsTransforms[1].localPosition.x) * (houseOnRightSide ? -1 : 1));
        charactersSpotsTransforms[2].localPosition = charactersSpotsTransforms[2].localPosition.SetX(Mathf.Abs(charactersSpotsTransforms[2].localPosition.x) * (houseOnRightSide ? -1 : 1));
        charactersSpotsTransforms[3].localPosition = charactersSpotsTransforms[3].localPosition.SetX(Mathf.Abs(charactersSpotsTransforms[3].localPosition.x) * (houseOnRightSide ? -1 : 1));

        // The first two characters spawn 4 to 6 units ahead of their spots and the last two 4 to 7
        // units behind, so they walk in from both ends of the car.
        FireMissionCharacter fmc = fireMissionCharacterPool.GetPooledObject(charactersSpotsTransforms[0].position + carController.transformRef.forward * UnityEngine.Random.Range(4f, 5f),spawnAround: true).GetComponent<FireMissionCharacter>();
        FireMissionCharacter fmc2 = fireMissionCharacterPool.GetPooledObject(charactersSpotsTransforms[1].position + carController.transformRef.forward * UnityEngine.Random.Range(4f, 6f), spawnAround: true).GetComponent<FireMissionCharacter>();
        FireMissionCharacter fmc3 = fireMissionCharacterPool.GetPooledObject(charactersSpotsTransforms[2].position - carController.transformRef.forward * UnityEngine.Random.Range(4f, 7f), spawnAround: true).GetComponent<FireMissionCharacter>();
        FireMissionCharacter fmc4 = fireMissionCharacterPool.GetPooledObject(charactersSpotsTransforms[3].position - carController.transformRef.forward * UnityEngine.Random.Range(4f, 5f), spawnAround: true).GetComponent<FireMissionCharacter>();
        fmc.WalkToPoint(charactersSpotsTransforms[0].position, GetCutsceneHippoFlipState());
        fmc2.WalkToPoint(charactersSpotsTransforms[1].position, GetCutsceneHippoFlipState());
        fmc3.WalkToPoint(charactersSpotsTransforms[2].position, !GetCutsceneHippoFlipState());
        fmc4.WalkToPoint(charactersSpotsTransforms[3].position, !GetCutsceneHippoFlipState());
        hippoSkeletonAnimation.state.SetAnimation(0, "Idle", loop: true);
        yield return new WaitForSeconds(0.2f);
        yield return new WaitForSeconds(3f);

        // Each character walks 4 units back the way it came, facing the opposite way to its walk
        // in.
        fmc.WalkToPoint(charactersSpotsTransforms[0].position + carController.transformRef.forward * 4f, !GetCutsceneHippoFlipState());
        fmc2.WalkToPoint(charactersSpotsTransforms[1].position + carController.transformRef.forward * 4f, !GetCutsceneHippoFlipState());
        fmc3.WalkToPoint(charactersSpotsTransforms[2].position - carController.transformRef.forward * 4f, GetCutsceneHippoFlipState());
        fmc4.WalkToPoint(charactersSpotsTransforms[3].position - carController.transformRef.forward * 4f, GetCutsceneHippoFlipState());
        hippoSkeletonAnimation.state.SetAnimation(0, "walk_2_main", loop: true);
        hippoSkeletonAnimation.transform.DOMove(hippoSkeletonAnimation.transform.position + carController.transformRef.forward * 5f, 2f);
        hippoSkeletonAnimation.skeleton.flipX = !GetCutsceneHippoFlipState();
        yield return new WaitForSeconds(2.3f);
        hippoSkeletonAnimation.gameObject.SetActive(false);
        cameraController.cameraRef.nearClipPlane = 12f;
        StartCoroutine(Waiter(0.5f, () =>
        {
            cameraController.cameraRef.nearClipPlane = 15f;
        })
        );
        // Same teardown as FailMission, but it reports success and turns driving input back on.
        cameraController.CameraMode = CameraMode.City;
        fireMissionCharacterPool.ReturnToPoolEverything();

        currentHouseWithFire.ResetHouse();
        MissionsController.instance.OnFireMissionFinished(true);
        TouchController.Active = true;
        AudioController.StopSound("fire_end_persons_happines");
        UIManager.instance.ShowSpeedometer();
        UIManager.instance.ShowCoinsPanel();
    }

    /// <summary>
    /// True only when the car moves east; every cutscene facing is derived from this.
    /// </summary>
    bool GetCutsceneHippoFlipState()
    {
        if (carController.movingDirection == Direction.E)
        {
            return true;
        }
        else
        {

            return false;
        }
    }
    private void OnTouchStart(Gesture gesture)
    {
        // The hose sits 3 units above the finger so the finger does not cover the nozzle.
        hosePositionOffset = Vector3.zero.SetY(3f);
        // Arms OnTouchDown; OnTouchUp and running out of water disarm it.
        hose.IsActive = true;
    }


    /// <summary>
    /// Runs each frame a touch is held. The hose follows the finger at hoseOffset depth plus the
    /// lift, with X and Y clamped to the screen box and Z left free.
    /// </summary>
    private void OnTouchDown(Gesture gesture)
    {
        if (hose.IsActive)
        {
            Vector3 touchPosition = gesture.GetTouchToWorldPoint(hoseOffset) + hosePositionOffset;
            hose.transform.position = new Vector3(Mathf.Clamp(touchPosition.x, minHoseOriginX, maxHoseOriginX), Mathf.Clamp(touchPosition.y, minHoseOriginY, maxHoseOriginY), touchPosition.z);
            // Drains by frame time, so water use depends only on how long the hose is held.
            waterLeft -= Time.deltaTime * waterSpentForSecond;
            if (_areAllFireExtinguished) return;
            UIManager.instance.UpdateWaterGatheringPanel(waterLeft);

            // The low-water warning shows once per mission, the first time the level drops below
            // 20%.
            if (waterLeft < 0.2f && !showedWarnig)
            {
                showedWarnig = true;
                UIManager.instance.ShowLowWaterLevelWarning();
            }

            // With 1/21 per second, this triggers after about 21 seconds of total touch time.
            if (waterLeft < 0)
            {
                hose.IsActive = false;
                hose.RunOutOfWaterAnimation();
                Game.AudioHandler.StopFireSound();
                OnWaterEnd();
            }
        }

    }
    [ContextMenu("ShowHose")]
    public void ShowHose()
    {
        hose.transform.LookAt(currentHouseWithFire.transform);
        // Uses the same placement as OnAllAnimalsSavedHandler: 2 units below the camera point,
        // then hoseOffset ahead.
        hose.transform.position = currentHouseWithFire.cameraPosition.position.AddToY(-2f) + cameraController.transform.forward * hoseOffset;
        hose.transform.LookAt(currentHouseWithFire.transform);
        hose.transform.eulerAngles = hose.transform.eulerAngles.SetX(0f).SetZ(0f);
        hose.IsEnabled = true;
    }
    [ContextMenu("HideHose")]
    void HideHose(Action onHoseHidden = null)
    {
        // The target keeps the hose's screen X and depth but moves to the bottom edge of the
        // screen (Y 0), so the hose slides straight down out of view.
        Vector3 screenPosition = Camera.main.WorldToScreenPoint(hose.transform.position);
        Vector3 positionToSet = Camera.main.ScreenToWorldPoint(new Vector3(screenPosition.x, 0, screenPosition.z));
        StartCoroutine(MoveHoseCoroutine(positionToSet,1f,onHoseHidden));
    }
    IEnumerator MoveHoseCoroutine(Vector3 positionToSet, float duration, Action onMovingEnd = null)
    {
        if (duration > 0f)
        {
            // Speed is distance divided by duration, so the move ends in about duration seconds.
            // For example, 6 units over 1 second moves 6 units per second. MoveTowards lands
            // exactly on the target, which ends the != loop.
            float multiplier = (1f / duration) * Vector3.Distance(hose.transform.position, positionToSet);
            while (hose.transform.position != positionToSet)
            {
                hose.transform.position = Vector3.MoveTowards(hose.transform.position, positionToSet, Time.deltaTime * multiplier);
                yield return null;
            }
        }
        else
        {
            // A zero or negative duration snaps the hose into place in the same frame.
            hose.transform.position = positionToSet;
        }

        if (onMovingEnd != null)
            onMovingEnd();
    }
    private void OnTouchUp(Gesture gesture)
    {
        hose.IsActive = false;
    }
    /// <summary>
    /// Subscribed when the hose phase starts and removed when a mission ends, on disable and on
    /// destroy. Removing a handler that was never added has no effect.
    /// </summary>
    private void EnableEasyTouch()
    {
        EasyTouch.On_TouchStart += this.OnTouchStart;
        EasyTouch.On_TouchDown += this.OnTouchDown;
        EasyTouch.On_TouchUp += this.OnTouchUp;
    }
    private void DisableEasyTouch()
    {
        EasyTouch.On_TouchStart -= this.OnTouchStart;
        EasyTouch.On_TouchDown -= this.OnTouchDown;
        EasyTouch.On_TouchUp -= this.OnTouchUp;
    }

    void OnDisable()
    {
        DisableEasyTouch();
    }
    void OnDestroy()
    {
        DisableEasyTouch();
    }
    /// <summary>
    /// WaitForSeconds uses scaled time, unlike the DelayedCall uses above that pass true to ignore
    /// timeScale.
    /// </summary>
    IEnumerator Waiter(float timeToWait, Action OnWaitEnd)
    {
        yield return new WaitForSeconds(timeToWait);
        if (OnWaitEnd != null)
            OnWaitEnd();
    }
}
