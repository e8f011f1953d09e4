/*
 * A crossroad monster with the same parked idle, lane jump and hit flow as the other subclasses,
 * but a simpler idle loop. Its Complete handler swaps in a random Idle1 or Idle2 whenever an idle
 * ends and reports death-clip completion to CrossroadMonstersController. The Event handler only
 * logs event names.
 */
using System;
using DG.Tweening;
using Spine;
using Spine.Unity;
using UnityEngine;
using Event = Spine.Event;


public class GodzillaMonster : CrossroadMonster
{
    public SkeletonAnimation skeletonAnimation;

    bool onAppearState;

    private void OnEnable()
    {
        skeletonAnimation.Initialize(false);
        skeletonAnimation.state.Event += State_Event;
        skeletonAnimation.state.Complete += State_Complete;
    }

    private void State_Complete(TrackEntry trackEntry)
    {
        // There is no appearance guard, so from the first completion of InitMonster's looping
        // Idle1 onward, each idle end picks Idle1 or Idle2; Random.Range(1,3) over ints never
        // returns 3.
        if (trackEntry.animation.name.Contains("Idle"))
        {
            skeletonAnimation.state.SetAnimation(0, "Idle"+UnityEngine.Random.Range(1,3), false);
        }
        else if(trackEntry.animation.name.Contains("Death"))
        {
            CrossroadMonstersController.instance.DisableMonster();
        }
        
    }

    private void State_Event(TrackEntry trackEntry, Event e)
    {
             Debug.Log(e.data.name+"[insert particles here]");
       
    }

    private void OnDisable()
    {
        skeletonAnimation.state.Event -= State_Event;
        skeletonAnimation.state.Complete -= State_Complete;
    }

    protected override void InitMonster()
    {
        // The skeleton is initialised in OnEnable; only position and the looping Idle1 are set
        // here.
        transform.localPosition = Vector3.right*10f;
        skeletonAnimation.state.SetAnimation(0, GodzillaMonster.Anim.Idle1.ToString(), true);
    }

    public override void RunAppearAnimation(Action onComplete)
    {
       
        onAppearState = true;
        float xOffset = 0;

        // Local x per lane: Left -2.8, Right 2.8, Central 0.
        if (passableLine == Line.Left)
            xOffset = -2.8f;
        else if (passableLine == Line.Right)
            xOffset = 2.8f;
        Game.AudioHandler.PlayMonsterGodzillaSound();
        skeletonAnimation.state.SetAnimation(0, Anim.Jump.ToString(), false);
        skeletonAnimation.state.AddAnimation(0, Anim.Idle1.ToString(), false, 0f);
        float jumpStartTime=0;
        float jumpFinishTime = 0;
        var testEvent = new EventTimeline(0);
        // Takes the last StartJump and EndJump times found across all animations' event timelines;
        // if an event is absent, its time stays 0.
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

        // The delay runs on unscaled time. The slide lasts EndJump minus StartJump, and the y arc
        // splits that span into an OutCubic rise to 5 and an InCubic fall.
        DOVirtual.DelayedCall(jumpStartTime, () =>
        {
            gameObject.transform.DOLocalMoveX(xOffset, jumpFinishTime - jumpStartTime).OnComplete(() =>
            {
                // Lane colliders turn on only once the slide has landed.
                onComplete();
                CrossroadMonstersController.instance.InitMonsterColliders(passableLine);
                Game.AudioHandler.OnMonsterLaunched();
            });
            gameObject.transform.DOLocalMoveY(5f, (jumpFinishTime - jumpStartTime) / 2).SetEase(Ease.OutCubic).OnComplete(() =>
            {
                gameObject.transform.DOLocalMoveY(0f, (jumpFinishTime - jumpStartTime) / 2).SetEase(Ease.InCubic);
            });
        }, true);
    }

    public override void OnMonsterHitted()
    {
        // Completion of this clip reaches State_Complete, which disables the monster through the
        // controller.
        skeletonAnimation.state.SetAnimation(0,Anim.Death.ToString(),false);
    }

    public enum Anim
    {
        Death,
        Idle1,
        Idle2,
        Jump,
    }
}
