/*
 * When picked up, a barrel reports its road and whether the player picked it to the spawn
 * controller, then hides itself.
 */
using UnityEngine;

public class WaterBarrel : MonoBehaviour, IPickable
{
	[HideInInspector]
	public Road roadReference;

	public void PickUp( bool pickedByPlayer )
	{
		SpawnController.instance.OnBarrelPicked( roadReference, pickedByPlayer );
		gameObject.SetActive( false );
	}
}
