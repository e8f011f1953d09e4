using System;

/// <summary>
/// A cell of the city grid: x grows to the east, y to the south (row 1 is the northmost).
/// </summary>
[Serializable]
public struct RoadCoordinates : IEquatable<RoadCoordinates>
{
    public int x;
    public int y;

    public RoadCoordinates(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    /// <summary>
    /// The neighbour cell one step in the direction; None gives the same cell.
    /// </summary>
    public static RoadCoordinates GetCoordinatesWithShiftAtOne(RoadCoordinates coordinates, Direction direction)
    {
        return NavigationController.GetNextRoad(coordinates, direction);
    }

    public bool Equals(RoadCoordinates other)
    {
        return x == other.x && y == other.y;
    }

    public override bool Equals(object obj)
    {
        return obj is RoadCoordinates other && Equals(other);
    }

    public override int GetHashCode()
    {
        return x * 1000 + y;
    }

    public static bool operator ==(RoadCoordinates a, RoadCoordinates b)
    {
        return a.Equals(b);
    }

    public static bool operator !=(RoadCoordinates a, RoadCoordinates b)
    {
        return !a.Equals(b);
    }

    public override string ToString()
    {
        return "[" + x + "," + y + "]";
    }
}
