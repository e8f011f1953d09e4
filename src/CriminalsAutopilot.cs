/*
 * Drives the criminals' getaway car in a police chase, in two modes. In city mode it follows
 * navigation info from crossroad to crossroad, weaves sideways around a lane centre line and tunes
 * its speed to stay a shifting distance from the player. In highway mode it stays ahead of the
 * player on fixed lanes and changes lanes at random. OnEnable starts a ramming approach on the
 * player and a road-position poll. EnableNavigation then starts periodic coroutines that loop
 * until state becomes Idle. The IsHided flag links speed control to an escape countdown, and turns
 * are DOTween paths that hold state at Turning until they end.
 */
using DG.Tweening;
using Game;
using UnityEngine;

public class CriminalsAutopilot : MonoBehaviour
{
    /// <summary>
    /// Idle stops Update movement and ends the periodic loops. NavigationMoving is city driving and
    /// MovingHighway is highway driving. Turning holds while a turn tween owns the transform.
    /// </summary>
    public enum State { Idle, NavigationMoving, MovingHighway, Turning }
    /// <summary>
    /// Only UpdateMovingSpeed writes this. Entering Axcelerating is the moment a new random speed
    /// boost is drawn.
    /// </summary>
    public enum SpeedState { Normal, Axcelerating, Decelerating }
    public enum DriveMode { City, Highway }

    /// <summary>
    /// Assigned in Awake, so it refers to the most recently awakened instance.
    /// </summary>
    public static CriminalsAutopilot instance;

    [Header("Settings")]
    public float turnTime = 0.5f;
    public float distanceToPlayerCity = 35f;
    public float distanceToPlayerHighway = 15f;
    public float maxAllowedDistanceToPlayerCity = 120f;
    public float maxAllowedDistanceToPlayerHighway = 60f;
    public float maxSpeedBoost = 8f;
    public float axceleration = 1f;
    public float sideSpeedCoef;
    /// <summary>
    /// The x coordinate (north/south travel) or z coordinate (east/west travel) of the next
    /// crossroad. UpdateNavInfo sets it, and it serves as the centre line that positionDelta and
    /// the side target are measured from.
    /// </summary>
    public float roadConstantValue;
    public float sideSpeed = 1;
    public float maxSideOffset = 2;
    public float rotateAnimationCoef = 2f;
    public float highwayBeforeCaptureDelay = 30;
    public float criminalsSearchTime = 30;
    /// <summary>
    /// Signed sideways offset from roadConstantValue, computed in Update so that positive always
    /// means right of the travel direction. ProcessTurn carries 80% of it onto the new road.
    /// </summary>
    public float positionDelta = 0;
    /// <summary>
    /// Desired sideways offset. ChangeSideTarget eases it within plus or minus maxSideOffset, and
    /// Update steers the car toward it.
    /// </summary>
    public float sideTargetDelta = 0f;
    public float animatorParameter = 0f;
    /// <summary>
    /// Distance to the player divided by maxAllowedDistanceToPlayer, refreshed once a second by
    /// CheckDistanceToPlayer. A value of -1 means no measurement is running.
    /// </summary>
    public float distanceToPlayerState = -1;
    public LayerMask carsLayerMask;
    public Line currentLine = Line.Central;
    public Direction currentMoveDirection;
    public State state = State.Idle;
    public DriveMode driveMode = DriveMode.City;
    /// <summary>
    /// Upper bound of the random delay before a highway lane change begins.
    /// </summary>
    private float outrunRandomDelay = .15f;

    private SpeedState speedState = SpeedState.Normal;

    [Header("References")]
    public Transform redCarModelTransform;
    public Transform blueCarModelTransform;
    [HideInInspector]
    public Transform currentCarModelTransform;
    public Animator animator;
    public RuntimeAnimatorController animatorController;
    public Transform destinationTransform;

    // refs
    private CarController carController;
    private NavigationController navigationController;
    private Vector3 destination;
    private Transform transformRef;
    /// <summary>
    /// The current route leg. It is null until EnableNavigation runs, and OnNewRoadEntered ignores
    /// road changes until then.
    /// </summary>
    private NavigationController.AutopilotNavInfo navInfo;
    private RaycastHit hit;
    private Road currentRoad;
    private Coroutine hideTimerCoroutine;
    private Coroutine sideMovingDirControllerCoroutine;
    private Coroutine distanceToPlayerControllerCoroutine;
    private Coroutine checkDistanceToPlayerCoroutine;
    /// <summary>
    /// True from OnEnable until the first destination is reached. It selects the first-arrival
    /// branch in OnDestinationReached.
    /// </summary>
    private bool movingToIntermediatePoint = false;
    /// <summary>
    /// Set by InfinitAxcelerate. In city mode it stops UpdateMovingSpeed from overriding the steady
    /// acceleration.
    /// </summary>
    private bool infinitAxceleration = false;
    private bool autoUpdateMovingSpeed = false;
    private bool isHided = false;
    private bool enteredHighway = false;
    private float movingSpeed;
    private float normalDistanceToPlayer;
    private float maxAllowedDistanceToPlayer;
    private float speedAdditionGoal;
    private float currentSpeedAddition;
    /// <summary>
    /// Speed floor enforced at the end of UpdateMovingSpeed and the target speed when falling back.
    /// </summary>
    private float minimalSpeed;
    private float currentSideSpeed;
    private float maxMoveSpeed;
    private float currentPositionDelta = 0f;
    private float targetXHighwayPosition = 0;
    private float lastHighwayTurnTime = 0;
    /// <summary>
    /// Random scale between 0.6 and 1 set by DistanceToPlayerController. It keeps its default of 0
    /// until first set, and 0 makes axcelCoef 0, which counts as being too close.
    /// </summary>
    private float normalDistanceToPlayerCoef;
    private float timeBeforeCriminalsEscape;
    /// <summary>
    /// Extra speed added on top of the player's speed while accelerating. It is redrawn only when
    /// acceleration starts and starts at 0.
    /// </summary>
    private float randomAdition;
    /// <summary>
    /// Highway-only boost: half the player's speed while within distanceToPlayerHighway along z,
    /// otherwise 0.
    /// </summary>
    private float extraSpeedAddition = 0;
    private float axcelCoef;
    /// <summary>
    /// Level time at which the following-distance scale is next redrawn.
    /// </summary>
    private float distanceToPlayerUpdateTime = 0;
    /// <summary>
    /// Level time at which the next side target is chosen. ProcessTurn resets it to 0 so a new
    /// target comes soon after a turn.
    /// </summary>
    private float sideTargetUpdateTime = 0;
    /// <summary>
    /// Animator parameter hashes, computed once in Start.
    /// </summary>
    private int sideVelosityParameter;
    private int enterHighwayParameter;
    private int exitHighwayParameter;
    [Header("Dev")]
    public LineRenderer lineRend;

    /// <summary>
    /// Changing the value shows or hides the escape countdown. Setting the same value again does
    /// nothing, so UpdateMovingSpeed can assign it every frame without restarting the timer.
    /// </summary>
    private bool IsHided
    {
        get
        {
            return isHided;
        }
        set
        {
            if (isHided != value)
            {
                isHided = value;

                if (isHided)
                {
                    ActivateHidedTimer();
                }
                else
                {
                    DeactivateHidedTimer();
                }
            }
        }
    }

    public Road CurrentRoad { get { return currentRoad; } }
    public bool MovingToIntermediatePoint { get { return movingToIntermediatePoint; } }

    private void Awake()
    {
        instance = this;
    }

    // Use this for initialization
    private void Start() {
        // Cached in Start. On the very first activation OnEnable runs before Start, when
        // carController is still null, so the turn subscription comes from here. Later activations
        // subscribe in OnEnable, and DisableCar removes that subscription.
        carController = CarController.instance;
        carController.OnTurnStart += OnPlayerWillTurn;
        navigationController = NavigationController.instance;

        transformRef = transform;

        // The floor is half the player's city speed; for example, a city speed of 20 gives a floor
        // of 10.
        minimalSpeed = carController.moveSpeedCity * 0.5f;
        maxMoveSpeed = CarController.instance.MaxAllowedSpeedCity;
        sideVelosityParameter = Animator.StringToHash("sideVelosity");
        enterHighwayParameter = Animator.StringToHash("enterHighway");
        exitHighwayParameter = Animator.StringToHash("exitHighway");
    }

    /// <summary>
    /// Shows the blue model for car-stealing missions and the red one for all others. The unused
    /// model is detached and hidden, and the chosen one is parented at the local origin with zero
    /// rotation.
    /// </summary>
    public void InitializeCar(MissionsController.PoliceMissionType currentPoliceMission)
    {
        if (currentPoliceMission == MissionsController.PoliceMissionType.CarStealing)
        {
            currentCarModelTransform = blueCarModelTransform;
            redCarModelTransform.SetParent(null);
            redCarModelTransform.gameObject.SetActive(false);
            blueCarModelTransform.gameObject.SetActive(true);
            blueCarModelTransform.SetParent(transform);
            blueCarModelTransform.localPosition = Vector3.zero;
        }
        else
        {
            currentCarModelTransform = redCarModelTransform;
            blueCarModelTransform.SetParent(null);
            blueCarModelTransform.gameObject.SetActive(false);
            redCarModelTransform.gameObject.SetActive(true);
            redCarModelTransform.SetParent(transform);
            redCarModelTransform.localPosition = Vector3.zero;
        }
        enteredHighway = false;
        currentCarModelTransform.localEulerAngles = new Vector3();
        // The old Animator is destroyed, and a fresh one with the city controller is added 0.1 s
        // later. Destroy takes effect only after the current frame, so adding straight away would
        // overlap with the component being removed.
        Destroy(animator);

        DOVirtual.DelayedCall(0.1f, ()=>
        {
            animator = gameObject.AddComponent<Animator>();
            animator.runtimeAnimatorController = animatorController;
        });
    }

    /// <summary>
    /// Resets the car to its first city leg, heading for the intermediate point, and starts the
    /// ramming approach. transformRef is set here as well because, on first activation, OnEnable
    /// runs before Start.
    /// </summary>
    public void OnEnable()
    {
        HitPlayerCar();
        movingToIntermediatePoint = true;
        driveMode = DriveMode.City;
        state = State.Idle;
        transformRef = transform;
        normalDistanceToPlayer = distanceToPlayerCity;
        maxAllowedDistanceToPlayer = maxAllowedDistanceToPlayerCity;
        if (carController != null)
        {
            carController.OnTurnStart += OnPlayerWillTurn;
        }
        // Polls road coordinates for as long as driveMode stays City.
        StartCoroutine(NavigationPositionUpdate());
    }



    /// <summary>
    /// Moves the car each frame. City mode drives toward destinationTransform with sideways
    /// weaving; highway mode drives forward and eases toward the target lane's x.
    /// </summary>
    private void Update()
    {
        // Pressing R runs the same face-to-face check as a player turn, passing a null transform.
        if(Input.GetKeyDown(KeyCode.R))
        {
            OnPlayerWillTurn(null);
        }

        if (driveMode == DriveMode.City)
        {
            // During Turning the DOTween path owns the transform, so city movement is skipped.
            if (state != State.NavigationMoving)
            {
                return;
            }

            if (autoUpdateMovingSpeed && !infinitAxceleration)
                UpdateMovingSpeed();

            transformRef.position = Vector3.MoveTowards(transformRef.position, destinationTransform.position, movingSpeed * Time.deltaTime);

            // Each branch is oriented so that positive means right of the heading. For example,
            // heading E with roadConstantValue 100 and z 98.5 gives positionDelta 1.5, which is to
            // the right because right of +x is -z.
            if (currentMoveDirection == Direction.N)
            {
                positionDelta = transformRef.position.x - roadConstantValue;
            }
            else if (currentMoveDirection == Direction.E)
            {
                positionDelta = roadConstantValue - transformRef.position.z;
            }
            else if (currentMoveDirection == Direction.S)
            {
                positionDelta = roadConstantValue - transformRef.position.x;
            }
            else if (currentMoveDirection == Direction.W)
            {
                positionDelta = transformRef.position.z - roadConstantValue;
            }


            // Negated, clamped gap between the target and current offsets. For example, a target
            // of 2 and a current offset of 0.5 gives -1.
            animatorParameter = -Mathf.Clamp(sideTargetDelta - positionDelta, -1f, 1f);

            if (animator == null || animator.runtimeAnimatorController == null)
            {
                StartCoroutine(ReassigningAnimatorCoroutine());
            }
            else
            {
                animator.SetFloat(sideVelosityParameter, animatorParameter);
            }

            // The sign maps sideTargetDelta back to world space so it matches the positionDelta
            // convention: N and W add the offset, E and S subtract it. The Lerp factor sideSpeed
            // times deltaTime closes a fixed fraction of the gap each frame.
            int sideSign = ((currentMoveDirection == Direction.N || currentMoveDirection == Direction.W ? 1 : -1));

            if (currentMoveDirection == Direction.N || currentMoveDirection == Direction.S)
            {
                transformRef.position = transformRef.position.SetX(Mathf.Lerp(transformRef.position.x, roadConstantValue + sideTargetDelta * sideSign, sideSpeed * Time.deltaTime));
            }
            else
            {
                transformRef.position = transformRef.position.SetZ(Mathf.Lerp(transformRef.position.z, roadConstantValue + sideTargetDelta * sideSign, sideSpeed * Time.deltaTime));
            }
        }
        else
        {
            if (state != State.MovingHighway)
                return;

            UpdateMovingSpeed();

            // On the highway, z is the forward axis. Near the player the car is raised to at least
            // the player's speed plus a boost of half the player's speed, so it pulls away.
            var deltaZ = Mathf.Abs(transformRef.position.z - carController.transformRef.position.z);
            if (deltaZ < distanceToPlayerHighway)
            {
                if (movingSpeed < carController.GetCurrentSpeed())
                {
                    movingSpeed = carController.GetCurrentSpeed();
                }
                extraSpeedAddition = carController.GetCurrentSpeed()* 0.5f;
            }
            else
            {
                extraSpeedAddition = 0;
            }

            // The car is never allowed to fall behind the player; it is snapped to 5 units ahead
            // in z.
            if(transformRef.position.z < carController.transform.position.z)
            {
                transformRef.position = transformRef.position.SetZ(carController.transform.position.z + 5);
            }

            transformRef.position = Vector3.MoveTowards(transformRef.position, destinationTransform.position, (movingSpeed + extraSpeedAddition) * Time.deltaTime);
            var xDelta = Mathf.Abs(targetXHighwayPosition - transformRef.position.x);

            if (animator == null || animator.runtimeAnimatorController == null)
            {
                StartCoroutine(ReassigningAnimatorCoroutine());
            }
            else
            {
                animator.SetFloat(sideVelosityParameter, Mathf.Clamp(transformRef.position.x - targetXHighwayPosition, -1f, 1f));
            }

            // Lateral easing stops once the car is within 0.01 of the lane x.
            if (xDelta > 0.01f)
            {
                transformRef.position = transformRef.position.SetX(Mathf.Lerp(transformRef.position.x, targetXHighwayPosition, sideSpeed * Time.deltaTime));
            }

        }
    }

    /// <summary>
    /// On each physics step, converts the car position to road coordinates. When those differ from
    /// the current road and a road exists there, the new road is reported. Nothing happens while
    /// currentRoad is null, that is, before EnableNavigation.
    /// </summary>
    private System.Collections.IEnumerator NavigationPositionUpdate()
    {
        while (driveMode == DriveMode.City)
        {
            RoadCoordinates coordinates = NavigationController.GetCoordinatesForPosition(transformRef.position);
            if (currentRoad != null && currentRoad.coordinates != coordinates)
            {
                Road enteredRoad = navigationController[coordinates];

                if (enteredRoad != null)
                {
                    OnNewRoadEntered(enteredRoad);
                }
            }
            yield return new WaitForFixedUpdate();
        }
    }

    /// <summary>
    /// Records the road just entered. On reaching the leg's target crossroad, it either finishes
    /// the route (finalPoint) or advances to the next leg.
    /// </summary>
    private void OnNewRoadEntered(Road newRoad)
    {
        if (navInfo == null) return;

        currentRoad = newRoad;

        if (newRoad == navInfo.nextCrossroad)
        {
            if (navInfo.finalPoint)
            {
                Debug.Log("Destination reached: road " + newRoad.name);
                OnDestinationReached(false);
            }
            else
            {                
                UpdateNavInfo();
            }
        }
    }

    /// <summary>
    /// axcelCoef is distance divided by normalDistanceToPlayer, times normalDistanceToPlayerCoef.
    /// For example, distance 28, normal 35 and coef 0.8 give 0.64, which is below 0.9, so the car
    /// speeds up. Between 0.9 and 1.1 the speed is left as it is. Above 1.1 it eases toward
    /// minimalSpeed, and above 2 the car counts as hidden, which starts the escape countdown.
    /// </summary>
    private void UpdateMovingSpeed()
    {
        var distanceToPlayer = Vector3.Magnitude(transformRef.position - carController.transformRef.position);

        axcelCoef = distanceToPlayer / normalDistanceToPlayer * normalDistanceToPlayerCoef;
        
        if (axcelCoef < 0.9)
        {
            if(movingSpeed < carController.CurrentMovingSpeed && speedState != SpeedState.Axcelerating)
            {
                speedState = SpeedState.Axcelerating;
                // The target speed is the player's speed plus this draw, so a player at 20 gives a
                // target of 42 to 46. Each call closes 1% of the gap.
                randomAdition = Random.Range(carController.CurrentMovingSpeed * 1.1f, carController.CurrentMovingSpeed * 1.3f);
            }
            movingSpeed = Mathf.Lerp(movingSpeed, carController.CurrentMovingSpeed + randomAdition, 0.01f);
            IsHided = false;
        }
        else if (axcelCoef > 1.1f)
        {
            if (movingSpeed > carController.CurrentMovingSpeed && speedState != SpeedState.Decelerating)
            {
                speedState = SpeedState.Decelerating;
            }
            movingSpeed = Mathf.Lerp(movingSpeed, minimalSpeed, 0.01f);
            if(axcelCoef > 2f)
            {
                // Between 1.1 and 2 IsHided is left unchanged, so a countdown already running
                // continues until the car is back within 0.9.
                IsHided = true;
            }
        }
        else
        {
            if (speedState != SpeedState.Normal)
            {
                speedState = SpeedState.Normal;
            }
            IsHided = false;
        }
        if (movingSpeed < minimalSpeed)
        {
            movingSpeed = minimalSpeed;
        }
    }


    /// <summary>
    /// Checks once a second until Idle. While in NavigationMoving and past the deadline, it draws a
    /// new coef and a next deadline 4 to 8 s away. A smaller coef moves the speed-up threshold
    /// further out: with coef 0.6 and normal 35, the car accelerates while closer than 52.5.
    /// </summary>
    public System.Collections.IEnumerator DistanceToPlayerController()
    {
        while (state != State.Idle)
        {
            if(state == State.NavigationMoving)
            {
                if (distanceToPlayerUpdateTime < Time.timeSinceLevelLoad)
                {
                    normalDistanceToPlayerCoef = Random.Range(0.6f, 1);
                    distanceToPlayerUpdateTime = Time.timeSinceLevelLoad + Random.Range(4f, 8f);
                }
            }
            yield return new WaitForSeconds(1);
        }
    }

    /// <summary>
    /// Once a second until Idle, it starts a new side-target ease if the 2 to 6 s deadline has
    /// passed and the car is in NavigationMoving.
    /// </summary>
    private System.Collections.IEnumerator SideMovingDirectionController()
    {
        while (state != State.Idle)
        {
            if (state == State.NavigationMoving)
            {
                if (sideTargetUpdateTime < Time.timeSinceLevelLoad)
                {
                    StartCoroutine(ChangeSideTarget());
                    sideTargetUpdateTime = Time.timeSinceLevelLoad + Random.Range(2f, 6f);
                }
            }

            yield return new WaitForSeconds(1);
        }
    }

    /// <summary>
    /// Picks a random offset within plus or minus maxSideOffset and eases sideTargetDelta toward it
    /// at 1 unit per second from the old value. For example, a new value of -1.5 takes 1.5 s.
    /// </summary>
    private System.Collections.IEnumerator ChangeSideTarget()
    {
        float newDelta = 0;


        if(currentMoveDirection == Direction.N || currentMoveDirection == Direction.S)
        {
            newDelta = Random.Range(-maxSideOffset, maxSideOffset);
        }
        else if (currentMoveDirection == Direction.E || currentMoveDirection == Direction.W)
        {
            newDelta = Random.Range(-maxSideOffset, maxSideOffset);
        }

        float deltaOldValue = sideTargetDelta;

        float timer = 0f;
        float moveSpeed = 1;
        float changeTime = Mathf.Abs(newDelta) / moveSpeed;

        while (timer < changeTime)
        {
            sideTargetDelta = Mathf.Lerp(deltaOldValue, newDelta, timer / changeTime);
            timer += Time.deltaTime;
            yield return null;
        }
    }

    private void HitPlayerCar()
    {
        StartCoroutine(HitPlayerCoroutine());
    }

    /// <summary>
    /// Phase one waits until the player is within 3 units along the player's travel axis. Phase two
    /// drives at the target until within 3 units, then reports the hit, aligns with the player's
    /// heading and reports the destination. Seven seconds later the launch road settings are reset.
    /// The first yield also ensures carController, assigned in Start, is set before it is used.
    /// </summary>
    private System.Collections.IEnumerator HitPlayerCoroutine()
    {
        yield return null; // to account for transform.parent change instantly

        bool waitingForPlayer = true;

        float delta = 0;

        while (waitingForPlayer)
        {
            if (carController.movingDirection == Direction.N || carController.movingDirection == Direction.S)
            {
                delta = carController.transformRef.position.z - transformRef.position.z;
            }
            else
            {
                delta = carController.transformRef.position.x - transformRef.position.x;
            }

            if (Mathf.Abs(delta) < 3f)
            {
                waitingForPlayer = false;
            }
            yield return null;
        }

        bool gettingClose = true;

        while(gettingClose)
        {
            // Speed is 1.2 times the player's speed, raised to 1.2 times city speed when the
            // player is slower than city speed. For example, a player at 10 with a city speed of
            // 20 gives 24.
            float moveSpeed = carController.CurrentMovingSpeed * 1.2f;

            if(moveSpeed < carController.moveSpeedCity)
            {
                moveSpeed = carController.moveSpeedCity * 1.2f;
            }

            transformRef.position = Vector3.MoveTowards(transformRef.position, carController.criminalsTarget.position, moveSpeed * Time.deltaTime);
                transformRef.LookAt(carController.criminalsTarget);

            if (Vector3.Distance(carController.transformRef.position, transformRef.position) < 3f)
            {
                gettingClose = false;
                carController.OnCriminalsHit();
                    transformRef.eulerAngles = CarController.GetRotationForDirection(carController.movingDirection);

                    MissionsController.instance.OnDestinationReached();
            }

            yield return null;
        }

        yield return new WaitForSeconds(7);

        NavigationController.instance.ResetCriminalsLaunchRoadSettings();
    }

    /// <summary>
    /// Builds a fresh leg from the given road and direction, then advances it to the next
    /// crossroad. Chase speed starts at 1.3 times the player's speed and is then tuned
    /// automatically.
    /// </summary>
    public void EnableNavigation(Road currentRoad, Direction nextDirection)
    {
        InitNavInfo(currentRoad, nextDirection);
        // Copying the direction first makes UpdateNavInfo see no direction change, so the first
        // leg never triggers a turn.
        currentMoveDirection = navInfo.nextDirection;
        this.currentRoad = currentRoad;
        UpdateNavInfo();

        driveMode = DriveMode.City;
        // A turn just started (the head-on check turns the car, then calls this) keeps its state;
        // the turn sets NavigationMoving when it ends.
        if (state != State.Turning)
            state = State.NavigationMoving;
        movingSpeed = carController.CurrentMovingSpeed * 1.3f;
        autoUpdateMovingSpeed = true;
        // Each control coroutine is started only if none has been saved yet. DisableCar clears the
        // saved handles, so the next chase starts them again.
        if (sideMovingDirControllerCoroutine == null)
        {
            sideMovingDirControllerCoroutine = StartCoroutine(SideMovingDirectionController());
        }
        if (distanceToPlayerControllerCoroutine == null)
        {
            distanceToPlayerControllerCoroutine = StartCoroutine(DistanceToPlayerController());
        }

        if(checkDistanceToPlayerCoroutine == null)
        {
            checkDistanceToPlayerCoroutine = StartCoroutine(CheckDistanceToPlayer());
        }
    }

    /// <summary>
    /// Each tag is checked independently. Obstacles are destroyed through their parent's Obstacle,
    /// traffic cars are destroyed and cost speed, and items are picked up with false.
    /// </summary>
    public void OnTriggerEnter(Collider other)
    {
        if (other.tag.Equals("Obstacle"))
        {
            other.transform.parent.GetComponent<Obstacle>().DestroyObstacle();
        }

        if (other.tag.Equals("Car"))
        {
            other.gameObject.GetComponent<CarAutopilot>().DestroyCar();
            OnCarHit();
        }

        if(other.tag.Equals("Item"))
        {
            IPickable pickable = other.GetComponent<IPickable>();
            if(pickable != null)
            {
                pickable.PickUp(false);
            }
        }
    }

    private void OnCarHit()
    {
        // Cuts speed to 30%; for example, 20 becomes 6. In city mode the next UpdateMovingSpeed
        // raises it back to at least minimalSpeed.
        movingSpeed = movingSpeed * 0.3f;
    }

    private void InitNavInfo(Road currentRoad, Direction nextDirection)
    {
        navInfo = new NavigationController.AutopilotNavInfo(currentRoad, nextDirection, false);
    }

    /// <summary>
    /// When the leg needs a new direction, it tries the turn first. If the face-to-face check
    /// blocks it, that check has already rerouted through EnableNavigation, so this call returns
    /// without advancing.
    /// </summary>
    private void UpdateNavInfo()
    {
        if (currentMoveDirection != navInfo.nextDirection)
        {
            if (CanCriminalsTurn(navInfo.nextDirection))
                ProcessTurn(navInfo.nextDirection == CarController.GetRightDirection(currentMoveDirection), currentMoveDirection, navInfo.nextDirection);
            else // if criminals can't turn they will figure another route for themselves
                return;
        }

        currentMoveDirection = navInfo.nextDirection;
        // Advances to the next leg. Its crossroad supplies the destination and the lane centre: x
        // for north/south travel, z for east/west.
        navInfo = navigationController.GetAutopilotNavInfo(navInfo);
        destination = navInfo.nextCrossroad.transform.position;


        if(currentMoveDirection == Direction.N || currentMoveDirection == Direction.S)
        {
            roadConstantValue = navInfo.nextCrossroad.transform.position.x;
        }
        else
        {
            roadConstantValue = navInfo.nextCrossroad.transform.position.z;
        }
    }



    /// <summary>
    /// Holds state at Turning while a smoothed five-point path and a 90° yaw play over turnTime,
    /// then returns to NavigationMoving. The end point is the next crossroad's collider on the new
    /// side, at the car's current height.
    /// </summary>
    private void ProcessTurn(bool turnRight, Direction oldDirection, Direction newDirection)
    {
        state = State.Turning;

        Vector3 eulerNewRotation = transform.localEulerAngles;
        float newYAngle = transform.localEulerAngles.y + 90 * (turnRight ? 1 : -1);

        eulerNewRotation = eulerNewRotation.SetY(newYAngle);

        Vector3 targetPointOnNewRoad = navInfo.nextCrossroad.GetColliderOnDirection(newDirection).transform.position.SetY(transformRef.position.y);

        switch (newDirection)
        {
            case Direction.N:
                // Keeps the car on the same side of the lane using 80% of its offset. For example,
                // positionDelta 1.5 becomes a 1.2 shift, applied with the sign that means right
                // for the new heading.
                targetPointOnNewRoad = targetPointOnNewRoad.SetX(targetPointOnNewRoad.x + positionDelta * 0.8f);
                break;
            case Direction.E:
                targetPointOnNewRoad = targetPointOnNewRoad.SetZ(targetPointOnNewRoad.z - positionDelta * 0.8f);
                break;
            case Direction.S:
                targetPointOnNewRoad = targetPointOnNewRoad.SetX(targetPointOnNewRoad.x - positionDelta * 0.8f);
                break;
            case Direction.W:
                targetPointOnNewRoad = targetPointOnNewRoad.SetZ(targetPointOnNewRoad.z + positionDelta * 0.8f);
                break;
        }

        Vector3[] pathArray = new Vector3[5];

        pathArray[0] = transform.position;
        // Point 1 goes 75% of the way toward the target along the old axis. Point 3 comes back 75%
        // from the target along the new axis.
        pathArray[1] = transform.position.AddToX(oldDirection == Direction.N || oldDirection == Direction.S ? 0 : (targetPointOnNewRoad.x - pathArray[0].x) * 0.75f);
        pathArray[1] = pathArray[1].AddToZ(oldDirection == Direction.N || oldDirection == Direction.S ? (targetPointOnNewRoad.z - pathArray[0].z) * 0.75f : 0);
        pathArray[3] = targetPointOnNewRoad.AddToX(oldDirection == Direction.N || oldDirection == Direction.S ? (pathArray[0].x - targetPointOnNewRoad.x) * 0.75f : 0);
        pathArray[3] = pathArray[3].AddToZ(oldDirection == Direction.N || oldDirection == Direction.S ? 0 : (pathArray[0].z - targetPointOnNewRoad.z) * 0.75f);
        pathArray[4] = targetPointOnNewRoad;

        Vector3 cornerPoint;
        cornerPoint = new Vector3();

        // The corner combines the old-axis line of point 1 with the new-axis line of point 3. For
        // example, starting at (0,0,0) heading N toward (10,0,20) gives point 1 (0,0,15), point 3
        // (2.5,0,20) and corner (0,0,20).
        cornerPoint.x = oldDirection == Direction.N || oldDirection == Direction.S ? pathArray[1].x : pathArray[3].x;
        cornerPoint.y = transformRef.position.y;
        cornerPoint.z = oldDirection == Direction.N || oldDirection == Direction.S ? pathArray[3].z : pathArray[1].z;
        pathArray[2] = cornerPoint;

        pathArray = Curver.MakeSmoothCurve(pathArray, 8);

        transform.DOPath(pathArray, turnTime).SetEase(Ease.Linear);
        transform.DORotate(eulerNewRotation, turnTime).SetEase(Ease.Linear);
        DOVirtual.DelayedCall(turnTime, () =>
        {
            state = State.NavigationMoving;
        });
        sideTargetUpdateTime = 0;
    }

    /// <summary>
    /// Once a second until Idle, it stores the distance ratio; for example, 60 of an allowed 120
    /// gives 0.5. It resets to -1 only when the loop ends on Idle, not when the coroutine is
    /// stopped.
    /// </summary>
    private System.Collections.IEnumerator CheckDistanceToPlayer()
    {
        while (state != State.Idle)
        {
            float distanceToPlayer = Vector3.Magnitude(transformRef.position - carController.transformRef.position);

            distanceToPlayerState = distanceToPlayer / maxAllowedDistanceToPlayer;

            yield return new WaitForSeconds(1f);
        }
        distanceToPlayerState = -1;
    }
    
    /// <summary>
    /// Money-gathering missions move on to their escape phase, while every other mission type is
    /// broken.
    /// </summary>
    private void OnCriminalEscaped()
    {
        if(MissionsController.CurrentPoliceMissionType != MissionsController.PoliceMissionType.MoneyGathering)
        {
            Debug.Log("Crimnals to far: " + Vector3.Magnitude(transformRef.position - carController.transformRef.position) + "  max: " + maxAllowedDistanceToPlayer);
            MissionsController.instance.BreakPoliceMission();
            distanceToPlayerState = -1;
        }
        else if (MissionsController.CurrentPoliceMissionType == MissionsController.PoliceMissionType.MoneyGathering)
        {
            Debug.Log("Criminals escaped starting money gathering");
            MissionsController.instance.OnCriminalsEscapedMoneyGathering();
            distanceToPlayerState = -1;
        }
    }

    /// <summary>
    /// Outside money gathering: the first arrival enters the highway phase and keeps navigating
    /// from the next crossroad, and a later arrival notifies the highway controller once, guarded
    /// by enteredHighway. In money gathering: the first arrival starts bag throwing, and every
    /// arrival picks a new random stop and keeps driving.
    /// </summary>
    public void OnDestinationReached(bool playerFirst)
    {
        Debug.Log("On dest riched");
        if(MissionsController.CurrentPoliceMissionType != MissionsController.PoliceMissionType.MoneyGathering)
        {
            if (movingToIntermediatePoint)
            {
                Debug.Log("Reached middle point");
                MissionsController.instance.EnterHighway(false);
                EnableNavigation(navInfo.nextCrossroad, currentMoveDirection);
                movingToIntermediatePoint = false;
            }
            else if(!enteredHighway)
            {
                Debug.Log("Entered highway set true");
                enteredHighway = true;
                HighwayController.instance.OnCriminalsReachedHighway();
            }            
        }
        else
        {
            if (movingToIntermediatePoint)
            {
                movingToIntermediatePoint = false;
                StartCoroutine(BagsThrowingCoroutine());
                MissionsController.instance.OnCriminalsStartedBagsThrowing();
            }


            navigationController.SetNewDestinationPoint(navigationController.GetRandomRoadToStop());
            EnableNavigation(navInfo.nextCrossroad, currentMoveDirection);
        }
        
    }

    /// <summary>
    /// State is checked before each 3 to 7 s wait, so one more bag can spawn after the car has
    /// stopped moving.
    /// </summary>
    private System.Collections.IEnumerator BagsThrowingCoroutine()
    {
        Debug.Log("entered throw bag coroutine");
        while (state == State.NavigationMoving || state == State.Turning)
        {
            yield return new WaitForSeconds(UnityEngine.Random.Range(3f, 7f));
            Debug.Log("Throwing bag!");
            SpawnController.instance.GenerateMoneyBagAtRoad(currentRoad);
        }
        Debug.Log("EXIT throw bag coroutine: " + state);
    }

    /// <summary>
    /// Replaces automatic speed tuning with a steady linear acceleration while the car is in
    /// NavigationMoving. The flags stay set after the loop ends.
    /// </summary>
    private System.Collections.IEnumerator InfinitAxcelerate()
    {
        autoUpdateMovingSpeed = false;
        infinitAxceleration = true;
        Debug.Log("infinit axcel");
        while (state == State.NavigationMoving)
        {
            movingSpeed += axceleration * Time.deltaTime;
            yield return null;
        }
    }

    /// <summary>
    /// Restarts the countdown from criminalsSearchTime, stopping any previous run so that only one
    /// timer counts.
    /// </summary>
    private void ActivateHidedTimer()
    {
        timeBeforeCriminalsEscape = criminalsSearchTime;

        UIManager.instance.ShowTimerPanel();

        if (hideTimerCoroutine != null)
        {
            StopCoroutine(hideTimerCoroutine);
        }

        hideTimerCoroutine = StartCoroutine(HidedTimerCoroutine());
    }

    /// <summary>
    /// Only the panel is hidden. The countdown loop exits on its next check because isHided is
    /// false, and the remaining time stays above 0, so no escape is reported.
    /// </summary>
    private void DeactivateHidedTimer()
    {
        UIManager.instance.HideTimerPanel();
    }

    /// <summary>
    /// Counts down one per second; with criminalsSearchTime 30 the panel shows 30 down to 1, and
    /// the escape fires about 30 s after hiding began.
    /// </summary>
    private System.Collections.IEnumerator HidedTimerCoroutine()
    {
        while (isHided && timeBeforeCriminalsEscape > 0)
        {
            UIManager.instance.UpdateTimerPanel(timeBeforeCriminalsEscape);

            timeBeforeCriminalsEscape--;

            yield return new WaitForSeconds(1f);
        }

        if (timeBeforeCriminalsEscape <= 0)
        {
            OnCriminalEscaped();
            UIManager.instance.HideTimerPanel();
        }
    }

    /// <summary>
    /// Runs only in NavigationMoving. It checks the current heading against the direction the
    /// player is about to take.
    /// </summary>
    private void OnPlayerWillTurn(Transform playerTransform)
    {
        if(state == State.NavigationMoving)
        {
            AvoidedFaceToFaceSituation(currentMoveDirection, carController.nextDirection, false);
        }
    }

    /// <summary>
    /// While the player is turning, the player's upcoming direction is used; otherwise the player's
    /// current direction. A false result means a face-to-face reroute has already happened.
    /// </summary>
    private bool CanCriminalsTurn(Direction nextDirection)
    {
        return !AvoidedFaceToFaceSituation(nextDirection, carController.state == CarController.State.Turning ? carController.nextDirection : carController.movingDirection, true);
    }

    /// <summary>
    /// Checks if turn could cause face to face situation. If with current criminals moving direction and with direction that player might move is opposite and they are closer than 20m criminals will start moving front or back
    /// depending on their state, and turn direction is changed to a direction that was before player turned. (Player and criminals switching sides of the road)
    /// </summary>
    private bool AvoidedFaceToFaceSituation(Direction criminalMoveDirection, Direction playerMoveDirection, bool criminalIsTurning)
    {
        if (criminalMoveDirection == CarController.GetOpositeDirectionTo(playerMoveDirection))
        {
            if (AreCarsWatchingFaceToFace(criminalMoveDirection))
            {
                // When turning and the crossroad allows the player's direction, the car turns into
                // that direction and navigates on. Otherwise it spins 180° at once and navigates
                // back along the current road.
                if(criminalIsTurning && navInfo.nextCrossroad.IsDirectionAllowed(playerMoveDirection))
                {
                    ProcessTurn(playerMoveDirection == CarController.GetRightDirection(currentMoveDirection), currentMoveDirection, playerMoveDirection);
                    EnableNavigation(navInfo.nextCrossroad, playerMoveDirection);
                }
                else
                {
                    transformRef.Rotate(new Vector3(0, 180, 0f));
                    // The reversed direction comes from currentMoveDirection, not from the
                    // argument.
                    criminalMoveDirection = CarController.GetOpositeDirectionTo(currentMoveDirection);
                    EnableNavigation(currentRoad, criminalMoveDirection);
                }
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// True when the player is ahead in the given direction and within 20 units sideways, with no
    /// limit on distance ahead. For example, heading N from (0,0,0) with the player at (15,0,300)
    /// returns true.
    /// </summary>
    private bool AreCarsWatchingFaceToFace(Direction nextDirection)
    {
        if (nextDirection == Direction.N)
        {
            if (carController.transformRef.position.z > transformRef.position.z)
            {
                if (Mathf.Abs(carController.transformRef.position.x - transformRef.position.x) < 20)
                {
                    return true;
                }
            }
        }
        if (nextDirection == Direction.E)
        {
            if (carController.transformRef.position.x > transformRef.position.x)
            {
                if (Mathf.Abs(carController.transformRef.position.z - transformRef.position.z) < 20)
                {
                    return true;
                }
            }
        }
        if (nextDirection == Direction.S)
        {
            if (carController.transformRef.position.z < transformRef.position.z)
            {
                if (Mathf.Abs(carController.transformRef.position.x - transformRef.position.x) < 20)
                {
                    return true;
                }
            }
        }
        if (nextDirection == Direction.W)
        {
            if (carController.transformRef.position.x < transformRef.position.x)
            {
                if (Mathf.Abs(carController.transformRef.position.z - transformRef.position.z) < 20)
                {
                    return true;
                }
            }
        }

        return false;

    }

    /// <summary>
    /// If the animator is missing, it is repaired first and this method runs again as the callback.
    /// The state becomes MovingHighway only after the trigger fires.
    /// </summary>
    public void RunEnterHighwayAnimation()
    {
        if (animator == null || animator.runtimeAnimatorController == null)
        {
            StartCoroutine(ReassigningAnimatorCoroutine(RunEnterHighwayAnimation));
            return;
        }

        animator.SetTrigger(enterHighwayParameter);
        state = State.MovingHighway;
    }

    /// <summary>
    /// Reuses an existing Animator or adds one, waiting a frame after adding. It assigns the city
    /// or highway controller by driveMode, then runs the callback; the callback runs in the same
    /// frame when nothing was added.
    /// </summary>
    private System.Collections.IEnumerator ReassigningAnimatorCoroutine(System.Action OnComplete = null)
    {
        if (animator == null)
        {
            Debug.Log("Animator is null. Getting component animator.");
            animator = gameObject.GetComponent<Animator>();
        }
        if (animator == null)
        {
            Debug.Log("There's no atached animator components. Creating new one.");
            animator = gameObject.AddComponent<Animator>();
            yield return null;
        }
        if (animator.runtimeAnimatorController == null)
        {
            Debug.Log("Runtime animator component is null. Reasigning.");
            animator.runtimeAnimatorController = driveMode == DriveMode.City ? animatorController : HighwayController.instance.highwayCarAnimatorController;
        }
        if (OnComplete != null)
        {
            OnComplete();
        }
    }

    public void RunExitHighwayAnimation()
    {
        if (animator == null || animator.runtimeAnimatorController == null)
        {
            StartCoroutine(ReassigningAnimatorCoroutine(RunExitHighwayAnimation));
            return;
        }

        animator.SetTrigger(exitHighwayParameter);
    }

    /// <summary>
    /// Switches to highway mode in the centre lane. The city road poll ends because driveMode is no
    /// longer City. The target gap starts at 1.5 times distanceToPlayerHighway (15 gives 22.5) and
    /// returns to the plain value after highwayBeforeCaptureDelay seconds.
    /// </summary>
    public void InitializeHighwayDriveMode()
    {
        driveMode = DriveMode.Highway;
        currentLine = Line.Central;
        state = State.MovingHighway;
        maxAllowedDistanceToPlayer = maxAllowedDistanceToPlayerHighway;
        normalDistanceToPlayer = distanceToPlayerHighway * 1.5f;
        DOVirtual.DelayedCall(highwayBeforeCaptureDelay, () =>
        {
            normalDistanceToPlayer = distanceToPlayerHighway;
        });
        targetXHighwayPosition = HighwayController.HighwayCenter;
        maxMoveSpeed = CarController.instance.MaxAllowedSpeedHighway;
        StartCoroutine(HighwayBehaviourCoroutine());
        if (animator == null || animator.runtimeAnimatorController == null)
        {
            StartCoroutine(ReassigningAnimatorCoroutine());
        }
    }

    public void OnCarInFront(GameObject objectInFront)
    {
        if (objectInFront.tag.Equals("Car"))
        {
            TryOutrun();
        }
    }

    /// <summary>
    /// A coin flip picks which side to try first, and the other side is tried when the first is
    /// blocked.
    /// </summary>
    public void TryOutrun()
    {
        if (UnityEngine.Random.Range(0, 2) == 0)
        {
            if (!TryMoveRight())
            {
                TryMoveLeft();
            }
        }
        else
        {
            if (!TryMoveLeft())
            {
                TryMoveRight();
            }
        }
    }

    /// <summary>
    /// Allowed only from the Central or Left lane. A ray cast forward 5 units from 3 units right
    /// and 1 up must hit no car. The lane is read again when the delayed call runs.
    /// </summary>
    private bool TryMoveRight()
    {
        if(currentLine == Line.Central || currentLine == Line.Left)
        {
            if(!Physics.Raycast(transform.position + new Vector3(3, 1), Vector3.forward, out hit, 5, carsLayerMask))
            {
                DOVirtual.DelayedCall(UnityEngine.Random.Range(0f, outrunRandomDelay), () =>
                {
                    MoveToLine(currentLine == Line.Left ? Line.Central : Line.Right);
                });
                return true;
            }
        }
        return false;
    }

    private bool TryMoveLeft()
    {
        if(currentLine == Line.Central || currentLine == Line.Right)
        {
            // The left-side check looks 15 units ahead, further than the 5-unit right-side check.
            if(!Physics.Raycast(transform.position + new Vector3(-3, 1), Vector3.forward, out hit, 15f, carsLayerMask))
            {
                DOVirtual.DelayedCall(UnityEngine.Random.Range(0f, outrunRandomDelay), () =>
                {
                    MoveToLine(currentLine == Line.Right ? Line.Central : Line.Left);
                });

                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Lanes sit at HighwayCenter and 3 units either side of it. The turn time recorded here
    /// throttles the random lane changes.
    /// </summary>
    private void MoveToLine(Line newLine)
    {
        if (currentLine == newLine)
            return;

        targetXHighwayPosition = HighwayController.HighwayCenter;
        currentSideSpeed = sideSpeed * UnityEngine.Random.Range(0.7f, 1.3f);
        if (newLine == Line.Right)
        {
            targetXHighwayPosition += 3f;
        }
        else if (newLine == Line.Left)
        {
            targetXHighwayPosition -= 3f;
        }
        currentLine = newLine;
        lastHighwayTurnTime = Time.timeSinceLevelLoad;
    }

    /// <summary>
    /// Waits 2.1 to 6 s between attempts and tries a lane change only if none has happened in the
    /// last 3 s.
    /// </summary>
    private System.Collections.IEnumerator HighwayBehaviourCoroutine()
    {
        float minTimeToRandomAction = 3f;
        while (driveMode == DriveMode.Highway)
        {
            yield return new WaitForSeconds(UnityEngine.Random.Range(minTimeToRandomAction * 0.7f, minTimeToRandomAction * 2));
            if (lastHighwayTurnTime + minTimeToRandomAction < Time.timeSinceLevelLoad)
            {
                TryOutrun();
            }
        }
    }

    /// <summary>
    /// Idle halts Update movement and ends the periodic loops while StopCar brings the speed down.
    /// </summary>
    public void OnCatched()
    {
        state = State.Idle;

        StartCoroutine(StopCar());
    }

    /// <summary>
    /// Decelerates at half of axceleration; for example, a speed of 20 with axceleration 1 takes
    /// about 40 s. It clamps to 0 after overshooting.
    /// </summary>
    private System.Collections.IEnumerator StopCar()
    {
        Debug.Log("Entered stop car " + Time.timeSinceLevelLoad);
        while (movingSpeed > 0)
        {
            movingSpeed -= (axceleration * 0.5f) * Time.deltaTime;
            yield return null;
        }

        movingSpeed = 0;
    }

    public void DisableCar()
    {
        // The handles to the stopped coroutines are cleared, so EnableNavigation starts them again
        // when the car is reused.
        StopAllCoroutines();
        sideMovingDirControllerCoroutine = distanceToPlayerControllerCoroutine = checkDistanceToPlayerCoroutine = null;
        // Balances the subscription made in Start or OnEnable.
        carController.OnTurnStart -= OnPlayerWillTurn;
        state = State.Idle;

        gameObject.SetActive(false);
    }

    private void ResumeNavigationMoving()
    {
        state = State.NavigationMoving;
    }
}
