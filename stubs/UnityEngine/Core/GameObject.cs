// Stand-in for UnityEngine.GameObject (Unity engine), for running the game's scripts headless.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform _transform;
        internal bool active_self = true;
        internal bool in_scene = true;
        public int layer { get; set; }
        /// <summary>
        /// Any string is kept here, while Unity throws when a tag that is not defined in the
        /// project is set.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        internal GameObject(bool raw) { in_scene = !Engine.making_prefabs; }
        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components) : this(true)
        {
            this.name = name;
            bool rect = Array.IndexOf(components, typeof(RectTransform)) >= 0;
            _transform = (Transform)Engine.Attach(this, rect ? typeof(RectTransform) : typeof(Transform));
            Engine.objects.Add(this);
            foreach (Type t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public Transform transform { get { return _transform; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return active_self; } }
        public bool activeInHierarchy
        {
            get { return active_self && (_transform._parent == null || _transform._parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (active_self == value) return;
            bool was = activeInHierarchy;
            active_self = value;
            Engine.ActiveChanged(this, was);
        }

        public bool CompareTag(string tag) { return this.tag == tag; }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            // Only the first type of each RequireComponent is added here, while Unity also adds
            // its second and third types.
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (r.m_Type0 != null && GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
            Component c = Engine.Attach(this, type);
            Engine.Wake(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components) if (c is T t && !c.destroyed) return t;
            return default(T);
        }
        public Component GetComponent(Type type)
        {
            foreach (Component c in components) if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            return null;
        }
        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            foreach (Component c in components) if (c is T t && !c.destroyed) list.Add(t);
            return list.ToArray();
        }
        public T GetComponentInChildren<T>()
        {
            T found = GetComponent<T>();
            if (found != null) return found;
            foreach (Transform child in _transform.children)
            {
                if (!child.gameObject.active_self) continue;
                found = child.gameObject.GetComponentInChildren<T>();
                if (found != null) return found;
            }
            return default(T);
        }
        public T[] GetComponentsInChildren<T>()
        {
            List<T> list = new List<T>();
            Collect(list);
            return list.ToArray();
        }
        void Collect<T>(List<T> list)
        {
            list.AddRange(GetComponents<T>());
            foreach (Transform child in _transform.children) if (child.gameObject.active_self) child.gameObject.Collect(list);
        }

        /// <summary>
        /// A name with a slash is matched whole here, while Unity walks it as a path down the
        /// hierarchy.
        /// </summary>
        public static GameObject Find(string name)
        {
            foreach (GameObject go in Engine.objects)
                if (!go.destroyed && go.in_scene && go.name == name && go.activeInHierarchy) return go;
            return null;
        }
    }
}
