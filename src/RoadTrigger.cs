using UnityEngine;

/// <summary>
/// A point at one edge of a road cell: its transform marks where a car leaves the road that way, and where a waiting
/// passenger stands on a closed side.
/// </summary>
public class RoadTrigger : MonoBehaviour
{
    public Road roadReference;
    public Direction directionOfTrigger;
}
