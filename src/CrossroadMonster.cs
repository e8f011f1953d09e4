/*
 * Base for crossroad monsters: Init forces passableLine to Right before calling the subclass
 * InitMonster, and subclasses read that lane later in RunAppearAnimation.
 */
using System;
using UnityEngine;

public abstract class CrossroadMonster : MonoBehaviour
{
    public CrossroadMonstersController.Monster  type;

    public Line passableLine;

    public int coinsBonus = 50;

    protected abstract void InitMonster();

    public abstract void RunAppearAnimation(Action onComplete);

    public abstract void OnMonsterHitted();

    public void Init()
    {
        InitPathableLine();
        InitMonster();
    }

    public void InitPathableLine()
    {
        passableLine = Line.Right;
    }

    public void OnMonsterPassed()
    {
    }
}
