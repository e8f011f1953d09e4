/*
 * Builds a grid of the city's roads from their scene positions and uses it to guide the car to a
 * destination. Init places every road under roadsContainer onto map and roadObjectsMap at 12 units
 * per cell. SetNewDestinationPoint fills currentMap with step counts from the destination. Calls
 * to UpdateNavigation then aim the arrow above the car, set which way the next turn should go and
 * place the world arrow at the next crossroad, while OnMadeTurn checks the player's turn against
 * that and reports right or wrong turns to missionsController. The same grid also supplies random
 * stop roads, district roads, coin roads, autopilot hints and police criminal launches, mostly
 * reached through the static instance.
 */
using Game;
using System.Collections.Generic;
using UnityEngine;

public class NavigationController : MonoBehaviour
{



    /// <summary>
    /// Set by the first NavigationController to run Awake; later instances build their own grids
    /// but are not reachable through it. The static helpers at the end read roadObjectsMap and the
    /// farthest-road values through this field, so they need Awake to have run.
    /// </summary>
    public static NavigationController instance;

    /// <summary>
    /// Indexed [x, y], with x growing east and y growing south. It has a one-cell border on every
    /// side that Init never marks pathable, so neighbour lookups at the edge of the road area stay
    /// inside the array.
    /// </summary>
    public int[,] map; //-2 = null without adress,-1 = road has path, 
    /// <summary>
    /// Rebuilt as a copy of map by InitializeCurrentMap for each destination; cells the wave cannot
    /// reach stay -1 and empty cells stay -2.
    /// </summary>
    public int[,] currentMap; //0 ,1,2,3 steps to the finish
    /// <summary>
    /// Same shape as map; holds the Road at each cell, whether or not it is pathable, and null
    /// where no road sits.
    /// </summary>
    public Road[,] roadObjectsMap;

    /// <summary>
    /// Filled once by AssignAllowedToStopRoads during Init; it is the source for the random stop
    /// road and the distant stop road searches.
    /// </summary>
    [HideInInspector]
    public List<Road> roadsAllowedToStop;

    [Header("Settings")]
    public bool useArrowAboveCar;
    [Header("References")]
    public CarController carController;
    public MissionsController missionsController;
    public Transform roadsContainer;
    public GameObject visualRoadDebugerPrefab;

    public Transform navigationArrow;
    public GameObject parkingCarModel;
    [Space(5)]
    public GameObject mostNRoad;
    public GameObject mostERoad;
    public GameObject mostSRoad;
    public GameObject mostWRoad;

    /// <summary>
    /// These lists hold only stop-allowed roads; a road flagged with several districts is added to
    /// each of their lists.
    /// </summary>
    [Header("Districts roads")]
    public List<Road> beachDistrictRoads = new List<Road>();
    public List<Road> buildingDistrictRoads = new List<Road>();
    public List<Road> businessCenterDistrictRoads = new List<Road>();
    public List<Road> cottagesDistrictRoads = new List<Road>();
    public List<Road> farmDistrictRoads = new List<Road>();
    public List<Road> industrialDistrictRoads = new List<Road>();
    public List<Road> oldTownDistrictRoads = new List<Road>();
    public List<Road> parkDistrictRoads = new List<Road>();
    public List<Road> portDistrictRoads = new List<Road>();

    /// <summary>
    /// Destination cell whose step field is currently in currentMap; it is compared with the car's
    /// cell to end navigation.
    /// </summary>
    private RoadCoordinates currentDestinationPoint;

    /// <summary>
    /// Point the arrow above the car turns toward; SetNextTurnDirection also reads it to judge left
    /// or right.
    /// </summary>
    public Vector3 arrowTarget;
    /// <summary>
    /// Smoothed copy of arrowTarget that Update moves toward it each frame.
    /// </summary>
    private Vector3 currentArrowTarger;
    /// <summary>
    /// Expected direction of the next turn: yes for right, no for left, unsure when the target lies
    /// straight ahead; OnMadeTurn compares the player's turn against it.
    /// </summary>
    public Triple shouldTurnRight;


    public Transform worldNavigationArrow;
    /// <summary>
    /// First child of worldNavigationArrow; only its local rotation is changed, to show a turn or a
    /// straight-ahead tilt.
    /// </summary>
    private Transform worldNavigationArrowModel;
    public MeshRenderer worldNavArrowMeshRenderer;

    //dirs
    private Direction prevDirForWorldArrow = Direction.N;
    /// <summary>
    /// Shared by UpdateWorldNavigationArrow, GetShortestWayOnCrossroadForArrow and
    /// GetAutopilotNavInfo. prev holds the direction of travel into the last crossroad found and
    /// next holds the exit chosen there, so a call to one changes what the others read.
    /// </summary>
    private Direction nextDirForWorldArrow = Direction.N;

    /// <summary>
    /// Half a 12-unit cell east and south of the extreme roads, i.e. the outer south-east corner of
    /// the road area; GetCoordinatesForPosition counts cells back from it.
    /// </summary>
    private Vector3 farthestRoadPosition;
    private RoadCoordinates farthestRoadCoordinates;

    /// <summary>
    /// Makes the next UpdateNavigation or GetNextPosition call recompute the world arrow; set on a
    /// new destination and after a wrong turn.
    /// </summary>
    private bool shouldUpdateWorldNavArrow;

    /// <summary>
    /// Every district except None, in a fixed order, for GetRandomDistrict.
    /// </summary>
    private CityDistricts[] districtsList = {
        CityDistricts.Beach,
        CityDistricts.Building,
        CityDistricts.BusinessCenter,
        CityDistricts.Cottages,
        CityDistricts.Farm,
        CityDistricts.Industrial,
        CityDistricts.OldTown,
        CityDistricts.Park,
        CityDistricts.Port
    };
    /// <summary>
    /// Applied to a squared distance, so 0.7 keeps roads farther than about 0.84 of the farthest
    /// stop road's distance.
    /// </summary>
    private float _minDistanceCoeficient = 0.7f;

    /// <summary>
    /// Set on the first navigation update at a crossroad so that call returns early; the following
    /// update then refreshes the world arrow.
    /// </summary>
    private bool lastPassedRoadWasCrossroad;
    private bool isNavigationActive;

    private int mapWidth;
    private int mapHeight;

    private bool inited;
    /// <summary>
    /// False while a turn expectation set by SetNextTurnDirection has not yet been answered by
    /// OnMadeTurn. If the next SetNextTurnDirection finds it still false, that counts as a wrong
    /// turn.
    /// </summary>
    private bool lastTurnWasProcessed;

    //police buff
    private Direction criminalsLaunchRoadDirections;
    /// <summary>
    /// CheckForPoliceStart saves the crossroad and a copy of its allowed directions before closing
    /// its sides; ResetCriminalsLaunchRoadSettings writes that copy back.
    /// </summary>
    private Road criminalsLaunchRoad;

    [Header("Dev")]
    public LineRenderer navigationTrailRenderer;

    /// <summary>
    /// One autopilot hint: the next crossroad or turn to reach, the direction to leave it by, and
    /// whether it is the destination.
    /// </summary>
    [System.Serializable]
    public class AutopilotNavInfo
    {
        public Road nextCrossroad;
        public Direction nextDirection;
        public bool finalPoint;

        public AutopilotNavInfo(Road nextCrossroad, Direction nextDirection, bool finalPoint)
        {
            this.nextCrossroad = nextCrossroad;
            this.nextDirection = nextDirection;
            this.finalPoint = finalPoint;
        }
    }

    private void Awake()
    {
        // Only the first instance claims the static slot, but every instance still builds its
        // grid.
        if (instance == null)
            instance = this;

        // Init may already have run through GetRoadsForCoins; its guard turns this call into a
        // no-op in that case.
        Init();
        worldNavigationArrowModel = worldNavigationArrow.GetChild(0);
        // Outer south-east corner: 6 units is half a 12-unit cell beyond the east and south
        // extreme roads.
        farthestRoadPosition = new Vector3(mostERoad.transform.position.x + 6, 0, mostSRoad.transform.position.z - 6);
        // Reads coordinates that Init has just assigned, so Init must come first; the indexer uses
        // these as its upper bounds.
        farthestRoadCoordinates = new RoadCoordinates(
            mostERoad.GetComponent<Road>().coordinates.x,
            mostSRoad.GetComponent<Road>().coordinates.y
            );
    }

    private void Update()
    {
        if (useArrowAboveCar && isNavigationActive)
        {
            // Moves 20% of the remaining gap per frame, e.g. a 10-unit gap becomes 8, then 6.4, so
            // the arrow eases in at a speed that depends on frame rate.
            currentArrowTarger = Vector3.Lerp(currentArrowTarger, arrowTarget, 0.2f);
            navigationArrow.LookAt(currentArrowTarger);
        }
    }

    public void Init()
    {
        // The guard lets Awake and GetRoadsForCoins both call Init without rebuilding the grid or
        // adding stop roads to the lists twice.
        if (inited)
            return;

        // Cells are 12 units wide. For example, extremes at local x 0 and 240 give 240 / 12 + 1 =
        // 21 columns, and the +2 below adds an empty border column on each side, so mapWidth is
        // 23.
        mapWidth = (int)(mostERoad.transform.localPosition.x - mostWRoad.transform.localPosition.x) / 12 + 1;
        mapHeight = (int)(mostNRoad.transform.localPosition.z - mostSRoad.transform.localPosition.z) / 12 + 1;
        mapWidth += 2;
        mapHeight += 2;
        map = new int[mapWidth, mapHeight];
        roadObjectsMap = new Road[mapWidth, mapHeight];
        for (int i = 0; i < mapWidth; i++)
        {
            for (int j = 0; j < mapHeight; j++)
            {
                // Every cell starts empty; the road loop then marks pathable cells -1.
                map[i, j] = -2;
            }
        }
        int roadsCount = roadsContainer.childCount;
        for (int i = 0; i < roadsCount; i++)
        {
            // Snaps the road's local x and z to whole units in the scene itself, so the integer
            // division below is not thrown off by truncation: 131.9 becomes 132 and gives 132 / 12
            // = 11 rather than 131 / 12 = 10.
            roadsContainer.GetChild(i).transform.localPosition = new Vector3(Mathf.RoundToInt(roadsContainer.GetChild(i).transform.localPosition.x), roadsContainer.GetChild(i).transform.localPosition.y, Mathf.RoundToInt(roadsContainer.GetChild(i).transform.localPosition.z));
            Road currentRoad = roadsContainer.GetChild(i).gameObject.GetComponent<Road>();
            // Columns count east from the west-most road and rows count south from the north-most
            // road, both starting at 1 to leave the border. A road 36 units east and 24 units
            // south of those lands at (4, 3).
            int roadX = ((int)currentRoad.transform.localPosition.x - (int)mostWRoad.transform.localPosition.x) / 12 + 1;
            int roadY = ((int)mostNRoad.transform.localPosition.z - (int)currentRoad.transform.localPosition.z) / 12 + 1;
            currentRoad.coordinates = new RoadCoordinates(roadX, roadY);
            if (currentRoad.isPathable)
            {
                // Non-pathable roads keep -2 in map but are still stored in roadObjectsMap.
                map[roadX, roadY] = -1;
            }
            roadObjectsMap[roadX, roadY] = currentRoad;
        }

        // Needs every road's coordinates and the finished roadObjectsMap, so it runs after the
        // loop.
        AssignAllowedToStopRoads();

        // Initial aim is 50 units toward +z from the car, at the arrow's height.
        arrowTarget = currentArrowTarger = carController.transform.position + new Vector3(0, 0, 50);
        arrowTarget = arrowTarget.SetY(navigationArrow.position.y);

        // The arrows stay hidden until SetNewDestinationPoint turns navigation on.
        if (!isNavigationActive)
        {
            navigationArrow.gameObject.SetActive(false);
            worldNavigationArrow.gameObject.SetActive(false);
        }

        inited = true;
    }

    public void UpdateRoad(RoadCoordinates roadToUpdate)
    {
        // Only ever marks a cell pathable; a road that stops being pathable keeps its old value.
        // currentMap is not rebuilt here, so the change reaches routing at the next
        // SetNewDestinationPoint.
        if (roadObjectsMap[roadToUpdate.x, roadToUpdate.y].isPathable)
        {
            map[roadToUpdate.x, roadToUpdate.y] = -1;
        }
    }

    private void AssignAllowedToStopRoads()
    {
        // CityDistricts is used as flags: a road joins every district whose bit is set in
        // roadDistricts.
        CityDistricts[] enumValues = (CityDistricts[])System.Enum.GetValues(typeof(CityDistricts));
        int roadsCount = roadsContainer.childCount;
        for (int i = 0; i < roadsCount; i++)
        {
            Road currentRoad = roadsContainer.GetChild(i).gameObject.GetComponent<Road>();

            // The result is stored on the road itself as well as deciding whether it goes into the
            // lists.
            currentRoad.IsAllowedToStop = CheckIfAllowedToStop(currentRoad);

            if (currentRoad.IsAllowedToStop)
            {
                roadsAllowedToStop.Add(currentRoad);

                foreach (CityDistricts enumValue in enumValues)
                {
                    if (enumValue != CityDistricts.None && (currentRoad.roadDistricts & enumValue) == enumValue)
                        AssignRoadToDistrictList(currentRoad, enumValue);
                }
            }
        }
    }

    /// <summary>
    /// A road qualifies only if it is straight and pathable and, for each direction it allows, the
    /// neighbours one and two cells that way are straight and pathable too. A neighbour index of 0
    /// or past the array edge is skipped rather than checked. For example, a straight east-west
    /// road whose east neighbour is a crossroad returns false.
    /// </summary>
    private bool CheckIfAllowedToStop(Road roadToCheck)
    {
        if (roadToCheck.isStraight && roadToCheck.isPathable)
        {
            int x = roadToCheck.coordinates.x - 1;
            int y = roadToCheck.coordinates.y;
            if (x > 0 && x < roadObjectsMap.GetLength(0) && roadToCheck.IsDirectionAllowed(Direction.W))
            {
                if (!roadObjectsMap[x, y].isStraight || !roadObjectsMap[x, y].isPathable)
                {
                    return false;
                }
                else
                {
                    x = roadToCheck.coordinates.x - 2;
                    y = roadToCheck.coordinates.y;
                    if (x > 0 && x < roadObjectsMap.GetLength(0) && roadToCheck.IsDirectionAllowed(Direction.W))
                    {
                        if (!roadObjectsMap[x, y].isStraight || !roadObjectsMap[x, y].isPathable)
                        {
                            return false;
                        }
                    }
                }
            }

            x = roadToCheck.coordinates.x + 1;
            y = roadToCheck.coordinates.y;
            if (x > 0 && x < roadObjectsMap.GetLength(0) && roadToCheck.IsDirectionAllowed(Direction.E))
            {
                if (!roadObjectsMap[x, y].isStraight || !roadObjectsMap[x, y].isPathable)
                {
                    return false;
                }
                else
                {
                    x = roadToCheck.coordinates.x + 2;
                    y = roadToCheck.coordinates.y;
                    if (x > 0 && x < roadObjectsMap.GetLength(0) && roadToCheck.IsDirectionAllowed(Direction.E))
                    {
                        if (!roadObjectsMap[x, y].isStraight || !roadObjectsMap[x, y].isPathable)
                        {
                            return false;
                        }
                    }
                }
            }

            x = roadToCheck.coordinates.x;
            y = roadToCheck.coordinates.y - 1;
            if (y > 0 && y < roadObjectsMap.GetLength(1) && roadToCheck.IsDirectionAllowed(Direction.N))
            {
                if (!roadObjectsMap[x, y].isStraight || !roadObjectsMap[x, y].isPathable)
                {
                    return false;
                }
                else
                {
                    x = roadToCheck.coordinates.x;
                    y = roadToCheck.coordinates.y - 2;
                    if (y > 0 && y < roadObjectsMap.GetLength(1) && roadToCheck.IsDirectionAllowed(Direction.N))
                    {
                        if (!roadObjectsMap[x, y].isStraight || !roadObjectsMap[x, y].isPathable)
                        {
                            return false;
                        }
                    }
                }
            }

            x = roadToCheck.coordinates.x;
            y = roadToCheck.coordinates.y + 1;
            // The south check ends every path that gets past the other three directions, returning
            // true unless a south neighbour fails.
            if (y > 0 && y < roadObjectsMap.GetLength(1))
            {
                if (roadToCheck.IsDirectionAllowed(Direction.S))
                {
                    if (!roadObjectsMap[x, y].isStraight || !roadObjectsMap[x, y].isPathable)
                    {
                        return false;
                    }
                    else
                    {
                        x = roadToCheck.coordinates.x;
                        y = roadToCheck.coordinates.y + 2;
                        if (y > 0 && y < roadObjectsMap.GetLength(1))
                        {
                            if (roadToCheck.IsDirectionAllowed(Direction.S))
                            {
                                if (!roadObjectsMap[x, y].isStraight || !roadObjectsMap[x, y].isPathable)
                                {
                                    return false;
                                }
                                else
                                {
                                    return true;
                                }
                            }
                            else
                            {
                                return true;
                            }
                        }
                        else
                        {
                            return true;
                        }
                    }
                }
                else
                {
                    return true;
                }
            }
            else
            {
                return true;
            }
        }
        // Curved, crossroad or non-pathable roads never qualify.
        return false;
    }

    /// <summary>
    /// Spreads step numbers outward from the destination in waves. Each pass scans the inner cells
    /// and gives step + 1 to every -1 neighbour of a cell holding step. For example, with the
    /// destination at (5, 5) and roads at (5, 4) and (5, 3), (5, 4) gets 1 on the first pass and
    /// (5, 3) gets 2 on the second. It always runs (mapWidth - 2) * (mapHeight - 2) + 1 passes,
    /// even after the wave has stopped.
    /// </summary>
    private void InitializeCurrentMap(RoadCoordinates destination)
    {
        bool shouldContinue = true;
        currentMap = (int[,])map.Clone();
        // The destination gets 0 even when its cell is not pathable in map.
        currentMap[destination.x, destination.y] = 0;
        int i, j;
        int step = 0;
        while (shouldContinue)
        {
            for (i = 1; i < mapWidth - 1; i++)
            {
                for (j = 1; j < mapHeight - 1; j++)
                {
                    if (currentMap[i, j] == step)
                    {
                        // Only -1 cells are claimed, so a cell keeps the first, and therefore
                        // smallest, step that reaches it; the -2 border keeps every write inside
                        // the array.
                        if (i - 1 >= 0 && currentMap[i - 1, j] != -2 && currentMap[i - 1, j] == -1)
                        {
                            currentMap[i - 1, j] = step + 1;
                        }
                        if (j - 1 >= 0 && currentMap[i, j - 1] != -2 && currentMap[i, j - 1] == -1)
                        {
                            currentMap[i, j - 1] = step + 1;
                        }
                        if (i + 1 < mapWidth && currentMap[i + 1, j] != -2 && currentMap[i + 1, j] == -1)
                        {
                            currentMap[i + 1, j] = step + 1;
                        }
                        if (j + 1 < mapHeight && currentMap[i, j + 1] != -2 && currentMap[i, j + 1] == -1)
                        {
                            currentMap[i, j + 1] = step + 1;
                        }
                    }
                }
            }
            step++;
            shouldContinue = true;
            if (step > (mapWidth - 2) * (mapHeight - 2))
            {
                shouldContinue = false;
            }
        }
    }

    /// <summary>
    /// Returns pathable roads other than gas stations, turns, roads whose name contains "Road3" and
    /// the cells listed by IsCoordinatesHighwayEnterance, in column-by-column order. It calls Init
    /// itself, so it works even before Awake.
    /// </summary>
    public List<Road> GetRoadsForCoins()
    {
        if (!inited)
            Init();

        List<Road> result = new List<Road>();

        for (int i = 0; i < mapWidth; i++)
        {
            for (int j = 0; j < mapHeight; j++)
            {
                if (map[i, j] == -1)
                {
                    if (!roadObjectsMap[i, j].isGasStation && !roadObjectsMap[i, j].isTurn && !roadObjectsMap[i, j].name.Contains("Road3") && !IsCoordinatesHighwayEnterance(roadObjectsMap[i, j].coordinates))
                        result.Add(roadObjectsMap[i, j]);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// check if road leads to the highway
    /// </summary>
    /// <param name="coordinates">road coordinates</param>
    bool IsCoordinatesHighwayEnterance(RoadCoordinates coordinates)
    {
        // Compares against four fixed grid indices, so the result depends on Init numbering cells
        // from the north-west corner.
        return coordinates.Equals(new RoadCoordinates(1, 1)) ||
            coordinates.Equals(new RoadCoordinates(2, 1)) ||
            coordinates.Equals(new RoadCoordinates(1, 36)) ||
            coordinates.Equals(new RoadCoordinates(2, 36));
    }

    /// <summary>
    /// Skips the full currentMap rebuild when navigation is already heading to the same cell.
    /// Otherwise it recomputes the step counts, shows the world arrow and marks the turn state as
    /// answered, so the first SetNextTurnDirection does not report a wrong turn.
    /// </summary>
    public void SetNewDestinationPoint(RoadCoordinates destination)
    {
        if (isNavigationActive && currentDestinationPoint == destination)
            return;
        InitializeCurrentMap(destination);
        currentDestinationPoint = destination;
        worldNavigationArrow.gameObject.SetActive(true);
        isNavigationActive = true;
        shouldUpdateWorldNavArrow = true;
        lastTurnWasProcessed = true;

        if(useArrowAboveCar)
        {
            navigationArrow.gameObject.SetActive(true);
            // Aims 100 units straight ahead of the car until the first UpdateNavigation sets a
            // real target.
            arrowTarget = navigationArrow.position + carController.transformRef.forward * 100;
            navigationArrow.LookAt(arrowTarget);
        }
    }

    /// <summary>
    /// Finds the road after the car's current cell, aims arrowTarget at where the route leaves it,
    /// then sets the expected next turn. Reaching the destination stops navigation and notifies
    /// missionsController, and the rest of the method still runs on that call.
    /// </summary>
    public void UpdateNavigation(RoadCoordinates currentPosition, Direction nextMovingDirection)
    {
        if (!isNavigationActive)
            return;

        if (currentPosition == currentDestinationPoint)
        {
            StopNavigation();
            missionsController.OnDestinationReached();
        }

        // On the first update at a crossroad, the world arrow is hidden by moving it to the origin
        // and nothing else happens. The next update, with the flag set, recomputes the world arrow
        // from there.
        if (roadObjectsMap[currentPosition.x, currentPosition.y].isCrossRoad && !lastPassedRoadWasCrossroad)
        {
            lastPassedRoadWasCrossroad = true;
            worldNavigationArrow.position = Vector3.zero;
            return;
        }

        if (shouldUpdateWorldNavArrow || lastPassedRoadWasCrossroad)
        {
            shouldUpdateWorldNavArrow = false;
            UpdateWorldNavigationArrow(currentPosition, nextMovingDirection);
        }

        lastPassedRoadWasCrossroad = false;
        RoadCoordinates nextPoint;
        // At a crossroad the car's chosen direction picks the neighbour; elsewhere the road itself
        // gives its continuation from the sides the car came from.
        if (roadObjectsMap[currentPosition.x, currentPosition.y].isCrossRoad)
        {
            nextPoint = GetNextRoad(currentPosition, nextMovingDirection);
        }
        else
        {
            nextPoint = roadObjectsMap[currentPosition.x, currentPosition.y].GetNextOnlyDirection(carController.GetOpositeToNextMoveDirection(), carController.GetOpositeToMoveDirection());
        }

        // With no road at the next cell, the arrow aims 50 units straight ahead and the turn check
        // is skipped; cell (1, 1) is kept out of the error log.
        if (roadObjectsMap[nextPoint.x, nextPoint.y] == null)
        {
            if (currentPosition != new RoadCoordinates(1, 1))
            { 
                Debug.LogError("no next road" + nextPoint + "  cur road: " + currentPosition + "  " + roadObjectsMap[currentPosition.x, currentPosition.y].name); // end road before map edge
            }
            arrowTarget = carController.transform.position + carController.transform.forward * 50;
            return;
        }

        // Aims at the crossroad exit with the fewest steps to the destination, so the arrow points
        // through the junction.
        if (roadObjectsMap[nextPoint.x, nextPoint.y].isCrossRoad)
        {
            RoadCoordinates crossroadExit = GetShortestWayOnCrossroad(nextPoint);
            arrowTarget = roadObjectsMap[crossroadExit.x, crossroadExit.y].transform.position.SetY(navigationArrow.position.y);
        }
        else if (roadObjectsMap[nextPoint.x, nextPoint.y].isGasStation)
        {
            // For a gas station, the current target is pushed 100 units further in the car's next
            // direction instead of being aimed at a cell.
            if (carController.nextDirection == Direction.N)
                arrowTarget = arrowTarget.SetZ(arrowTarget.z + 100);
            else if (carController.nextDirection == Direction.S)
                arrowTarget = arrowTarget.SetZ(arrowTarget.z - 100);
            else if (carController.nextDirection == Direction.E)
                arrowTarget = arrowTarget.SetX(arrowTarget.x + 100);
            else
                arrowTarget = arrowTarget.SetX(arrowTarget.x - 100);
        }
        else if (roadObjectsMap[nextPoint.x, nextPoint.y].isTurn)
        {
            // For a turn, the arrow aims at the road the turn leads to.
            RoadCoordinates turnExit = roadObjectsMap[nextPoint.x, nextPoint.y].GetNextOnlyDirection
                (carController.GetOpositeToNextMoveDirection(), carController.GetOpositeToMoveDirection());
            arrowTarget = roadObjectsMap[turnExit.x, turnExit.y].transform.position.SetY(navigationArrow.position.y);
        }
        else
        {
            arrowTarget = roadObjectsMap[nextPoint.x, nextPoint.y].transform.position.SetY(navigationArrow.position.y);
        }

        // Reached only when a next road exists.
        SetNextTurnDirection();
    }

    /// <summary>
    /// Runs the same route walk and world-arrow refresh as UpdateNavigation, but returns the aim
    /// point instead of storing it and sets no turn expectation. Returns Vector3.zero when
    /// navigation is inactive, on the first update at a crossroad, or when no next road exists.
    /// </summary>
    public Vector3 GetNextPosition(RoadCoordinates currentPosition, Direction nextMovingDirection)
    {
        if (!isNavigationActive)
            return Vector3.zero;

        if (currentPosition == currentDestinationPoint)
        {
            StopNavigation();
            missionsController.OnDestinationReached();
        }

        if (roadObjectsMap[currentPosition.x, currentPosition.y].isCrossRoad && !lastPassedRoadWasCrossroad)
        {
            lastPassedRoadWasCrossroad = true;
            return Vector3.zero;
        }

        if (shouldUpdateWorldNavArrow || lastPassedRoadWasCrossroad)
        {
            shouldUpdateWorldNavArrow = false;
            UpdateWorldNavigationArrow(currentPosition, nextMovingDirection);
        }

        lastPassedRoadWasCrossroad = false;

        // This local shadows the arrowTarget field, so the arrow above the car is left unchanged.
        Vector3 arrowTarget = Vector3.zero;

        RoadCoordinates nextPoint;
        if (roadObjectsMap[currentPosition.x, currentPosition.y].isCrossRoad)
        {
            nextPoint = GetNextRoad(currentPosition, nextMovingDirection);
        }
        else
        {
            nextPoint = roadObjectsMap[currentPosition.x, currentPosition.y].GetNextOnlyDirection(carController.GetOpositeToNextMoveDirection(), carController.GetOpositeToMoveDirection());
        }
        if (roadObjectsMap[nextPoint.x, nextPoint.y] == null)
        {
            Debug.LogError("no next road" + nextPoint + "  cur road: " + currentPosition + "  " + roadObjectsMap[currentPosition.x, currentPosition.y].name); // end road befor map edge
            return Vector3.zero;
        }

        if (roadObjectsMap[nextPoint.x, nextPoint.y].isCrossRoad)
        {
            RoadCoordinates crossroadExit = GetShortestWayOnCrossroad(nextPoint);
            arrowTarget = roadObjectsMap[crossroadExit.x, crossroadExit.y].transform.position.SetY(navigationArrow.position.y);
        }
        else if (roadObjectsMap[nextPoint.x, nextPoint.y].isGasStation)
        {
            if (carController.nextDirection == Direction.N)
                arrowTarget = arrowTarget.SetZ(arrowTarget.z + 100);
            else if (carController.nextDirection == Direction.S)
                arrowTarget = arrowTarget.SetZ(arrowTarget.z - 100);
            else if (carController.nextDirection == Direction.E)
                arrowTarget = arrowTarget.SetX(arrowTarget.x + 100);
            else
                arrowTarget = arrowTarget.SetX(arrowTarget.x - 100);
        }
        else if (roadObjectsMap[nextPoint.x, nextPoint.y].isTurn)
        {
            RoadCoordinates turnExit = roadObjectsMap[nextPoint.x, nextPoint.y].GetNextOnlyDirection
                (carController.GetOpositeToNextMoveDirection(), carController.GetOpositeToMoveDirection());
            arrowTarget = roadObjectsMap[turnExit.x, turnExit.y].transform.position.SetY(navigationArrow.position.y);
        }
        else
        {
            arrowTarget = roadObjectsMap[nextPoint.x, nextPoint.y].transform.position.SetY(navigationArrow.position.y);
        }

        return arrowTarget;
    }

    /// <summary>
    /// Leaves currentDestinationPoint and currentMap in place; a later SetNewDestinationPoint with
    /// the same cell still rebuilds them because the guard there needs navigation to be active.
    /// </summary>
    public void StopNavigation()
    {
        isNavigationActive = false;
        navigationArrow.gameObject.SetActive(false);
        worldNavigationArrow.gameObject.SetActive(false);
    }

    private void OnMadeWrongTurn()
    {
        shouldUpdateWorldNavArrow = true;
        // A wrong turn makes the world arrow be recomputed on the next update.
        missionsController.OnMadeWrongTurn();
    }

    private void OnMadeRightTurn()
    {
        missionsController.OnMadeRightTurn();
        CoinsManager.instance.GeneratePickedCoin(worldNavigationArrow.position);
    }

    /// <summary>
    /// Compares the turn the player made with shouldTurnRight. A match gives a right-turn callback
    /// and a coin at the world arrow, a mismatch gives a wrong-turn callback, and an unsure
    /// expectation gives neither. In every case the expectation counts as answered.
    /// </summary>
    public void OnMadeTurn(bool turnedRight)
    {
        if (!isNavigationActive)
            return;

        if (turnedRight)
        {
            if (shouldTurnRight == Triple.Yes)
            {
                OnMadeRightTurn();
            }
            else if (shouldTurnRight == Triple.No)
            {
                OnMadeWrongTurn();
            }
        }
        else
        {
            if (shouldTurnRight == Triple.No)
            {
                OnMadeRightTurn();
            }
            else if (shouldTurnRight == Triple.Yes)
            {
                OnMadeWrongTurn();
            }
        }

        lastTurnWasProcessed = true;
    }

    public void HideParkingCarModel()
    {
        parkingCarModel.SetActive(false);
    }

    /// <summary>
    /// Plans one leg ahead for the autopilot. It leaves currentNavInfo's crossroad in its direction
    /// and follows the road until a crossroad, a turn, the destination, an empty cell or 20 steps,
    /// then picks the exit with the fewest steps there. Returns null when the first road is missing
    /// or the walk runs past the array. It writes prevDirForWorldArrow and nextDirForWorldArrow,
    /// the same fields the world arrow uses.
    /// </summary>
    public AutopilotNavInfo GetAutopilotNavInfo(AutopilotNavInfo currentNavInfo)
    {
        RoadCoordinates nextPoint = currentNavInfo.nextCrossroad.coordinates;

        RoadCoordinates prevPoint = nextPoint;
        RoadCoordinates nextPointRoad;
        Direction nextDir = currentNavInfo.nextDirection;

        if (roadObjectsMap[nextPoint.x, nextPoint.y].isCrossRoad)
        {
            nextPointRoad = GetNextRoad(nextPoint, nextDir);
        }
        else if (roadObjectsMap[nextPoint.x, nextPoint.y].isTurn)
        {
            // For a turn, the next cell comes from shifting one cell in nextDir.
            nextPointRoad = this[RoadCoordinates.GetCoordinatesWithShiftAtOne(nextPoint, nextDir)].coordinates;
        }
        else
        {
            nextPointRoad = roadObjectsMap[nextPoint.x, nextPoint.y]
                .GetNextOnlyDirection(CarController.GetOpositeDirectionTo(nextDir), Direction.None);
        }

        if (roadObjectsMap[nextPointRoad.x, nextPointRoad.y] == null)
        {
            return null; // next road is null
        }

        // Limits the walk to 20 roads; when the limit is hit, the road reached is treated as the
        // stopping point.
        int j = 0; // watchdog
        nextDirForWorldArrow = CarController.GetDirectionForCoordinates(prevPoint, nextPointRoad);

        if (nextPointRoad.x >= roadObjectsMap.GetLength(0) || nextPointRoad.y >= roadObjectsMap.GetLength(1))
            return null;

        while (roadObjectsMap[nextPointRoad.x, nextPointRoad.y] != null
            && !roadObjectsMap[nextPointRoad.x, nextPointRoad.y].isCrossRoad
            && !roadObjectsMap[nextPointRoad.x, nextPointRoad.y].isTurn
            && nextPointRoad != currentDestinationPoint
            && j < 20)
        {
            prevPoint = nextPointRoad;

            // Gas stations are passed by jumping three cells in prevDirForWorldArrow's direction,
            // e.g. from (4, 10) heading N to (4, 7). That direction is the one stored by the
            // previous planning step, not the one this walk is on.
            if (roadObjectsMap[prevPoint.x, prevPoint.y].isGasStation)
            {
                if (prevDirForWorldArrow == Direction.N)
                    nextPointRoad = new RoadCoordinates(nextPointRoad.x, nextPointRoad.y - 3);
                else if (prevDirForWorldArrow == Direction.E)
                    nextPointRoad = new RoadCoordinates(nextPointRoad.x + 3, nextPointRoad.y);
                else if (prevDirForWorldArrow == Direction.S)
                    nextPointRoad = new RoadCoordinates(nextPointRoad.x, nextPointRoad.y + 3);
                else
                    nextPointRoad = new RoadCoordinates(nextPointRoad.x - 3, nextPointRoad.y);
            }
            else
            {
                nextPointRoad = roadObjectsMap[prevPoint.x, prevPoint.y]
                .GetNextOnlyDirection(CarController.GetOpositeDirectionTo(nextDirForWorldArrow), Direction.None);
            }

            if (nextPointRoad.x >= roadObjectsMap.GetLength(0) || nextPointRoad.y >= roadObjectsMap.GetLength(1))
            {
                Debug.LogError("Next road is out of range");
                return null;
            }

            nextDirForWorldArrow = CarController.GetDirectionForCoordinates(prevPoint, nextPointRoad);
            j++;
        }

        // The arrival direction decides which exit GetShortestWayOnCrossroadForArrow must not
        // take, since that exit would be the way back.
        prevDirForWorldArrow = CarController.GetDirectionForCoordinates(prevPoint, nextPointRoad);
        RoadCoordinates nextPointCross = GetShortestWayOnCrossroadForArrow(nextPointRoad);
        nextDirForWorldArrow = CarController.GetDirectionForCoordinates(nextPointRoad, nextPointCross);

        // finalPoint is true only when the walk stopped on the destination.
        return new AutopilotNavInfo(this[nextPointRoad], nextDirForWorldArrow, nextPointRoad == currentDestinationPoint);
    }

    /// <summary>
    /// Walks ahead from the car's cell along the road, following turns rather than stopping at
    /// them, to the next crossroad. There it shows the world arrow pointing at the best exit; at
    /// the destination it shows the parking car model instead. The arrow stays where it was if the
    /// walk reaches an empty cell or runs past the array.
    /// </summary>
    private void UpdateWorldNavigationArrow(RoadCoordinates currentPosition, Direction nextMovingDirection)
    {
        RoadCoordinates prevPoint = currentPosition;
        RoadCoordinates nextPoint;
        if (roadObjectsMap[currentPosition.x, currentPosition.y].isCrossRoad)
        {
            nextPoint = GetNextRoad(currentPosition, nextMovingDirection);
        }
        else
        {
            nextPoint = roadObjectsMap[currentPosition.x, currentPosition.y].GetNextOnlyDirection(CarController.GetOpositeDirectionTo(nextMovingDirection), Direction.None);
        }

        if (roadObjectsMap[nextPoint.x, nextPoint.y] == null)
        {
            return;
        }

        int i = 0;
        nextDirForWorldArrow = CarController.GetDirectionForCoordinates(prevPoint, nextPoint);

        if (nextPoint.x >= roadObjectsMap.GetLength(0) || nextPoint.y >= roadObjectsMap.GetLength(1))
            return;

        while (roadObjectsMap[nextPoint.x, nextPoint.y] != null
            && !roadObjectsMap[nextPoint.x, nextPoint.y].isCrossRoad
            && nextPoint != currentDestinationPoint
            && i < 20)
        {
            prevPoint = nextPoint;

            if (roadObjectsMap[prevPoint.x, prevPoint.y].isGasStation)
            {
                if (prevDirForWorldArrow == Direction.N)
                    nextPoint = new RoadCoordinates(nextPoint.x, nextPoint.y - 3);
                else if (prevDirForWorldArrow == Direction.E)
                    nextPoint = new RoadCoordinates(nextPoint.x + 3, nextPoint.y);
                else if (prevDirForWorldArrow == Direction.S)
                    nextPoint = new RoadCoordinates(nextPoint.x, nextPoint.y + 3);
                else
                    nextPoint = new RoadCoordinates(nextPoint.x - 3, nextPoint.y);
            }
            else
            {
                nextPoint = roadObjectsMap[prevPoint.x, prevPoint.y].GetNextOnlyDirection
                    (CarController.GetOpositeDirectionTo(nextDirForWorldArrow), Direction.None);
            }

            if (nextPoint.x >= roadObjectsMap.GetLength(0) || nextPoint.y >= roadObjectsMap.GetLength(1))
            {
                return;
            }

            nextDirForWorldArrow = CarController.GetDirectionForCoordinates(prevPoint, nextPoint);
            i++;
        }

        if (nextPoint != currentDestinationPoint)
        {
            prevDirForWorldArrow = CarController.GetDirectionForCoordinates(prevPoint, nextPoint);
            RoadCoordinates newShortestWay = GetShortestWayOnCrossroadForArrow(nextPoint);
            nextDirForWorldArrow = CarController.GetDirectionForCoordinates(nextPoint, newShortestWay);
            // An exit that reverses the arrival direction would be a U-turn, so the arrow is
            // hidden by moving it to the origin.
            if (prevDirForWorldArrow != CarController.GetOpositeDirectionTo(nextDirForWorldArrow))
            {
                worldNavigationArrow.position = roadObjectsMap[nextPoint.x, nextPoint.y].transform.position;
                worldNavigationArrow.LookAt(roadObjectsMap[newShortestWay.x, newShortestWay.y].transform.position.SetY(worldNavigationArrow.position.y));
                // The model is tilted on z by 90 for a turn, or on x by -15 when the exit
                // continues straight.
                if (prevDirForWorldArrow != nextDirForWorldArrow)
                {
                    worldNavigationArrowModel.localEulerAngles = Vector3.zero.SetZ(90);
                }
                else
                {
                    worldNavigationArrowModel.localEulerAngles = Vector3.zero.SetX(-15);
                }
            }
            else
            {
                worldNavigationArrow.position = Vector3.zero;
            }
        }
        //final road in mission
        else if (currentDestinationPoint != new RoadCoordinates(1, 1)
                && currentDestinationPoint != new RoadCoordinates(2, 2))
        {
            // Only destinations other than the two fixed cells checked above get the parking
            // model.
            ShowParkingCarModel(nextPoint, nextDirForWorldArrow);
        }
    }

    /// <summary>
    /// Acts only in a taxi mission and only while the model is hidden, i.e. until
    /// HideParkingCarModel runs. The model sits 2 units to the right of the road centre, facing the
    /// arrival direction.
    /// </summary>
    private void ShowParkingCarModel(RoadCoordinates roadToPark, Direction parkingDirection)
    {
        if (MissionsController.CurrentMission == MissionType.Taxi && !parkingCarModel.activeSelf)
        {
            Vector3 parkingCarPosition = GetParkingPosition(roadToPark, parkingDirection).SetY(0);
            parkingCarModel.SetActive(true);
            parkingCarModel.transform.position = parkingCarPosition;
            parkingCarModel.transform.LookAt(parkingCarModel.transform.position + DirectionToVector3(parkingDirection));
        }
    }

    /// <summary>
    /// Checks the four neighbours of a crossroad and keeps the one with the smallest non-negative
    /// step, never the side opposite the car's next move. Ties go to the direction checked later
    /// because of &lt;=. Example: steps N 5, E -2, S 4 (the opposite side), W 4 gives W. If no
    /// neighbour qualifies, the N neighbour is returned. Unlike the arrow version, it does not ask
    /// the crossroad whether a direction is allowed.
    /// </summary>
    private RoadCoordinates GetShortestWayOnCrossroad(RoadCoordinates crossroadCoord)
    {
        RoadCoordinates result = GetNextRoad(crossroadCoord, Direction.N);
        RoadCoordinates checkingRoad;
        int min = 10000;
        int checkedStep = -2;
        Direction checkedDir = Direction.N;
        for (int i = 0; i < 4; i++)
        {
            checkingRoad = GetNextRoad(crossroadCoord, checkedDir);
            checkedStep = currentMap[checkingRoad.x, checkingRoad.y];
            if (checkedStep >= 0 && checkedStep <= min && checkedDir != carController.GetOpositeToNextMoveDirection())
            {
                min = checkedStep;
                result = checkingRoad;
            }
            // Steps from N through four directions by shifting one bit per round, relying on the
            // Direction values being consecutive single bits.
            checkedDir = (Direction)((int)checkedDir << 1);
        }


        return result;
    }

    /// <summary>
    /// Makes the same choice as GetShortestWayOnCrossroad, with three differences: the side
    /// excluded is the reverse of prevDirForWorldArrow, the crossroad must allow the direction, and
    /// the crossroad's own cell is returned if any neighbour falls outside the grid.
    /// </summary>
    private RoadCoordinates GetShortestWayOnCrossroadForArrow(RoadCoordinates crossroadCoord)
    {
        RoadCoordinates result = GetNextRoad(crossroadCoord, Direction.N);
        RoadCoordinates checkingRoad;
        int min = 10000;
        int checkedStep = -2;
        Direction checkedDir = Direction.N;
        for (int i = 0; i < 4; i++)
        {
            checkingRoad = GetNextRoad(crossroadCoord, checkedDir);

            if (checkingRoad.x >= roadObjectsMap.GetLength(0) ||
                checkingRoad.y >= roadObjectsMap.GetLength(1) ||
                checkingRoad.x < 0 ||
                checkingRoad.y < 0)
                return crossroadCoord;

            checkedStep = currentMap[checkingRoad.x, checkingRoad.y];
            if (checkedStep >= 0 && checkedStep <= min && checkedDir != CarController.GetOpositeDirectionTo(prevDirForWorldArrow)
                && roadObjectsMap[crossroadCoord.x, crossroadCoord.y].IsDirectionAllowed(checkedDir))
            {
                min = checkedStep;
                result = checkingRoad;
            }
            checkedDir = (Direction)((int)checkedDir << 1);
        }


        return result;
    }

    /// <summary>
    /// Works out from arrowTarget whether the coming turn should be right, left or neither. A
    /// target that shares x or z with the current road is straight ahead and gives unsure.
    /// Otherwise right means +x when heading N, -z heading E, -x heading S and +z heading W. For
    /// example, heading N from a road at x 120 toward a target at x 132 expects a right turn.
    /// </summary>
    private void SetNextTurnDirection()
    {
        // A definite expectation left unanswered since the last call means the player never made
        // that turn, and it is reported as wrong.
        if (!lastTurnWasProcessed && shouldTurnRight != Triple.Unsure)
        {
            OnMadeWrongTurn();
        }

        // Exact float comparison; it holds when both positions come from road transforms on the
        // same grid line.
        if (carController.currentRoad.transform.position.x == arrowTarget.x || carController.currentRoad.transform.position.z == arrowTarget.z)
        {
            shouldTurnRight.unsure = true;
        }
        else
        if (carController.nextDirection == Direction.N)
        {
            if (arrowTarget.x > carController.currentRoad.transform.position.x)
                shouldTurnRight.yes = true;
            else
                shouldTurnRight.no = true;
        }
        else if (carController.nextDirection == Direction.E)
        {
            if (arrowTarget.z > carController.currentRoad.transform.position.z)
                shouldTurnRight.no = true;
            else
                shouldTurnRight.yes = true;
        }
        else if (carController.nextDirection == Direction.S)
        {
            if (arrowTarget.x > carController.currentRoad.transform.position.x)
                shouldTurnRight.no = true;
            else
                shouldTurnRight.yes = true;
        }
        else if (carController.nextDirection == Direction.W)
        {
            if (arrowTarget.z > carController.currentRoad.transform.position.z)
                shouldTurnRight.yes = true;
            else
                shouldTurnRight.no = true;
        }

        lastTurnWasProcessed = false;
    }

    List<Road> GetPath(RoadCoordinates start, RoadCoordinates finish)
    {
        List<Road> path = new List<Road>();
        InitializeCurrentMap(finish);
        int x = finish.x;
        int y = finish.y;
        int[] values = new int[4];

        int pathLenght = currentMap[finish.x, finish.y] - 1;
        path.Add(roadObjectsMap[finish.x, finish.y]);
        bool isMin = false;
        for (int i = 0; i < pathLenght; i++)
        {
            values[0] = currentMap[x + 1, y];
            values[1] = currentMap[x - 1, y];
            values[2] = currentMap[x, y + 1];
            values[3] = currentMap[x, y - 1];

            for (int j = 0; j < values.Length; j++)
            {
                if (values[j] < 0)
                    values[j] = 99999;
            }

            System.Array.Sort(values);

            for (int j = x - 1; j <= x + 1; j++)
            {
                for (int k = y + 1; k >= y - 1; k--)
                {
                    if (currentMap[j, k] == values[0] && !isMin)
                    {
                        path.Add(roadObjectsMap[j, k]);
                        x = j;
                        y = k;
                        isMin = true;
                    }
                }
            }
            isMin = false;
        }
        return path;
    }

    /// <summary>
    /// Uses the same numbering as Init, but from world positions, and truncates within a cell.
    /// Example: with the west-most road at x 0, a position at x 137.9 gives 137 / 12 + 1 = 12.
    /// </summary>
    public RoadCoordinates GetCoordByPosition(Vector3 position)
    {
        int x = ((int)position.x - (int)mostWRoad.transform.position.x) / 12 + 1;
        int y = ((int)mostNRoad.transform.position.z - (int)position.z) / 12 + 1;
        return new RoadCoordinates(x, y);
    }

    /// <summary>
    /// On a straight road, looks at the road that GetNextOnlyDirection returns when given the
    /// reverse of the moving direction; the world-arrow walk uses this same call to step ahead. If
    /// that road is a crossroad the car can pass straight through, its allowed directions are
    /// saved, each open side to the car's right and left is closed, and a criminal is launched from
    /// that side's neighbour toward the cell straight across.
    /// </summary>
    public void CheckForPoliceStart(RoadCoordinates currentPosition, Direction nextMovingDirection)
    {
        if (roadObjectsMap[currentPosition.x, currentPosition.y].isStraight)
        {
            RoadCoordinates lastPoint = roadObjectsMap[currentPosition.x, currentPosition.y]
                .GetNextOnlyDirection(CarController.GetOpositeDirectionTo(nextMovingDirection), Direction.None);

            Road roadForCheck = roadObjectsMap[lastPoint.x, lastPoint.y];
            if (roadForCheck != null && roadForCheck.isCrossRoad && roadForCheck.IsDirectionAllowed(nextMovingDirection))
            {
                criminalsLaunchRoad = roadForCheck;
                // Direction is a value type, so this keeps a copy that the later UnsetDirection
                // calls do not change.
                criminalsLaunchRoadDirections = criminalsLaunchRoad.allowedDirections;

                if (roadForCheck.IsDirectionAllowed(CarController.GetRightDirection(nextMovingDirection)))
                {
                    criminalsLaunchRoad.UnsetDirection(CarController.GetRightDirection(nextMovingDirection));
                    missionsController.LaunchACriminal(GetNextRoad(lastPoint, CarController.GetRightDirection(nextMovingDirection)),
                        GetNextRoad(lastPoint, nextMovingDirection));
                }

                if (roadForCheck.IsDirectionAllowed(CarController.GetLeftDirection(nextMovingDirection)))
                {
                    criminalsLaunchRoad.UnsetDirection(CarController.GetLeftDirection(nextMovingDirection));
                    missionsController.LaunchACriminal(GetNextRoad(lastPoint, CarController.GetLeftDirection(nextMovingDirection)),
                        GetNextRoad(lastPoint, nextMovingDirection));
                }
            }
        }
    }

    /// <summary>
    /// Needs an earlier CheckForPoliceStart that found a crossroad, because criminalsLaunchRoad
    /// starts out null.
    /// </summary>
    public void ResetCriminalsLaunchRoadSettings()
    {
        criminalsLaunchRoad.allowedDirections = criminalsLaunchRoadDirections;
    }

    /// <summary>
    /// A district not listed here adds nothing.
    /// </summary>
    void AssignRoadToDistrictList(Road road, CityDistricts district)
    {
        if (district == CityDistricts.Beach)
        {
            beachDistrictRoads.Add(road);
        }
        else if (district == CityDistricts.Building)
        {
            buildingDistrictRoads.Add(road);
        }
        else if (district == CityDistricts.BusinessCenter)
        {
            businessCenterDistrictRoads.Add(road);
        }
        else if (district == CityDistricts.Cottages)
        {
            cottagesDistrictRoads.Add(road);
        }
        else if (district == CityDistricts.Farm)
        {
            farmDistrictRoads.Add(road);
        }
        else if (district == CityDistricts.Industrial)
        {
            industrialDistrictRoads.Add(road);
        }
        else if (district == CityDistricts.OldTown)
        {
            oldTownDistrictRoads.Add(road);
        }
        else if (district == CityDistricts.Park)
        {
            parkDistrictRoads.Add(road);
        }
        else if (district == CityDistricts.Port)
        {
            portDistrictRoads.Add(road);
        }
    }

    /// <summary>
    /// Steps cell by cell in nextMovingDirection from currentPosition and returns the first
    /// crossroad or turn it meets. Returns null if an empty cell comes first or the first step
    /// leaves the grid, and stops if it arrives back at the starting road.
    /// </summary>
    public Road GetClosesTurnPart(RoadCoordinates currentPosition, Direction nextMovingDirection)
    {
        RoadCoordinates prevPoint = currentPosition;
        RoadCoordinates nextPoint = GetNextRoad(currentPosition, nextMovingDirection);

        if (nextPoint.x >= roadObjectsMap.GetLength(0) || nextPoint.y >= roadObjectsMap.GetLength(1))
            return null;

        Road checking = roadObjectsMap[nextPoint.x, nextPoint.y];
        Road current = roadObjectsMap[currentPosition.x, currentPosition.y];
        while (checking != null
            && checking != current
            && !checking.isCrossRoad
            && !checking.isTurn)
        {
            prevPoint = nextPoint;

            nextPoint = GetNextRoad(prevPoint, nextMovingDirection);

            checking = roadObjectsMap[nextPoint.x, nextPoint.y];
        }

        return checking;
    }

    /// <summary>
    /// Lookup with bounds: indices from 0 up to the east-most column and south-most row, inclusive,
    /// return roadObjectsMap's entry (null for empty cells); anything else returns null.
    /// </summary>
    public Road this[RoadCoordinates coordinates]
    {
        get
        {
            if (coordinates.x >= 0
                && coordinates.x <= farthestRoadCoordinates.x
                && coordinates.y >= 0
                && coordinates.y <= farthestRoadCoordinates.y)
                return roadObjectsMap[coordinates.x, coordinates.y];
            else
                return null;
        }
    }

    /// <summary>
    /// y grows southward, so N is y - 1 and S is y + 1; None or a combined value returns the same
    /// cell.
    /// </summary>
    public static RoadCoordinates GetNextRoad(RoadCoordinates currentPosition, Direction nextMovingDirection)
    {
        switch (nextMovingDirection)
        {
            case Direction.N:
                return new RoadCoordinates(currentPosition.x, currentPosition.y - 1);

            case Direction.E:
                return new RoadCoordinates(currentPosition.x + 1, currentPosition.y);

            case Direction.S:
                return new RoadCoordinates(currentPosition.x, currentPosition.y + 1);

            case Direction.W:
                return new RoadCoordinates(currentPosition.x - 1, currentPosition.y);
        }
        return currentPosition;
    }

    /// <summary>
    /// Also destroys the obstacle on the chosen road before returning its cell; the list must not
    /// be empty.
    /// </summary>
    public RoadCoordinates GetRandomRoadToStop()
    {
        int randomRoadIndex = Random.Range(0, roadsAllowedToStop.Count);
        roadsAllowedToStop[randomRoadIndex].DestroyObstacle();
        return roadsAllowedToStop[randomRoadIndex].coordinates;
    }
    /// <summary>
    /// Picks uniformly among stop roads whose squared distance from the car is more than 0.7 of the
    /// farthest one's. Example: the farthest road at 100 units gives 10000, so the cutoff is 7000
    /// and roads beyond about 83.7 units qualify. The farthest road always qualifies unless it is
    /// at distance zero, in which case the candidate list is empty.
    /// </summary>
    [ContextMenu("GetRandomDistantRoadToStop")]
    public RoadCoordinates GetRandomDistantRoadToStop()
    {
        float maxSqrMagnitude = 0;
        GetFarestRoadAwaliableToStop(out maxSqrMagnitude);
        float minDistance = maxSqrMagnitude * _minDistanceCoeficient;

        // Uses CarController.instance, not the carController reference.
        Vector3 carPosition = CarController.instance.transform.position;
        List<Road> roadsForResult = new List<Road>();

        for (int i = 0; i < roadsAllowedToStop.Count; i++)
        {
            Road road = roadsAllowedToStop[i];

            float sqrMagnitude = (road.transform.position - carPosition).sqrMagnitude;
            if (sqrMagnitude > minDistance)
            {
                roadsForResult.Add(road);
            }
        }

        Road result = roadsForResult[UnityEngine.Random.Range(0, roadsForResult.Count)];
        Debug.Log(result.name);

        return result.coordinates;
    }

    /// <summary>
    /// Returns null and 0 when the list is empty or every road is at the car's position, because
    /// only a strictly larger distance replaces the starting value.
    /// </summary>
    private Road GetFarestRoadAwaliableToStop(out float maxSqrMagnitude)
    {
        Road result = null;
        maxSqrMagnitude = 0;
        Vector3 carPosition = CarController.instance.transform.position;

        for (int i = 0; i < roadsAllowedToStop.Count; i++)
        {
            Road road = roadsAllowedToStop[i];
            float sqrMagnitude = (road.transform.position - carPosition).sqrMagnitude;
            if (sqrMagnitude > maxSqrMagnitude)
            {
                maxSqrMagnitude = sqrMagnitude;
                result = road;
            }
        }
        return result;
    }

    /// <summary>
    /// Uniform over the nine listed districts; never returns None.
    /// </summary>
    public CityDistricts GetRandomDistrict()
    {
        return districtsList[Random.Range(0, districtsList.Length)];
    }
    /// <summary>
    /// Any district not matched above, including None, falls through to the port list; each list
    /// must be non-empty.
    /// </summary>
    public RoadCoordinates GetRandomRoadAtDistrict(CityDistricts district)
    {
        if (district == CityDistricts.Beach)
        {
            return beachDistrictRoads[Random.Range(0, beachDistrictRoads.Count)].coordinates;
        }
        else
        if (district == CityDistricts.Building)
        {
            return buildingDistrictRoads[Random.Range(0, buildingDistrictRoads.Count)].coordinates;
        }
        else
        if (district == CityDistricts.BusinessCenter)
        {
            return businessCenterDistrictRoads[Random.Range(0, businessCenterDistrictRoads.Count)].coordinates;
        }
        else
        if (district == CityDistricts.Cottages)
        {
            return cottagesDistrictRoads[Random.Range(0, cottagesDistrictRoads.Count)].coordinates;
        }
        else
        if (district == CityDistricts.Farm)
        {
            return farmDistrictRoads[Random.Range(0, farmDistrictRoads.Count)].coordinates;
        }
        else
        if (district == CityDistricts.Industrial)
        {
            return industrialDistrictRoads[Random.Range(0, industrialDistrictRoads.Count)].coordinates;
        }
        else
        if (district == CityDistricts.OldTown)
        {
            return oldTownDistrictRoads[Random.Range(0, oldTownDistrictRoads.Count)].coordinates;
        }
        else
        if (district == CityDistricts.Park)
        {
            return parkDistrictRoads[Random.Range(0, parkDistrictRoads.Count)].coordinates;
        }
        else
        {
            return portDistrictRoads[Random.Range(0, portDistrictRoads.Count)].coordinates;
        }
    }

    #region static
    /// <summary>
    /// Returns road's trigger in the middle of the road.
    /// </summary>
    /// <param name="roadCoordinates"></param>
    /// <returns></returns>
    public static RoadTrigger GetCharacterPosition(RoadCoordinates roadCoordinates)
    {
        // Returns the trigger on the first side, in N, E, S, W order, that the road does not allow
        // travel through; if all four sides are allowed it returns the west one.
        Road providedRoad = instance.roadObjectsMap[roadCoordinates.x, roadCoordinates.y];
        if (!providedRoad.IsDirectionAllowed(Direction.N))
        {
            return providedRoad.northCollider.GetComponent<RoadTrigger>();
        }
        else if (!providedRoad.IsDirectionAllowed(Direction.E))
        {
            return providedRoad.eastCollider.GetComponent<RoadTrigger>();
        }
        else if (!providedRoad.IsDirectionAllowed(Direction.S))
        {
            return providedRoad.southCollider.GetComponent<RoadTrigger>();
        }
        else
        {
            return providedRoad.westCollider.GetComponent<RoadTrigger>();
        }
    }

    /// <summary>
    /// Offsets 2 units to the right of the travel direction (N +x, E -z, S -x, W +z), matching
    /// DirectionToVector3's N = +z and E = +x.
    /// </summary>
    public static Vector3 GetParkingPosition(RoadCoordinates roadCoordinates, Direction moveDirection)
    {
        Road providedRoad = instance.roadObjectsMap[roadCoordinates.x, roadCoordinates.y];
        if (moveDirection == Direction.N)
        {
            return providedRoad.transform.position.AddToX(2);
        }
        if (moveDirection == Direction.E)
        {
            return providedRoad.transform.position.AddToZ(-2);
        }
        if (moveDirection == Direction.S)
        {
            return providedRoad.transform.position.AddToX(-2);
        }
        else
        {
            return providedRoad.transform.position.AddToZ(2);
        }
    }

    /// <summary>
    /// Same offsets as the coordinate overload, for callers that already hold the Road.
    /// </summary>
    public static Vector3 GetParkingPosition(Road road, Direction moveDirection)
    {
        if (moveDirection == Direction.N)
        {
            return road.transform.position.AddToX(2);
        }
        if (moveDirection == Direction.E)
        {
            return road.transform.position.AddToZ(-2);
        }
        if (moveDirection == Direction.S)
        {
            return road.transform.position.AddToX(-2);
        }
        else
        {
            return road.transform.position.AddToZ(2);
        }
    }

    /// <summary>
    /// Anything other than E, S or W, including None, maps to forward.
    /// </summary>
    public static Vector3 DirectionToVector3(Direction direction)
    {
        switch (direction)
        {
            case Direction.N:
            default:
                return Vector3.forward;

            case Direction.E:
                return Vector3.right;

            case Direction.S:
                return Vector3.back;

            case Direction.W:
                return Vector3.left;

        }
    }

    /// <summary>
    /// Counts whole 12-unit cells back from the outer south-east corner. Example: a point at the
    /// east-most road's x is 6 units from the corner, which is 0 cells, so x is the east-most
    /// column; one cell further west is 18 units, 1 cell, so x is one column less. Rows count
    /// northward from the south-most row the same way.
    /// </summary>
    public static RoadCoordinates GetCoordinatesForPosition(Vector3 position)
    {
        float distX = instance.farthestRoadPosition.x - position.x;
        int cntX = (int)distX / 12;
        float distZ = position.z - instance.farthestRoadPosition.z;
        int cntZ = (int)distZ / 12;

        return new RoadCoordinates(instance.farthestRoadCoordinates.x - cntX, instance.farthestRoadCoordinates.y - cntZ);
    }
    #endregion

}
