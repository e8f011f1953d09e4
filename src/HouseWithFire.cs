/*
 * Represents one burning house that registers itself with the mission controller on Start. Init
 * picks random fire and animal windows, picks up items near the car position and shows smoke. As
 * windows report back, the house counts down fires and animals and tells the controller when
 * either runs out. Remaining fire is reported as a fraction of the starting count through
 * OnFireProgressChanged. ResetHouse resets every window.
 */
using System;
using System.Collections.Generic;

using Game;
using UnityEngine;
using UnityEngine.AI;

public class HouseWithFire : MonoBehaviour
{
	[Header( "Settings" )]
	[Range( 0.1f, 0.4f )]
	public float persentsOfFire;
	[Range( 0.1f, 0.4f )]
	public float persentsOfAnimals;

	[Header( "References" )]
	public List<FireWindow> windowsList;
	public Road houseRoad;
	public Transform cameraPosition;
	public Transform carPosition;
	public GameObject smokeParticlesObjects;


	private List<FireWindow> windowsListCopy;
	private int _startFiresAmount;
	private int _currentFiresAmount;
	private int animalsAmount;
	public int FiresAmount
	{
		get { return _currentFiresAmount; }
	}

	public int AnimalsAmount
	{
		get { return animalsAmount; }
	}

	public Action<float> OnFireProgressChanged;

	private void Start()
	{
		FireMissionController.instance.AddFireHouse( this );
	}

	[ContextMenu( "Init" )]
	public void Init()
	{
		windowsListCopy = new List<FireWindow>();

		foreach ( FireWindow window in windowsList )
		{
			windowsListCopy.Add( window );
		}

		// Count is round((setting plus a random offset of up to ±0.1) × window count); for
		// example, 0.3 with 10 windows gives 2 to 4. Zero is raised to 1 below.
		_currentFiresAmount = Mathf.RoundToInt( ( persentsOfFire + UnityEngine.Random.Range( -0.1f, 0.1f ) ) * windowsList.Count );
		animalsAmount = Mathf.RoundToInt( ( persentsOfAnimals + UnityEngine.Random.Range( -0.1f, 0.1f ) ) * windowsList.Count );

		if( _currentFiresAmount == 0)
		{
			_currentFiresAmount = 1;
		}

		_startFiresAmount = _currentFiresAmount;

		if ( animalsAmount == 0 )
		{
			animalsAmount = 1;
		}
		
		// Windows are drawn from the copy without replacement, so no window gets both fire and an
		// animal. Fires go first, and animals are then capped to the windows left.
		for ( int i = 0; i < _currentFiresAmount; i++ )
		{
			int index = UnityEngine.Random.Range( 0, windowsListCopy.Count );
			windowsListCopy[index].Init( FireWindow.WindowType.Fire );
			windowsListCopy.RemoveAt( index );
		}

		if ( animalsAmount > windowsListCopy.Count )
		{
			animalsAmount = windowsListCopy.Count;
		}

		for ( int i = 0; i < animalsAmount; i++ )
		{
			int index = UnityEngine.Random.Range( 0, windowsListCopy.Count );
			windowsListCopy[index].Init( FireWindow.WindowType.Animal );
			windowsListCopy.RemoveAt( index );
		}

		// Items tagged Item in a box around the car position are picked up with pickedByPlayer
		// false, which clears the spot.
		Collider[] items = Physics.OverlapBox( carPosition.position, Vector3.zero.Set( 5.0f ) );

		foreach ( Collider col in items )
		{
			if ( col.tag.Equals( "Item" ) )
			{
				col.GetComponent<IPickable>().PickUp( false );
			}
		}

		smokeParticlesObjects.SetActive( true );
	}

	public void DisableSmoke()
	{
		smokeParticlesObjects.SetActive( false );
	}


	public void OnAnimalSaved()
	{
		animalsAmount--;

		if ( animalsAmount <= 0 )
		{
			FireMissionController.instance.OnAllAnimalsSavedHandler();
		}
	}

	public void OnFireExtinguished()
	{
		AudioHandler.PlayWellDoneBuzzer();
		_currentFiresAmount--;
		// Progress is sent only while fires remain, so 3 of 4 left sends 0.75. The last fire sends
		// nothing and goes to OnAllFiresExtinguished instead.
		if(OnFireProgressChanged != null && _currentFiresAmount > 0 && _startFiresAmount > 0 )
		{
			float fireEstState = (float)_currentFiresAmount / _startFiresAmount;
			OnFireProgressChanged.Invoke( fireEstState );
		}

		if ( _currentFiresAmount <= 0 )
		{
			FireMissionController.instance.OnAllFiresExtinguished();
		}
	}

	public void ResetHouse()
	{
		foreach ( FireWindow window in windowsList )
		{
			window.ResetWindow();
		}
	}
}
