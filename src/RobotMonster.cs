/*
 * A crossroad monster with the same parked idle, lane jump and hit flow as the other subclasses,
 * plus an _isDeath flag that makes a hit final. The flag, cleared in OnEnable, stops idle
 * chaining, jump playback and a second Death clip once OnMonsterHitted has run. A completed Death
 * clip asks CrossroadMonstersController to disable the monster.
 */
using System;
using DG.Tweening;
using Spine;
using Spine.Unity;
using UnityEngine;
using Event = Spine.Event;


public class RobotMonster : CrossroadMonster
{
    public SkeletonAnimation skeletonAnimation;

    bool onAppearState;
    /// <summary>
    /// Reset only in OnEnable, so it holds until the object is deactivated and enabled again.
    /// </summary>
    private bool _isDeath;

    private void OnEnable()
    {
        _isDeath = false;
        skeletonAnimation.Initialize(false);
        skeletonAnimation.state.Event += State_Event;
        skeletonAnimation.state.Complete += State_Complete;
    }

    private void State_Complete(TrackEntry trackEntry)
    {
        if (trackEntry.animation.name.Contains("Idle"))
        {
            if (!_isDeath)
            {
                // While alive, picks Idle1 or Idle2 at random; the int upper bound 3 is excluded.
                skeletonAnimation.state.SetAnimation(0, "Idle" + UnityEngine.Random.Range(1, 3), false);
            }
        }
        else if (trackEntry.animation.name.Contains("Death"))
        {
            CrossroadMonstersController.instance.DisableMonster();
        }
    }

    private void State_Event(TrackEntry trackEntry, Event e)
    {
    }

    private void OnDisable()
    {
        skeletonAnimation.state.Event -= State_Event;
        skeletonAnimation.state.Complete -= State_Complete;
    }

    protected override void InitMonster()
    {
        transform.localPosition = Vector3.right*10f;
        // A monster re-initialised while still flagged dead keeps its current clip.
        if (!_isDeath)
        {
            skeletonAnimation.state.SetAnimation(0, RobotMonster.Anim.Idle1.ToString(), true);
        }
    }

    public override void RunAppearAnimation(Action onComplete)
    {
        onAppearState = true;
        float xOffset = 0;

        if (passableLine == Line.Left)
            xOffset = -2.8f;
        else if (passableLine == Line.Right)
            xOffset = 2.8f;
        Game.AudioHandler.PlayMonsterRobotSound();
        // While dead, the jump clip is skipped, but the lane tween below still runs.
        if (!_isDeath)
        {
            skeletonAnimation.state.SetAnimation(0, Anim.Jump.ToString(), false);
            skeletonAnimation.state.AddAnimation(0, Anim.Idle1.ToString(), false, 0f);
        }
        
        float jumpStartTime = 0;
        float jumpFinishTime = 0;
        var testEvent = new EventTimeline(0);
        // The last StartJump and EndJump times found over all animations set the delay and the
        // length of the move; a missing event leaves its time at 0.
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

        // With StartJump at 0.4 and EndJump at 1.2, after 0.4 s of unscaled time the robot slides
        // for 0.8 s to xOffset, rising to y 5 in 0.4 s and landing in 0.4 s.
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
    }

    public override void OnMonsterHitted()
    {
        // A repeat hit leaves the running Death clip alone instead of restarting it.
        if (!_isDeath)
        {
            skeletonAnimation.state.SetAnimation(0,Anim.Death.ToString(),false);
        }

        _isDeath = true;
    }

    public enum Anim
    {
        Death,
        Idle1,
        Idle2,
        Jump,
    }
}
