/*
 * Drives a fire truck's telescoping ladder with DOTween. MoveToWindow aims the first section at a
 * point just below a window and extends the second and third sections to cover the gap beyond the
 * ladder's resting length. It plays the moving sound for the tween time and then tells the window
 * the ladder is in place. ResetCraneBase undoes this in sequence: retract, turn the base back,
 * then level the first section.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using System;
using Game;
using OBTAVEL.Audio;

public class FireCarCrane : MonoBehaviour
{
    [Header("References")]
    public Transform firstLadder;
    public Transform secondLadder;
    public Transform thirdLadder;
    public Transform ladderTop;
    public const float maxSecondLadderShift = 4.6f;
    public const float maxThirdLadderShift = 4.7f;
    public float movingToWindowTime = 1.0f; 

    private float minimalLadderLength;

    /// <summary>
    /// The aim point sits 0.8 below the window's position.
    /// </summary>
    private Vector3 windowPositionOffset = new Vector3(0, -0.8f);


    void Start()
    {
        firstLadder.transform.localPosition = Vector3.zero.SetY(0.5f);
        secondLadder.transform.localPosition = Vector3.zero.SetY(0.02f);
        thirdLadder.transform.localPosition = Vector3.zero.SetY(0.01f);

        // Resting base-to-top length; only the distance beyond it is taken up by extending
        // sections.
        minimalLadderLength = Vector3.Distance(this.transform.position, ladderTop.transform.position);
    }

	public void MoveToWindow(FireWindow window)
    {
        StartCoroutine(MoveToWindowProcess(window));
	}

	private IEnumerator MoveToWindowProcess(FireWindow window)
    {
        float distance = Vector3.Distance(window.transform.position + windowPositionOffset, firstLadder.position);

		AudioControllerBase
			.Play("fire_ladder_moving")
			.Volume(0.8f).Start();

		// Rotating
		firstLadder.transform.DORotate(Quaternion.LookRotation(window.transform.position + windowPositionOffset - firstLadder.position).eulerAngles, movingToWindowTime).SetEase(Ease.InOutSine);

        // Ladder Elongation
        float elongation = distance - minimalLadderLength;
        // The second section extends first, up to its cap, and the third takes the rest: distance
        // 12 with resting length 5 gives 7, so 4.6 and 2.4.
        if (elongation <= maxSecondLadderShift)
        {
            secondLadder.DOLocalMoveZ(elongation, movingToWindowTime).SetEase(Ease.InOutSine);
            thirdLadder.DOLocalMoveZ(0, movingToWindowTime).SetEase(Ease.InOutSine);
        }
        else
        {
            secondLadder.DOLocalMoveZ(maxSecondLadderShift, movingToWindowTime).SetEase(Ease.InOutSine);
            thirdLadder.DOLocalMoveZ(elongation - maxSecondLadderShift, movingToWindowTime).SetEase(Ease.InOutSine);
        }

        // Every tween uses movingToWindowTime, so this wait ends with the motion.
        yield return new WaitForSeconds(movingToWindowTime);

		AudioControllerBase.StopSound("fire_ladder_moving");

		Game.AudioHandler.PlayPersonDescentsLadderSound();
        window.OnLadderPlaced();
    }

    
    public void RotateCraneBase(Vector3 newEulerRotation)
    {
        transform.DOLocalRotate(newEulerRotation, 1f);
    }

    public void ResetCraneBase()
    {
		AudioControllerBase
			.Play("fire_ladder_moving")
			.Start();

		// The sound stops after 4 s, covering the three chained 1 s tweens.
		StartCoroutine(Waiter(4f, () =>
						{
							AudioControllerBase.StopSound("fire_ladder_moving");
						}));

		thirdLadder.DOLocalMoveZ(0, 1f).SetEase(Ease.InOutSine);
        // Chained so the base turns only after both sections are retracted, and the first section
        // levels last.
        secondLadder.DOLocalMoveZ(0, 1f).SetEase(Ease.InOutSine).OnComplete(() =>
        {
            transform.DOLocalRotate(Vector3.zero, 1f).SetEase(Ease.InOutSine).OnComplete(() =>
            {
                firstLadder.DOLocalRotate(Vector3.zero, 1f).SetEase(Ease.InOutSine);
            });
        });
    }

    [ContextMenu("Test")]
    public void Test()
    {
        RotateCraneBase(new Vector3(0, -180f));
    }

    private IEnumerator Waiter(float timeToWait, Action OnWaitEnd)
    {
        yield return new WaitForSeconds(timeToWait);
        if (OnWaitEnd != null)
        {
            OnWaitEnd();
        }
    }
}
