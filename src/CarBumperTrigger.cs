/*
 * Counts the colliders inside a car's bumper trigger and hands each newly entered object to that
 * car's OnCarInFront. When the last contact leaves, it restarts the car through StartMoving.
 */
using UnityEngine;
    
public class CarBumperTrigger : MonoBehaviour
{
    public CarAutopilot carReference;

    public int CollisionsCount
    {
        get
        {
            return currentCollisions;
        }
    }
    private int currentCollisions;

    public bool HasCollisions
    {
        get
        {
            return currentCollisions == 0 ? false : true;
        }
    }

    public void OnTriggerEnter(Collider other)
    {
        // The car is told before the count rises, so during OnCarInFront the count still excludes
        // this contact.
        carReference.OnCarInFront(other.gameObject);
        currentCollisions++;
    }

    public void OnTriggerExit(Collider other)
    {
        currentCollisions--;
        if (currentCollisions == 0)
        {
            carReference.StartMoving();
        }
    }

    public void OnEnable()
    {
        // Reset on each enable, so a car that is switched off and reused starts with no stale
        // contacts.
        currentCollisions = 0;
    }
}
