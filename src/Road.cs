using UnityEngine;

/// <summary>
/// One 12-unit cell of the city grid: its kind (straight, turn, crossroad, gas station), the directions a car may leave
/// it by, its districts, the four edge points and the one item (coin, chest, obstacle or barrel) placed on it.
/// </summary>
public class Road : MonoBehaviour
{
    /// <summary>
    /// Set by NavigationController.Init from the road's position.
    /// </summary>
    public RoadCoordinates coordinates;

    [Header("Kind")]
    public bool isCrossRoad;
    public bool isTurn;
    public bool isStraight;
    public bool isPathable = true;
    public bool isGasStation;

    [Header("Settings")]
    public Direction allowedDirections;
    public CityDistricts roadDistricts;

    [Header("Edges")]
    public GameObject northCollider;
    public GameObject eastCollider;
    public GameObject southCollider;
    public GameObject westCollider;

    /// <summary>
    /// Side offset of items that stand beside the car's line, such as chests, obstacles and barrels.
    /// </summary>
    const float ITEM_SIDE_OFFSET = 1.5f;
    const float ITEM_HEIGHT = 0.5f;

    private GameObject currentItem;

    public bool IsAllowedToStop { get; set; }

    public bool IsDirectionAllowed(Direction direction)
    {
        return (allowedDirections & direction) != 0;
    }

    public void UnsetDirection(Direction direction)
    {
        allowedDirections &= ~direction;
    }

    public GameObject GetColliderOnDirection(Direction direction)
    {
        switch (direction)
        {
            case Direction.N:
                return northCollider;
            case Direction.E:
                return eastCollider;
            case Direction.S:
                return southCollider;
            default:
                return westCollider;
        }
    }

    /// <summary>
    /// The neighbour in the first allowed direction (N, E, S, W order) that is neither of the two excluded ones, e.g. the
    /// way out of a turn for a car that came in; this road's own cell when there is none.
    /// </summary>
    public RoadCoordinates GetNextOnlyDirection(Direction excluded, Direction alsoExcluded)
    {
        foreach (Direction direction in new[] { Direction.N, Direction.E, Direction.S, Direction.W })
        {
            if (IsDirectionAllowed(direction) && direction != excluded && direction != alsoExcluded)
            {
                return NavigationController.GetNextRoad(coordinates, direction);
            }
        }
        return coordinates;
    }

    /// <summary>
    /// True while an item placed here is still on the road (a pooled item taken elsewhere no longer counts).
    /// </summary>
    public bool HasItem
    {
        get
        {
            return currentItem != null && currentItem.activeSelf
                && Vector3.Distance(currentItem.transform.position.SetY(0), transform.position.SetY(0)) < CarController.ROAD_WIDTH / 2;
        }
    }

    public bool GenerateCoin()
    {
        GameObject coin = PlaceItem("Coins", false);
        if (coin == null)
            return false;
        coin.GetComponent<Coin>().roadReference = this;
        return true;
    }

    /// <summary>
    /// Chests stand only on straight roads, beside the line.
    /// </summary>
    public bool GenerateChest()
    {
        GameObject chest = isStraight ? PlaceItem("Chests", true) : null;
        if (chest == null)
            return false;
        chest.GetComponent<Chest>().roadReference = this;
        return true;
    }

    /// <summary>
    /// Obstacles stand only on straight roads, on one side, so a car can steer past.
    /// </summary>
    public bool GenerateObstacle()
    {
        return isStraight && PlaceItem("Obstacle", true) != null;
    }

    public bool GenerateBarrel()
    {
        GameObject barrel = isCrossRoad ? null : PlaceItem("WaterBarrel", true);
        if (barrel == null)
            return false;
        barrel.GetComponent<WaterBarrel>().roadReference = this;
        return true;
    }

    /// <summary>
    /// Removes the obstacle standing here, if any.
    /// </summary>
    public void DestroyObstacle()
    {
        if (HasItem)
        {
            Obstacle obstacle = currentItem.GetComponent<Obstacle>();
            if (obstacle != null)
            {
                obstacle.DestroyObstacle();
            }
        }
    }

    /// <summary>
    /// A road takes one item at a time, and none under the player's car or on a road cars cannot use.
    /// </summary>
    GameObject PlaceItem(string poolName, bool besideTheLine)
    {
        if (!isPathable || HasItem || (CarController.instance != null && CarController.instance.currentRoad == this))
            return null;

        Pool pool = PoolManager.GetPoolByName(poolName);
        if (pool == null)
            return null;

        Vector3 position = transform.position.SetY(ITEM_HEIGHT);
        if (besideTheLine)
        {
            // Beside the line across the road's way: x for north-south roads, z for east-west ones.
            if (IsDirectionAllowed(Direction.N) || IsDirectionAllowed(Direction.S))
                position = position.AddToX(Random.Range(0, 2) == 0 ? -ITEM_SIDE_OFFSET : ITEM_SIDE_OFFSET);
            if (IsDirectionAllowed(Direction.E) || IsDirectionAllowed(Direction.W))
                position = position.AddToZ(Random.Range(0, 2) == 0 ? -ITEM_SIDE_OFFSET : ITEM_SIDE_OFFSET);
        }

        currentItem = pool.GetPooledObject(position);
        return currentItem;
    }
}
