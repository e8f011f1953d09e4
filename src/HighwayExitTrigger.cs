/*
 * Starts the highway exit when a collider tagged Player enters.
 */
using UnityEngine;

public class HighwayExitTrigger : MonoBehaviour{

    void OnTriggerEnter(Collider coll)
    {
        if (coll.tag.Equals("Player"))
        {
           HighwayController.instance.OnPlayerReachedLeavingPosition();
        }
    }
}
