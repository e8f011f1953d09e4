using UnityEngine;

/// <summary>
/// The police raid's trigger, switched on for the highway catch: the criminals' car entering it is caught.
/// </summary>
public class CriminalsCaptureZone : MonoBehaviour
{
    public Collider zoneCollider;

    private void Awake()
    {
        zoneCollider.enabled = false;
    }

    /// <summary>
    /// Sets the raid up at the raid point ahead of the police car, which the criminals, kept ahead of it on the
    /// highway, drive into.
    /// </summary>
    public void Activate()
    {
        Transform raidPoint = HighwayController.instance.GetClosestPoliceRaidPoint(CarController.instance.transform.position);
        if (raidPoint != null)
        {
            transform.SetParent(raidPoint, false);
            transform.localPosition = Vector3.zero;
        }
        zoneCollider.enabled = true;
    }

    public void Disable()
    {
        zoneCollider.enabled = false;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (zoneCollider.enabled && other.GetComponentInParent<CriminalsAutopilot>() != null)
        {
            Disable();
            MissionsController.instance.OnCriminalsCaught();
        }
    }
}
