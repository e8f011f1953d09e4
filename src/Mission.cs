/// <summary>
/// Holds a mission's type, its position in the queue and its completion flag.
/// </summary>
public class Mission
{
	public Mission( MissionType missionType )
	{
		MissionType = missionType;
	}

	public MissionType MissionType { get; private set; }
	public int QueueIndex { get; set; }
	public bool IsCompleted { get; set; }
}
