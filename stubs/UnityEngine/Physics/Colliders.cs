// Stand-in for UnityEngine.Collider2D, BoxCollider2D, CircleCollider2D, EdgeCollider2D and PolygonCollider2D (Unity engine), for running the game's scripts headless.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        Vector2 _offset;
        public bool isTrigger { get; set; }
        public PhysicsMaterial2D sharedMaterial { get; set; }
        public Vector2 offset { get { return _offset; } set { _offset = value; _shape = null; } }

        public Rigidbody2D attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody2D rb = t.GetComponent<Rigidbody2D>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }

        // World-space box around the shape; empty while the collider is disabled or its object inactive, as in Unity.
        public Bounds bounds
        {
            get
            {
                if (!enabled || !gameObject.activeInHierarchy) return new Bounds();
                Shape2D s = Shape();
                return new Bounds(new Vector3((s.minX + s.maxX) / 2, (s.minY + s.maxY) / 2, transform.position.z),
                                  new Vector3(s.maxX - s.minX, s.maxY - s.minY, 0));
            }
        }

        [NonSerialized] internal Shape2D _shape;
        [NonSerialized] Vector3 _at, _scale, _euler;

        // The world shape, rebuilt when the transform or the collider's parameters changed.
        internal Shape2D Shape()
        {
            Transform t = transform;
            Vector3 p = t.position, s = t.LossyScale(), e = t.eulerAngles;
            if (_shape == null || !Same(p, _at) || !Same(s, _scale) || !Same(e, _euler))
            {
                _shape = Build(t, s);
                _at = p; _scale = s; _euler = e;
            }
            return _shape;
        }
        static bool Same(Vector3 a, Vector3 b) { return a.x == b.x && a.y == b.y && a.z == b.z; }

        internal virtual Shape2D Build(Transform t, Vector3 scale) { return Shape2D.Paths(new Vector2[0][], true, t.position); }

        internal Vector2[] World(Transform t, Vector2[] local)
        {
            Vector2[] w = new Vector2[local.Length];
            for (int i = 0; i < local.Length; i++) w[i] = t.LocalToWorld(new Vector3(local[i].x + _offset.x, local[i].y + _offset.y, 0));
            return w;
        }
    }

    public sealed class BoxCollider2D : Collider2D
    {
        Vector2 _size = new Vector2(1, 1);
        public Vector2 size { get { return _size; } set { _size = value; _shape = null; } }

        internal override Shape2D Build(Transform t, Vector3 scale)
        {
            float x = _size.x / 2, y = _size.y / 2;
            Vector2[] corners = { new Vector2(-x, -y), new Vector2(x, -y), new Vector2(x, y), new Vector2(-x, y) };
            return Shape2D.Paths(new[] { World(t, corners) }, true, t.position);
        }
    }

    public sealed class CircleCollider2D : Collider2D
    {
        float _radius = 0.5f;
        public float radius { get { return _radius; } set { _radius = value; _shape = null; } }

        internal override Shape2D Build(Transform t, Vector3 scale)
        {
            return Shape2D.Circle(World(t, new[] { Vector2.zero })[0], _radius * Math.Max(Math.Abs(scale.x), Math.Abs(scale.y)));
        }
    }

    public sealed class EdgeCollider2D : Collider2D
    {
        Vector2[] _points = { new Vector2(-0.5f, 0), new Vector2(0.5f, 0) };
        public Vector2[] points
        {
            get { return (Vector2[])_points.Clone(); }
            set { _points = value == null ? new Vector2[0] : (Vector2[])value.Clone(); _shape = null; }
        }

        internal override Shape2D Build(Transform t, Vector3 scale) { return Shape2D.Paths(new[] { World(t, _points) }, false, t.position); }
    }

    public sealed class PolygonCollider2D : Collider2D
    {
        List<Vector2[]> _paths = new List<Vector2[]>();

        public void SetPath(int index, Vector2[] points)
        {
            while (_paths.Count <= index) _paths.Add(new Vector2[0]);
            _paths[index] = (Vector2[])points.Clone();
            _shape = null;
        }

        internal override Shape2D Build(Transform t, Vector3 scale)
        {
            List<Vector2[]> world = new List<Vector2[]>();
            foreach (Vector2[] p in _paths) world.Add(World(t, p));
            return Shape2D.Paths(world, true, t.position);
        }
    }
}
