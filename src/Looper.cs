/*
 * Measures a road segment's Z extent around its own transform and raises OnLooperExit when a
 * collider whose tag contains "Player" leaves its trigger while active.
 */
using System;
using UnityEngine;

public class Looper : MonoBehaviour
{
	public bool active = true;
	[SerializeField] private MeshRenderer firstRoadPart;
	[SerializeField] private MeshRenderer lastRoadPart;
    
	public float DistanceZToFirstRoadPart { get; private set; }
	public float DistanceZToLastRoadPart { get; private set; }

    public float MaxZBound => lastRoadPart.bounds.max.z;
    public float MinZBound => firstRoadPart.bounds.min.z;

    public Action OnLooperExit;
        
    public void InitLooper()
    {
        // Both distances stay zero until this runs; with position z 10 and first part min z 4, the
        // result is 6.
        DistanceZToFirstRoadPart = transform.position.z - firstRoadPart.bounds.min.z;
        DistanceZToLastRoadPart = lastRoadPart.bounds.max.z - transform.position.z;
    }

    public void OnTriggerExit(Collider other)
    {
        if(!active) return;
        // Substring match, so any tag containing "Player" passes.
        if (!other.tag.Contains("Player")) return;
        OnLooperExit?.Invoke();
    }
    
}
