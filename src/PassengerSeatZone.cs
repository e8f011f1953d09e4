/*
 * A trigger zone armed by WaitForPlayer. When the player enters during a Taxi mission, it seats or
 * drops a passenger at the zone's position; any player entry then disarms it. DisableAllZones
 * disables only the zone that last ran Awake.
 */
using UnityEngine;

public class PassengerSeatZone : MonoBehaviour
{
	private static PassengerSeatZone instance;

	public BoxCollider boxColliderRef;

	private bool seatPassenger;
	
	private void Awake()
	{
        instance = this;
	}

	public void WaitForPlayer(bool seatPassenger)
	{
        boxColliderRef.enabled = true;
        this.seatPassenger = seatPassenger;
    }

	public static void DisableAllZones()
	{
		instance.boxColliderRef.enabled = false;
	}

	private void OnTriggerEnter(Collider coll)
	{
        if (coll.tag.Equals("Player") && MissionsController.CurrentMission == MissionType.Taxi)
        {
			CarController.instance.SeatAPassengerOnHighway(seatPassenger, transform.position);
			boxColliderRef.enabled = false;
        }
		else if (coll.tag.Equals("Player"))
        {
            boxColliderRef.enabled = false;
        }
	}
}
