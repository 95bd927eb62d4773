// Stand-in for Unity's UnityEngine.GameObject: name, active state, components, Find (Unity is not rebuilt here).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true, isAsset, keepOnLoad;

        public GameObject(string name) : this(name, typeof(Transform)) => Engine.objects.Add(this);

        internal GameObject(string name, Type transformType)
        {
            this.name = name;
            var t = (Transform)Activator.CreateInstance(transformType, true);
            t.gameObjectValue = this;
            components.Add(t);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeSelf => activeSelfValue;
        public bool activeInHierarchy => activeSelfValue && (transform.parentValue == null || transform.parentValue.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (value == activeSelfValue) return;
            activeSelfValue = value;
            RefreshTree();
        }

        /// <summary>Brings every script of this hierarchy in line with its active state (Awake/OnEnable/OnDisable).</summary>
        internal void RefreshTree()
        {
            if (isAsset) return;
            foreach (var b in GetComponentsInChildren<MonoBehaviour>(true)) b.Refresh(false);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>
        /// There is no DisallowMultipleComponent check here, while Unity refuses a second such
        /// component.
        /// </summary>
        public Component AddComponent(Type type)
        {
            // Only the first type of each RequireComponent is added; Unity also adds the second
            // and third.
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type.IsInstanceOfType(transform)) return transform;
                var t = (Transform)Activator.CreateInstance(type, true);
                t.gameObjectValue = this;
                t.TakeOver(transform);
                components[0] = t;
                return t;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObjectValue = this;
            Serialization.FillNulls(c, 0);
            components.Add(c);
            if (c is MonoBehaviour b && !isAsset) b.Refresh(false);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Tree(includeInactive).SelectMany(g => g.components).OfType<T>().ToArray();

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parentValue)
                if (t.gameObject.activeInHierarchy && t.gameObject.GetComponent<T>() is T found && found != null) return found;
            return default;
        }

        IEnumerable<GameObject> Tree(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var child in transform.children.ToArray())
                foreach (var g in child.gameObject.Tree(includeInactive)) yield return g;
        }

        /// <summary>An active scene object by name, or by a path "a/b" ("/a/b": a is a root).</summary>
        public static GameObject Find(string name)
        {
            var parts = name.Split('/');
            foreach (var go in Engine.objects)
            {
                if (!go || !go.activeInHierarchy || go.name != parts[parts.Length - 1]) continue;
                var t = go.transform;
                int i = parts.Length - 2;
                for (; i >= 0 && parts[i] != ""; i--)
                {
                    t = t.parentValue;
                    if (t == null || t.name != parts[i]) break;
                }
                if (i < 0 || parts[i] == "" && i == 0 && t.parentValue == null) return go;
            }
            return null;
        }

        internal override void MarkDestroyed()
        {
            if (destroyed) return;
            destroyed = true;
            Engine.objects.Remove(this);
            Engine.assets.Remove(this);
            foreach (var c in components) c.MarkDestroyed();
            foreach (var t in transform.children) t.gameObject.MarkDestroyed();
        }
    }
}
