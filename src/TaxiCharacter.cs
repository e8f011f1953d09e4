/*
 * A pooled passenger character that waits beside the road, walks into the player's taxi, and later
 * steps out and walks away. One of two initializers places it: offset from a highway anchor, or
 * beside a city road piece taken from a trigger. Each initializer picks a random skin and a random
 * CharacterType, and that type selects the waiting, boarding and exit coroutines. currentState
 * gates the waiting loops and the boarding coroutines, so EnterCar must switch it before boarding
 * starts. In city mode the character subscribes to the car's OnTurnStart to re-place its pick-up
 * spot, and each exit sequence removes that handler before the walk-off ends in OnReturnToPool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Game;
using Spine.Unity;
using UnityEngine;
using Random = UnityEngine.Random;

public class TaxiCharacter : MonoBehaviour
{
    /// <summary>
    /// Receives Camera.main on every enable and is updated in LateUpdate only while the renderer is
    /// visible.
    /// </summary>
    [SerializeField, Header("References")] LookAtCamera _lookAtCameraComponent;
    public RandomSkeletonAnimation randomSkeletonAnimation;
    public SkeletonAnimation skeletonAnimation;
    public float getInCarTime = 2.0f;
    public GameObject indicatorArrow;
    /// <summary>
    /// Set to WaitingForTaxi by both initializers and to EnterCar by EnterCar and DevEnterCar; the
    /// waiting loops and every boarding coroutine read it.
    /// </summary>
    State currentState;
    /// <summary>
    /// Rolled on each initialization and read by the three switch methods, so one value drives
    /// waiting, boarding and exit for that ride.
    /// </summary>
    CharacterType type;
    /// <summary>
    /// Assigned only by InitializeCharacterOnCity; UpdateCatchTaxiPosition offsets from its road,
    /// so city placement needs it non-null.
    /// </summary>
    RoadTrigger currentRoadTrigger;
    public bool firstEnable = true;
    /// <summary>
    /// Derived from the skin name in ChangeSkin and passed to both spoken phrases to pick the
    /// voice.
    /// </summary>
    bool isMaleCharacter;
    Camera _cameraToLook;
    bool _isVisible;
    /// <summary>
    /// Chosen from the trigger direction: N and S give Xdirection, E and W give Zdirection.
    /// </summary>
    CatchPositionOrientation _catchPositionOrientation;
    /// <summary>
    /// The car passed to an initializer; boarding walks toward it and SetCatchTaxiPosition
    /// subscribes to its OnTurnStart, while the other sequences use CarController.instance.
    /// </summary>
    CarController _taxiCar;
    /// <summary>
    /// Pool callback, invoked through ReturnToPool once the exit walk-off finishes.
    /// </summary>
    public Action<TaxiCharacter> OnReturnToPool;

    void OnEnable()
    {
        // Runs on every activation, so a pooled character re-fetches the main camera each time it
        // is reused.
        _lookAtCameraComponent.SetCameraToLook(Camera.main);
    }

    void OnBecameVisible()
    {
        _isVisible = true;
        // Spine animation ticks only while some camera sees the character, and stops again when it
        // goes off-screen.
        skeletonAnimation.enabled = true;
    }

    void OnBecameInvisible()
    {
        _isVisible = false;
        skeletonAnimation.enabled = false;
    }

    void LateUpdate()
    {
        if (_isVisible)
        {
            _lookAtCameraComponent.UpdateComponent();
        }

        // Floors the height at 0.365 every frame while active, so any lower position, such as a
        // tween target below it, is raised back to 0.365.
        if (transform.position.y < 0.365f)
        {
            transform.position = new Vector3(transform.position.x, 0.365f, transform.position.z);
        }
    }

    public void InitializeCharacterOnHighway(Transform positionToPlace, CarController carController)
    {
        _taxiCar = carController;
        gameObject.SetActive(true);
        skeletonAnimation.Skeleton.FlipX = true;
        // The anchor's position plus 2.5 units on world X, e.g. an anchor at (10, 0, 0) gives x
        // 12.5 before the height and depth adjustments on the next line.
        transform.position = positionToPlace.position + Vector3.right * 2.5f;
        transform.position = transform.position.SetY(.5f).AddToZ(3f);
        // Parented after positioning; assigning transform.parent keeps the world position, so the
        // character then moves with the anchor.
        transform.parent = positionToPlace;
        ChangeSkin();
        currentState = State.WaitingForTaxi;
        // The integer Random.Range excludes its maximum, so with three names it returns 0, 1 or 2
        // and every CharacterType can be picked.
        type = (CharacterType) Random.Range(0, Enum.GetNames(typeof(CharacterType)).Length);
        StartWaitingBehaviour();
    }

    public void InitializeCharacterOnCity(RoadTrigger characterPlaceTrigger, CarController carController)
    {
        gameObject.SetActive(true);
        // Clears any parent kept from a highway placement, so the city positions set next are
        // plain world positions.
        transform.parent = null;
        _taxiCar = carController;
        ChangeSkin();
        currentRoadTrigger = characterPlaceTrigger;
        // Reads _taxiCar and currentRoadTrigger, so both must be assigned before this call, as
        // they are above.
        SetCatchTaxiPosition();
        currentState = State.WaitingForTaxi;
        type = (CharacterType) Random.Range(0, Enum.GetNames(typeof(CharacterType)).Length);
        StartWaitingBehaviour();
    }

    public void ReturnToPool()
    {
        // With no subscriber nothing happens and the character stays where its walk-off ended.
        if (OnReturnToPool != null)
        {
            OnReturnToPool.Invoke(this);
        }
    }

    void ChangeSkin()
    {
        var currentSkinName = randomSkeletonAnimation.RunAndGetName();
        // A skin name containing "Daughter" or "Mama" counts as not male; every other name counts
        // as male.
        isMaleCharacter = currentSkinName.Contains("Daughter") || currentSkinName.Contains("Mama") ? false : true;
    }

    /// <summary>
    /// Tweens to the car over getInCarTime. On completion it parks at the origin, restores touch
    /// input, camera and car animator, and reports the destination reached only in Highway mode.
    /// </summary>
    public void GetInsideCar()
    {
        AudioHandler.PlayOpenDoorSound();
        transform.DOMove(CarController.instance.transform.position, getInCarTime).OnComplete(delegate
        {
            gameObject.transform.position = Vector3.zero;
            TouchController.Active = true;
            CameraController.instance.LookAtCar(false);
            CarController.instance.animator.enabled = true;
            if (CarController.instance.CurrentDriveMode == CarController.DriveMode.Highway)
            {
                MissionsController.instance.OnDestinationReached();
            }

            AudioHandler.PlayCloseDoorSound();
        });
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Starts at the car's position. In City mode it walks to the spot NavigationController returns
    /// for the car's current road; otherwise it walks 3 units along world X and reports the
    /// destination reached when there.
    /// </summary>
    public void GetOutOfCar()
    {
        AudioHandler.PlayOpenDoorSound();
        gameObject.SetActive(true);
        transform.position = CarController.instance.transform.position;
        if (CarController.instance.CurrentDriveMode == CarController.DriveMode.City)
        {
            transform.DOMove(NavigationController.GetCharacterPosition(CarController.instance.currentRoad.coordinates).transform.position, getInCarTime).OnComplete(delegate
            {
                AudioHandler.PlayCloseDoorSound();
            });
        }
        else
        {
            transform.DOMove(CarController.instance.transform.position + Vector3.right * 3f, getInCarTime).OnComplete(
                delegate
                {
                    CameraController.instance.LookAtCar(false);
                    MissionsController.instance.OnDestinationReached();
                    AudioHandler.PlayCloseDoorSound();
                });
        }

        // Set immediately, not when the walk tween completes.
        CarController.instance.animator.enabled = true;
    }

    void StartWaitingBehaviour()
    {
        // A Traveler gets one looped animation and no coroutine, so it has no loop that must end
        // on a state change.
        switch (type)
        {
            case CharacterType.Normal:
                StartCoroutine(WaitingNormal());
                break;
            case CharacterType.Hurrying:
                StartCoroutine(WaitingHurrying());
                break;
            case CharacterType.Traveler:
                WaitingTraveler();
                break;
        }
    }

    /// <summary>
    /// Each pass has a 70% chance of the wave, held 1.4 s, and otherwise the idle, held 5.16 s.
    /// State is checked only after each wait, so the loop exits within one wait after boarding
    /// begins.
    /// </summary>
    IEnumerator WaitingNormal()
    {
        float chanceOfWaweAnimation = 0.7f;

        while (currentState == State.WaitingForTaxi)
        {
            // For example, a roll of 0.42 plays the wave and a roll of 0.85 plays the idle.
            if (Random.Range(0f, 1f) < chanceOfWaweAnimation)
            {
                skeletonAnimation.state.SetAnimation(0, Anim.CallTheTaxiWithSuitCase.ToString(), true);
                yield return new WaitForSeconds(1.4f);
            }
            else
            {
                skeletonAnimation.state.SetAnimation(0, Anim.CallTheTaxiWithSuitCaseIdle.ToString(), true);
                yield return new WaitForSeconds(5.16f);
            }
        }
    }

    /// <summary>
    /// Same 70/30 pattern as WaitingNormal with different clips; the second clip is held 3.04 s.
    /// </summary>
    IEnumerator WaitingHurrying()
    {
        float chanceOfWaweAnimation = 0.7f;
        while (currentState == State.WaitingForTaxi)
        {
            if (Random.Range(0f, 1f) < chanceOfWaweAnimation)
            {
                skeletonAnimation.state.SetAnimation(0, Anim.CallTheTaxiWithCatFamily_CatDaughter_bag1.ToString(), true);
                yield return new WaitForSeconds(1.4f);
            }
            else
            {
                skeletonAnimation.state.SetAnimation(0, Anim.CallTheTaxiWithCatFamily_CatDaughter_bag2.ToString(),
                    true);
                yield return new WaitForSeconds(3.04f);
            }
        }
    }

    void WaitingTraveler()
    {
        skeletonAnimation.skeleton.flipX = true;
        skeletonAnimation.state.SetAnimation(0, Anim.CallTheTaxiWithCatFamily_CatDaughter_bag1.ToString(), true);
    }

    /// <summary>
    /// The state is switched before the coroutine starts because every boarding coroutine checks
    /// for EnterCar first and does nothing otherwise.
    /// </summary>
    public void EnterCar()
    {
        currentState = State.EnterCar;
        StartEnterCarBehaviour();
        AudioHandler.PlayOpenDoorSound();
    }

    void StartEnterCarBehaviour()
    {
        switch (type)
        {
            case CharacterType.Normal:
                StartCoroutine(NormalTaxiEnter());
                break;
            case CharacterType.Hurrying:
                StartCoroutine(HurryingTaxiEnter());
                break;
            case CharacterType.Traveler:
                StartCoroutine(TrevelerTaxiEnter());
                break;
        }
    }

    /// <summary>
    /// Walks to the car for 1.5 s, plays the get-in clip for 1.6 s, then slides toward the car's
    /// reference point for 0.3 s. It then hides, shakes the car and, after 0.3 s more, hands
    /// control back to the cutscene, about 3.7 s in total.
    /// </summary>
    IEnumerator NormalTaxiEnter()
    {
        if (currentState == State.EnterCar)
        {
            // Picks the sprite flip that faces the car before walking toward it.
            LookAtObject(_taxiCar.transform.position);
            skeletonAnimation.state.SetAnimation(0, Anim.walkWithSuitCase.ToString(), false);
            // Keeps the character's own height so the walk stays level.
            var carPosition = _taxiCar.transform.position.SetY(transform.position.y);
            // This tween is not awaited; the fixed 1.5 s wait below matches its duration.
            transform.DOMove(carPosition, 1.5f).SetEase(Ease.Linear);
            yield return new WaitForSeconds(1.5f);
            skeletonAnimation.state.SetAnimation(0, Anim.GetInTheCarWithSuitCase.ToString(), false);
            yield return new WaitForSeconds(1.6f);
            transform.DOMove(CarController.instance.transformRef.position.SetY(-0.5f) + CarController.instance.transform.forward * -0.4f, 0.3f);
            AudioHandler.PlayOpenDoorSound();
            yield return new WaitForSeconds(0.3f);
            transform.position = Vector3.zero;
            CarController.instance.ShakeACar();
            yield return new WaitForSeconds(0.3f);
            AudioHandler.PlayCloseDoorSound();
            TaxiCutsceneController.instance.OnCharacterSat();
            CarController.instance.animator.enabled = true;
            AudioHandler.PlayTaxiDestinationPhrase(MissionsController.instance.currentDestinationDistrict,
                isMaleCharacter);
            // Deactivating stops this object's coroutines, but the next line still runs because no
            // yield follows.
            gameObject.SetActive(false);
            CharactersController.instance.EnableCharacters();
        }
    }

    IEnumerator HurryingTaxiEnter()
    {
        if (currentState == State.EnterCar)
        {
            LookAtObject(_taxiCar.transform.position);
            skeletonAnimation.state.SetAnimation(0, Anim.walkWithSuitCase.ToString(), false);
            // Targets half a unit above the current height, unlike the other boarding sequences.
            var carPosition = _taxiCar.transform.position.SetY(transform.position.y + 0.5f);
            // WaitForCompletion holds the coroutine until the tween has actually finished instead
            // of relying on a fixed delay.
            yield return transform.DOMove(carPosition, 1.5f).SetEase(Ease.Linear).WaitForCompletion();
            // SetAnimation returns the track entry, so the wait lasts one full length of the door
            // clip even though it is set to loop.
            yield return new WaitForSeconds(
                skeletonAnimation.state.SetAnimation(0, Anim.TaxiOpenTheDoor.ToString(), true).animation.duration);
            skeletonAnimation.state.SetAnimation(0, Anim.TaxiOpenTheDoorFalling.ToString(), false);
            yield return new WaitForSeconds(1f);
            AudioHandler.PlayOpenDoorSound();
            yield return new WaitForSeconds(1f);
            yield return new WaitForSeconds(0.3f);
            transform.position = Vector3.zero;
            CarController.instance.ShakeACar();
            yield return new WaitForSeconds(0.3f);
            AudioHandler.PlayCloseDoorSound();
            TaxiCutsceneController.instance.OnCharacterSat();
            CarController.instance.animator.enabled = true;
            AudioHandler.PlayTaxiDestinationPhrase(MissionsController.instance.currentDestinationDistrict,
                isMaleCharacter);
            gameObject.SetActive(false);
            CharactersController.instance.EnableCharacters();
        }
    }

    /// <summary>
    /// Walks to the car, tries the door for 1.4 s, backs off along the car's rear direction for 1.3
    /// s, then hops while the door sound plays. After 1 s it plays the get-in clip and slides
    /// toward the car's reference point before hiding.
    /// </summary>
    IEnumerator TrevelerTaxiEnter()
    {
        if (currentState == State.EnterCar)
        {
            LookAtObject(_taxiCar.transform.position);
            skeletonAnimation.state.SetAnimation(0, Anim.walkWithSuitCase.ToString(), false);
            var carPosition = _taxiCar.transform.position.SetY(transform.position.y);
            yield return transform.DOMove(carPosition, 1.5f).SetEase(Ease.Linear).WaitForCompletion();
            skeletonAnimation.state.SetAnimation(0, Anim.TaxiOpenTheDoor.ToString(), true);
            yield return new WaitForSeconds(1.4f);
            transform.DOMove(transform.position + CarController.instance.transformRef.forward * -1, 1.3f);
            yield return new WaitForSeconds(1.3f);
            // The second tween starts from wherever the first ended, so the net lift is 0.3: e.g.
            // y 0.35 rises to 0.75 and settles at 0.65.
            transform.DOMove(transform.position.AddToY(0.4f), .5f).OnComplete(delegate { transform.DOMove(transform.position.AddToY(-0.1f), .5f);});
            AudioHandler.PlayOpenDoorSound();
            yield return new WaitForSeconds(1f);
            skeletonAnimation.state.SetAnimation(0, Anim.GetInTheCarWithCatFamily_CatDaughter_bag.ToString(),
                false);
            transform.DOMove(CarController.instance.transformRef.position.SetY(0.6f) + CarController.instance.transform.forward * -0.4f, 0.3f);
            yield return new WaitForSeconds(0.3f);
            transform.position = Vector3.zero;
            CarController.instance.ShakeACar();
            yield return new WaitForSeconds(0.3f);
            AudioHandler.PlayCloseDoorSound();
            TaxiCutsceneController.instance.OnCharacterSat();
            CarController.instance.animator.enabled = true;
            AudioHandler.PlayTaxiDestinationPhrase(MissionsController.instance.currentDestinationDistrict,
                isMaleCharacter);
            gameObject.SetActive(false);
            CharactersController.instance.EnableCharacters();
        }
    }

    public void ExitCar()
    {
        StartExitCarBehaviour();
    }

    /// <summary>
    /// Uses the type rolled at initialization, so exit matches the way the character boarded.
    /// </summary>
    void StartExitCarBehaviour()
    {
        switch (type)
        {
            case CharacterType.Normal:
                StartCoroutine(NormalExitCar());
                break;
            case CharacterType.Hurrying:
                StartCoroutine(HurryingExitcar());
                break;
            case CharacterType.Traveler:
                StartCoroutine(TravalerExitCar());
                break;
        }
    }

    /// <summary>
    /// After 0.4 s the character appears at the car's reference point, faces the camera and moves
    /// 0.3 s to a spot one unit ahead and 1.5 units right. From there it walks off, and meanwhile
    /// the door closes, it talks on a second track, speaks and coins are spawned.
    /// </summary>
    IEnumerator NormalExitCar()
    {
        AudioHandler.PlayOpenDoorSound();
        var car = CarController.instance;
        yield return new WaitForSeconds(0.4f);

        car.ShakeACar();
        transform.position = car.transformRef.position.SetY(.35f);
        transform.LookAt(CameraController.instance.cameraRef.transform);
        skeletonAnimation.Skeleton.FlipX = true;
        var rightPosition =
            (car.transformRef.position + car.transformRef.forward + car.transformRef.right*1.5f).SetY(.35f);
        transform.DOMove(rightPosition, .3f).OnComplete(delegate
        {
            // The driver animation's returned length is used as the delay, and the false flag
            // makes that delay follow the time scale.
            DOVirtual.DelayedCall(CarController.instance.PlayTaxiDriverAnimation(),delegate
            {
                // Removes the turn handler added in SetCatchTaxiPosition; removing a handler that
                // was never added leaves the event unchanged.
                CarController.instance.OnTurnStart -= UpdateCatchTaxiPosition;
                TaxiCutsceneController.instance.OnCharacterGetOut();
            }, false);
            skeletonAnimation.state.SetAnimation(0, Anim.walkWithSuitCase.ToString(), true);
            // 20 units over 20 seconds, so the walk-off moves at one unit per second before
            // returning to the pool.
            transform.DOMove(transform.position - car.transformRef.forward * 20, 20).OnComplete(delegate { ReturnToPool(); });
        });
        yield return new WaitForSeconds(0.3f);
        AudioHandler.PlayCloseDoorSound();
        // Track 1 layers the talk clip over the looping walk on track 0 instead of replacing it.
        skeletonAnimation.state.SetAnimation(1, Anim.talk_3.ToString(), false);
        AudioHandler.PlayTaxiCustomerFinalPhrase(isMaleCharacter);
        CoinsManager.instance.GenerateCoinsInFrontOfCar();
    }

    /// <summary>
    /// Plays the failed-door sound and shakes at once, waits 0.8 s, then spawns a pooled particle
    /// at the drop-off spot and waits another 0.5 s before stepping out.
    /// </summary>
    IEnumerator HurryingExitcar()
    {
        AudioHandler.PlayFailedOpenDoorSound();
        var car = CarController.instance;
        car.ShakeACar();
        yield return new WaitForSeconds(0.8f);
        transform.position = car.transformRef.position.SetY(.35f);
        transform.LookAt(CameraController.instance.cameraRef.transform);
        skeletonAnimation.Skeleton.FlipX = true;
        var rightPosition = (car.transformRef.position + car.transformRef.forward + car.transformRef.right*1.5f).SetY(.35f);
        PoolManager.GetPoolByName("DestroyParticle").GetPooledObject(rightPosition);
        yield return new WaitForSeconds(.5f);
        transform.DOMove(rightPosition, .3f).OnComplete(delegate
        {
            DOVirtual.DelayedCall(CarController.instance.PlayTaxiDriverAnimation(),delegate
            {
                CarController.instance.OnTurnStart -= UpdateCatchTaxiPosition;
                TaxiCutsceneController.instance.OnCharacterGetOut();
            }, false);
            skeletonAnimation.state.SetAnimation(0, Anim.walkWithCatFamily_CatDaughter_bag.ToString(), true);
            transform.DOMove(transform.position - car.transformRef.forward * 20, 20).OnComplete(delegate { ReturnToPool(); });
        });
        yield return new WaitForSeconds(0.3f);
        AudioHandler.PlayCloseDoorSound();
        skeletonAnimation.state.SetAnimation(1, Anim.talk_3.ToString(), false);
        AudioHandler.PlayTaxiCustomerFinalPhrase(isMaleCharacter);
        CoinsManager.instance.GenerateCoinsInFrontOfCar();
    }

    /// <summary>
    /// Follows the Normal exit step for step, including the suitcase walk clip.
    /// </summary>
    IEnumerator TravalerExitCar()
    {
        AudioHandler.PlayOpenDoorSound();
        var car = CarController.instance;
        yield return new WaitForSeconds(0.4f);
        car.ShakeACar();
        transform.position = car.transformRef.position.SetY(.35f);
        transform.LookAt(CameraController.instance.cameraRef.transform);
        skeletonAnimation.Skeleton.FlipX = true;
        var rightPosition =
            (car.transformRef.position + car.transformRef.forward + car.transformRef.right*1.5f).SetY(.35f);
        transform.DOMove(rightPosition, .3f).OnComplete(delegate
        {
            DOVirtual.DelayedCall(CarController.instance.PlayTaxiDriverAnimation(),delegate
            {
                CarController.instance.OnTurnStart -= UpdateCatchTaxiPosition;
                TaxiCutsceneController.instance.OnCharacterGetOut();
            }, false);
            skeletonAnimation.state.SetAnimation(0, Anim.walkWithSuitCase.ToString(), true);
            transform.DOMove(transform.position - car.transformRef.forward * 20, 20).OnComplete(delegate { ReturnToPool(); });
        });
        yield return new WaitForSeconds(0.3f);
        AudioHandler.PlayCloseDoorSound();
        skeletonAnimation.state.SetAnimation(1, Anim.talk_3.ToString(), false);
        AudioHandler.PlayTaxiCustomerFinalPhrase(isMaleCharacter);
        CoinsManager.instance.GenerateCoinsInFrontOfCar();
    }

    /// <summary>
    /// A null trigger returns before placing or subscribing, leaving the character unsubscribed
    /// from the car's turns.
    /// </summary>
    void SetCatchTaxiPosition()
    {
        if (currentRoadTrigger == null)
        {
            return;
        }

        var currentRoad = currentRoadTrigger.roadReference;

        switch (currentRoadTrigger.directionOfTrigger)
        {
            case Direction.N:
                transform.position = currentRoad.transform.position.SetY(.35f);
                _catchPositionOrientation = CatchPositionOrientation.Xdirection;
                break;
            case Direction.E:
                transform.position = currentRoad.transform.position.SetY(.35f);
                _catchPositionOrientation = CatchPositionOrientation.Zdirection;
                break;
            case Direction.S:
                transform.position = currentRoad.transform.position.SetY(.35f);
                _catchPositionOrientation = CatchPositionOrientation.Xdirection;
                break;
            case Direction.W:
                transform.position = currentRoad.transform.position.SetY(.35f);
                _catchPositionOrientation = CatchPositionOrientation.Zdirection;
                break;
        }

        // Places the character once now, then re-places it on every car turn; this adds one
        // handler per call, removed again in the exit sequence.
        UpdateCatchTaxiPosition(_taxiCar.transform);
        _taxiCar.OnTurnStart += UpdateCatchTaxiPosition;
    }

    /// <summary>
    /// Chooses the road side from the character's current position against the car's. For
    /// Xdirection with the character's x greater than the car's, zOffset -4 and xOffset 2 are
    /// applied to the road position, otherwise +4 and -2; for Zdirection a greater z gives xOffset
    /// 4 and zOffset 2.
    /// </summary>
    public void UpdateCatchTaxiPosition(Transform carTransform)
    {
        if (_catchPositionOrientation == CatchPositionOrientation.Xdirection)
        {
            int zOffset = transform.position.x > carTransform.position.x ? -4 : 4;
            int xOffset = transform.position.x > carTransform.position.x ? 2 : -2;
            transform.position = currentRoadTrigger.roadReference.transform.position.AddToZ(zOffset).AddToX(xOffset).SetY(0.35f);

        }
        else
        {
            int xOffset = transform.position.z > carTransform.position.z ? 4 : -4;
            int zOffset = transform.position.z > carTransform.position.z ? 2 : -2;
            transform.position = currentRoadTrigger.roadReference.transform.position.AddToX(xOffset).AddToZ(zOffset).SetY(0.35f);
        }
    }

    /// <summary>
    /// Compares distances from points 0.2 units to the local left and right; a target nearer the
    /// right point sets FlipX true, and equal distances leave it false.
    /// </summary>
    public void LookAtObject(Vector3 objectToLook)
    {
        float distanceLeft = Vector3.Distance(transform.TransformPoint(Vector3.left * .2f), objectToLook);
        float distanceRight = Vector3.Distance(transform.TransformPoint(Vector3.right * .2f), objectToLook);
        if (distanceRight < distanceLeft)
        {
            skeletonAnimation.Skeleton.FlipX = true;
        }
        else
        {
            skeletonAnimation.Skeleton.FlipX = false;
        }
    }
    
    
    void DevStartEnterCarBehaviour(CharacterType type)
    {
          
         StartCoroutine(HurryingTaxiEnter());
        
    }

    /// <summary>
    /// The same state change and door sound as EnterCar, but the sequence is started through
    /// DevStartEnterCarBehaviour.
    /// </summary>
    public void DevEnterCar(CharacterType type)
    {
        currentState = State.EnterCar;
        DevStartEnterCarBehaviour(type);
        AudioHandler.PlayOpenDoorSound();
    }

    /// <summary>
    /// WaitingForTaxi keeps the waiting loops running; EnterCar is required by every boarding
    /// coroutine's opening check.
    /// </summary>
    enum State
    {
        WaitingForTaxi,
        EnterCar,
        Journey
    }

    /// <summary>
    /// Names are passed to Spine through ToString, so each member must match an animation name in
    /// the skeleton data exactly, including case.
    /// </summary>
    enum Anim
    {
        CallTheTaxiWithCatFamily_CatDaughter_bag1,
        CallTheTaxiWithCatFamily_CatDaughter_bag2,
        CallTheTaxiWithCatFamily_CatDaughter_bagIdle2,
        CallTheTaxiWithSuitCase,
        CallTheTaxiWithSuitCaseIdle,
        GetInTheCarWithSuitCase,
        GetInTheCarWithCatFamily_CatDaughter_bag,
        walkWithSuitCase,
        walkWithCatFamily_CatDaughter_bag,
        TaxiOpenTheDoor,
        TaxiOpenTheDoorFalling,
        talk_3,
    }

    /// <summary>
    /// Cast from a random index over all member names, so a new member joins the random pick and
    /// needs a case in each of the three switches to get any behaviour.
    /// </summary>
    public enum CharacterType
    {
        Normal,
        Hurrying,
        Traveler,
    }

    /// <summary>
    /// The world axis along which UpdateCatchTaxiPosition applies its larger four-unit offset from
    /// the road.
    /// </summary>
    public enum CatchPositionOrientation
    {
        Xdirection,
        Zdirection
    }
}
