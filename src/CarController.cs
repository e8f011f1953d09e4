/*
 * Drives the player's vehicle each frame in a city-grid mode or a highway mode, turning touch
 * input into forward speed, side steering and turns onto other roads. Update reads TouchController
 * deltas and moves toward the destination transform. In the city, a steering offset past a
 * threshold hands control to Turn and ProcessTurn, and a coroutine that polls every fixed update
 * detects road changes that drive navigation, mission and parking logic. The state field gates
 * movement: Turning suppresses steering, and Stunned or Parking stop Update's movement until
 * coroutines or SpeedUp change it. Trigger callbacks apply bumps, coin penalties and
 * invulnerability, and later sections swap car models, the animator and the looping engine sounds.
 */
using DG.Tweening;
using Game;
using OBTAVEL;
using OBTAVEL.Audio;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Scene-wide player car. currentRoad must be assigned before Awake, because Awake's Init reads its
/// position.
/// </summary>
public class CarController : MonoBehaviour
{
    /// <summary>
    /// Read by Update and the coroutines. ProcessTurn sets Turning, and SeatAPassengerCoroutine and
    /// highway turns set Parking. SpeedUp moves Parking back to MovingCity or MovingHighway
    /// according to the drive mode.
    /// </summary>
    public enum State
    {
        Invulnerable,
        MovingCity,
        Stunned,
        Parking,
        Turning,
        MovingHighway
    }

    public enum DriveMode
    {
        City,
        Highway
    }

    public enum CarLevel
    {
        Poor,
        Middle,
        Cool
    }

    public enum CarType
    {
        Taxi,
        Police,
        FireFight
    }

    /// <summary>
    /// Set by the first CarController whose Awake runs; later ones leave it unchanged.
    /// </summary>
    public static CarController instance;

    /// <summary>
    /// Also used in SwitchCarAnimation as the local height a new car model drops from.
    /// </summary>
    public const float ROAD_WIDTH = 12f;
    /// <summary>
    /// Local Y that a newly swapped car model settles at.
    /// </summary>
    const float MODEL_HEIGHT = -0.054f;

    public State state;
    /// <summary>
    /// Backing field for CurrentDriveMode. Its default is City, so Awake's Init starts in city
    /// mode. Every mode-dependent property below switches on it.
    /// </summary>
    DriveMode driveMode;

    /// <summary>
    /// forwardAccelCity is the step SpeedUp adds to forwardMoveCoef per call. maxSpeedBoostCity is
    /// how far vertical touch input can raise movingCoef above the throttle, scaled by the throttle
    /// itself.
    /// </summary>
    [Header("City settings")]
    public float forwardAccelCity = 0.03f;
    public float sideAccelCity = 0.25f;
    public float moveSpeedCity = 15f;
    public float sideSpeedCity = 3f;
    public float maxSpeedBoostCity = 0.5f;
    /// <summary>
    /// Side range around the road centre. Half its span becomes deltaDistanceRatio: (2 - (-2)) / 2
    /// = 2. Steering past 82 percent of either limit (±1.64) triggers a turn.
    /// </summary>
    public float maxRightOffsetCity = 2f;
    public float maxLeftOffsetCity = -2f;
    /// <summary>
    /// turnTime is the ProcessTurn duration when no override is passed. parkingTime is the base
    /// parking duration, which is doubled for highway parking.
    /// </summary>
    public float turnTime = 1.5f;
    public float parkingTime = 1f;

    /// <summary>
    /// movingDirection is the heading the car travels now. nextDirection is the heading of the
    /// upcoming or current turn: ProcessTurn sets it at the start of a turn but changes
    /// movingDirection only when the turn ends.
    /// </summary>
    public Direction movingDirection = Direction.N;
    public Direction nextDirection = Direction.N;

    [Header("Highway settings")]
    public float forwardAccelHighway = 0.03f;
    public float sideAccelHighway = 0.3f;
    public float moveSpeedHighway = 20f;
    public float sideSpeedHighway = 2f;
    public float maxSpeedBoostHighway = 0.3f;
    /// <summary>
    /// Highway side range: half its span gives deltaDistanceRatio 3. The highway branch of Update
    /// never triggers turns.
    /// </summary>
    public float maxRightOffsetHighway = 3f;
    public float maxLeftOffsetHighway = -3f;

    /// <summary>
    /// stunTime is the length of FrontalBump's stun and of BackBump's reduced acceleration.
    /// invulnerableTime is the length of the window the Invulnerable coroutine grants.
    /// </summary>
    public float stunTime = 1.2f;
    public float invulnerableTime = 2f;

    [Header("Car special settings")]
    public float taxiCarSpeedCoef = 0.95f;
    public float policeCarSpeedCoef = 1f;
    public float fireCarSpeedCoef = 0.75f;
    private float carSpeedCoef = 1f;

    public CarType currentCarType;

    AudioSource engineSource;

    /// <summary>
    /// The setter runs the init for the given mode even when that mode is already active.
    /// SwitchCarAnimation assigns the property to itself to reinitialise.
    /// </summary>
    public DriveMode CurrentDriveMode
    {
        get
        {
            return driveMode;
        }
        set
        {
            if (value == DriveMode.City)
            {
                InitCityMode();
            }
            else
            {
                InitHighwayMode();
            }
        }
    }

    /// <summary>
    /// World X divided by the current mode's right limit. With the city limit of 2, an X of 1 gives
    /// 0.5. It uses raw world X, not the distance from roadConstantValue.
    /// </summary>
    public float sideOffset
    {
        get
        {
            return transformRef.position.x / MaxRightOffset;
        }
    }

    public bool IsInvulnerable
    {
        get
        {
            return isInvulnerable;
        }
        set
        {
            isInvulnerable = value;
        }
    }

    /// <summary>
    /// Changed only through EnableEngineSound.
    /// </summary>
    public bool IsEngineEnabled
    {
        get;
        private set; 
    }

    /// <summary>
    /// The mode-dependent tuning values below return the city or highway field according to
    /// driveMode at the moment they are read.
    /// </summary>
    float ForwardAccel
    {
        get
        {
            return driveMode == DriveMode.City ? forwardAccelCity : forwardAccelHighway;
        }
    }

    float MaxSpeedBoost
    {
        get
        {
            return driveMode == DriveMode.City ? maxSpeedBoostCity : maxSpeedBoostHighway;
        }
    }

    float MoveSpeed
    {
        get
        {
            return driveMode == DriveMode.City ? moveSpeedCity : moveSpeedHighway;
        }
    }

    float SideSpeed
    {
        get
        {
            return driveMode == DriveMode.City ? sideSpeedCity : sideSpeedHighway;
        }
    }

    float MaxRightOffset
    {
        get
        {
            return driveMode == DriveMode.City ? maxRightOffsetCity : maxRightOffsetHighway;
        }
    }

    float MaxLeftOffset
    {
        get
        {
            return driveMode == DriveMode.City ? maxLeftOffsetCity : maxLeftOffsetHighway;
        }
    }

    /// <summary>
    /// Speed before carSpeedCoef. In the city at full throttle with full boost it is 15 * 1.5 =
    /// 22.5.
    /// </summary>
    public float CurrentMovingSpeed
    {
        get
        {
            return MoveSpeed * movingCoef;
        }
    }

    /// <summary>
    /// Multiplies the city base speed by the boost of the current mode, so on the highway this
    /// gives 15 * 1.3 = 19.5.
    /// </summary>
    public float MaxAllowedSpeedCity
    {
        get
        {
            return moveSpeedCity * (1 + MaxSpeedBoost);
        }
    }

    public float MaxAllowedSpeedHighway
    {
        get
        {
            return moveSpeedHighway * (1 + MaxSpeedBoost);
        }
    }

    public GameObject CarModel
    {
        get
        {
            return carModelRef;
        }
    }

    public float CurrentMaxSpeedBoost
    {
        get
        {
            return driveMode == DriveMode.City ? maxSpeedBoostCity : maxSpeedBoostHighway;
        }
    }

    [Header("References")]
    public Animator animator;

    public Transform destination;

    public GameObject stunStarsRef;

    /// <summary>
    /// Replaced by OnNewRoadEntered whenever the polled grid position changes to another known
    /// road.
    /// </summary>
    public Road currentRoad;

    [Space(5)]
    public TouchController touchController;
    public NavigationController navigationController;
    public CharactersController charactersController;
    public MissionsController missionsController;
    public CameraController cameraController;
    public CameraTarget cameraTarget;
    public CoinsManager coinsManager;

    [HideInInspector]
    public Transform transformRef;

    public Transform criminalsTarget;

    public RuntimeAnimatorController cityCarAnimatorController;

    public CriminalsCaptureZone criminalsCaptureZone;

    public GameObject navigationArrowObject;
    public GameObject policeSireneObject;

    [Space(5)]
    public GameObject taxiPoorModel;
    public GameObject taxiMiddleModel;
    public GameObject taxiCoolModel;

    public GameObject policePoorModel;
    public GameObject policeMiddleModel;
    public GameObject policeCoolModel;

    public GameObject fireFightPoorModel;
    public GameObject fireFightMiddleModel;
    public GameObject fireFightCoolModel;

    /// <summary>
    /// Working copy of ForwardAccel used by SpeedUp and SpeedDown. BackBump cuts it to 20 percent
    /// of the city value for stunTime.
    /// </summary>
    float currentForwardAccel;

    /// <summary>
    /// Scales SideDelta input into a world offset: 2 in the city, 3 on the highway.
    /// </summary>
    float deltaDistanceRatio;

    Direction delayedTurnDirection;

    bool isStunned;

    bool isInvulnerable;

    /// <summary>
    /// Steering target relative to the road centre, positive to the right of travel. It feeds turn
    /// triggering, AutoTurn's side choice and the lane offset ProcessTurn carries into the next
    /// road.
    /// </summary>
    float offsetFromCentre;

    bool processDelayedTurn;

    bool delayedTurnIsRight;

    /// <summary>
    /// World coordinate on the cross axis (X for N/S, Z for E/W) that city steering lerps toward.
    /// </summary>
    float targetSidePosition;

    float currentSideSpeed;

    /// <summary>
    /// Counts down in 0.2 s steps inside Invulnerable. A value above zero means a window is
    /// running.
    /// </summary>
    float invulnerableTimer;

    /// <summary>
    /// Level time at which the last turn finished. Obstacles hit within 1.5 s after it are
    /// destroyed instead of stunning the car.
    /// </summary>
    float lastTurnTime;

    /// <summary>
    /// Set by SeatAPassenger and consumed by TrySeatAPassenger when the next road is entered.
    /// </summary>
    bool shouldPark;

    [HideInInspector]
    public float forwardMoveCoef;

    /// <summary>
    /// Throttle plus touch boost, recomputed in Update on every frame that is not frozen.
    /// </summary>
    public float movingCoef;

    /// <summary>
    /// Fixed car heights that Update forces each frame in each mode.
    /// </summary>
    float cityYcarPos = 0.36f;
    float highwayYcarPos = 0.44f;
    public Animator _taxiDriverAnimation;
    [SerializeField]
    private List<SpriteRenderer> _carLights;

    Vector3 startTaxiShadowPos;

    /// <summary>
    /// Hash codes of colliders used to avoid counting the same event twice. A value of 0 means none
    /// has been recorded yet.
    /// </summary>
    int lastCheckedRoadHash = 0;
    int lastOvertakenCarHash = 0;
    int lastBackBumpedCarHash = 0;
    bool takeAPassenger;

    /// <summary>
    /// Centre line of the current road on the cross axis: X when heading N or S, Z when heading E
    /// or W. On the highway it is the X of the highway start position.
    /// </summary>
    public float roadConstantValue;

    /// <summary>
    /// Animator parameter hashes, computed once in Awake.
    /// </summary>
    int backBumpParameter;
    int forwardBumpParameter;
    int sideVelosityParameter;
    int turnVelosityParameter;
    int isTurningParameter;
    int enterHighwayParameter;
    int exitHighwayParameter;
    int invulnerableParameter;
    int carChangedParameter;
    int onCriminalsHitParameter;

    GameObject carModelRef;
    /// <summary>
    /// Kept so RunTurnAnimation can stop an older lean animation before starting a new one.
    /// </summary>
    Coroutine currentTurnAnimation;

    [Header("SpeedEffect")]
    [SerializeField]
    private ParticleSystem _speedEffect;
    [SerializeField]
    private int _maxSpeedEffectEmission;

    [Header("EngineSounds")]
    [SerializeField] AudioClip carEngineSound;
    [SerializeField] AudioClip truckEngineSound;
    private bool engineSoundWasPlayed = false;
    /// <summary>
    /// Looping engine sounds, started paused in InitEngineSounds. The engine-sound methods unpause
    /// at most one of them.
    /// </summary>
    PlayingSound taxiEngine;
    PlayingSound truckEngine;

    /// <summary>
    /// Handle of the repeating siren loop, so StopPoliceSiren can stop it.
    /// </summary>
    Coroutine policeSirenCoroutine;

    /// <summary>
    /// OnTurnStart fires on every Turn attempt, including rejected ones. OnControlledTurn fires
    /// when a turn starts while the touch controller reports a controlled turn.
    /// OnTurnOrCrossroadExit fires when the car leaves a crossroad or turn road.
    /// </summary>
    public Action<Transform> OnTurnStart;
    public Action OnControlledTurn;
    public Action OnTurnOrCrossroadExit;

    /// <summary>
    /// Order matters here: transformRef is cached before Init, because Init's city path starts a
    /// coroutine that reads it immediately. Engine sounds are created before anything can call the
    /// engine-sound methods.
    /// </summary>
    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }

        backBumpParameter = Animator.StringToHash("backBump");
        forwardBumpParameter = Animator.StringToHash("forwardBump");
        sideVelosityParameter = Animator.StringToHash("sideVelosity");
        turnVelosityParameter = Animator.StringToHash("turnVelosity");
        isTurningParameter = Animator.StringToHash("isTurning");
        enterHighwayParameter = Animator.StringToHash("enterHighway");
        exitHighwayParameter = Animator.StringToHash("exitHighway");
        invulnerableParameter = Animator.StringToHash("isInvulnerable");
        carChangedParameter = Animator.StringToHash("carChanged");
        onCriminalsHitParameter = Animator.StringToHash("onCriminalsHit");

        transformRef = transform;
        Init();

        // The tracked model starts as the middle taxi, whatever currentCarType holds.
        carModelRef = taxiMiddleModel;

        InitEngineSounds();

        carSpeedCoef = taxiCarSpeedCoef;
    }

    /// <summary>
    /// Resets state to MovingCity, even in highway mode, and re-runs the init for the current mode.
    /// </summary>
    public void Init()
    {
        state = State.MovingCity;

        if (driveMode == DriveMode.City)
        {
            InitCityMode();
        }
        else
        {
            InitHighwayMode();
        }
    }

    /// <summary>
    /// Recomputes the mode-dependent working values and road centre. Each call starts a
    /// NavigationPositionUpdate loop; that loop ends once driveMode leaves City.
    /// </summary>
    private void InitCityMode()
    {
        driveMode = DriveMode.City;
        currentForwardAccel = ForwardAccel;
        currentSideSpeed = SideSpeed;
        deltaDistanceRatio = (MaxRightOffset - MaxLeftOffset) / 2;

        UpdateRoadConstantValue();
        StartCoroutine(NavigationPositionUpdate());
    }

    /// <summary>
    /// Requires HighwayController.instance. Setting driveMode to Highway also ends any running
    /// NavigationPositionUpdate loop at its next check.
    /// </summary>
    private void InitHighwayMode()
    {
        Debug.Log("Init highway dm");
        driveMode = DriveMode.Highway;
        currentForwardAccel = ForwardAccel;
        currentSideSpeed = SideSpeed;

        deltaDistanceRatio = (MaxRightOffset - MaxLeftOffset) / 2;

        roadConstantValue = HighwayController.instance.highwayPlayerStartPositionTransform.position.x;
    }

    void Start()
    {

    }

    /// <summary>
    /// Same effect as assigning CurrentDriveMode.
    /// </summary>
    public void SetDriveMode(DriveMode mode)
    {
        if (mode == DriveMode.City)
        {
            InitCityMode();
        }
        else
        {
            InitHighwayMode();
        }
    }

    /// <summary>
    /// The speed effect is updated first, so particles still react while the car is frozen. When
    /// state is Stunned or Parking, the rest of the frame is skipped, including the engine pitch
    /// update.
    /// </summary>
    void Update()
    {
        UpdateSpeedEffect(movingCoef);

        if (state == State.Stunned || state == State.Parking)
        {
            return;
        }

        if (driveMode == DriveMode.City)
        {
            // The boost scales with throttle, so it vanishes when the car is stopped. With
            // forwardMoveCoef 0.8 and VerticalDelta 1: 0.8 + 1 * 0.5 * 0.8 = 1.2.
            movingCoef = forwardMoveCoef + touchController.VerticalDelta * maxSpeedBoostCity * forwardMoveCoef;

            // MoveTowards never overshoots the destination. At movingCoef 1.2 with the taxi
            // coefficient the step is 15 * 1.2 * 0.95 = 17.1 units per second.
            Vector3 nextPosition = Vector3.MoveTowards(transformRef.position, destination.position, MoveSpeed * movingCoef * carSpeedCoef * Time.deltaTime);
            nextPosition.y = cityYcarPos;

            transformRef.position = nextPosition; 
            
            // While turning, the DOTween path also moves the car, so steering, turn triggering and
            // side clamping are skipped.
            if (state == State.Turning)
            {
                return;
            }

            float delta = 0;

            // The sign flip makes positive SideDelta mean right of travel: +X heading N, -X
            // heading S, +Z heading W, -Z heading E. For example, SideDelta 0.5 heading S on a
            // road centred at X 40 gives 40 - 0.5 * 2 = 39.
            targetSidePosition = touchController.SideDelta * deltaDistanceRatio * ((movingDirection == Direction.N || movingDirection == Direction.W) ? 1 : -1) + roadConstantValue;

            delta = Mathf.Abs(targetSidePosition - ((movingDirection == Direction.N || movingDirection == Direction.S) ? transformRef.position.x : transformRef.position.z));

            // Steering and turn triggering happen only while the car moves forward.
            if (movingCoef > 0)
            {
                // Distance to the steering target in heading-relative terms. It is clamped to ±1
                // and scaled by speed to drive the animator's lean.
                var sideDistanceFromTarget = 0f;
                if (movingDirection == Direction.N || movingDirection == Direction.S)
                    sideDistanceFromTarget = transformRef.position.x - targetSidePosition;
                else if (movingDirection == Direction.E || movingDirection == Direction.W)
                    sideDistanceFromTarget = transformRef.position.z - targetSidePosition;

                if (movingDirection == Direction.E || movingDirection == Direction.S)
                    sideDistanceFromTarget *= -1;

                if (animator != null && animator.runtimeAnimatorController != null)
                {
                    animator.SetFloat(sideVelosityParameter, Mathf.Clamp(sideDistanceFromTarget, -1f, 1f) * movingCoef);
                }

                // The Lerp fraction per frame is currentSideSpeed * movingCoef * carSpeedCoef *
                // deltaTime, about 3 * 1 * 0.95 * 0.016 ≈ 0.046, so the car approaches the target
                // smoothly. Gaps under 0.01 are left alone.
                if (delta > 0.01f)
                {
                    if (movingDirection == Direction.N || movingDirection == Direction.S)
                        transformRef.position = transformRef.position.SetX(Mathf.Lerp(transformRef.position.x, targetSidePosition, currentSideSpeed * movingCoef * carSpeedCoef * Time.deltaTime));
                    else if (movingDirection == Direction.E || movingDirection == Direction.W)
                        transformRef.position = transformRef.position.SetZ(Mathf.Lerp(transformRef.position.z, targetSidePosition, currentSideSpeed * movingCoef * carSpeedCoef * Time.deltaTime));
                }

                offsetFromCentre = targetSidePosition - roadConstantValue;
                offsetFromCentre *= (movingDirection == Direction.E || movingDirection == Direction.S) ? -1f : 1f;

                // In the city, SideDelta beyond ±0.82 puts offsetFromCentre past ±1.64. Turn then
                // decides whether this road still allows an attempt.
                if (offsetFromCentre > MaxRightOffset * 0.82f)
                {
                    Turn(true);
                }
                else if (offsetFromCentre < MaxLeftOffset * 0.82f)
                {
                    Turn(false);
                }
            }

            // Hard clamp that keeps the car within maxRightOffsetCity of the road centre on either
            // side, whatever the lerp did.
            if (movingDirection == Direction.N || movingDirection == Direction.S)
            {
                if (transformRef.position.x > roadConstantValue + maxRightOffsetCity)
                {
                    transformRef.position = transformRef.position.SetX(roadConstantValue + maxRightOffsetCity);
                }
                else if (transformRef.position.x < roadConstantValue - maxRightOffsetCity)
                {
                    transformRef.position = transformRef.position.SetX(roadConstantValue - maxRightOffsetCity);
                }
            } 
            else
            {
                if (transformRef.position.z > roadConstantValue + maxRightOffsetCity)
                {
                    transformRef.position = transformRef.position.SetZ(roadConstantValue + maxRightOffsetCity);
                }
                else if (transformRef.position.z < roadConstantValue - maxRightOffsetCity)
                {
                    transformRef.position = transformRef.position.SetZ(roadConstantValue - maxRightOffsetCity);
                }
            }
        }
        else
        {
            // Highway branch: the same throttle formula, steering only along X, and no turns. The
            // target is SideDelta * 3 + the highway centre.
            movingCoef = forwardMoveCoef + touchController.VerticalDelta * maxSpeedBoostCity * forwardMoveCoef;

            Vector3 nextPosition = Vector3.MoveTowards(transformRef.position, destination.position, MoveSpeed * movingCoef * carSpeedCoef * Time.deltaTime);
            nextPosition.y = highwayYcarPos;

            transformRef.position = nextPosition;

            float target = touchController.SideDelta * deltaDistanceRatio + roadConstantValue;
            float delta = Mathf.Abs(target - transformRef.position.x);

            // Steering is gated by throttle and uses SideSpeed rather than currentSideSpeed, so
            // the ramp-up after a turn does not apply here.
            if (forwardMoveCoef > 0)
            {
                if (animator != null && animator.runtimeAnimatorController != null)
                {
                    animator.SetFloat(sideVelosityParameter, Mathf.Clamp(transformRef.position.x - target, -1f, 1f) * movingCoef);
                }

                if (delta > 0.01f)
                {
                    transformRef.position = transformRef.position.SetX(Mathf.Lerp(transformRef.position.x, target, SideSpeed * forwardMoveCoef * carSpeedCoef * Time.deltaTime));
                }
            }
        }

        // Engine pitch follows the speed on every frame that was not frozen by the early return.
        EngineSoundController(movingCoef);
    }

    /// <summary>
    /// Each fixed update, maps the car position to grid coordinates. OnNewRoadEntered is called
    /// only when those coordinates differ from currentRoad's and the navigation controller holds a
    /// road there. The first check runs as soon as the coroutine starts.
    /// </summary>
    IEnumerator NavigationPositionUpdate()
    {
        while (driveMode == DriveMode.City)
        {
            RoadCoordinates coordinates = NavigationController.GetCoordinatesForPosition(transformRef.position);
            if (currentRoad.coordinates != coordinates)
            {
                Road nextRoad = navigationController[coordinates];
                if (nextRoad != null)
                {
                    OnNewRoadEntered(nextRoad);
                }
            }

            yield return new WaitForFixedUpdate();
        }
    }

    /// <summary>
    /// Order matters: the exit event is judged on the old road before currentRoad is replaced. The
    /// new road's allowed directions are then checked, navigation is updated with the possibly
    /// changed nextDirection, and the mission hooks run.
    /// </summary>
    private void OnNewRoadEntered(Road newRoad)
    {
        if (OnTurnOrCrossroadExit != null)
        {
            if (currentRoad.isCrossRoad || currentRoad.isTurn)
            {
                OnTurnOrCrossroadExit.Invoke();
            }
        }

        currentRoad = newRoad;
        // If the planned heading is not possible on the new road, a turn is forced.
        if (!currentRoad.IsDirectionAllowed(nextDirection))
        {
            AutoTurn();
        }

        navigationController.UpdateNavigation(currentRoad.coordinates, nextDirection);

        // Taxi mission: parks here if SeatAPassenger left a park request pending.
        if (MissionsController.CurrentMission == MissionType.Taxi)
        {
            TrySeatAPassenger();
        }
        else if (MissionsController.CurrentMission == MissionType.Police)
        {
            if (MissionsController.CurrentState == MissionsController.State.PoliceCatchACriminalSearching)
            {
                navigationController.CheckForPoliceStart(currentRoad.coordinates, nextDirection);
            }
            else if (currentRoad.coordinates.Equals(new RoadCoordinates(3, 1)) && MissionsController.CurrentState == MissionsController.State.PoliceCatchACriminalChasing)
            {
                // check position
                if (CriminalsAutopilot.instance.transform.position.x - transformRef.position.x > 2 || transformRef.position.z - CriminalsAutopilot.instance.transform.position.z > 2)
                {
                    // The player is too far ahead when the criminals' car X exceeds the player's
                    // by more than 2, or the player's Z exceeds theirs by more than 2. A turn is
                    // then forced: heading N turns right to E, heading W turns left to S. The zero
                    // destination and -1 time make it an ordinary timed turn.
                    Debug.Log("Not allowed to enter highway. Criminals car should be first");
                    if (movingDirection == Direction.N)
                    {
                        StartCoroutine(ProcessTurn(true, Direction.E, default(Vector3), -1f, Ease.Linear));
                    }
                    else if (movingDirection == Direction.W)
                    {
                        StartCoroutine(ProcessTurn(false, Direction.S, default(Vector3), -1f, Ease.Linear));
                    }
                }
            }
        }
    }

    #region RoadMoving

    /// <summary>
    /// Ignored while stunned. Leaves Parking for the moving state of the current mode, then raises
    /// the throttle clamped to 0..1. For example, 0.98 + 0.03 gives 1.
    /// </summary>
    public void SpeedUp()
    {
        if (isStunned)
        {
            return;
        }

        if (state == State.Parking && state != State.Turning)
        {
            if (CurrentDriveMode == DriveMode.City)
            {
                state = State.MovingCity;
            }
            else
            {
                state = State.MovingHighway;
            }
        }

        if (forwardMoveCoef + currentForwardAccel >= 1)
        {
            forwardMoveCoef = 1f;
        }
        else if (forwardMoveCoef + currentForwardAccel <= 0)
        {
            forwardMoveCoef = 0f;
        }
        else
        {
            forwardMoveCoef += currentForwardAccel;
        }
    }

    /// <summary>
    /// Lowers the throttle twice as fast as SpeedUp raises it, with a floor of 0. For example, 0.05
    /// - 0.06 gives 0.
    /// </summary>
    public void SpeedDown()
    {
        if (isStunned)
        {
            return;
        }

        forwardMoveCoef -= currentForwardAccel * 2;
        if (forwardMoveCoef < 0)
        {
            forwardMoveCoef = 0f;
        }
    }

    /// <summary>
    /// Unlike Update's movement, this does not include carSpeedCoef.
    /// </summary>
    public float GetCurrentSpeed()
    {
        return (movingCoef * MoveSpeed);
    }

    #endregion

    #region Car collissions

    /// <summary>
    /// Dispatches by tag. Car hits are ignored while invulnerable. Items, obstacles and monsters
    /// are handled either way.
    /// </summary>
    public void OnTriggerEnter(Collider other)
    {
        if (other.tag.Equals("Car") && !isInvulnerable)
        {
            CarAutopilot anothercar = other.gameObject.GetComponent<CarAutopilot>();
            if (anothercar != null)
            {
                anothercar.BumpCar();
                // Oncoming car: full stun and a 10-coin loss.
                if (anothercar.isCounterCar)
                {
                    StartCoroutine(FrontalBump());
                    coinsManager.LoseSomeCoins(10);
                }
                else
                {
                    // Only the last back-bumped collider is remembered. Hitting it again destroys
                    // that car and costs 10 coins, while a first hit costs 5. Alternating between
                    // two cars therefore never reaches the destroy branch.
                    if (other.GetHashCode().Equals(lastBackBumpedCarHash))
                    {
                        anothercar.DestroyCar();
                        StartCoroutine(BackBump());
                        coinsManager.LoseSomeCoins(10);
                    }
                    else
                    {
                        lastBackBumpedCarHash = other.GetHashCode();
                        StartCoroutine(BackBump());
                        coinsManager.LoseSomeCoins(5);
                    }
                }
            }
        }
        else if (other.tag.Equals("Item"))
        {
            IPickable pickable = other.GetComponent<IPickable>();
            if (pickable != null)
            {
                pickable.PickUp(true);
            }
        }
        else if (other.tag.Equals("Obstacle"))
        {
            // Within 1.5 s after a turn ends, an obstacle is destroyed instead of stunning the
            // car.
            if (Time.timeSinceLevelLoad - lastTurnTime < 1.5f)
            {
                other.transform.parent.GetComponent<Obstacle>().DestroyObstacle();
            }
            else
            {
                StartCoroutine(FrontalBump());
            }
        }
        else if (other.tag.Equals("Monster"))
        {
            // Monster hit: notifies the crossroad controller, stuns the car and costs 20 coins.
            CrossroadMonstersController.instance.OnMonsterHitted();
            StartCoroutine(FrontalBump());
            coinsManager.LoseSomeCoins(20);
        }
    }

    /// <summary>
    /// Awards an overtake coin when the car's overtake trigger is left behind in world Z. The same
    /// collider pays at most once in a row.
    /// </summary>
    public void OnTriggerExit(Collider other)
    {
        if (!isInvulnerable)
        {
            if (other.tag.Equals("CarOvertakeColl"))
            {
                if (!other.GetHashCode().Equals(lastOvertakenCarHash))
                {
                    if (other.transform.position.z < transformRef.position.z)
                    {
                        lastOvertakenCarHash = other.GetHashCode();
                        coinsManager.AddCoinForOvertake(transform);
                        AudioHandler.PlayCoinSound();
                    }
                }
            }
        }
    }

    public void PlayInvulnerableAnimation()
    {
        StartCoroutine(Invulnerable());
    }

    /// <summary>
    /// Does nothing if already stunned. It zeroes the throttle, and isStunned blocks SpeedUp and
    /// SpeedDown for stunTime. Invulnerability follows once the stun ends. isStunned is separate
    /// from State.Stunned.
    /// </summary>
    IEnumerator FrontalBump()
    {
        if (isStunned)
        {
            yield break;
        }

        forwardMoveCoef = 0;
        isStunned = true;

        animator.SetTrigger(forwardBumpParameter);

        stunStarsRef.SetActive(true);
        cameraController.ShakeCamera(1);

        AudioHandler.PlayCrashSound();

        yield return new WaitForSeconds(stunTime);

        isStunned = false;
        stunStarsRef.SetActive(false);


        StartCoroutine(Invulnerable());
    }

    /// <summary>
    /// Not gated by isStunned or other bumps. When bumps overlap, the first to finish restores the
    /// city acceleration.
    /// </summary>
    IEnumerator BackBump()
    {
        forwardMoveCoef = 0.2f;
        currentForwardAccel = forwardAccelCity * 0.2f;

        animator.SetTrigger(backBumpParameter);

        cameraController.ShakeCamera(0.3f);
        AudioHandler.PlayBeepSound();

        yield return new WaitForSeconds(stunTime);

        currentForwardAccel = forwardAccelCity;
    }

    /// <summary>
    /// Counts down in 0.2 s steps, so 2 s takes 10 steps. A call while a window runs only resets
    /// the timer to full, which lengthens the running loop instead of starting a second one.
    /// </summary>
    IEnumerator Invulnerable()
    {
        if (invulnerableTimer > 0)
        {
            invulnerableTimer = invulnerableTime;
            yield break;
        }

        isInvulnerable = true;
        invulnerableTimer = invulnerableTime;

        animator.SetBool(invulnerableParameter, true);

        while (invulnerableTimer > 0)
        {
            invulnerableTimer -= 0.2f;
            yield return new WaitForSeconds(0.2f);
        }

        invulnerableTimer = 0;
        animator.SetBool(invulnerableParameter, false);
        isInvulnerable = false;
    }

    #endregion

    #region Turns

    /// <summary>
    /// Must run after movingDirection changes, because the axis it reads depends on the heading.
    /// </summary>
    public void UpdateRoadConstantValue()
    {
        if (movingDirection == Direction.N || movingDirection == Direction.S)
        {
            roadConstantValue = currentRoad.transform.position.x;
        }
        else
        {
            roadConstantValue = currentRoad.transform.position.z;
        }
    }

    /// <summary>
    /// Prefers the side the steering points to (positive offset means right, zero means left). If
    /// the road does not allow that side, it turns the other way unchecked. Turn still applies its
    /// own checks.
    /// </summary>
    void AutoTurn()
    {
        bool isRight = offsetFromCentre > 0 ? true : false;

        if (currentRoad.IsDirectionAllowed(GetTurnDirection(movingDirection, isRight)))
        {
            Turn(isRight);
            return;
        }

        Turn(!isRight);
    }

    /// <summary>
    /// One attempt per road. The road's hash is recorded before the checks, so a rejected attempt
    /// also blocks later attempts on the same road. The target is taken relative to nextDirection,
    /// and a turn starts only from MovingCity.
    /// </summary>
    void Turn(bool turnRigth)
    {
        if (OnTurnStart != null)
        {
            OnTurnStart(transform);
        }

        if (lastCheckedRoadHash != currentRoad.GetHashCode())
        {
            lastCheckedRoadHash = currentRoad.GetHashCode();

            var expectedDirection = GetTurnDirection(nextDirection, turnRigth);

            if (currentRoad.IsDirectionAllowed(expectedDirection) && IsTurnAllowed(turnRigth) && state == State.MovingCity)
            {
                StartCoroutine(ProcessTurn(turnRigth, expectedDirection));
            }
        }
    }

    /// <summary>
    /// Right turns at a crossroad are allowed only before its centre along the direction of travel.
    /// For example, heading N at z 98 with the centre at z 100 is allowed; at z 101 it is refused.
    /// Left turns and other roads always pass.
    /// </summary>
    bool IsTurnAllowed(bool isTurningRight)
    {
        if (currentRoad.isCrossRoad && isTurningRight)
        {
            bool isBeforeCentre = false;
            if (movingDirection == Direction.N)
            {
                isBeforeCentre = transformRef.position.z < currentRoad.transform.position.z;
            }
            else
            if (movingDirection == Direction.E)
            {
                isBeforeCentre = transformRef.position.x < currentRoad.transform.position.x;
            }
            else
            if (movingDirection == Direction.S)
            {
                isBeforeCentre = transformRef.position.z > currentRoad.transform.position.z;
            }
            else
            {
                isBeforeCentre = transformRef.position.x > currentRoad.transform.position.x;
            }
            return isBeforeCentre;
        }

        return true;
    }

    /// <summary>
    /// Treats directions as single-bit flags with N lowest and W highest. One bit left is a quarter
    /// turn right, one bit right is a quarter turn left, and W wraps to N and N to W.
    /// </summary>
    Direction GetTurnDirection(Direction currentDirection, bool turningRight)
    {
        if (turningRight)
        {
            if (currentDirection == Direction.W)
            {
                return Direction.N;
            }
            return (Direction)(((int)currentDirection) << 1);
        }
        if (currentDirection == Direction.N)
        {
            return Direction.W;
        }
        return (Direction)(((int)currentDirection) >> 1);
    }

    /// <summary>
    /// Static form of the left branch of GetTurnDirection.
    /// </summary>
    public static Direction GetLeftDirection(Direction currentDirection)
    {
        if (currentDirection == Direction.N)
        {
            return Direction.W;
        }
        return (Direction)((int)currentDirection >> 1);
    }

    /// <summary>
    /// Static form of the right branch of GetTurnDirection.
    /// </summary>
    public static Direction GetRightDirection(Direction currentDirection)
    {
        if (currentDirection == Direction.W)
        {
            return Direction.N;
        }
        return (Direction)((int)currentDirection << 1);
    }

    /// <summary>
    /// Any heading other than N, S or E yields E.
    /// </summary>
    public Direction GetOpositeToMoveDirection()
    {
        if (movingDirection == Direction.N)
        {
            return Direction.S;
        }
        else if (movingDirection == Direction.S)
        {
            return Direction.N;
        }
        else if (movingDirection == Direction.E)
        {
            return Direction.W;
        }

        return Direction.E;
    }

    public Direction GetOpositeToNextMoveDirection()
    {
        if (nextDirection == Direction.N)
        {
            return Direction.S;
        }
        else if (nextDirection == Direction.S)
        {
            return Direction.N;
        }
        else if (nextDirection == Direction.E)
        {
            return Direction.W;
        }

        return Direction.E;
    }

    /// <summary>
    /// Any value other than N, S or E yields E.
    /// </summary>
    public static Direction GetOpositeDirectionTo(Direction targetDirection)
    {
        if (targetDirection == Direction.N)
        {
            return Direction.S;
        }
        else if (targetDirection == Direction.S)
        {
            return Direction.N;
        }
        else if (targetDirection == Direction.E)
        {
            return Direction.W;
        }

        return Direction.E;
    }

    /// <summary>
    /// Grid Y decreasing means N and X increasing means E. For example, (2,3) to (2,1) is N and
    /// (1,1) to (4,1) is E. Equal or diagonal pairs give None.
    /// </summary>
    public static Direction GetDirectionForCoordinates(RoadCoordinates from, RoadCoordinates to)
    {
        if (from == to)
        {
            return Direction.None;
        }

        if (from.x == to.x)
        {
            if (from.y > to.y)
            {
                return Direction.N;
            }
            else
            {
                return Direction.S;
            }
        }

        if (from.y == to.y)
        {
            if (from.x > to.x)
            {
                return Direction.W;
            }
            else
            {
                return Direction.E;
            }
        }

        return Direction.None;
    }

    /// <summary>
    /// Right turn onto heading N toward the given point; the rotation is delayed and eased with
    /// InQuad. The final state becomes Parking.
    /// </summary>
    public void EnterHighway(Vector3 nextRoadPosition, float turnTime)
    {
        StartCoroutine(ProcessTurn(true, Direction.N, nextRoadPosition, turnTime, Ease.InQuad));
    }

    /// <summary>
    /// Right turn onto heading E toward the given point, with an OutCubic rotation.
    /// </summary>
    public void ExitHighway(Vector3 nextRoadPosition, float turnTime)
    {
        StartCoroutine(ProcessTurn(true, Direction.E, nextRoadPosition, turnTime, Ease.OutCubic));
    }

    /// <summary>
    /// Moves the car along a smoothed corner path while rotating it 90 degrees, then commits the
    /// new heading. A zero destination means the road's exit collider is used, and -1 time means
    /// turnTime is used.
    /// </summary>
    IEnumerator ProcessTurn(bool turnRight, Direction newDirection, Vector3 overrideDestination = default(Vector3), float overrideTurnTime = -1, Ease rotartionEasing = Ease.Linear)
    {
        // The turn sound plays only when boosted above 1.3.
        if (movingCoef > 1.3f)
        {
            AudioHandler.PlayCarTurnSound();
        }

        navigationController.OnMadeTurn(turnRight);

        // Set before any movement so Update stops steering and Turn rejects new attempts.
        state = State.Turning;

        if (OnControlledTurn != null)
        {
            if (TouchController.instance.IsTurnControlled())
            {
                OnControlledTurn();
            }
        }

        // Updated at once so the exit collider below is looked up for the new heading.
        nextDirection = newDirection;

        Vector3 targetAngles = transform.localEulerAngles;
        float newAngle = transform.localEulerAngles.y + 90 * (turnRight ? 1 : -1);
        targetAngles = targetAngles.SetY(newAngle);
        
        Vector3 destinationPosition;
        Direction targetDirection;

        // Destination is the road's exit collider, shifted by 80 percent of the steering offset to
        // keep the lane. For example, an offset of 1 turning to N gives x + 0.8.
        if (overrideDestination == Vector3.zero)
        {
            destinationPosition = currentRoad.GetColliderOnDirection(nextDirection).transform.position.SetY(transformRef.position.y);
            targetDirection = movingDirection;

            switch (newDirection)
            {
                case Direction.N:
                    destinationPosition = destinationPosition.SetX(destinationPosition.x + offsetFromCentre * 0.8f);
                    break;
                case Direction.E:
                    destinationPosition = destinationPosition.SetZ(destinationPosition.z - offsetFromCentre * 0.8f);
                    break;
                case Direction.S:
                    destinationPosition = destinationPosition.SetX(destinationPosition.x - offsetFromCentre * 0.8f);
                    break;
                case Direction.W:
                    destinationPosition = destinationPosition.SetZ(destinationPosition.z + offsetFromCentre * 0.8f);
                    break;
            }
        }
        else
        {
            destinationPosition = overrideDestination;
            // Override paths are built as if the car travels N.
            targetDirection = Direction.N;
        }

        // Control points: 0 is the start; 1 is the start pushed 75 percent of the way along the
        // travel axis; 3 is the destination pulled back 75 percent toward the start on the cross
        // axis; 2 is the corner between them; 4 is the destination. For example, heading N from
        // (0,0,0) to (10,0,20) gives point 1 at z 15, point 3 at x 2.5, and the corner at (0, y,
        // 20).
        var bezierPoints = new Vector3[5];

        bezierPoints[0] = transform.position;
        bezierPoints[1] = bezierPoints[1].AddToX((targetDirection == Direction.N || targetDirection == Direction.S) ? 0 : (destinationPosition.z - bezierPoints[0].z) * 0.75f);

        bezierPoints[1] = transform.position.AddToZ((targetDirection == Direction.N || targetDirection == Direction.S) ? (destinationPosition.z - bezierPoints[0].z) * 0.75f : 0);
        bezierPoints[3] = destinationPosition.AddToX((targetDirection == Direction.N || targetDirection == Direction.S) ? (bezierPoints[0].x - destinationPosition.x) * 0.75f : 0);
        bezierPoints[3] = bezierPoints[3].AddToZ((targetDirection == Direction.N || targetDirection == Direction.S) ? 0 : (bezierPoints[0].z - destinationPosition.z) * 0.75f);
        bezierPoints[4] = destinationPosition;
        Vector3 cornerPoint = new Vector3();
        cornerPoint.x = (targetDirection == Direction.N || targetDirection == Direction.S) ? bezierPoints[1].x : bezierPoints[3].x;
        cornerPoint.y = transformRef.position.y;
        cornerPoint.z = (targetDirection == Direction.N || targetDirection == Direction.S) ? bezierPoints[3].z : bezierPoints[1].z;
        bezierPoints[2] = cornerPoint;
        // The car follows the list returned by Curver.MakeSmoothCurve, not the five raw points.
        bezierPoints = Curver.MakeSmoothCurve(bezierPoints, 8);

        var currentTurnTime = overrideTurnTime == -1 ? turnTime : overrideTurnTime;

        transform.DOPath(bezierPoints, currentTurnTime).SetEase(Ease.Linear);

        // Normal turns rotate linearly for the whole duration and play the lean animation.
        // Override turns start rotating at 30 percent of the time and finish at 75 percent; with 2
        // s that is from 0.6 s to 1.5 s.
        if (overrideTurnTime == -1)
        {
            transform.DORotate(targetAngles, currentTurnTime).SetEase(Ease.Linear);
            RunTurnAnimation(currentTurnTime, turnRight);
        }
        else
        {
            DOVirtual.DelayedCall(currentTurnTime * 0.3f, () =>
            {
                transform.DORotate(targetAngles, currentTurnTime * 0.45f).SetEase(rotartionEasing);
            });
        }

        // The heading, road centre and state change only after the full duration.
        yield return new WaitForSeconds(currentTurnTime);

        lastTurnTime = Time.timeSinceLevelLoad;
        movingDirection = newDirection;
        UpdateRoadConstantValue();

        // A Parking state set during the turn is kept. Override turns end in Parking until SpeedUp
        // releases it; other turns return to MovingCity.
        if (state != State.Parking)
        {
            if (overrideDestination != Vector3.zero)
            {
                state = State.Parking;
            }
            else
            {
                state = State.MovingCity;
            }

            cameraTarget.TurnToMoveChange();
        }
    }

    /// <summary>
    /// Lerps Euler angles toward yaw 90 by the fraction of the starting X distance covered, for
    /// turnTime seconds.
    /// </summary>
    IEnumerator UpdateRotation(Vector3 finalPosition, float turnTime)
    {
        float timer = 0;
        float targerX = finalPosition.x;
        float startDelta = targerX - transformRef.position.x;

        Vector3 startRotation = transformRef.eulerAngles;
        Vector3 targetRotation = default(Vector3).SetY(90);

        while (timer < turnTime)
        {
            transformRef.eulerAngles = Vector3.Lerp(startRotation, targetRotation, 1 - (targerX - transformRef.position.x) / startDelta);

            Debug.Log("coef: " + (1 - (targerX - transformRef.position.x)) + "   val: " + transformRef.eulerAngles);
            timer += Time.deltaTime;

            yield return null;
        }
    }

    #endregion

    /// <summary>
    /// Parks at the parking spot the navigation controller gives for this road and heading, at the
    /// car's current height.
    /// </summary>
    public void TrySeatAPassenger()
    {
        if (shouldPark)
        {
            StartCoroutine(SeatAPassengerCoroutine(NavigationController.GetParkingPosition(currentRoad, nextDirection).SetY(transformRef.position.y), true));
        }
    }

    #region Car turn animation

    /// <summary>
    /// Stops any running lean animation first so two never drive the animator at once.
    /// </summary>
    public void RunTurnAnimation(float turnTime, bool turnRight)
    {
        if (currentTurnAnimation != null)
        {
            StopCoroutine(currentTurnAnimation);
        }

        currentTurnAnimation = StartCoroutine(TurnAnimation(turnTime, turnRight));
    }

    /// <summary>
    /// Ramps lean to ±1 over a quarter of the turn time, then back to 0 over another quarter; with
    /// 1.5 s each phase lasts 0.375 s. It then ramps side speed back in.
    /// </summary>
    IEnumerator TurnAnimation(float turnTime, bool turnRight)
    {
        animator.SetBool(isTurningParameter, true);
        float target = turnRight ? 1 : -1;
        float turnCoef = 0;
        float timer = 0;
        float timerTarget = turnTime / 4;
        while (timer < timerTarget)
        {
            turnCoef = target * (timer / timerTarget);
            animator.SetFloat(turnVelosityParameter, turnCoef);

            timer += Time.deltaTime;
            yield return null;
        }

        timer = 0;
        timerTarget = turnTime / 4;
        while (timer < timerTarget)
        {
            turnCoef = target - ((timer / timerTarget) * target);
            animator.SetFloat(turnVelosityParameter, turnCoef);

            timer += Time.deltaTime;
            yield return null;
        }

        StartCoroutine(SpeedLerp());

        currentTurnAnimation = null;
        animator.SetBool(isTurningParameter, false);
    }

    /// <summary>
    /// Drops side speed to 0 and raises it linearly back to its previous value over 1 s, so after
    /// 0.5 s a speed of 3 is back at 1.5.
    /// </summary>
    IEnumerator SpeedLerp()
    {
        float startValue = currentSideSpeed;
        currentSideSpeed = 0;

        float timer = 0;
        float time = 1;
        while (timer < time)
        {
            currentSideSpeed = startValue * timer / time;
            timer += Time.deltaTime;
            yield return null;
        }

        currentSideSpeed = startValue;
    }
    #endregion

    #region Custom destination seat

    /// <summary>
    /// Only marks the request; parking happens when the next road is entered.
    /// </summary>
    public void SeatAPassenger(bool takeAClient)
    {
        PlayStartCarSound();
        shouldPark = true;
        takeAPassenger = takeAClient;
    }

    /// <summary>
    /// Highway parking starts at once at the given position.
    /// </summary>
    public void SeatAPassengerOnHighway(bool takeAClient, Vector3 parkingPosition)
    {
        Debug.Log("Seat a passenger on highway");
        PlayStartCarSound();
        takeAPassenger = takeAClient;
        StartCoroutine(SeatAPassengerCoroutine(parkingPosition, false));
    }

    /// <summary>
    /// Freezes control: Parking state, touch input off, animator off, throttle and speed zeroed,
    /// engine paused. It then drives the car into the spot and, for taxi missions, hands over to
    /// the cutscene.
    /// </summary>
    IEnumerator SeatAPassengerCoroutine(Vector3 parkingPosition, bool parkingOnCity)
    {
        state = State.Parking;
        shouldPark = false;
        TouchController.Active = false;
        animator.SetFloat(sideVelosityParameter, 0);
        animator.enabled = false;
        forwardMoveCoef = 0;
        movingCoef = 0;
        EnableEngineSound(false);

        // 1 s in the city, 2 s on the highway, with the default parkingTime.
        float parkingTimer = parkingTime * (parkingOnCity ? 1 : 2);

        transformRef.DOMove(parkingPosition.SetY(transformRef.position.y), parkingTimer, false).SetEase(Ease.Linear);
        // Turns only around Y to face the parking point, over half the parking time.
        transformRef.DORotate(Quaternion.LookRotation(parkingPosition - transformRef.position).eulerAngles.SetX(0).SetZ(0), parkingTimer / 2);

        // At 75 percent, rotation to the final heading starts over half the time, so it finishes
        // after the coroutine's last quarter. In the city that is 0.75 s + 0.5 s = 1.25 s.
        yield return new WaitForSeconds(parkingTimer * 0.75f);

        transformRef.DORotate(GetRotationForDirection(parkingOnCity ? nextDirection : Direction.N), parkingTimer / 2);

        yield return new WaitForSeconds(parkingTimer * 0.25f);

        // On the highway, reaching the spot also completes the destination.
        if (MissionsController.CurrentMission == MissionType.Taxi)
        {
            TaxiCutsceneController.instance.StartCutscene(takeAPassenger);
            navigationController.HideParkingCarModel();

            if (CurrentDriveMode == DriveMode.Highway)
            {
                missionsController.OnDestinationReached();
            }
        }
    }

    /// <summary>
    /// Yaw per heading: N 0, E 90, S 180, W 270. Any other value gives zero.
    /// </summary>
    public static Vector3 GetRotationForDirection(Direction direction)
    {
        switch (direction)
        {
            case Direction.N:
                return Vector3.zero;
            case Direction.E:
                return new Vector3(0, 90, 0);
            case Direction.S:
                return new Vector3(0, 180, 0);
            case Direction.W:
                return new Vector3(0, 270, 0);
        }

        return Vector3.zero;
    }

    /// <summary>
    /// Switching to MovingHighway resumes highway movement and the speed effect.
    /// </summary>
    public void RunEnterHighwayAnimation()
    {
        animator.SetTrigger(enterHighwayParameter);
        state = State.MovingHighway;
    }

    public void RunExitHighwayAnimation()
    {
        animator.SetTrigger(exitHighwayParameter);
    }

    #endregion

    /// <summary>
    /// Update overwrites Y on every frame it is not frozen, so this height only lasts while Stunned
    /// or Parking.
    /// </summary>
    public void ResetCarHeight()
    {
        transformRef.position = transformRef.position.SetY(0.27f);
    }

    /// <summary>
    /// Requesting the type already active does nothing.
    /// </summary>
    public void InitCar(CarType carToEnable)
    {
        if (currentCarType == carToEnable)
        {
            return;
        }

        currentCarType = carToEnable;
        StartCoroutine(SwitchCarAnimation(carToEnable));
    }

    /// <summary>
    /// Always uses the middle-level model of the chosen type. The new model drops in from height 12
    /// while the old one is removed and a fresh animator is attached.
    /// </summary>
    IEnumerator SwitchCarAnimation(CarType carToEnable)
    {
        var currentCarModel = CarModel;

        GameObject newCarModel;

        switch (carToEnable)
        {
            case CarType.Taxi:
                carModelRef = newCarModel = taxiMiddleModel;
                carSpeedCoef = taxiCarSpeedCoef;
                break;
            case CarType.Police:
                carModelRef = newCarModel = policeMiddleModel;
                carSpeedCoef = policeCarSpeedCoef;
                break;
            case CarType.FireFight:
            default:
                carModelRef = newCarModel = fireFightMiddleModel;
                carSpeedCoef = fireCarSpeedCoef;
                break;
        }

        // Raises the navigation arrow above the new model.
        navigationArrowObject.transform.localPosition = navigationArrowObject.transform.localPosition.SetY(4.3f);

        newCarModel.transform.rotation = currentCarModel.transform.rotation;
        newCarModel.transform.SetParent(transformRef);
        newCarModel.SetActive(true);

        AudioHandler.PlayCarChangingSound();
        // Starts 12 units up and falls to the settled height over 1.2 s, accelerating.
        newCarModel.transform.localPosition = new Vector3(0, ROAD_WIDTH);
        newCarModel.transform.DOLocalMoveY(MODEL_HEIGHT, 1.2f).SetEase(Ease.InCubic);

        // After 1 s, before the drop ends, the old model is detached.
        yield return new WaitForSeconds(1f);

        currentCarModel.transform.SetParent(null);
        // Destroy takes effect at the end of the frame, so one frame is waited before adding a new
        // Animator.
        Destroy(animator);

        yield return null;

        animator = gameObject.AddComponent<Animator>();

        yield return new WaitForSeconds(0.2f);

        currentCarModel.SetActive(false);
        animator.runtimeAnimatorController = cityCarAnimatorController;
        animator.SetTrigger(carChangedParameter);
        // Self-assignment re-runs the mode init through the setter.
        CurrentDriveMode = CurrentDriveMode;
        SetEngineSoundType(carToEnable);
        UIManager.instance.UpdateSpeedometer(currentCarType);
    }

    public void OnCriminalsHit()
    {
        animator.SetTrigger(onCriminalsHitParameter);
        StartCoroutine(BackBump());
    }

    /// <summary>
    /// Zeroes the throttle and lets the touch controller start the engine sound.
    /// </summary>
    public void PlayStartCarSound()
    {
        forwardMoveCoef = 0;
        touchController.AllowStartCarEngineSound();
    }

    public void TurnOnPoliceSirenLight()
    {
        policeSireneObject.SetActive(true);
    }

    /// <summary>
    /// Replays the siren every 7 s until StopPoliceSiren stops the loop.
    /// </summary>
    public void PlayPoliceSiren()
    {
        policeSireneObject.SetActive(true);
        policeSirenCoroutine = StartCoroutine(PoliceSirenCoroutine());
    }

    IEnumerator PoliceSirenCoroutine()
    {
        while (true)
        {
            Game.AudioHandler.PlayPoliceSiren();
            yield return new WaitForSeconds(7);
        }
    }

    public void StopPoliceSiren()
    {
        if (policeSirenCoroutine != null) StopCoroutine(policeSirenCoroutine);
        Game.AudioHandler.StopPoliceSiren();
        policeSireneObject.SetActive(false);
    }

    /// <summary>
    /// The capture zone is activated only in the highway catching phase.
    /// </summary>
    public void OnHighwayEntered()
    {
        if (MissionsController.CurrentState == MissionsController.State.PoliceCatchACriminalHighwayCatching)
        {
            criminalsCaptureZone.Activate();
        }
    }

    public void DisableCriminalsCaptureZone()
    {
        criminalsCaptureZone.Disable();
    }

    /// <summary>
    /// Ends the chase: capture zone off, touch input off, engine paused.
    /// </summary>
    public void OnCriminalCatched()
    {
        DisableCriminalsCaptureZone();
        TouchController.Active = false;
        EnableEngineSound(false);
    }

    public void ShakeACar()
    {
        transformRef.DOShakePosition(0.3f, 0.1f, 5);
    }

    /// <summary>
    /// Returns the wink clip's length, which the caller can use as a wait time.
    /// </summary>
    public float PlayTaxiDriverAnimation()
    {
        _taxiDriverAnimation.gameObject.SetActive(true);
        _taxiDriverAnimation.enabled = true;
        _taxiDriverAnimation.SetTrigger("OpenWindow");
        return Utils.GetClipLength(_taxiDriverAnimation, "T_idle_carglass_wink");//return length
    }

    public void ActivateDriverAnimation()
    {
        _taxiDriverAnimation.enabled = false;
        _taxiDriverAnimation.gameObject.SetActive(true);
    }

    public void DeactivateDriverAnimation()
    {
        _taxiDriverAnimation.enabled = false;
        _taxiDriverAnimation.gameObject.SetActive(false);
    }

    private void EnableCarLight(bool enable)
    {
        foreach (var item in _carLights)
        {
            item.enabled = enable;
        }
    }

    public void EnableEngine(bool enableState)
    {
        engineSource.enabled = enableState;
    }

    #region Feel Like Trash

    /// <summary>
    /// Emission stays at zero unless movingCoef exceeds 1.2. Above that, the target is max emission
    /// times movingCoef / 1.5, and the rate moves toward it by at most 70 per second; at 1.35 the
    /// target is 0.9 of max. Outside moving states, or with touch disabled, it drops to zero at
    /// once.
    /// </summary>
    private void UpdateSpeedEffect(float movingSpeed)
    {
        var emission = _speedEffect.emission;
        if (TouchController.instance.enabled && (state == State.MovingHighway || state == State.MovingCity))
        {
            var maxMovingSpeed = 1f + maxSpeedBoostCity;
            var koeff = movingSpeed > 1.2f ? Mathf.Clamp(movingSpeed / maxMovingSpeed, 0f, 1f) : 0f;
            emission.rateOverTime = Mathf.MoveTowards(emission.rateOverTime.constant, _maxSpeedEffectEmission * koeff, 70 * Time.deltaTime);
        }
        else
        {
            emission.rateOverTime = 0f;
        }
    }

    #endregion

    #region EngineSound

    /// <summary>
    /// Both loops start paused. The engine-sound methods below decide which one is heard.
    /// </summary>
    private void InitEngineSounds()
    {
        taxiEngine = AudioController.Play("taxi_engine 2-9").Group(StreamGroup.FX).Loop(true).Start();
        taxiEngine.Pause(true);
        taxiEngine.Volume(0.55f);
        truckEngine = AudioController.Play("truck_engine").Group(StreamGroup.FX).Loop(true).Start();
        truckEngine.Pause(true);
        truckEngine.Volume(0.35f);
    }

    /// <summary>
    /// Pitch is 3 * clamp(movingCoef / 1.5, 0.3, 0.85), so it ranges from 0.9 to 2.55; at 0.9 it is
    /// 3 * 0.6 = 1.8. Both loops get the same pitch whether paused or not.
    /// </summary>
    private void EngineSoundController(float movingSpeed)
    {
        var maxMovingSpeed = 1f + maxSpeedBoostCity;
        float minPich = 0.3f;
        float maxPich = 0.85f;
        //Calculating needed pitch level
        float neededPitch = 3 * Mathf.Clamp(movingSpeed / maxMovingSpeed, minPich, maxPich);
        taxiEngine.Pitch(neededPitch);
        truckEngine.Pitch(neededPitch);
    }

    public void MuteEngine(bool mute)
    {
        taxiEngine.Mute(mute);
        truckEngine.Mute(mute);
    }

    /// <summary>
    /// Unpauses the loop for the car type and pauses the other. If EnableEngineSound(true) has run
    /// before, it also calls it to mark the engine as enabled.
    /// </summary>
    private void SetEngineSoundType(CarType typeOfCar)
    {
        if (typeOfCar == CarType.FireFight)
        {
            taxiEngine.Pause(true);
            truckEngine.Pause(false);
            truckEngine.Volume(0.35f);
        }
        else
        {
            taxiEngine.Pause(false);
            truckEngine.Pause(true);
            taxiEngine.Volume(0.55f);
        }

        if (engineSoundWasPlayed)
        {
            EnableEngineSound(true);
        }
    }

    /// <summary>
    /// True unpauses the loop matching currentCarType and records that the engine sound has played.
    /// False pauses both loops.
    /// </summary>
    public void EnableEngineSound(bool engineState)
    {
        IsEngineEnabled = engineState;
        if (engineState)
        {
            engineSoundWasPlayed = true;
            if (currentCarType == CarType.FireFight)
            {
                truckEngine.Pause(false);
                taxiEngine.Pause(true);
            }
            else
            {
                truckEngine.Pause(true);
                taxiEngine.Pause(false);
            }
        }
        else
        {
            truckEngine.Pause(true);
            taxiEngine.Pause(true);
        }
    }

    #endregion
}
