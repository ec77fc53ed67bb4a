// Stand-in for UnityEngine.Object (Unity engine), for running the game's scripts headless.
using System;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal bool destroyed;
        [NonSerialized] string _name = "";
        [NonSerialized] static int next_id;
        [NonSerialized] readonly int _id = ++next_id;

        public virtual string name { get { return _name; } set { _name = value; } }
        public int GetInstanceID() { return _id; }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
        public static bool operator ==(Object x, Object y)
        {
            bool xn = IsNull(x), yn = IsNull(y);
            return xn || yn ? xn && yn : ReferenceEquals(x, y);
        }
        public static bool operator !=(Object x, Object y) { return !(x == y); }
        public static implicit operator bool(Object exists) { return !IsNull(exists); }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && IsNull(this); }
        public override int GetHashCode() { return _id; }
        /// <summary>
        /// Gives the short type name, as "Cube (GameObject)", while Unity gives the full one, as
        /// "Cube (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        public static T Instantiate<T>(T original) where T : Object { return Engine.Clone(original, null, null, null); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return Engine.Clone(original, position, rotation, null);
        }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return Engine.Clone(original, null, null, parent); }
        public static void Destroy(Object obj) { Engine.Destroy(obj, 0); }
        public static void Destroy(Object obj, float t) { Engine.Destroy(obj, t); }
    }
}
