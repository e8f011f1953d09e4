/// <summary>
/// Names the buffered values; its only member counts successful missions.
/// </summary>
public enum BufferedData
{
	SuccessfulMissionsCount
}
