using UnityEngine;

/// <summary>
/// Orchestrates the missions of the game scene; CurrentMission is None while no mission runs.
/// </summary>
public class MissionsController : MonoBehaviour
{
	public static MissionType CurrentMission;
}
