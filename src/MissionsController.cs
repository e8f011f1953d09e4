using System;
using System.Collections;
using Game;
using Game.UI;
using OBTAVEL;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Orchestrates the missions of the game scene; CurrentMission is None while no mission runs. It offers the missions
/// through UIManager, starts the confirmed one (car, music, destination, characters), answers the mission events of the
/// car, the navigation, the criminals, the fire and the highway, and ends a mission through the complete or failed panel.
/// </summary>
public class MissionsController : MonoBehaviour
{
    public enum State
    {
        None,
        PoliceCatchACriminalSearching,
        PoliceCatchACriminalChasing,
        PoliceCatchACriminalHighwayCatching
    }

    public enum PoliceMissionType
    {
        None,
        CarStealing,
        CriminalsCatch,
        MoneyGathering
    }

    /// <summary>
    /// The step of the running mission, which tells what reaching the navigation target means.
    /// </summary>
    enum Stage
    {
        None,
        TaxiToPassenger,
        TaxiToHighwayPassenger,
        TaxiWaitingForHighwayPassenger,
        TaxiToDestination,
        TaxiToHighwayDestination,
        TaxiWaitingForHighwayDestination,
        TaxiDroppingOff,
        PoliceWaitingForRam,
        PoliceChasing,
        PoliceToHighway,
        PoliceHighwayCatching,
        PoliceCaught,
        FireToHouse,
        FireExtinguishing
    }

    public static MissionsController instance;
    public static MissionType CurrentMission;
    public static State CurrentState;
    public static PoliceMissionType CurrentPoliceMissionType;

    /// <summary>
    /// The road that leads onto the highway.
    /// </summary>
    public static readonly RoadCoordinates HighwayEntrance = new RoadCoordinates(1, 1);

    [Header("Settings")]
    [Range(0, 1)] public float taxiHighwayChance = 0.3f;
    public int moneyBagsToGather = 5;
    public int waterBarrelsToGather = 5;
    public float criminalsCarHeight = 0.37f;
    public float catchCutsceneDelay = 1f;

    [Header("References")]
    public UIManager uiManager;
    public CarController carController;
    public NavigationController navigationController;
    public CoinsManager coinsManager;
    public SpawnController spawnController;
    public HighwayController highwayController;
    public FireMissionController fireMissionController;
    public TaxiCutsceneController taxiCutsceneController;
    public PoliceCutsceneController policeCutsceneController;
    public CriminalsAutopilot criminalsAutopilot;
    public TaxiCharacter taxiCharacter;

    [HideInInspector]
    public CityDistricts currentDestinationDistrict;

    Stage stage;
    bool subscribed;
    int gatheredMoneyBags;
    int gatheredWaterBarrels;
    Coroutine offerCoroutine;

    void Awake()
    {
        instance = this;
        CurrentMission = MissionType.None;
        CurrentState = State.None;
        CurrentPoliceMissionType = PoliceMissionType.None;
    }

    void Start()
    {
        // A passenger who has walked away is put back out of sight.
        taxiCharacter.OnReturnToPool += character => character.gameObject.SetActive(false);
    }

    #region Offers

    /// <summary>
    /// Starts offering missions: the first offer comes within UIManager's averageDelayBeforeNewMission, or at once
    /// without delayFirstOffer (the tutorial's last step points at it).
    /// </summary>
    public void StartMissionController(bool delayFirstOffer = true)
    {
        if (!subscribed)
        {
            subscribed = true;
            uiManager.OnMissionConfirmed += OnMissionConfirmed;
            uiManager.OnMissionCompleteClosed += OnMissionCompleteClosed;
        }

        CurrentMission = MissionType.None;
        OfferNextMission(delayFirstOffer);
    }

    void OfferNextMission(bool delayed)
    {
        if (offerCoroutine != null)
        {
            StopCoroutine(offerCoroutine);
        }
        float delay = delayed ? Random.Range(0.5f, 1f) * uiManager.averageDelayBeforeNewMission : 0;
        offerCoroutine = StartCoroutine(Waiter(delay, () => uiManager.MakeAvailableNextMission()));
    }

    /// <summary>
    /// The start panel was closed (or the purchase offer it led to): the game goes on as before it opened.
    /// </summary>
    public static void OnStartMissionCanceled()
    {
        instance.RestoreAfterStartPanel();
        instance.uiManager.ShowMissionsIndicatorsPanel();
    }

    /// <summary>
    /// The start panel stops time and mutes the engine, and its opening switches the touch controls off.
    /// </summary>
    void RestoreAfterStartPanel()
    {
        Time.timeScale = 1;
        carController.MuteEngine(false);
        TouchController.Active = true;
    }

    void OnMissionConfirmed(MissionType missionType)
    {
        RestoreAfterStartPanel();
        CurrentMission = missionType;
        AnalyticsManager.LogEvent(GameEvents.MissionState.ToString(), missionType + "MissionStarted");
        AudioController.Release(StreamGroup.MUSIC);
        carController.InitCar(CarTypeFor(missionType));

        switch (missionType)
        {
            case MissionType.Taxi:
                AudioHandler.PlayMissionMusic();
                StartTaxiMission();
                break;
            case MissionType.Police:
                AudioHandler.PlayPolicePatrollingMusic();
                StartPoliceMission();
                break;
            case MissionType.FireFight:
                AudioHandler.PlayMissionMusic();
                StartFireMission();
                break;
        }
    }

    static CarController.CarType CarTypeFor(MissionType missionType)
    {
        switch (missionType)
        {
            case MissionType.Police:
                return CarController.CarType.Police;
            case MissionType.FireFight:
                return CarController.CarType.FireFight;
            default:
                return CarController.CarType.Taxi;
        }
    }

    #endregion

    #region Mission end

    /// <summary>
    /// The complete panel was closed: the mission counts as completed and the next one is offered.
    /// </summary>
    void OnMissionCompleteClosed()
    {
        if (CurrentMission == MissionType.Taxi || CurrentMission == MissionType.Police || CurrentMission == MissionType.FireFight)
        {
            GameSettings.SetMissionCompleted(CurrentMission);
            EndMission();
        }
    }

    /// <summary>
    /// The failed window was confirmed: the mission ends without counting.
    /// </summary>
    public void FinishMission()
    {
        EndMission();
    }

    void EndMission()
    {
        CurrentMission = MissionType.None;
        CurrentState = State.None;
        CurrentPoliceMissionType = PoliceMissionType.None;
        stage = Stage.None;
        StopAllCoroutines();
        offerCoroutine = null;

        navigationController.StopNavigation();
        navigationController.HideParkingCarModel();
        if (criminalsAutopilot.gameObject.activeSelf)
        {
            criminalsAutopilot.DisableCar();
        }
        carController.DisableCriminalsCaptureZone();
        carController.StopPoliceSiren();
        uiManager.DisableProgressBar();
        uiManager.HideTimerPanel();
        uiManager.HideMoneyBagsGatheringPanel();
        uiManager.HideWaterGatheringPanel();
        spawnController.RemoveAllMoneyBags();
        spawnController.RemoveAllWaterBarrels();
        AudioHandler.StopFireCarSiren();
        if (carController.CurrentDriveMode == CarController.DriveMode.City)
        {
            AudioHandler.PlayBackgroundMusic();
        }

        Time.timeScale = 1;
        TouchController.Active = true;
        uiManager.ShowMissionsIndicatorsPanel();
        OfferNextMission(true);
    }

    void FailMission(MissionType missionType)
    {
        navigationController.StopNavigation();
        uiManager.EnableFailedMissionWindow(missionType);
    }

    #endregion

    #region Navigation events

    /// <summary>
    /// The navigation target was reached (or, on the highway, the passenger stop done; or the criminals rammed the
    /// player): what it means depends on the mission's step.
    /// </summary>
    public void OnDestinationReached()
    {
        switch (stage)
        {
            case Stage.TaxiToPassenger:
                carController.SeatAPassenger(true);
                ChooseTaxiDestination(true);
                break;
            case Stage.TaxiToHighwayPassenger:
                stage = Stage.TaxiWaitingForHighwayPassenger;
                highwayController.OnHighwayReached();
                StartCoroutine(WhenOnHighway(PlaceHighwayPassenger));
                break;
            case Stage.TaxiWaitingForHighwayPassenger:
                ChooseTaxiDestination(false);
                highwayController.DelayedLeavingOfHighway();
                break;
            case Stage.TaxiToDestination:
                stage = Stage.TaxiDroppingOff;
                carController.SeatAPassenger(false);
                break;
            case Stage.TaxiToHighwayDestination:
                stage = Stage.TaxiWaitingForHighwayDestination;
                highwayController.OnHighwayReached();
                StartCoroutine(WhenOnHighway(() => highwayController.PlacePassengerFinish()));
                break;
            case Stage.TaxiWaitingForHighwayDestination:
                stage = Stage.TaxiDroppingOff;
                highwayController.DelayedLeavingOfHighway();
                break;
            case Stage.PoliceWaitingForRam:
                StartChase();
                break;
            case Stage.PoliceToHighway:
                stage = Stage.PoliceHighwayCatching;
                CurrentState = State.PoliceCatchACriminalHighwayCatching;
                highwayController.OnHighwayReached();
                break;
            case Stage.FireToHouse:
                stage = Stage.FireExtinguishing;
                spawnController.RemoveAllWaterBarrels();
                carController.forwardMoveCoef = 0;
                carController.state = CarController.State.Parking;
                fireMissionController.StartFireExtinguishing();
                break;
        }
    }

    public void OnMadeRightTurn()
    {
        // The navigation throws the flying coin for it.
        coinsManager.AddSomeCoins(1);
    }

    public void OnMadeWrongTurn()
    {
        // A wrong turn costs nothing: the navigation shows the new way.
    }

    /// <summary>
    /// Routes the navigation (and so the criminals that follow it) to the highway entrance.
    /// </summary>
    public void EnterHighway(bool byPlayer)
    {
        if (CurrentMission == MissionType.Police)
        {
            stage = Stage.PoliceToHighway;
        }
        navigationController.SetNewDestinationPoint(HighwayEntrance);
    }

    public void OnHighwayLeaved()
    {
        highwayController.ResetHighwayDefaultSettings();
        AudioHandler.StopHighwayAmbient();
        AudioHandler.PlayCityAmbient();
        if (CurrentMission == MissionType.None)
        {
            AudioHandler.PlayBackgroundMusic();
        }
        else
        {
            AudioController.Release(StreamGroup.MUSIC);
            AudioHandler.PlayMissionMusic();
        }
    }

    IEnumerator WhenOnHighway(Action action)
    {
        yield return new WaitUntil(() => carController.CurrentDriveMode == CarController.DriveMode.Highway);
        action();
    }

    IEnumerator Waiter(float time, Action action)
    {
        yield return new WaitForSeconds(time);
        action();
    }

    #endregion

    #region Taxi

    void StartTaxiMission()
    {
        if (Random.value < taxiHighwayChance)
        {
            stage = Stage.TaxiToHighwayPassenger;
            EnterHighway(true);
        }
        else
        {
            RoadCoordinates passengerPlace = navigationController.GetRandomDistantRoadToStop();
            PlaceMissioncharacterAtCity(passengerPlace);
            navigationController.SetNewDestinationPoint(passengerPlace);
            stage = Stage.TaxiToPassenger;
        }
    }

    public void PlaceMissioncharacterAtCity(RoadCoordinates roadCoordinates)
    {
        navigationController[roadCoordinates].DestroyObstacle();
        taxiCharacter.InitializeCharacterOnCity(NavigationController.GetCharacterPosition(roadCoordinates), carController);
        taxiCutsceneController.SetTaxiCharacter(taxiCharacter);
    }

    void PlaceHighwayPassenger()
    {
        taxiCharacter.InitializeCharacterOnHighway(highwayController.PlacePassenger(), carController);
        taxiCutsceneController.SetTaxiCharacter(taxiCharacter);
    }

    /// <summary>
    /// Where the passenger wants to go: a road of a random district, or (from the city, sometimes) the highway.
    /// </summary>
    void ChooseTaxiDestination(bool highwayAllowed)
    {
        if (highwayAllowed && Random.value < taxiHighwayChance)
        {
            // A ride out of town names no district: the phrase takes its other lines.
            currentDestinationDistrict = CityDistricts.None;
            stage = Stage.TaxiToHighwayDestination;
            EnterHighway(true);
            return;
        }

        currentDestinationDistrict = navigationController.GetRandomDistrict();
        stage = Stage.TaxiToDestination;
        RoadCoordinates destination = navigationController.GetRandomRoadAtDistrict(currentDestinationDistrict);
        navigationController[destination].DestroyObstacle();
        navigationController.SetNewDestinationPoint(destination);
    }

    #endregion

    #region Police

    void StartPoliceMission()
    {
        CurrentPoliceMissionType = (PoliceMissionType)Random.Range(1, 4);
        CurrentState = State.PoliceCatchACriminalSearching;
        stage = Stage.PoliceWaitingForRam;
        gatheredMoneyBags = 0;
        carController.TurnOnPoliceSirenLight();
        policeCutsceneController.PlayStartCutScene(CurrentPoliceMissionType);
    }

    /// <summary>
    /// Called while searching, for each open side of the crossroad ahead: the criminals come out of the first one, facing
    /// the crossroad, and drive at the player.
    /// </summary>
    public void LaunchACriminal(RoadCoordinates from, RoadCoordinates to)
    {
        if (CurrentState != State.PoliceCatchACriminalSearching)
            return;
        CurrentState = State.PoliceCatchACriminalChasing;

        Road startRoad = navigationController[from];
        // The crossroad is the cell next to both the side road and the road beyond it.
        Road crossroad = navigationController[new RoadCoordinates(from.x, to.y)];
        if (crossroad == null || !crossroad.isCrossRoad)
        {
            crossroad = navigationController[new RoadCoordinates(to.x, from.y)];
        }

        Transform criminals = criminalsAutopilot.transform;
        criminals.position = startRoad.transform.position.SetY(criminalsCarHeight);
        criminals.LookAt(crossroad.transform.position.SetY(criminalsCarHeight));
        criminalsAutopilot.InitializeCar(CurrentPoliceMissionType);
        criminalsAutopilot.gameObject.SetActive(true);
        carController.PlayPoliceSiren();
    }

    /// <summary>
    /// The criminals rammed the player: they drive off to a stop far away, the player follows the same route.
    /// </summary>
    void StartChase()
    {
        stage = Stage.PoliceChasing;
        navigationController.SetNewDestinationPoint(navigationController.GetRandomDistantRoadToStop());
        criminalsAutopilot.EnableNavigation(carController.currentRoad, carController.movingDirection);
        uiManager.ActivateProgressBar();
    }

    public void OnCriminalsStartedBagsThrowing()
    {
        if (CurrentPoliceMissionType == PoliceMissionType.MoneyGathering)
        {
            uiManager.ShowMoneyBagsGatheringPanel(gatheredMoneyBags, moneyBagsToGather);
        }
    }

    public void OnMoneyBagPicked(Road road)
    {
        if (CurrentPoliceMissionType != PoliceMissionType.MoneyGathering || stage == Stage.PoliceCaught)
            return;

        gatheredMoneyBags++;
        int gathered = gatheredMoneyBags;
        uiManager.GeneratePickedByCarMoneyBag(() => uiManager.UpdateMoneyBagsGatheringPanel(gathered, moneyBagsToGather));
        if (gatheredMoneyBags >= moneyBagsToGather)
        {
            OnCriminalsCaught();
        }
    }

    /// <summary>
    /// The criminals were caught (the capture zone, or all the money gathered): they stop, the finish cutscene plays and
    /// the mission is complete.
    /// </summary>
    public void OnCriminalsCaught()
    {
        if (stage == Stage.PoliceCaught)
            return;
        stage = Stage.PoliceCaught;

        carController.OnCriminalCatched();
        criminalsAutopilot.OnCatched();
        carController.StopPoliceSiren();
        navigationController.StopNavigation();
        uiManager.DisableProgressBar();
        uiManager.HideTimerPanel();
        uiManager.HideMoneyBagsGatheringPanel();
        StartCoroutine(PoliceFinish());
    }

    IEnumerator PoliceFinish()
    {
        yield return policeCutsceneController.PlayFinishCutScene(CurrentPoliceMissionType, catchCutsceneDelay);
        criminalsAutopilot.DisableCar();
        uiManager.ShowMissionCompletePanel(MissionType.Police);
        if (carController.CurrentDriveMode == CarController.DriveMode.Highway)
        {
            highwayController.DelayedLeavingOfHighway();
        }
    }

    /// <summary>
    /// The criminals got away.
    /// </summary>
    public void BreakPoliceMission()
    {
        criminalsAutopilot.DisableCar();
        carController.StopPoliceSiren();
        uiManager.DisableProgressBar();
        uiManager.HideTimerPanel();
        FailMission(MissionType.Police);
    }

    public void OnCriminalsEscapedMoneyGathering()
    {
        uiManager.HideMoneyBagsGatheringPanel();
        BreakPoliceMission();
    }

    #endregion

    #region Fire

    void StartFireMission()
    {
        fireMissionController.InitHouseWithFire();
        navigationController.SetNewDestinationPoint(fireMissionController.CurrentHouseWithFire.houseRoad.coordinates);
        gatheredWaterBarrels = 0;
        uiManager.ShowWaterGatheringPanel();
        spawnController.GenerateWaterBarrels();
        AudioHandler.StartFireCarSiren();
        stage = Stage.FireToHouse;
    }

    public void OnWaterBarrelPicked()
    {
        AudioHandler.PlayBarelPicked();
        gatheredWaterBarrels++;
        uiManager.UpdateWaterGatheringPanel(Mathf.Clamp01((float)gatheredWaterBarrels / waterBarrelsToGather));
    }

    public void OnFireMissionFinished(bool success)
    {
        carController.state = CarController.State.MovingCity;
        AudioHandler.StopFireCarSiren();
        uiManager.HideWaterGatheringPanel();
        if (success)
        {
            uiManager.ShowMissionCompletePanel(MissionType.FireFight);
        }
        else
        {
            FailMission(MissionType.FireFight);
        }
    }

    #endregion

    /// <summary>
    /// Every coin shown on the screen was tapped: the controls come back.
    /// </summary>
    public void OnAllCoinsTapped()
    {
        TouchController.Active = true;
    }
}
