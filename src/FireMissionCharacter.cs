/*
 * Drives one rescued character's Spine animations and DOTween movement through a mission:
 * Initialize puts it in a random waiting pose, WalkDownTheStairs or WalkToPoint move it, and
 * OnCharacterWashed handles a one-time wash. Progress is reported to the shared
 * FireMissionController instance, whose paths and house side steer the ladder walk. The collider
 * stays off from Initialize until the stairs sequence ends, and washing turns it off again.
 */
using System.Collections;
using UnityEngine;
using Spine;
using DG.Tweening;
using Game;

public class FireMissionCharacter : MonoBehaviour
{
    [Header("References")]
    public Spine.Unity.SkeletonAnimation animationController;
    public BoxCollider colliderRef;

    /// <summary>
    /// Reset by Initialize and set by the first OnCharacterWashed, so later wash calls do nothing
    /// until the next Initialize.
    /// </summary>
    bool isCharacterWashed = false;

    /// <summary>
    /// INITIALIZE CHARACTER
    /// </summary>
    public void Initialize()
    {
        isCharacterWashed = false;

        colliderRef.enabled = false;
        animationController.Initialize(false);

        // The idle starts after a random 0 to 1 second delay; the integer Random.Range(0, 3) picks
        // suffix 0, 1 or 2.
        DOVirtual.DelayedCall(Random.Range(0f, 1.0f), () =>
        {
            animationController.state.SetAnimation(0, "AskForHelpIdle_" + Random.Range(0, 3), true);
        });

        animationController.skeleton.flipX = Random.Range(0, 2) == 0;
    }

    /// <summary>
    /// WALK DOWN THE STAIRS
    /// </summary>
    public void WalkDownTheStairs()
    {
        StartCoroutine(WalkDownTheStairsCoroutine());
    }

    /// <summary>
    /// WALK DOWN THE STAIRS
    /// </summary>
    IEnumerator WalkDownTheStairsCoroutine()
    {
        animationController.skeleton.flipX = !FireMissionController.instance.HouseOnRightSide;
        animationController.state.SetAnimation(0, "Ladder", true);

        transform.DOPath(FireMissionController.instance.CharacterLadderPath, .5f * 3f, PathType.Linear).SetEase(Ease.InOutSine);

        // The wait equals the 1.5 second (.5f * 3f) path tween, so the car path starts where the
        // ladder path ends.
        yield return new WaitForSeconds(1.5f);
        
        animationController.state.SetAnimation(0, "dirty_walk", true);
        transform.DOPath(FireMissionController.instance.CharacterOnCarPath, .5f * 3f, PathType.Linear).SetEase(Ease.InOutSine);

        yield return new WaitForSeconds(1.5f);

        FireMissionController.instance.OnAnimalSaved();

        // The integer range gives 0 one time in three, so "Happy" plays about a third of the time
        // and "HappyFire" otherwise.
        animationController.state.SetAnimation(0, Random.Range(0, 3) == 0 ? "Happy" : "HappyFire", true);

        yield return new WaitForSeconds(2.0f);
        // Queued with zero delay, "Happy" follows once the current loop finishes its cycle.
        animationController.state.AddAnimation(0, "Happy", true, 0f);
        colliderRef.enabled = true;
    }

    /// <summary>
    /// ON CHARACTER WASHED
    /// </summary>
    public void OnCharacterWashed()
    {
        if (!isCharacterWashed)
        {
            isCharacterWashed = true;
            colliderRef.enabled = false;

            animationController.state.SetAnimation(0, "Happy2", true);
            animationController.state.AddAnimation(0, "Idle", true, 0f);

            // The reported position is 0.4 units above the character.
            FireMissionController.instance.OnAnimalWashed(transform.position.AddToY(0.4f));
        }
    }

    /// <summary>
    /// WALK FROM STAIRS TO SPAWN THE HOUSE
    /// </summary>
    public void WalkToPoint(Vector3 point, bool flipX)
    {
        animationController.Initialize(false);
        animationController.skeleton.flipX = flipX;
        animationController.state.SetAnimation(0, "dirty_walk", true);

        // The move takes a random 1.7 to 2.2 seconds, so several characters sent together arrive
        // at different moments.
        float walkTime = Random.Range(1.7f, 2.2f);

        transform.DOMove(point, walkTime).OnComplete(() =>
        {

            animationController.state.SetAnimation(0,(Random.Range(0,2) == 0)?"HappyFire":"Happy", true);

            TrackEntry track = animationController.state.GetCurrent(0);
            // The looping animation starts at a random point between 0 and its duration; the clamp
            // holds that value within range.
            track.TrackTime = Mathf.Clamp(Random.Range(0f, track.Animation.Duration), 0f, track.Animation.Duration);
        });
    }

    /// <summary>
    /// PLAY RANDOM HAPPY ANIMATION AT A RANDOM TIME
    /// </summary>
    void PlayRandomHappyAnimation()
    {
        animationController.state.SetAnimation(0, (Random.Range(0, 2) == 0) ? "HappyFire" : "Happy", true);

        TrackEntry track = animationController.state.GetCurrent(0);
        track.TrackTime = Mathf.Clamp(Random.Range(0f, track.Animation.Duration), 0f, track.Animation.Duration);
    }
}
