/*
 * Plays each animation in the referenced skeleton's data once, in list order, on track 0, waiting
 * out each one's duration before starting the next, then logs when all have played.
 */
using System.Collections;
using System.Linq;
using Spine.Unity;
using UnityEngine;

public class SpineChecker : MonoBehaviour
{
    [SerializeField]
    private SkeletonAnimation skAnimation;

    [Header("Skins"), SerializeField, SpineSkin]
    private string[] m_IgnoredSkins;
    [SerializeField, SpineAnimation]
    private string[] m_RandomAnimations;

    [ContextMenu("CheckAnimations")]
    public void CheckAnimations()
    {
        // Runs as a coroutine so the wait between animations spans frames.
        StartCoroutine(CheckinCoroutine());
        
    }

    private IEnumerator CheckinCoroutine()
    {
        int checkedAnimations = 0;
        // Snapshot of the animation list; its length bounds the loop.
        var avaliableAnimations = skAnimation.skeletonDataAsset.GetSkeletonData(true).animations.ToArray();
        while (checkedAnimations < avaliableAnimations.Length)
        {
            var animation =
                skAnimation.skeletonDataAsset.GetSkeletonData(true)
                    .FindAnimation(avaliableAnimations[checkedAnimations].name);
            // Non-looping, replacing whatever track 0 was playing.
            skAnimation.state.SetAnimation(0, animation, false);
            yield return new WaitForSeconds(animation.duration);
            checkedAnimations++;
        }

        Debug.Log("Done!");
        
    }

    
}
