using UnityEngine;

/// <summary>
/// A trigger ahead of the police car, switched on for the highway catch: the criminals' car entering it is caught.
/// </summary>
public class CriminalsCaptureZone : MonoBehaviour
{
    public Collider zoneCollider;

    private void Awake()
    {
        zoneCollider.enabled = false;
    }

    public void Activate()
    {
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
