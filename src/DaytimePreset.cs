/*
 * Base asset for a preset's position on the 0–1 day timeline.
 */
using UnityEngine;

public abstract class DaytimePreset : ScriptableObject
{
	[SerializeField] public double timelinePosition;
}
