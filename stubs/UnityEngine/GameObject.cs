// Stand-in for UnityEngine's GameObject, Component and Behaviour: components, activation, tags, Find, SendMessage.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> comps = new List<Component>();
        [NonSerialized] internal bool activeSelfF = true, asset;
        [NonSerialized] internal int sceneHandle;
        /// <summary>
        /// Any string is accepted, unlike Unity, which throws when a tag not defined in the tag
        /// manager is set.
        /// </summary>
        public string tag = "Untagged";
        /// <summary>
        /// Any int is kept, unlike Unity, which accepts only layers 0 to 31.
        /// </summary>
        public int layer;
        public GameObject(string name)
        {
            this.name = name;
            sceneHandle = SceneManager.NewObjectHandle;
            Player.Attach(this, new Transform());
            Player.all.Add(this);
        }
        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (var t in components) AddComponent(t);
        }

        public Transform transform => (Transform)comps[0];
        public GameObject gameObject => this;
        public Scene scene => new Scene(transform.root.gameObject.sceneHandle);
        public bool activeSelf => activeSelfF;
        public bool activeInHierarchy => !destroyed && activeSelfF && (transform.parentT is null ? !asset : transform.parentT.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (destroyed || activeSelfF == value) return;
            bool before = activeInHierarchy;
            activeSelfF = value;
            if (before != activeInHierarchy) Player.Propagate(this, !before);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
                return type == typeof(RectTransform) && !(transform is RectTransform) ? ((Transform)comps[0]).MakeRect() : transform;
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (t != null && GetComponent(t) == null) AddComponent(t);
            if (type.IsDefined(typeof(DisallowMultipleComponent), true) && GetComponent(type) != null)
            {
                Debug.LogWarning($"Can't add component '{type.Name}' to {name} because such a component is already added to the game object!");
                return null;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            Player.Attach(this, c);
            if (c is Behaviour b && activeInHierarchy) Player.Activate(b);
            return c;
        }

        public Component GetComponent(Type type) => comps.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public T[] GetComponents<T>() => comps.Where(c => !c.destroyed && c is T).Cast<T>().ToArray();

        internal IEnumerable<GameObject> Tree(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var k in transform.kids.ToArray())
                foreach (var g in k.gameObject.Tree(includeInactive)) yield return g;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => Tree(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T GetComponentInParent<T>() => (T)(object)GetComponentInParent(typeof(T));
        /// <summary>
        /// Inactive objects on the way up are searched too, unlike Unity's overload without
        /// includeInactive, which skips them.
        /// </summary>
        public Component GetComponentInParent(Type type)
        {
            for (var t = transform; t != null; t = t.parentT)
                if (t.gameObject.GetComponent(type) is Component c) return c;
            return null;
        }

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!activeInHierarchy) return;
            bool found = false;
            foreach (var b in comps.OfType<MonoBehaviour>().ToArray())
            {
                var m = Player.FindMethod(b.GetType(), methodName, -1);
                if (m == null || b.destroyed) continue;
                found = true;
                Player.Call(b, m, m.GetParameters().Length == 1 ? new[] { value } : null);
            }
            if (!found && options == SendMessageOptions.RequireReceiver)
                Debug.LogError($"SendMessage {methodName} has no receiver!");
        }
        public static GameObject Find(string name)
        {
            if (name.Contains('/'))
            {
                var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                foreach (var g in Player.AllObjects())
                    if (g.name == parts[0] && g.activeInHierarchy && (g.transform.parentT is null || name[0] != '/'))
                    {
                        var t = parts.Length > 1 ? g.transform.Find(parts[1]) : g.transform;
                        if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                    }
                return null;
            }
            return Player.AllObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public override string name { get => go?.name ?? ""; set { if (go != null) go.name = value; } }
        public string tag { get => go.tag; set => go.tag = value; }
        public T GetComponent<T>() => go.GetComponent<T>();
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
        public void SendMessage(string methodName) => go.SendMessage(methodName);
        public void SendMessage(string methodName, SendMessageOptions options) => go.SendMessage(methodName, options);
    }

    public class Behaviour : Component
    {
        internal bool en = true;
        [NonSerialized] internal bool awoken, started, lifeEnabled, dying;
        [NonSerialized] internal Player.Msgs msgs;
        public bool enabled
        {
            get => en;
            set { if (en == value) return; en = value; Player.EnabledChanged(this); }
        }
        public bool isActiveAndEnabled => en && go != null && go.activeInHierarchy;
    }
}
