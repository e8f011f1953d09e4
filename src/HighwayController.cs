/*
 * Runs the highway: three Looper road parts are chained along z, and each time one raises
 * OnLooperExit the rearmost part is moved in front of the frontmost, so the road keeps going.
 * Entering plays a scripted drive from roadObjectsMap[1, 1] to the highway start point, then
 * switches the car, camera, traffic and audio to highway mode. DelayedLeavingOfHighway arms a
 * random leave timer and may launch a UFO or a crossroad monster. While either one runs, leaving
 * is deferred through funElementIsActive and runLeaveHighway until its end callback. LeaveHighway
 * stops looping, rebuilds the three parts around the exit point and shifts the player and traffic
 * by the same z offset. An exit trigger then runs the drive back to roadObjectsMap[1, 36].
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

public class HighwayController : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; HighwayCenter and the trigger scripts reach this controller through it.
    /// </summary>
    public static HighwayController instance;

    /// <summary>
    /// Z length of one road part: the spacing in the parking layout, the jump back in
    /// GetPlayerNewZPosition, and the base of the passenger and monster distance limits.
    /// </summary>
    public static float HIGHWAY_LENGTH = 322.3f;

    /// <summary>
    /// ufoAppearChance is compared with a uniform draw in [0, 1] in TryLaunchUFO, so 0.3 lets
    /// roughly three tries in ten pass.
    /// </summary>
    [Header("Settings")]
    [Range(0, 1)]
    public float ufoAppearChance;

    /// <summary>
    /// Compared the same way in TryLaunchMonster.
    /// </summary>
    [Range(0, 1)]
    public float monsterAppearChance;

    [Header("References")]
    public GameObject fitrsHighwayObject;

    public GameObject secondHighwayObject;

    public GameObject thirdHighwayObject;

    [Space(5)] 
    public Looper firstHighwayLooper;

    public Looper secondHighwayLooper;

    public Looper thirdHighwayLooper;

    /// <summary>
    /// Both exit triggers are switched off once leaving starts, and only
    /// ResetHighwayDefaultSettings switches them back on.
    /// </summary>
    public GameObject highwayExitTrigger0;

    public GameObject highwayExitTrigger1;

    [Space(5)] 
    public Transform highwayEnterPositionTransform;

    public Transform highwayExitPositionTransform;

    public Transform highwayPlayerStartPositionTransform;

    public Transform highwayPlayerFinishPositionTransform;

    [Space(5)] 
    public Transform playerCarTransform;

    public Transform playerCarModelTransform;

    public RuntimeAnimatorController cityCarAnimatorController;

    public RuntimeAnimatorController highwayCarAnimatorController;

    public AnimationClip carEnterHighwayAnimation;

    public AnimationClip carExitHighwayAnimation;

    [Space(5)] 
    public CameraController cameraController;

    public CameraTarget cameraTarget;

    public UFO ufoReference;

    public CrossroadMonstersController crossroadMonster;

    public UIManager uiManager;

    /// <summary>
    /// Candidate spots for PlacePassenger and PlacePassengerFinish; at least one must lie 0.75 *
    /// HIGHWAY_LENGTH from the car on z for their draw loop to end.
    /// </summary>
    public PassengerSeatZone[] passengerSeatZones;

    /// <summary>
    /// At least one spot must lie 0.4 * HIGHWAY_LENGTH ahead of the car for the draw loop in
    /// LaunchCrossroadMonster to end.
    /// </summary>
    public Transform[] crossroadMonsterPositions;



    private bool waitingForHighwayEnterAnimationFinish;

    /// <summary>
    /// True from LaunchUFO or LaunchCrossroadMonster until the matching end callback; while it is
    /// true, the leave timer only sets runLeaveHighway.
    /// </summary>
    private bool funElementIsActive;

    /// <summary>
    /// Set when the leave timer fires during a fun element; OnUFODisappeared and
    /// OnCrossroadMonsterPassed then call LeaveHighway, which clears it.
    /// </summary>
    private bool runLeaveHighway;

    /// <summary>
    /// Mean seconds on the highway; the real delay is drawn between 70% and 130% of it, which is 14
    /// to 26 s for the default 20.
    /// </summary>
    public float averageHighwayStayTime = 20;

    /// <summary>
    /// Read by GetClosestPoliceRaidPoint, which picks among these by z.
    /// </summary>
    [Header("PoliceRaidPoints")]
    [SerializeField] private List<Transform> _policeRaidPoints = new List<Transform>();
    
    /// <summary>
    /// X of the player start point; instance must already be set, so read this only after Awake.
    /// </summary>
    public static float HighwayCenter
    {
        get => instance.highwayPlayerStartPositionTransform.position.x;
    }
    
    /// <summary>
    /// Keeps the points whose z is ahead of the given position, sorts them by z and returns the
    /// second nearest, passing over the nearest one. With two or fewer forward points it logs an
    /// error and returns null, so callers must handle null.
    /// </summary>
    public Transform GetClosestPoliceRaidPoint(Vector3 currentCarPosition)
    {
        var forwardRaid = _policeRaidPoints.Where(point => point.transform.position.z > currentCarPosition.z).ToList();

        if (forwardRaid.Count > 2)
        {
            forwardRaid = forwardRaid.OrderBy(p => p.position.z).ToList();
            return forwardRaid[1];
        }

        Debug.LogError("There is no avaliable raid points");
        return null;
    }
    
    /// <summary>
    /// Holds the first, second and third looper in that order; filled by InitHighway and scanned by
    /// z in UpdateHighwayLoop.
    /// </summary>
    List<Looper> _highwayParts;
    
    private void Awake()
    {
        // The order matters: instance first, then the looper list and event hooks, then the
        // parking layout and reactivation.
        instance = this;
        InitHighway();
        ResetHighwayDefaultSettings();
    }

    public void ResetHighwayDefaultSettings()
    {
        SetIdleObjPositions();
        firstHighwayLooper.active = secondHighwayLooper.active = thirdHighwayLooper.active = true;
        highwayExitTrigger0.SetActive(true);
        highwayExitTrigger1.SetActive(true);
    }

    /// <summary>
    /// Awake calls this once; each further call builds a new list and adds another
    /// UpdateHighwayLoop handler to every looper's event.
    /// </summary>
    public void InitHighway()
    {
        _highwayParts = new List<Looper>();
        _highwayParts.Add(firstHighwayLooper);
        _highwayParts.Add(secondHighwayLooper);
        _highwayParts.Add(thirdHighwayLooper);
        
        foreach (var highwayPart in _highwayParts)
        {
            highwayPart.InitLooper();
            highwayPart.OnLooperExit += UpdateHighwayLoop;
        }
    }

    /// <summary>
    /// Finds the loopers with the largest and the smallest z and moves the smallest one ahead, to
    /// the front part's MaxZBound plus its own DistanceZToFirstRoadPart. For example, a front
    /// MaxZBound of 800 and a rear offset of 20 put the rear part at z 820. When z values tie, the
    /// first match in list order is taken.
    /// </summary>
    public void UpdateHighwayLoop()
    {
        var maxZLooperCoordinats = _highwayParts.Max(looper => looper.transform.position.z);
        var maxZLooper = _highwayParts.First(looper => looper.transform.position.z == maxZLooperCoordinats);
        var minZLooperCoordinats = _highwayParts.Min(looper => looper.transform.position.z);
        var minZLooper = _highwayParts.First(looper => looper.transform.position.z == minZLooperCoordinats);


        var newZCoordinat = maxZLooper.MaxZBound + minZLooper.DistanceZToFirstRoadPart;
        minZLooper.transform.position =
            new Vector3(minZLooper.transform.position.x, minZLooper.transform.position.y, newZCoordinat);
    }

    /// <summary>
    /// Parking layout used in Awake and after leaving: first part at the enter point, second one
    /// HIGHWAY_LENGTH ahead of it, third at the enter point's x and y with the exit point's z.
    /// </summary>
    public void SetIdleObjPositions()
    {
        firstHighwayLooper.transform.position = highwayEnterPositionTransform.position;
        
        secondHighwayLooper
            .transform.position = highwayEnterPositionTransform.position.SetZ(
                highwayEnterPositionTransform.position.z + HIGHWAY_LENGTH);
        
        thirdHighwayLooper.transform.position =
            highwayEnterPositionTransform.position.SetZ(highwayExitPositionTransform.position.z);
    }

    /// <summary>
    /// Entry layout: the second part starts right after the first part's MaxZBound, and
    /// thirdHighwayObject is set so that its last road piece sits its offset below the first part's
    /// MinZBound, which leaves one part ahead of the first and one behind it.
    /// </summary>
    public void SetGameObjectsPosition()
    {
        firstHighwayLooper.transform.position = highwayEnterPositionTransform.position;

        var secondPartZ = firstHighwayLooper.MaxZBound + secondHighwayLooper.DistanceZToFirstRoadPart;
        secondHighwayLooper.transform.position = secondHighwayLooper.transform.position.SetZ(secondPartZ);
    
        var thirdPartZ = firstHighwayLooper.MinZBound - thirdHighwayLooper.DistanceZToLastRoadPart;
        thirdHighwayObject.transform.position = thirdHighwayObject.transform.position.SetZ(thirdPartZ);

    }

    // Initialize Game when player reached highway
    public void OnHighwayReached()
    {
        // The parts must be laid out before the coroutine starts, because the coroutine teleports
        // the car onto the highway start point after the enter animation.
        SetGameObjectsPosition();
        StartCoroutine(HighwayEnteranceProsses());
    }

    /// <summary>
    /// Input is muted while the car slides linearly for 0.5 s to roadObjectsMap[1, 1], turning
    /// toward it in the first 0.25 s and to yaw 270 in the second. Any unfinished move tween is
    /// then killed and the car snapped to the target, so the enter animation always starts from the
    /// same spot. After the animation length the car is placed at the highway start, its model's
    /// local pose is zeroed, and the highway animator, drive mode, traffic and input are switched
    /// on.
    /// </summary>
    IEnumerator HighwayEnteranceProsses()
    {
        
        OBTAVEL.AnalyticsManager.LogEvent(GameEvents.LicationType.ToString(), "LeaveCity");
        TouchController.Mute = true;
        // Clears any pending vertical swipe so it cannot act while input is muted.
        TouchController.instance.VerticalDelta = 0;
        var endPosition = NavigationController.instance.roadObjectsMap[1, 1].transform.position;
        cameraController.FreezeRotation(true);
        var waypoints = new List<Vector3>
        {
            playerCarTransform.position
        };

        var delta = endPosition - waypoints[0];
        waypoints.Add(waypoints[0] + new Vector3(delta.x * 3/8, playerCarTransform.position.y, delta.z / 8));
        waypoints.Add(waypoints[0] + new Vector3(delta.x / 2, playerCarTransform.position.y, delta.z / 2));
        waypoints.Add(waypoints[0] + new Vector3(delta.x * 5 / 8, playerCarTransform.position.y, delta.z * 7 / 8));
        waypoints.Add(endPosition.SetY(playerCarTransform.position.y));

        var moveTime = 0.5f;
        var autopiloteMoveTween =  playerCarTransform.DOMove(endPosition.SetY(playerCarTransform.position.y), moveTime)
            .SetEase(Ease.Linear);
        playerCarTransform
            .DORotate(
                Quaternion.LookRotation(endPosition - waypoints[0], Vector3.zero).eulerAngles.SetX(0).SetZ(0),
                moveTime * 0.5f);
        yield return new WaitForSeconds(moveTime * 0.5f);
        
        playerCarTransform.DORotate(new Vector3(0, 270, 0), moveTime * 0.5f);
        yield return new WaitForSeconds(moveTime * 0.5f);  
        
        // The tween may already be finished, so it is killed only while still active.
        if (autopiloteMoveTween != null && autopiloteMoveTween.IsActive())
            autopiloteMoveTween.Kill();
        playerCarTransform.position = endPosition.SetY(playerCarTransform.position.y);
        
        cameraController.CameraMode = CameraMode.FollowModel;
        CarController.instance.RunEnterHighwayAnimation();
        cameraController.FreezeRotation(false);
        
        cameraController.CityToHighwayTransition(carEnterHighwayAnimation.length);
        SpawnController.instance.InitializeCityCoinsAndChests();
        yield return new WaitForSeconds(carEnterHighwayAnimation.length);

        playerCarTransform.position = highwayPlayerStartPositionTransform.position.SetY(0.4f);
        playerCarTransform.rotation = Quaternion.identity;
        CarController.instance.CarModel.transform.localPosition = Vector3.zero;
        CarController.instance.CarModel.transform.localRotation = Quaternion.identity;
        
        CarController.instance.animator.runtimeAnimatorController = highwayCarAnimatorController;
        CarController.instance.CurrentDriveMode = CarController.DriveMode.Highway;
        CarController.instance.OnHighwayEntered();
        HighwayTraficControler.instance.SetTraficEnableState(true, false);
        TouchController.Mute = false;
        cameraController.CameraMode = CameraMode.Highway;

        Game.AudioHandler.PlayHighwayMusic();
        Game.AudioHandler.PlayHighwayAmbient();
        
        
        OBTAVEL.AnalyticsManager.LogEvent(GameEvents.LicationType.ToString(), "EnterHighway");
    }
    
    // ------- CRIMINALS REACHED TERRITORY BY SELF FOR CATCHING PLAYER ---------
 
    public void OnCriminalsReachedHighway()
    {
        // Starts the criminals' own entrance, which runs alongside the player's state.
        StartCoroutine(OnCriminalsReachedHighwayCoroutine());
    }

    /// <summary>
    /// Runs the same scripted entrance for the criminals' car, with no input, camera or audio
    /// changes. The target is roadObjectsMap[1, 1] moved +4.11 on x, because subtracting (-4.11, 0)
    /// adds it. After the animation the car is placed at the highway start at y 0.37 and set to
    /// MovingHighway before its highway driving is initialized.
    /// </summary>
    IEnumerator OnCriminalsReachedHighwayCoroutine()
    {
        var criminalsAutopilotTransform = CriminalsAutopilot.instance.transform;
        var endPosition = NavigationController.instance.roadObjectsMap[1, 1].transform.position - new Vector3(-4.11f, 0);
        var waypoints = new List<Vector3>
        {
            criminalsAutopilotTransform.position 
        };
        var delta = endPosition - waypoints[0];
        
        waypoints.Add(waypoints[0] + new Vector3(delta.x * 3/8, criminalsAutopilotTransform.position.y, delta.z / 8));
        waypoints.Add(waypoints[0] + new Vector3(delta.x / 2, criminalsAutopilotTransform.position.y, delta.z / 2));
        waypoints.Add(waypoints[0] + new Vector3(delta.x * 5 / 8, criminalsAutopilotTransform.position.y, delta.z * 7 / 8));
        waypoints.Add(endPosition.SetY(criminalsAutopilotTransform.position.y));
        var moveTime = 0.5f;
        criminalsAutopilotTransform.DOMove(endPosition.SetY(criminalsAutopilotTransform.position.y), moveTime).SetEase(Ease.Linear);
        criminalsAutopilotTransform.DORotate(Quaternion.LookRotation(endPosition - waypoints[0], Vector3.zero).eulerAngles.SetX(0).SetZ(0), moveTime / 2);
        yield return new WaitForSeconds(moveTime * 0.5f);
        criminalsAutopilotTransform.DORotate(new Vector3(0, 270, 0), moveTime / 2);
        yield return new WaitForSeconds(moveTime * 0.5f);
        
        CriminalsAutopilot.instance.RunEnterHighwayAnimation();
        yield return new WaitForSeconds(carEnterHighwayAnimation.length);
        
        criminalsAutopilotTransform.position = highwayPlayerStartPositionTransform.position.SetY(0.37f);
        criminalsAutopilotTransform.rotation = Quaternion.identity;
        
        CriminalsAutopilot.instance.currentCarModelTransform.localPosition = Vector3.zero;
        CriminalsAutopilot.instance.currentCarModelTransform.localRotation = Quaternion.identity;
        CriminalsAutopilot.instance.animator.runtimeAnimatorController = highwayCarAnimatorController;
        CriminalsAutopilot.instance.state = CriminalsAutopilot.State.MovingHighway;
        
        CriminalsAutopilot.instance.InitializeHighwayDriveMode();
    }

    // ---------- Leave Highway -------------

    public void DelayedLeavingOfHighway()
    {
        // Arms the leave timer and then tries at most one fun element. A coin flip picks whether
        // the UFO or the monster is tried first, and the other is tried only if the first fails.
        // Random.Range(0, 2) on ints returns 0 or 1, so each order has even odds.
        float time = UnityEngine.Random.Range(averageHighwayStayTime * 0.7f, averageHighwayStayTime * 1.3f);
        // If a UFO or monster is active when the timer fires, leaving waits for its end callback
        // through runLeaveHighway.
        DOVirtual.DelayedCall(time,
            () =>
            {
                if (!funElementIsActive)
                {
                    LeaveHighway();
                }
                else
                {
                    runLeaveHighway = true;
                }
            });

        if (UnityEngine.Random.Range(0, 2) == 0)
        {
            if (!TryLaunchUFO(time))
            {
                TryLaunchMonster();
            }
        }
        else
        {
            if (!TryLaunchMonster())
            {
                TryLaunchUFO(time);
            }
        }
    }

    /// <summary>
    /// Takes the part whose origin is nearest the player's z as the center, and the other two in
    /// first, second, third cyclic order as front and back. Ties fall to the later branch, so equal
    /// distances to the first and second parts choose the second. Looping is switched off on all
    /// three parts until ResetHighwayDefaultSettings, and any UFO or monster is removed.
    /// </summary>
    public void LeaveHighway()
    {
        runLeaveHighway = false;
        var playerDeltaOnFirstLooper = playerCarTransform.position.z - firstHighwayLooper.transform.position.z;
        var playerDeltaOnSecondLooper = playerCarTransform.position.z - secondHighwayLooper.transform.position.z;
        var playerDeltaOnThirdLooper = playerCarTransform.position.z - thirdHighwayLooper.transform.position.z;

        firstHighwayLooper.active = secondHighwayLooper.active = thirdHighwayLooper.active = false;

        if (Mathf.Abs(playerDeltaOnFirstLooper) < Mathf.Abs(playerDeltaOnSecondLooper) &&
            Mathf.Abs(playerDeltaOnFirstLooper) < Mathf.Abs(playerDeltaOnThirdLooper))
        {
            SetUpLeaving(firstHighwayLooper, secondHighwayLooper, thirdHighwayLooper,
                playerDeltaOnFirstLooper);
        }
        else if (Mathf.Abs(playerDeltaOnSecondLooper) < Mathf.Abs(playerDeltaOnThirdLooper))
        {
            SetUpLeaving(secondHighwayLooper, thirdHighwayLooper, firstHighwayLooper,
                playerDeltaOnSecondLooper);
        }
        else
        {
            SetUpLeaving(thirdHighwayLooper, firstHighwayLooper, secondHighwayLooper,
                playerDeltaOnThirdLooper);
        }

        if (ufoReference.gameObject.activeSelf)
        {
            ufoReference.Disappear();
        }
        if (crossroadMonster.gameObject.activeSelf)
        {
            crossroadMonster.gameObject.SetActive(false);
        }
    }
    
    void SetUpLeaving(Looper objectInCenter, Looper objectInFront, Looper objectInBack, float carDeltaOnCentralObject)
    {
        // A positive delta means the player is ahead of the center part's origin; that case takes
        // the extra HIGHWAY_LENGTH jump back in GetPlayerNewZPosition.
        if (carDeltaOnCentralObject > 0)
        {
            SetUpLeaving(objectInCenter, objectInFront, objectInBack, carDeltaOnCentralObject, true);
        }
        else
        {
            SetUpLeaving(objectInCenter, objectInFront, objectInBack, carDeltaOnCentralObject, false);
        }
    }

    /// <summary>
    /// Rebuilds the parts around the exit point: the center part sits on it, the front part's first
    /// road piece meets the center part's last, and the back part's last piece meets the center
    /// part's first. All traffic gets the same z shift as the player, so the gaps to other cars
    /// stay unchanged.
    /// </summary>
    void SetUpLeaving(Looper objectInCenter, Looper objectInFront, Looper objectInBack, float carDeltaOnCentralObject, bool delayeLeaving)
    {
        var exitPosition = highwayExitPositionTransform.position;
        objectInCenter.transform.position = exitPosition;
        objectInFront.transform.position =
            highwayExitPositionTransform.position.AddToZ(objectInCenter.DistanceZToLastRoadPart +
                                                         objectInFront.DistanceZToFirstRoadPart);
        objectInBack.transform.position =
            highwayExitPositionTransform.position.AddToZ(-(objectInCenter.DistanceZToFirstRoadPart +
                                                           objectInBack.DistanceZToLastRoadPart));

        var playerNewZPosition = GetPlayerNewZPosition(carDeltaOnCentralObject, delayeLeaving);
        var shift = playerNewZPosition - playerCarTransform.position.z;
        playerCarTransform.position = playerCarTransform.position.SetZ(playerNewZPosition);
        
        HighwayTraficControler.instance.ShiftAllCarsOnZ(shift);
    }

    /// <summary>
    /// Returns the exit z plus the player's offset, minus HIGHWAY_LENGTH when delayed. With an exit
    /// z of 1000, a delta of -30 gives 970, and a delta of 50 gives 1050 - 322.3 = 727.7.
    /// </summary>
    float GetPlayerNewZPosition(float carDeltaOnCentralObject, bool delayedLeaving)
    {
        if (delayedLeaving)
        {
            return this.highwayExitPositionTransform.position.z + carDeltaOnCentralObject - HIGHWAY_LENGTH;
        }
        return this.highwayExitPositionTransform.position.z + carDeltaOnCentralObject;
    }

    /// <summary>
    /// Both triggers are turned off, so crossing the second one cannot start the leaving coroutine
    /// again.
    /// </summary>
    public void OnPlayerReachedLeavingPosition()
    {
        StartCoroutine(HighwayLeavingProsses());
        highwayExitTrigger0.SetActive(false);
        highwayExitTrigger1.SetActive(false);
    }

    /// <summary>
    /// For 2 s the car runs ExitHighway toward roadObjectsMap[1, 36] while invulnerable, and the
    /// camera blends to the city. Then it is snapped onto that road facing east, its road data is
    /// refreshed, city state and input come back, traffic and missions are told, and the parts
    /// return to the parking layout. The loopers stay inactive and the exit triggers stay off until
    /// ResetHighwayDefaultSettings runs.
    /// </summary>
    IEnumerator HighwayLeavingProsses()
    {
        OBTAVEL.AnalyticsManager.LogEvent(GameEvents.LicationType.ToString(), "LeaveHighway");
        TouchController.Mute = true;
        SpawnController.instance.InitializeCityCoinsAndChests();
        
        CarController.instance.animator.runtimeAnimatorController = cityCarAnimatorController;
        CarController.instance.IsInvulnerable = true;
        var exitAnimationTime = 2.0f;
        // Run highway exit animation

        cameraController.CameraMode = CameraMode.FollowModel;
        cameraController.HighwayToCityTransition(exitAnimationTime);
        CarController.instance.ExitHighway(NavigationController.instance.roadObjectsMap[1, 36].transform.position, exitAnimationTime);
        yield return new WaitForSeconds(exitAnimationTime);
        
        playerCarTransform.position =  NavigationController.instance.roadObjectsMap[1, 36].transform.position;
        CarController.instance.currentRoad = NavigationController.instance.roadObjectsMap[1, 36];
        CarController.instance.UpdateRoadConstantValue();
        playerCarTransform.eulerAngles = CarController.GetRotationForDirection(Direction.E);
        CarController.instance.CarModel.transform.localPosition = Vector3.zero.SetY(-0.054f);
        CarController.instance.CarModel.transform.localRotation = Quaternion.identity;
        CarController.instance.CurrentDriveMode = CarController.DriveMode.City;
        CarController.instance.state = CarController.State.MovingCity;
        CarController.instance.nextDirection = CarController.instance.movingDirection = Direction.E;
        CarController.instance.IsInvulnerable = false;
        

        cameraController.CameraMode = CameraMode.City;
        
        TouchController.Mute = false;
        HighwayTraficControler.instance.SetTraficEnableState(false, true);
        MissionsController.instance.OnHighwayLeaved();

        SetIdleObjPositions();
        
        OBTAVEL.AnalyticsManager.LogEvent(GameEvents.LicationType.ToString(), "EnterCity");
    }

    /// <summary>
    /// Draws random zones until one lies at least 0.75 * HIGHWAY_LENGTH, about 241.7, from the car
    /// on z in either direction, then marks it with WaitForPlayer(true) and returns it.
    /// </summary>
    public Transform PlacePassenger()
    {
        int passengerSeatZoneIndex = 0;
        do
        {
            passengerSeatZoneIndex = Random.Range(0, passengerSeatZones.Length);
        } while (Mathf.Abs(passengerSeatZones[passengerSeatZoneIndex].gameObject.transform.position.z - playerCarTransform.position.z) < HIGHWAY_LENGTH * 0.75f);
        passengerSeatZones[passengerSeatZoneIndex].WaitForPlayer(true);
        return passengerSeatZones[passengerSeatZoneIndex].transform;
    }
    
    /// <summary>
    /// Uses the same draw as PlacePassenger, but marks the zone with WaitForPlayer(false).
    /// </summary>
    public Transform PlacePassengerFinish()
    {
        int passengerSeatZoneIndex = 0;
        do
        {
            passengerSeatZoneIndex = Random.Range(0, passengerSeatZones.Length);
        } while (Mathf.Abs(passengerSeatZones[passengerSeatZoneIndex].gameObject.transform.position.z - playerCarTransform.position.z) < HIGHWAY_LENGTH * 0.75f);
        passengerSeatZones[passengerSeatZoneIndex].WaitForPlayer(false);
        return passengerSeatZones[passengerSeatZoneIndex].transform;
    }
    
    // ---------------- UFO LAUNCH -------------

    public void LaunchUFO()
    {
        // Set before the UFO appears, so a leave timer that fires from now on is deferred.
        funElementIsActive = true;
        ufoReference.gameObject.SetActive(true);
        ufoReference.Appear();
    }

    public void OnUFODisappeared()
    {
        // Performs a deferred leave if the timer fired while the UFO was active.
        funElementIsActive = false;
        Game.AudioHandler.PlayHappyEmotion();
        if (runLeaveHighway)
        {
            LeaveHighway();
        }
    }

    // ---------------- MONSTER LAUNCH -------------

    public void LaunchCrossroadMonster(int monsterId = -1)
    {
        // Only spots at least 0.4 * HIGHWAY_LENGTH, about 128.9, ahead of the car are accepted;
        // the difference is signed, so spots behind the car never pass. SetParent keeps the world
        // position by default, so the monster stays where Init put it and then follows the chosen
        // point's grandparent.
        int monsterPosIndex = 0;
        do
        {
            monsterPosIndex = Random.Range(0, crossroadMonsterPositions.Length);
        } while (crossroadMonsterPositions[monsterPosIndex].gameObject.transform.position.z - playerCarTransform.position.z <
                 HIGHWAY_LENGTH * 0.4f);
        
        crossroadMonster.gameObject.SetActive(true);
        crossroadMonster.Init(crossroadMonsterPositions[monsterPosIndex].position, monsterId);
        crossroadMonster.gameObject.transform.SetParent(crossroadMonsterPositions[monsterPosIndex].parent.parent);
        funElementIsActive = true;
    }

    public void OnCrossroadMonsterPassed()
    {
        // Performs a deferred leave if the timer fired while the monster was active.
        funElementIsActive = false;
        Game.AudioHandler.PlayHappyEmotion();
        if (runLeaveHighway)
        {
            LeaveHighway();
        }
    }

    // ---------------- FUN ELEMENTS OPPORTUNITY -------------

    bool TryLaunchUFO(float delayUntillHighwayExit)
    {
        // The UFO is launched 1 to 4 s later, and only if it can stay its full appearedTime before
        // the exit. For example, a 14 s exit with a 3 s wait leaves 11 s, which is enough for an 8
        // s appearedTime. A true result means the UFO is scheduled, so the caller skips the
        // monster.
        float delayedCallTime = UnityEngine.Random.Range(1.0f, 4.0f);
        // Check if ufo can even appear in remining time before highway leaving
        // So it not going to be visible seconds before applying something like
        // half second transparency or scale animation
        if (delayUntillHighwayExit - delayedCallTime >= ufoReference.appearedTime)
        {
            if (UnityEngine.Random.Range(0.0f, 1.0f) <= ufoAppearChance)
            {

                DOVirtual.DelayedCall(delayedCallTime, LaunchUFO);
                return true;
            }
        }

        return false;
    }

    bool TryLaunchMonster()
    {
        // Launches immediately on success, which sets funElementIsActive at once.
        if (UnityEngine.Random.Range(0.0f, 1.0f) <= monsterAppearChance)
        {
            LaunchCrossroadMonster();
            return true;
        }

        return false;
    }
}
