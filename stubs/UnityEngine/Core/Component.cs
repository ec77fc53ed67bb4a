// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour (Unity engine), for running the game's scripts headless.
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        [NonSerialized] internal GameObject _go;
        [NonSerialized] internal bool awoken, started;

        public GameObject gameObject { get { return _go; } }
        public Transform transform { get { return _go._transform; } }
        public override string name { get { return _go.name; } set { _go.name = value; } }
        public string tag { get { return _go.tag; } set { _go.tag = value; } }

        public T GetComponent<T>() { return _go.GetComponent<T>(); }
        public Component GetComponent(Type type) { return _go.GetComponent(type); }
        public T[] GetComponents<T>() { return _go.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return _go.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>() { return _go.GetComponentsInChildren<T>(); }
        /// <summary>
        /// An undefined tag here simply gives false, while Unity reports an error for a tag that is
        /// not defined.
        /// </summary>
        public bool CompareTag(string tag) { return _go.tag == tag; }

        // Called by the frame loop once a frame for stand-in components that advance with time.
        internal virtual void EngineUpdate() { }
    }

    public class Behaviour : Component
    {
        bool _enabled = true;
        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (!value && this is Collider2D c) Physics2D.ColliderOff(c);
                if (!awoken || !_go.in_scene || !_go.activeInHierarchy) return;
                Engine.Message(this, value ? "OnEnable" : "OnDisable");
            }
        }
        public bool isActiveAndEnabled { get { return _enabled && _go.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        public static void print(object message) { Debug.Log(message); }
    }
}
