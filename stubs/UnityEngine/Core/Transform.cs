// Stand-in for UnityEngine.Transform and RectTransform (Unity engine), for running the game's scripts headless.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform _parent;
        [NonSerialized] internal List<Transform> children = new List<Transform>();
        internal Vector3 local_position;
        internal Vector3 local_euler;
        internal Vector3 local_scale = new Vector3(1, 1, 1);

        /// <summary>
        /// Iterates a copy of the child list taken when the loop starts, so children added, removed
        /// or reparented during the loop don't change it; Unity's enumerator reads the live child
        /// list by index.
        /// </summary>
        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
        public int childCount { get { return children.Count; } }

        public Transform parent
        {
            get { return _parent; }
            set
            {
                if (_parent == value) return;
                Vector3 pos = position, euler = eulerAngles, scale = LossyScale();
                bool was = _go.activeInHierarchy;
                if (_parent != null) _parent.children.Remove(this);
                _parent = value;
                if (value != null) value.children.Add(this);
                position = pos;
                eulerAngles = euler;
                Vector3 ps = value == null ? new Vector3(1, 1, 1) : value.LossyScale();
                local_scale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
                if (value != null && !value._go.in_scene) Engine.SetInScene(_go, false);
                Engine.ActiveChanged(_go, was);
            }
        }

        public Vector3 localPosition { get { return local_position; } set { local_position = value; } }
        public Vector3 localScale { get { return local_scale; } set { local_scale = value; } }
        public Vector3 localEulerAngles
        {
            get { return new Vector3(Deg(local_euler.x), Deg(local_euler.y), Deg(local_euler.z)); }
            set { local_euler = value; }
        }
        public Vector3 position
        {
            get { return _parent == null ? local_position : _parent.LocalToWorld(local_position); }
            set { local_position = _parent == null ? value : _parent.WorldToLocal(value); }
        }
        public Vector3 eulerAngles
        {
            get
            {
                if (FlatChain()) return new Vector3(0, 0, Deg(WorldZ()));
                Vector3 e = WorldRotation().eulerAngles;
                return new Vector3(Deg(e.x), Deg(e.y), Deg(e.z));
            }
            set
            {
                if (_parent == null) local_euler = value;
                else if (_parent.FlatChain() && value.x == 0 && value.y == 0) local_euler = new Vector3(0, 0, value.z - _parent.WorldZ());
                else local_euler = (Quaternion.Inverse(_parent.WorldRotation()) * Quaternion.Euler(value)).eulerAngles;
            }
        }

        public void Translate(Vector3 translation) { position = position + Rotate(eulerAngles, translation); }
        public void Rotate(Vector3 eulers)
        {
            if (eulers.x == 0 && eulers.y == 0 && local_euler.x == 0 && local_euler.y == 0) local_euler.z += eulers.z;
            else local_euler = (Quaternion.Euler(local_euler) * Quaternion.Euler(eulers)).eulerAngles;
        }
        /// <summary>
        /// On a root transform these two do nothing here; Unity's move a root object among the
        /// scene's root objects.
        /// </summary>
        public void SetAsFirstSibling() { if (_parent != null) { _parent.children.Remove(this); _parent.children.Insert(0, this); } }
        public void SetAsLastSibling() { if (_parent != null) { _parent.children.Remove(this); _parent.children.Add(this); } }

        internal Vector3 LossyScale()
        {
            Vector3 s = local_scale;
            for (Transform p = _parent; p != null; p = p._parent) s = Vector3.Scale(s, p.local_scale);
            return s;
        }
        internal Vector3 LocalToWorld(Vector3 p)
        {
            Vector3 q = local_position + Rotate(local_euler, Vector3.Scale(local_scale, p));
            return _parent == null ? q : _parent.LocalToWorld(q);
        }
        internal Vector3 WorldToLocal(Vector3 w)
        {
            Vector3 q = (_parent == null ? w : _parent.WorldToLocal(w)) - local_position;
            q = Unrotate(local_euler, q);
            return new Vector3(Div(q.x, local_scale.x), Div(q.y, local_scale.y), Div(q.z, local_scale.z));
        }

        bool FlatChain()
        {
            for (Transform t = this; t != null; t = t._parent) if (t.local_euler.x != 0 || t.local_euler.y != 0) return false;
            return true;
        }
        float WorldZ() { return _parent == null ? local_euler.z : local_euler.z + _parent.WorldZ(); }
        Quaternion WorldRotation()
        {
            Quaternion q = Quaternion.Euler(local_euler);
            return _parent == null ? q : _parent.WorldRotation() * q;
        }

        static float Div(float a, float b) { return b == 0 ? 0 : a / b; }
        static float Deg(float a) { a %= 360f; if (a < 0) a += 360f; return a == 360f ? 0 : a; }
        // Unity's Euler order: z first, then x, then y.
        static Vector3 Rotate(Vector3 e, Vector3 v)
        {
            if (e.x == 0 && e.y == 0) return RotZ(e.z, v);
            return Quaternion.Euler(e) * v;
        }
        static Vector3 Unrotate(Vector3 e, Vector3 v)
        {
            if (e.x == 0 && e.y == 0) return RotZ(-e.z, v);
            return Quaternion.Inverse(Quaternion.Euler(e)) * v;
        }
        static Vector3 RotZ(float deg, Vector3 v)
        {
            if (deg % 360f == 0) return v;
            double r = deg * Math.PI / 180.0, c = Math.Cos(r), s = Math.Sin(r);
            return new Vector3((float)(v.x * c - v.y * s), (float)(v.x * s + v.y * c), v.z);
        }
    }

    /// <summary>
    /// Only sizeDelta is kept here, and it takes no part in any position; Unity's RectTransform
    /// also lays itself out by anchors and pivot.
    /// </summary>
    public sealed class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
    }
}
