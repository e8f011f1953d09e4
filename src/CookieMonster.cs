/*
 * Runs one crossroad monster with Spine animations and DOTween moves. InitMonster parks it on a
 * looping idle. RunAppearAnimation plays the jump clip while tweening the monster in an arc into
 * its lane, and OnMonsterHitted plays a collision then a death clip for the side the car is on.
 * Callbacks subscribed in OnEnable chain idle clips after the appearance, shake the camera on
 * stomp events and ask CrossroadMonstersController to disable the monster when a death clip
 * completes.
 */
using System;
using DG.Tweening;
using Spine;
using Spine.Unity;
using UnityEngine;
using Event = Spine.Event;


public class CookieMonster : CrossroadMonster
{
    public SkeletonAnimation skeletonAnimation;

    private bool waitingForAppearance = true;

    private string[] animationsSequance = {"Idle1","Idle2","Idle1","Idle3","Idle1","Idle4"};
    private int lastAnimation = -1;
    
    /// <summary>
    /// Each read advances lastAnimation and wraps 5 back to 0, so each read moves the sequence on
    /// by one clip. Starting from -1, reads yield 0, 1, 2 … 5, 0, which gives Idle1, Idle2, Idle1,
    /// Idle3, Idle1, Idle4 and then repeats.
    /// </summary>
    private int NextAnimationIndex
    {
        get
        {
            lastAnimation++;
            if (lastAnimation > 5)
                lastAnimation = 0;
            return lastAnimation;
        }
    }
    
    private void OnEnable()
    {
        skeletonAnimation.Initialize(false);
        skeletonAnimation.state.Event += State_Event;
        skeletonAnimation.state.Complete += State_Complete;
    }

    private void State_Complete(TrackEntry trackEntry)
    {
        // Every idle completion lands here, including each loop of InitMonster's looping Idle1.
        // Once waitingForAppearance is false, each one queues the next one-shot idle, so the chain
        // keeps itself going. Both DeathLeft and DeathRight match the Death branch.
        if (trackEntry.animation.name.Contains("Idle") && !waitingForAppearance)
        {
            skeletonAnimation.state.SetAnimation(0,animationsSequance[NextAnimationIndex],false);
        }
        else if (trackEntry.animation.name.Contains("Death"))
        {
            CrossroadMonstersController.instance.DisableMonster();
        }
    }

    private void State_Event(TrackEntry trackEntry, Event e)
    {
        if (e.data.name.Equals("IdleStomp"))
        {
            CameraController.instance.ShakeCamera(0.9f);
        }
    }

    private void OnDisable()
    {
        skeletonAnimation.state.Event -= State_Event;
        skeletonAnimation.state.Complete -= State_Complete;
    }

    protected override void InitMonster()
    {
        transform.localPosition = Vector3.right * 10f;
        skeletonAnimation.Initialize(false);
        skeletonAnimation.state.SetAnimation(0, CookieMonster.Anim.Idle1.ToString(), true);
        waitingForAppearance = true;
    }

    public override void RunAppearAnimation(Action onComplete)
    {
        float xOffset = 0;
        if (passableLine == Line.Left)
            xOffset = -2.8f;
        else if (passableLine == Line.Right)
            xOffset = 2.8f;
        Game.AudioHandler.PlayMonsterCookieSound();
        skeletonAnimation.state.SetAnimation(0, CookieMonster.Anim.Jump.ToString(), false);
        skeletonAnimation.state.AddAnimation(0, CookieMonster.Anim.Idle1.ToString(), false, 0f);
        float jumpStartTime = 0;
        float jumpFinishTime = 0;
        var testEvent = new EventTimeline(0);
        // Searches the event timelines of every animation, not only Jump. The last StartJump and
        // EndJump found win, and if neither exists both stay 0 and the moves complete at once.
        foreach (var item in skeletonAnimation.Skeleton.Data.animations.Items)
        {
            foreach (var timeLine in item.timelines)
            {
                if (timeLine.GetType().Equals(testEvent.GetType()))
                {
                    foreach (Event eventData in ((EventTimeline)timeLine).Events)
                    {
                        if (eventData.Data.name == "StartJump")
                        {
                            jumpStartTime = eventData.time;
                        }
                        else if (eventData.Data.name == "EndJump")
                        {
                            jumpFinishTime = eventData.time;
                        }
                    }
                }
            }
        }

        // The delay ignores Time.timeScale, so the controller's slow-motion does not stretch it.
        // For example, StartJump at 0.4 and EndJump at 1.2 give a 0.4 s wait, a 0.8 s slide to
        // xOffset, a 0.4 s OutCubic rise to y 5 and a 0.4 s InCubic fall.
        DOVirtual.DelayedCall(jumpStartTime, () =>
        {
            gameObject.transform.DOLocalMoveX(xOffset, jumpFinishTime - jumpStartTime).OnComplete(() =>
            {
                onComplete();
                Game.AudioHandler.OnMonsterLaunched();
                CrossroadMonstersController.instance.InitMonsterColliders(passableLine);
            });
            gameObject.transform.DOLocalMoveY(5f, (jumpFinishTime - jumpStartTime) / 2).SetEase(Ease.OutCubic).OnComplete(() =>
            {
                gameObject.transform.DOLocalMoveY(0f, (jumpFinishTime - jumpStartTime) / 2).SetEase(Ease.InCubic);
            });
        }, true);
        // Cleared immediately rather than after landing; idle chaining resumes when the queued
        // Idle1 completes.
        waitingForAppearance = false;
    }

    public override void OnMonsterHitted()
    {
        Debug.Log("set coll animations");
        // If the car is further right in world x, the Right pair plays, otherwise the Left pair.
        // Completion of the queued death clip then triggers DisableMonster through State_Complete.
        if (CarController.instance.transform.position.x > transform.position.x)
        {
            skeletonAnimation.state.SetAnimation(0, CookieMonster.Anim.CollisionRight.ToString(), false);
            skeletonAnimation.state.AddAnimation(0, CookieMonster.Anim.DeathRight.ToString(), false, 0f);
        }
        else
        {
            skeletonAnimation.state.SetAnimation(0, CookieMonster.Anim.CollisionLeft.ToString(), false);
            skeletonAnimation.state.AddAnimation(0, CookieMonster.Anim.DeathLeft.ToString(), false, 0f);
        }
    }

    public enum Anim
    {
        CollisionLeft,
        CollisionRight,
        DeathLeft,
        DeathRight,
        Idle1,
        Idle2,
        Idle3,
        Idle4,
        Jump
    }
}
