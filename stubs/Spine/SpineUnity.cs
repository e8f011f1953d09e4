// Stand-in for spine-unity (Spine.Unity): skeleton components that hold an AnimationState from a SkeletonDataAsset and advance it each frame.
using System;
using Spine;
using UnityEngine;
using UnityEngine.UI;

namespace Spine.Unity
{
    /// <summary>The exported skeleton: its animations are plain data (names and durations).</summary>
    public class SkeletonDataAsset : ScriptableObject
    {
        public SkeletonData skeletonData = new SkeletonData();
        public SkeletonData GetSkeletonData(bool quiet) => skeletonData;
    }

    /// <summary>A Spine skeleton drawn in the world.</summary>
    public class SkeletonAnimation : MonoBehaviour
    {
        public SkeletonDataAsset skeletonDataAsset;
        public Spine.AnimationState state;
        [NonSerialized] public Skeleton skeleton;
        [NonSerialized] public bool valid;

        /// <summary>
        /// Returns state without initialising, so it is null before Awake, while spine-unity's
        /// getter calls Initialize(false) first, as SkeletonGraphic's does below.
        /// </summary>
        public Spine.AnimationState AnimationState => state;
        public Skeleton Skeleton { get { Initialize(false); return skeleton; } }

        public void Initialize(bool overwrite)
        {
            if (valid && !overwrite || skeletonDataAsset == null) return;
            var data = skeletonDataAsset.GetSkeletonData(false);
            skeleton = new Skeleton(data);
            state = new Spine.AnimationState(data);
            valid = true;
        }

        void Awake() => Initialize(false);
        /// <summary>
        /// Only the AnimationState advances here. No pose is applied to the skeleton and no
        /// timeScale multiplies the delta, unlike spine-unity.
        /// </summary>
        void Update() { if (valid) state.Update(Time.deltaTime); }
    }

    /// <summary>A Spine skeleton drawn as UI.</summary>
    public class SkeletonGraphic : MaskableGraphic
    {
        public SkeletonDataAsset skeletonDataAsset;
        [NonSerialized] Skeleton skeleton;
        [NonSerialized] Spine.AnimationState state;

        public Spine.AnimationState AnimationState { get { Initialize(false); return state; } }
        public Skeleton Skeleton { get { Initialize(false); return skeleton; } }
        public bool IsValid => skeleton != null;

        public void Initialize(bool overwrite)
        {
            if (IsValid && !overwrite || skeletonDataAsset == null) return;
            var data = skeletonDataAsset.GetSkeletonData(false);
            skeleton = new Skeleton(data);
            state = new Spine.AnimationState(data);
        }

        protected override void Awake() { base.Awake(); Initialize(false); }
        void Update() { if (IsValid) state.Update(Time.deltaTime); }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SpineAnimation : PropertyAttribute
    {
        public string startsWith, dataField;
        public SpineAnimation(string startsWith = "", string dataField = "") { this.startsWith = startsWith; this.dataField = dataField; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SpineSkin : PropertyAttribute
    {
        public string startsWith, dataField;
        public SpineSkin(string startsWith = "", string dataField = "") { this.startsWith = startsWith; this.dataField = dataField; }
    }
}
