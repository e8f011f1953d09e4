using Spine.Unity;
using UnityEngine;

/// <summary>
/// Dresses a Spine character in one of its skins, picked at random, and starts one of its animations.
/// </summary>
public class RandomSkeletonAnimation : MonoBehaviour
{
    public SkeletonAnimation skeletonAnimation;
    [SpineSkin]
    public string[] skins;
    [SpineAnimation]
    public string[] animations;
    public bool loop = true;

    public SkeletonAnimation GetSkeletonAnimation()
    {
        return skeletonAnimation;
    }

    public void Run()
    {
        RunAndGetName();
    }

    /// <summary>
    /// Returns the skin put on, or an empty name when the character has no skins to choose from.
    /// </summary>
    public string RunAndGetName()
    {
        string skin = skins != null && skins.Length > 0 ? skins[Random.Range(0, skins.Length)] : "";
        skeletonAnimation.Initialize(false);
        if (skin.Length > 0)
        {
            skeletonAnimation.Skeleton.SetSkin(skin);
        }
        if (animations != null && animations.Length > 0)
        {
            skeletonAnimation.state.SetAnimation(0, animations[Random.Range(0, animations.Length)], loop);
        }
        return skin;
    }
}
