/*
 * City districts as flags that combine by bitwise OR.
 */
using UnityEngine;
[System.Flags]
public enum CityDistricts
{
    /// <summary>
    /// None takes bit 0 rather than zero, so a value of 0 matches no member.
    /// </summary>
    None            = 1 << 0,
    Beach			= 1 << 1,
	Building		= 1 << 2,
	BusinessCenter	= 1 << 3,
	Cottages		= 1 << 4,
	Farm			= 1 << 5,
	Industrial		= 1 << 6,
	OldTown         = 1 << 7,
	Park			= 1 << 8,
    Port            = 1 << 9
}
