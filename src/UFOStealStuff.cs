/*
 * A pooled item that floats from where the UFO's beam took it up to the UFO, then turns itself off
 * for reuse. MoveToUFO picks the look: a coin sprite for a coin, otherwise a running character or
 * a random sprite. It then starts a scale-up tween and a movement coroutine. On arrival the
 * coroutine runs the caller's callback, and for coins one coin is removed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Game;
using OBTAVEL;
using DG.Tweening;
using UnityEngine;
using Random = UnityEngine.Random;

public class UFOStealStuff : MonoBehaviour
{
	[Header("References")]
	public SpriteRenderer spriteRenderer;
	public RandomSkeletonAnimation characterObject;
	public Sprite coinSprite;
	public Sprite[] randomStuffSprites;
	
	public float stuffFloatingSpeed = 1;
	public float coinFloatingSpeed = 2;

	private bool move;
	private bool isItACoin = false;

	private Transform target;
	private Transform transformRef;

	private bool _wasDisapeared = false;

	private void Awake()
	{
		transformRef = transform;
	}

	public void MoveToUFO(UFO ufoRef, bool isItACoin, Action onStuffReachedUFO = null)
	{
		this.isItACoin = isItACoin;

		if (isItACoin)
		{
			spriteRenderer.sprite = coinSprite;
			spriteRenderer.enabled = true;
			// Added after the caller's callback, so on arrival the UFO first drops the item from
			// its list, then one coin is lost.
			onStuffReachedUFO += RemoveCoin;
		}
		else
		{
			// A character in 30% of the cases, else a random object's sprite.
			if (Random.Range(0f, 1f) < .3f)
			{
				spriteRenderer.enabled = false;
				characterObject.gameObject.SetActive(true);
				characterObject.Run();
				_wasDisapeared = false;
			}
			else
			{
				spriteRenderer.sprite = randomStuffSprites[Random.Range(0, randomStuffSprites.Length)];
				spriteRenderer.enabled = true;
			}
		}

		target = ufoRef.transform;

		transformRef.localScale = new Vector3(0.7f, 0.7f, 0.7f);
		// The scale-up lasts the UFO's height offset divided by the float speed, e.g. 8 / 2 = 4 s
		// for a coin.
		transformRef.DOScale(Vector3.one, ufoRef.offsetFromPlayerCar.y / (isItACoin ? coinFloatingSpeed : stuffFloatingSpeed));

		Game.AudioHandler.PlayUFOStealSound();
		
		StartCoroutine(MoveToStuffToUFO(onStuffReachedUFO));
	}

	private void RemoveCoin()
	{
		CoinsManager.instance.LoseSomeCoins(1, false, true);
	}
	
	private IEnumerator MoveToStuffToUFO(Action onStuffReachedUFO)
	{
		move = true;

		float movingSpeed = isItACoin ? coinFloatingSpeed : stuffFloatingSpeed;

		// The arrival height is fixed at the start: 2 units below the UFO for coins, 0.2 for other
		// items.
		float breakValueY = isItACoin ? target.position.y - 2 : target.position.y - 0.2f;

		while (move)
		{
			// Moves toward the UFO at a fixed speed and copies its z each frame, so the item keeps
			// up as the UFO follows the car.
			transformRef.position = Vector3.MoveTowards(transformRef.position, target.position, movingSpeed * Time.deltaTime).SetZ(target.position.z);

			if (characterObject.gameObject.activeSelf)
			{
				// A character switches once to the disappearing animation when within 7.3 units
				// below the UFO; _wasDisapeared keeps it from restarting.
				if(transformRef.position.y >= target.position.y - 7.3f)
					if (!_wasDisapeared)
					{
						_wasDisapeared = true;
						characterObject.GetSkeletonAnimation().state.SetAnimation(0, "Disapearing", false);
					}
				
			}
			
			if (transformRef.position.y >= breakValueY)
			{
				move = false;
			}
				
			yield return null;
		}

		if(onStuffReachedUFO != null)
			onStuffReachedUFO();

		// The character is hidden every time because the coin branch never touches it.
		characterObject.gameObject.SetActive(false);
		
		gameObject.SetActive(false);
	}
}
