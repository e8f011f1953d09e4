// Stand-in for UnityEngine's Transform and RectTransform: hierarchy, sibling order, TRS math, anchored UI rects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform parentT;
        [NonSerialized] internal List<Transform> kids = new List<Transform>();
        internal Vector3 lp;
        internal Quaternion lr = Quaternion.identity;
        internal Vector3 ls = Vector3.one;

        internal virtual Vector3 LP { get => lp; set => lp = value; }
        static float Div(float a, float b) => b == 0 ? 0 : a / b;

        // ---- hierarchy ----
        public Transform parent { get => parentT; set => SetParent(value, true); }
        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p is object && p.destroyed) p = null;
            if (ReferenceEquals(p, parentT)) return;
            for (var t = p; t != null; t = t.parentT)
                if (ReferenceEquals(t, this)) { Debug.LogError("Setting the parent of a transform to itself or a child is not allowed."); return; }
            bool before = go.activeInHierarchy;
            var oldRoot = root.gameObject;
            Vector3 wp = position, wsc = lossyScale;
            Quaternion wr = rotation;
            parentT?.kids.Remove(this);
            parentT = p;
            p?.kids.Add(this);
            if (p is null) { go.sceneHandle = oldRoot.sceneHandle; go.asset = oldRoot.asset; }
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                var ps = p is null ? Vector3.one : p.lossyScale;
                ls = new Vector3(Div(wsc.x, ps.x), Div(wsc.y, ps.y), Div(wsc.z, ps.z));
            }
            if (before != go.activeInHierarchy) Player.Propagate(go, !before);
        }
        public Transform root { get { var t = this; while (t.parentT is object) t = t.parentT; return t; } }
        public int childCount => kids.Count;
        public Transform GetChild(int index) => index >= 0 && index < kids.Count ? kids[index] : throw new UnityException("Transform child out of bounds");
        public Transform Find(string path)
        {
            var t = this;
            foreach (var part in path.Split('/'))
            {
                if (part.Length == 0) continue;
                t = part == ".." ? t.parentT : t.kids.FirstOrDefault(k => k.name == part);
                if (t == null) return null;
            }
            return t;
        }
        public int GetSiblingIndex() => parentT is object ? parentT.kids.IndexOf(this) : Array.IndexOf(go.scene.GetRootGameObjects(), go);
        public void SetSiblingIndex(int index)
        {
            // A root object keeps its place here, whereas Unity reorders the scene's root objects.
            if (parentT is null) return;
            parentT.kids.Remove(this);
            parentT.kids.Insert(Mathf.Clamp(index, 0, parentT.kids.Count), this);
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        /// <summary>
        /// A snapshot of the children is enumerated, so reparenting or destroying children inside a
        /// foreach still visits every original child; Unity's enumerator reads live indices and can
        /// skip some.
        /// </summary>
        public IEnumerator GetEnumerator() => kids.ToArray().GetEnumerator();

        // ---- position, rotation, scale ----
        public Vector3 localPosition { get => LP; set => LP = value; }
        public Quaternion localRotation { get => lr; set => lr = Quaternion.Normalize(value); }
        public Vector3 localScale { get => ls; set => ls = value; }
        public Vector3 position
        {
            get => parentT is null ? LP : parentT.TransformPoint(LP);
            set => LP = parentT is null ? value : parentT.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentT is null ? lr : parentT.rotation * lr;
            set => localRotation = parentT is null ? value : Quaternion.Inverse(parentT.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 localEulerAngles { get => lr.eulerAngles; set => lr = Quaternion.Euler(value); }
        public Vector3 lossyScale => parentT is null ? ls : Vector3.Scale(parentT.lossyScale, ls);
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }

        public Vector3 TransformPoint(Vector3 p)
        {
            var v = LP + lr * Vector3.Scale(ls, p);
            return parentT is null ? v : parentT.TransformPoint(v);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var v = Quaternion.Inverse(lr) * ((parentT is null ? p : parentT.InverseTransformPoint(p)) - LP);
            return new Vector3(Div(v.x, ls.x), Div(v.y, ls.y), Div(v.z, ls.z));
        }

        public void LookAt(Transform target) => LookAt(target.position, Vector3.up);
        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            var d = worldPosition - position;
            if (d.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(d, worldUp);
        }
        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
        {
            var q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = lr * q; else rotation = q * rotation;
        }

        internal RectTransform MakeRect()
        {
            var rt = new RectTransform { lr = lr, ls = ls, go = go, parentT = parentT, kids = kids };
            go.comps[0] = rt;
            if (parentT is object) parentT.kids[parentT.kids.IndexOf(this)] = rt;
            foreach (var k in kids) k.parentT = rt;
            rt.LP = lp;
            kids = new List<Transform>();
            destroyed = true;
            return rt;
        }

        /// <summary>World-space box around local bounds, moved by this transform (a renderer's or collider's bounds).</summary>
        internal Bounds TransformBounds(Bounds local)
        {
            var b = new Bounds(TransformPoint(local.min), Vector3.zero);
            for (int i = 1; i < 8; i++)
                b.Encapsulate(TransformPoint(new Vector3((i & 1) == 0 ? local.min.x : local.max.x, (i & 2) == 0 ? local.min.y : local.max.y, (i & 4) == 0 ? local.min.z : local.max.z)));
            return b;
        }
    }

    public sealed class RectTransform : Transform
    {
        internal Vector2 amin = new Vector2(0.5f, 0.5f), amax = new Vector2(0.5f, 0.5f), ap, sd = new Vector2(100, 100), pv = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMin { get => amin; set => amin = value; }
        public Vector2 anchorMax { get => amax; set => amax = value; }
        public Vector2 anchoredPosition { get => ap; set => ap = value; }
        public Vector2 sizeDelta { get => ScreenCanvas != null ? rect.size : sd; set => sd = value; }
        public Vector2 pivot { get => pv; set => pv = value; }

        /// <summary>A root Canvas (no canvas above it) that is not in world space covers the screen (divided by its scale factor);
        /// its size is the screen's.</summary>
        Canvas ScreenCanvas => go.GetComponent<Canvas>() is Canvas c && c.isRootCanvas && c.renderMode != RenderMode.WorldSpace ? c : null;
        Vector2 ParentSize => parentT is RectTransform pr ? pr.rect.size : Vector2.zero;
        Vector2 AnchorRef
        {
            get
            {
                if (!(parentT is RectTransform pr)) return Vector2.zero;
                var r = pr.rect;
                return new Vector2(r.x + r.width * Mathf.LerpUnclamped(amin.x, amax.x, pv.x), r.y + r.height * Mathf.LerpUnclamped(amin.y, amax.y, pv.y));
            }
        }
        public Rect rect
        {
            get
            {
                var c = ScreenCanvas;
                var size = c != null ? new Vector2(Screen.width, Screen.height) / Math.Max(c.scaleFactor, 1e-4f) : Vector2.Scale(ParentSize, amax - amin) + sd;
                return new Rect(-pv.x * size.x, -pv.y * size.y, size.x, size.y);
            }
        }
        internal override Vector3 LP
        {
            get
            {
                if (ScreenCanvas != null) return new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
                var a = AnchorRef + ap;
                return new Vector3(a.x, a.y, lp.z);
            }
            set
            {
                if (ScreenCanvas != null) return;
                ap = (Vector2)value - AnchorRef;
                lp.z = value.z;
            }
        }
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }
}
