/*
 * Shows and hides a steam effect. StartEmission activates the object and restores the particle
 * colour captured at Start. StopEmission makes new particles transparent and deactivates the
 * object about one second later, unless emission restarts first.
 */
using System.Collections;

using Game;
using UnityEngine;

public class SteamParticleController : MonoBehaviour
{
	public ParticleSystem particleRef;

	private Color startColor;
	private bool delayedDeactivating;
	private float deactivateTimer;
	private float timeBeforeDeactivate = 1.0f;
	private float updateStep = 0.5f;
	private void Start()
	{ 
		delayedDeactivating = false;
		var main = particleRef.main;
		startColor = main.startColor.color;
		// The effect starts hidden after its colour is captured, so StartEmission must activate
		// it.
		gameObject.SetActive( false );
	}

	public void StartEmission()
	{
		if( !gameObject.activeSelf )
		{
			gameObject.SetActive( true );
		}

		// Clearing this flag and stopping the countdown cancels a pending deactivation that is
		// still waiting.
		delayedDeactivating = false;
		StopAllCoroutines();
		var main = particleRef.main;
		main.startColor = startColor;
	}

	public void StopEmission()
	{
		if(gameObject.activeSelf )
		{
			var main = particleRef.main;
			main.startColor = startColor.SetAlpha( 0 );
			StartCoroutine( DeleyedDeactivating() );
		}
	}

	private IEnumerator DeleyedDeactivating()
	{
		// A second StopEmission while a countdown is running does nothing, so the deadline is not
		// pushed back.
		if( !delayedDeactivating )
		{
			delayedDeactivating = true;
			deactivateTimer = timeBeforeDeactivate;

			// Counts down in 0.5 s waits, so 1 s takes two waits. Clearing the flag ends the loop
			// and skips the deactivation.
			while( delayedDeactivating && deactivateTimer > 0 )
			{
				deactivateTimer -= updateStep;
				yield return new WaitForSeconds( updateStep );
			}

			if( delayedDeactivating )
			{
				gameObject.SetActive( false );
			}
		}
	}
}
