/*
 * Drives one traffic car along the z axis at a signed speed, negative for oncoming cars in the
 * left lane, and switches the car off once it passes the highway's edge markers. Init sets the
 * lane, a randomized speed and the facing, and starts a once-a-second check of the bumper trigger.
 * CarBumperTrigger then reports each object it touches through OnCarInFront, which picks by tag
 * whether to stop, slow to match, boost or destroy the car. Speed changes run as coroutines and
 * DOTween tweens that all write currentMoveSpeed. currentState is their shared guard: each ramp
 * loop quits as soon as another behaviour sets a different state. Update only applies the speed,
 * and skips even that while the traffic controller's freeze event is in effect.
 */
using UnityEngine;
using System;
using System.Collections;
using DG.Tweening;
using Game;

public class CarAutopilot : MonoBehaviour
{
    public static float averageMoveSpeed = 5;

    public enum State
    {
        Stoped,
        Moving,
        Accelerating,
        Deaccelerating,
        Slowed
    }

    [HideInInspector]
    public bool isCounterCar;

    public Line currentLine;

    [Range(0, 1)]
    public float speedRandomless;

    /// <summary>
    /// Besides driving the debug colour, this works as a cancellation flag: every coroutine loop
    /// below keeps running only while the state is still the one it set.
    /// </summary>
    public State currentState;

    public Action OnCarDisabled;

    [Header("References")]
    public Animator animator;
    public CarBumperTrigger bumperTriggerRef;

    public bool hittedPoliseCar;

    /// <summary>
    /// Signed: positive moves toward +z, negative toward -z. Oncoming cars keep it negative, so
    /// every ramp for them runs with mirrored comparisons.
    /// </summary>
    public float currentMoveSpeed;

    public float movingSpeed = 5f;
    public float acceleration = 0.2f;

    private float slowDownCoef = 1f;

    private Transform frontEdgeTransform;
    private Transform backEdgeTransform;

    private Pool destroyParticlesPool;

    private Coroutine collisionCheckerCoroutine;

    /// <summary>
    /// Kept so that a boost can stop a start ramp that is still running instead of fighting it over
    /// the speed.
    /// </summary>
    private Coroutine startCarCoroutine;

    private Tween speedTween;

    private Tween destroyTween;

    private bool freezed;

    /// <summary>
    /// Set by CollisionsChecker. While true, Update moves the car at a fifth of its speed.
    /// </summary>
    private bool slowDown;

    private int frontalBumpAnimation;

    [Header("Dev")]
    public MeshRenderer stateRenderer;

    /// <summary>
    /// Handles from the singletons are cached once. Init reads the controller singleton directly,
    /// so it does not rely on Start having run.
    /// </summary>
    private void Start()
    {
        frontEdgeTransform = HighwayTraficControler.instance.frontEdgePosition;
        backEdgeTransform = HighwayTraficControler.instance.backEdgePosition;
        frontalBumpAnimation = Animator.StringToHash("frontalBump");
        destroyParticlesPool = PoolManager.GetPoolByName("DestroyParticle");
    }

    /// <summary>
    /// The speed is spread around movingSpeed by speedRandomless. With movingSpeed 5 and
    /// speedRandomless 0.2 the offset is at most ±5 × 0.2, so the speed falls between 4 and 6. The
    /// oncoming Left-lane car is then negated.
    /// </summary>
    public void Init(Line currentLine)
    {
        this.currentLine = currentLine;
        isCounterCar = currentLine == Line.Left ? true : false;
        float randMoveSpeed = movingSpeed + UnityEngine.Random.Range(-movingSpeed, movingSpeed) * speedRandomless;
        currentMoveSpeed = isCounterCar ? -randMoveSpeed : randMoveSpeed;

        if (isCounterCar)
        {
            transform.LookAt(transform.position + Vector3.back);
        }
        else
        {
            // An own-direction car slower than the player is placed half a unit behind the front
            // edge. That way the player reaches it, and it does not spawn somewhere the player has
            // already passed.
            if (currentMoveSpeed < CarController.instance.GetCurrentSpeed())
                transform.position = transform.position.SetZ(HighwayTraficControler.instance.frontEdgePosition.position.z - .5f);

            transform.LookAt(transform.position + Vector3.forward);
        }
        SetState(State.Moving);
        freezed = false;

        // DeactivateCar stops all coroutines, so each Init has to start this checker again.
        collisionCheckerCoroutine = StartCoroutine(CollisionsChecker());
    }

    private void Update()
    {
        if (freezed)
            return;

        slowDownCoef = slowDown ? Mathf.Lerp(slowDownCoef, .2f, .4f) : Mathf.Lerp(slowDownCoef, 1f, .4f);

        // The target is always one unit toward +z, and a negative step moves away from that
        // target. This lets one call drive both directions. Unity returns the target when a
        // positive step is at least one unit, so forward travel is capped at one unit per frame.
        transform.position = Vector3.MoveTowards(transform.position, transform.position + Vector3.forward,
                                                  currentMoveSpeed * (slowDown ? .2f : 1f) * Time.deltaTime);

        if (isCounterCar)
        {
            if (transform.position.z < backEdgeTransform.position.z)
            {
                DeactivateCar();
            }
        }
        else
        {
            // Own-direction cars can leave at either end: ahead when faster than the player,
            // behind when slower or stopped.
            if (transform.position.z > frontEdgeTransform.position.z || transform.position.z < backEdgeTransform.position.z)
            {
                DeactivateCar();
            }
        }
    }

    private void OnEnable()
    {
        HighwayTraficControler.OnFreeze += OnFreeze;
        HighwayTraficControler.OnUnfreeze += OnUnfreeze;
    }

    private void OnDisable()
    {
        HighwayTraficControler.OnFreeze -= OnFreeze;
        HighwayTraficControler.OnUnfreeze -= OnUnfreeze;
        // A car back in the pool takes no easing or delayed destroy into its next use.
        speedTween.Kill();
        destroyTween.Kill();
    }

    /// <summary>
    /// An oncoming car stops dead on a bump. An own-direction car is pushed forward with a boost.
    /// </summary>
    public void BumpCar()
    {
        if (isCounterCar)
        {
            FrontalBump();
        }
        else
        {
            BackBump();
        }
    }

    public void StartMoving()
    {
        startCarCoroutine = StartCoroutine(StartCar());
        hittedPoliseCar = false;
    }

    /// <summary>
    /// The Left lane holds the oncoming cars; every other lane takes the second branch. In both
    /// branches, "Car" and "CarBumper" contacts tween the speed to the other car's over one second,
    /// and Slowed marks that.
    /// </summary>
    public void OnCarInFront(GameObject carInFront)
    {
        if (currentLine == Line.Left)
        {
            if (carInFront.tag == "Player")
            {
                Stop();
            }
            else if (carInFront.tag == "Car")
            {
                CarAutopilot car = carInFront.GetComponent<CarAutopilot>();
                if (car != null)
                {
                    speedTween = DOVirtual.Float(currentMoveSpeed, car.currentMoveSpeed, 1f, value => currentMoveSpeed = value);
                    SetState(State.Slowed);
                }
            }
            else if (carInFront.tag == "CarBumper")
            {
                CarBumperTrigger bumper = carInFront.GetComponent<CarBumperTrigger>();
                if (bumper != null)
                {
                    speedTween = DOVirtual.Float(currentMoveSpeed, bumper.carReference.currentMoveSpeed, 1f, value => currentMoveSpeed = value);
                    SetState(State.Slowed);
                }
            }
            else if (carInFront.tag == "MonsterFastZone" && currentLine == CrossroadMonstersController.instance.currentMonster.passableLine)
            {
                // A car more than 15 units from the monster brakes before reaching it. A closer
                // car boosts through for 7 seconds.
                if (Mathf.Abs(CrossroadMonstersController.instance.transform.position.z - transform.position.z) > 15f)
                {
                    StartCoroutine(StopCar());
                }
                else
                {
                    StartCoroutine(AccelerateCounterCar(7f));
                }
            }
            else if (carInFront.tag == "Monster")
            {
                DestroyCar();
            }

        }
        else
        {
            if (carInFront.tag == "Player")
            {
                Stop();
                hittedPoliseCar = true;
            }
            else if (carInFront.tag == "HighwayFastZone")
            {
                StartCoroutine(HighwayFastZoneBehaviour());
            }
            else if (carInFront.tag == "MonsterFastZone" && currentLine == CrossroadMonstersController.instance.currentMonster.passableLine)
            {
                if (Mathf.Abs(CrossroadMonstersController.instance.transform.position.z - transform.position.z) > 15f)
                {
                    StartCoroutine(StopCar());
                }
                else
                {
                    StartCoroutine(AccelerateCar(7f));
                }
            }
            else if (carInFront.tag == "Monster")
            {
                destroyTween = DOVirtual.DelayedCall(1f, DestroyCar);
            }
            else if (carInFront.tag == "Car")
            {
                CarAutopilot car = carInFront.GetComponent<CarAutopilot>();
                if (car != null)
                {
                    // A car that has hit the player's car is stopped, and a follower behind it is
                    // removed instead of queueing.
                    if (!car.hittedPoliseCar)
                    {
                        speedTween = DOVirtual.Float(currentMoveSpeed, car.currentMoveSpeed, 1f, value => currentMoveSpeed = value);
                        SetState(State.Slowed);
                    }
                    else
                    {
                        DeactivateCar();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Ramps toward a freshly randomized cruise speed at acceleration per second. With the default
    /// 0.2, reaching 5 from a standstill takes 25 seconds.
    /// </summary>
    IEnumerator StartCar()
    {
        SetState(State.Accelerating);
        float targetSpeed = movingSpeed + UnityEngine.Random.Range(-movingSpeed, movingSpeed) * speedRandomless;
        targetSpeed *= isCounterCar ? -1 : 1;

        if (isCounterCar)
        {
            // Each loop also ends when another coroutine changes currentState, so a later stop or
            // bump takes over the speed; a boost, which keeps Accelerating, stops this ramp.
            while (currentMoveSpeed > targetSpeed && currentState == State.Accelerating)
            {
                currentMoveSpeed -= acceleration * Time.deltaTime;

                yield return null;
            }
        }
        else
        {
            while (currentMoveSpeed < targetSpeed && currentState == State.Accelerating)
            {
                currentMoveSpeed += acceleration * Time.deltaTime;

                yield return null;
            }
        }
        // If another behaviour took over, its speed stands and the cruise speed is not set.
        if (currentState != State.Accelerating)
            yield break;

        currentMoveSpeed = targetSpeed;

        SetState(State.Moving);
    }

    /// <summary>
    /// Boosts with force 1.5 for 7 seconds: with default values the target is 5 × 4 × 1.5 = 30.
    /// Once the player is more than one unit ahead and more than 1.5 units off sideways, it brakes
    /// instead.
    /// </summary>
    IEnumerator HighwayFastZoneBehaviour()
    {
        float behaviourTime = 7f;

        Transform playerTransfrom = CarController.instance.gameObject.transform;

        StartCoroutine(AccelerateCar(7, 1.5f));

        while (behaviourTime > 0f)
        {
            if (playerTransfrom.position.z - 1f > transform.position.z)
                if (Mathf.Abs(playerTransfrom.position.x - transform.position.x) > 1.5f)
                {
                    Stop();
                    yield break;
                }

            behaviourTime -= Time.deltaTime;
            yield return null;
        }
    }

    public void Stop()
    {
        StartCoroutine(StopCar());
    }

    /// <summary>
    /// Braking uses the same acceleration rate as starting. However the loop ends, by reaching zero
    /// or by a state change, the car is set to zero and Stoped.
    /// </summary>
    IEnumerator StopCar()
    {
        SetState(State.Deaccelerating);
        if (isCounterCar)
        {
            Game.AudioHandler.PlayBreakSound();
            while (currentMoveSpeed < 0 && currentState == State.Deaccelerating)
            {
                currentMoveSpeed += acceleration * Time.deltaTime;

                yield return null;
            }
        }
        else
        {
            while (currentMoveSpeed > 0 && currentState == State.Deaccelerating)
            {
                currentMoveSpeed -= acceleration * Time.deltaTime;

                yield return null;
            }
        }
        currentMoveSpeed = 0;
        SetState(State.Stoped);
    }

    /// <summary>
    /// Listeners of OnCarDisabled run while the object is still active. Disabling it then fires
    /// OnDisable, which kills the tweens.
    /// </summary>
    private void DeactivateCar()
    {
        StopAllCoroutines();

        if (OnCarDisabled != null)
            OnCarDisabled();

        gameObject.SetActive(false);
    }

    private void FrontalBump()
    {
        SetState(State.Stoped);
        animator.SetTrigger(frontalBumpAnimation);
        currentMoveSpeed = 0;
    }

    /// <summary>
    /// A boost is only given when nothing is touching this car's own bumper, so a car pressed
    /// against another is not driven into it.
    /// </summary>
    private void BackBump()
    {
        if (!bumperTriggerRef.HasCollisions)
        {
            StartCoroutine(AccelerateCar());
        }
    }

    /// <summary>
    /// Target and rate both scale by 4 × forceCoef. With the defaults the target is 20 at 0.8 per
    /// second. After the hold the car eases back at the base rate and ends at movingSpeed, not at
    /// its randomized speed from Init.
    /// </summary>
    IEnumerator AccelerateCar(float acceleratedTime = 0, float forceCoef = 1f)
    {
        if (startCarCoroutine != null)
            StopCoroutine(startCarCoroutine);
        SetState(State.Accelerating);

        float targetSpeed = movingSpeed * 4 * forceCoef;

        while (currentMoveSpeed < targetSpeed && currentState == State.Accelerating)
        {
            currentMoveSpeed += acceleration * 4f * forceCoef * Time.deltaTime;

            yield return null;
        }
        // The hold still runs if the ramp was cut short by a state change; a stop or another
        // behaviour that took over meanwhile keeps the speed, and the boost ends there.
        yield return new WaitForSeconds(acceleratedTime);

        if (currentState != State.Accelerating)
            yield break;

        SetState(State.Deaccelerating);

        while (currentMoveSpeed > movingSpeed && currentState == State.Deaccelerating)
        {
            currentMoveSpeed -= acceleration * Time.deltaTime;

            yield return null;
        }

        currentMoveSpeed = movingSpeed;

        SetState(State.Moving);
    }

    /// <summary>
    /// The oncoming mirror of AccelerateCar, with no force factor and triple rather than fourfold
    /// rate. With the defaults it ramps to -20 at 0.6 per second and settles at -movingSpeed.
    /// </summary>
    IEnumerator AccelerateCounterCar(float acceleratedTime = 0)
    {
        if (startCarCoroutine != null)
            StopCoroutine(startCarCoroutine);
        SetState(State.Accelerating);

        float targetSpeed = -movingSpeed * 4;

        while (currentMoveSpeed > targetSpeed && currentState == State.Accelerating)
        {
            currentMoveSpeed -= acceleration * 3f * Time.deltaTime;

            yield return null;
        }
        yield return new WaitForSeconds(acceleratedTime);

        if (currentState != State.Accelerating)
            yield break;

        SetState(State.Deaccelerating);

        while (currentMoveSpeed < -movingSpeed && currentState == State.Deaccelerating)
        {
            currentMoveSpeed += acceleration * Time.deltaTime;

            yield return null;
        }

        currentMoveSpeed = -movingSpeed;

        SetState(State.Moving);
    }

    /// <summary>
    /// Every state change goes through here, so stateRenderer has to be assigned even outside
    /// development.
    /// </summary>
    private void SetState(State stateToSet)
    {
        currentState = stateToSet;
        UpdateStateRenderer();
    }

    private void TryOutrun()
    {
        while (currentState == State.Slowed)
        {
            var a = transform.position;
            var b = transform.position;
            if (currentLine == Line.Central)
            {
                a.x = HighwayTraficControler.instance.rightLineTransform.position.x;
                b.x = HighwayTraficControler.instance.rightLineTransform.position.x;
                a.z = transform.position.z - 5;
                b.z = transform.position.z + 5;
            }
            Debug.DrawLine(a, b);
        }
    }

    public void DestroyCar()
    {
        destroyParticlesPool.GetPooledObject(transform.position);
        DeactivateCar();
    }

    #region Freezing

    private void OnFreeze()
    {
        freezed = true;
    }

    private void OnUnfreeze()
    {
        freezed = false;
    }

    #endregion
    /// <summary>
    /// Samples once per second, so slowDown can lag a change in contacts by up to a second. More
    /// than one contact counts as a crowd.
    /// </summary>
    private IEnumerator CollisionsChecker()
    {
        WaitForSeconds delay = new WaitForSeconds(1);
        while (true)
        {
            if (bumperTriggerRef.CollisionsCount > 1)
            {
                slowDown = true;
            }
            else
            {
                slowDown = false;
            }
            yield return delay;
        }
    }

    private void UpdateStateRenderer()
    {
        stateRenderer.material.color = GetStateColor(currentState);
    }

    /// <summary>
    /// Any value outside the defined states falls back to blue.
    /// </summary>
    private Color GetStateColor(State state)
    {
        switch (state)
        {
            case State.Accelerating:
                return Color.white;
            case State.Deaccelerating:
                return Color.black;
            case State.Moving:
                return Color.green;
            case State.Slowed:
                return new Color32(255, 140, 0, 255);
            case State.Stoped:
                return Color.red;
            default:
                return Color.blue;
        }
    }
}
