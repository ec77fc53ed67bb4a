// Part of the stand-in for UnityEngine.Physics2D (Unity engine): a collider's world-space shape and its geometry, for running the game's scripts headless.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // A circle, or paths of world points: closed loops (boxes, polygons; made counter-clockwise) or open chains (edges).
    internal sealed class Shape2D
    {
        internal const float Tol = 0.005f;   // contacts closer than this count as touching
        internal bool circle, closed;
        internal Vector2 c;
        internal float r, minX, minY, maxX, maxY;
        internal readonly List<Vector2[]> loops = new List<Vector2[]>();

        internal static Shape2D Circle(Vector2 c, float r)
        {
            return new Shape2D { circle = true, c = c, r = r, minX = c.x - r, maxX = c.x + r, minY = c.y - r, maxY = c.y + r };
        }

        internal static Shape2D Paths(IEnumerable<Vector2[]> paths, bool closed, Vector2 at)
        {
            Shape2D s = new Shape2D { closed = closed, minX = at.x, maxX = at.x, minY = at.y, maxY = at.y };
            foreach (Vector2[] p in paths)
            {
                if (p.Length == 0) continue;
                if (s.loops.Count == 0) { s.minX = s.maxX = p[0].x; s.minY = s.maxY = p[0].y; }
                double area = 0;
                for (int i = 0; i < p.Length; i++)
                {
                    Vector2 a = p[i], b = p[(i + 1) % p.Length];
                    area += (double)a.x * b.y - (double)b.x * a.y;
                    s.minX = Math.Min(s.minX, a.x); s.maxX = Math.Max(s.maxX, a.x);
                    s.minY = Math.Min(s.minY, a.y); s.maxY = Math.Max(s.maxY, a.y);
                }
                if (closed && area < 0) Array.Reverse(p);
                s.loops.Add(p);
            }
            return s;
        }

        internal bool Near(Shape2D o, float m)
        {
            return minX <= o.maxX + m && o.minX <= maxX + m && minY <= o.maxY + m && o.minY <= maxY + m;
        }

        static float Dot(Vector2 a, Vector2 b) { return a.x * b.x + a.y * b.y; }
        static float Cross(Vector2 a, Vector2 b) { return a.x * b.y - a.y * b.x; }
        static Vector2 Unit(Vector2 v) { float m = v.magnitude; return m > 1e-9f ? v / m : Vector2.zero; }
        static Vector2 Out(Vector2 a, Vector2 b) { return Unit(new Vector2(b.y - a.y, a.x - b.x)); }   // outward normal of a CCW edge
        static int SegCount(Vector2[] p, bool closed) { return closed ? (p.Length > 1 ? p.Length : 0) : p.Length - 1; }

        static Vector2 Closest(Vector2 p, Vector2 a, Vector2 b, out float u)
        {
            Vector2 e = b - a;
            float l2 = Dot(e, e);
            u = l2 > 0 ? Math.Max(0f, Math.Min(1f, Dot(p - a, e) / l2)) : 0f;
            return a + e * u;
        }

        internal bool Contains(Vector2 p)
        {
            if (circle) return (p - c).sqrMagnitude <= r * r;
            if (!closed || p.x < minX || p.x > maxX || p.y < minY || p.y > maxY) return false;
            bool inside = false;
            foreach (Vector2[] l in loops)
                for (int i = 0, j = l.Length - 1; i < l.Length; j = i++)
                    if ((l[i].y > p.y) != (l[j].y > p.y) && p.x < (l[j].x - l[i].x) * (p.y - l[i].y) / (l[j].y - l[i].y) + l[i].x)
                        inside = !inside;
            return inside;
        }

        // Segment p0→p1 against the shape: the first point (fraction t) and the surface normal there. A start inside hits at t = 0.
        internal bool Raycast(Vector2 p0, Vector2 p1, out float t, out Vector2 n)
        {
            Vector2 d = p1 - p0;
            t = float.MaxValue; n = Vector2.zero;
            if (Contains(p0)) { t = 0; n = -Unit(d); return true; }
            if (circle)
            {
                Vector2 f = p0 - c;
                float A = Dot(d, d), B = 2 * Dot(f, d), C = Dot(f, f) - r * r, disc = B * B - 4 * A * C;
                if (A == 0 || disc < 0) return false;
                float t0 = (-B - (float)Math.Sqrt(disc)) / (2 * A);
                if (t0 < 0 || t0 > 1) return false;
                t = t0; n = Unit(p0 + d * t0 - c);
                return true;
            }
            foreach (Vector2[] l in loops)
                for (int i = 0, k = SegCount(l, closed); i < k; i++)
                {
                    Vector2 a = l[i], e = l[(i + 1) % l.Length] - a, w = a - p0;
                    float den = Cross(d, e);
                    if (Math.Abs(den) < 1e-12f) continue;
                    float s = Cross(w, e) / den, u = Cross(w, d) / den;
                    if (s < 0 || s > 1 || u < 0 || u > 1 || s >= t) continue;
                    t = s; n = Unit(new Vector2(-e.y, e.x));
                    if (Dot(n, d) > 0) n = -n;
                }
            return t <= 1;
        }

        static bool SegsCross(Vector2 a, Vector2 b, Vector2 p, Vector2 q)
        {
            if (Math.Max(a.x, b.x) < Math.Min(p.x, q.x) || Math.Max(p.x, q.x) < Math.Min(a.x, b.x)
                || Math.Max(a.y, b.y) < Math.Min(p.y, q.y) || Math.Max(p.y, q.y) < Math.Min(a.y, b.y)) return false;
            return Cross(b - a, p - a) * Cross(b - a, q - a) <= 0 && Cross(q - p, a - p) * Cross(q - p, b - p) <= 0;
        }

        bool TouchesCircle(Vector2 cc, float rr)
        {
            if (circle) return (cc - c).sqrMagnitude <= (r + rr) * (r + rr);
            if (Contains(cc)) return true;
            foreach (Vector2[] l in loops)
                for (int i = 0, k = SegCount(l, closed); i < k; i++)
                    if ((cc - Closest(cc, l[i], l[(i + 1) % l.Length], out float u)).sqrMagnitude <= rr * rr) return true;
            return false;
        }

        // Do the two shapes overlap or touch?
        internal static bool Overlap(Shape2D A, Shape2D B)
        {
            if (!A.Near(B, 0)) return false;
            if (A.circle) return B.TouchesCircle(A.c, A.r);
            if (B.circle) return A.TouchesCircle(B.c, B.r);
            foreach (Vector2[] l in A.loops)
                for (int i = 0, k = SegCount(l, A.closed); i < k; i++)
                    foreach (Vector2[] m in B.loops)
                        for (int j = 0, h = SegCount(m, B.closed); j < h; j++)
                            if (SegsCross(l[i], l[(i + 1) % l.Length], m[j], m[(j + 1) % m.Length])) return true;
            return (A.loops.Count > 0 && B.Contains(A.loops[0][0])) || (B.loops.Count > 0 && A.Contains(B.loops[0][0]));
        }

        // The deepest contact of a body's shape (circle or convex loop) with another shape: n pushes the body out by depth.
        internal static bool Contact(Shape2D body, Shape2D other, out Vector2 n, out float depth, out Vector2 point)
        {
            n = point = Vector2.zero; depth = float.MinValue;
            if (!body.circle && (!body.closed || body.loops.Count == 0)) return false;
            if (body.circle && other.circle)
            {
                Vector2 d = body.c - other.c;
                float m = d.magnitude;
                if (m > body.r + other.r + Tol) return false;
                n = m > 1e-6f ? d / m : Vector2.up; depth = body.r + other.r - m; point = other.c + n * other.r;
                return true;
            }
            if (other.circle)
            {
                Vector2[] p = body.loops[0];
                for (int i = 0; i < p.Length; i++)
                    if (CircleSeg(other.c, other.r, p[i], p[(i + 1) % p.Length], true, out Vector2 cn, out float cd, out Vector2 cp) && cd > depth)
                    { n = -cn; depth = cd; point = cp; }
                return depth > float.MinValue;
            }
            foreach (Vector2[] l in other.loops)
                for (int i = 0, k = SegCount(l, other.closed); i < k; i++)
                {
                    Vector2 a = l[i], b = l[(i + 1) % l.Length], sn, sp; float sd;
                    bool hit = body.circle ? CircleSeg(body.c, body.r, a, b, other.closed, out sn, out sd, out sp)
                                           : LoopSeg(body.loops[0], a, b, other.closed, out sn, out sd, out sp);
                    if (hit && sd > depth) { n = sn; depth = sd; point = sp; }
                }
            return depth > float.MinValue;
        }

        // Circle against segment a→b (one-sided: the segment is the CCW edge of a closed shape and pushes outwards).
        static bool CircleSeg(Vector2 cc, float rr, Vector2 a, Vector2 b, bool oneSided, out Vector2 n, out float depth, out Vector2 point)
        {
            point = Closest(cc, a, b, out float u);
            Vector2 nOut = Out(a, b), diff = cc - point;
            n = Vector2.zero; depth = 0;
            if (oneSided)
            {
                float side = Dot(cc - a, nOut);
                if (side < 0)
                {
                    if (side < -rr || u <= 0 || u >= 1) return false;
                    n = nOut; depth = rr - side;
                    return true;
                }
            }
            float dist = diff.magnitude;
            if (dist > rr + Tol) return false;
            n = dist > 1e-6f ? diff / dist : (oneSided ? nOut : Vector2.up);
            depth = rr - dist;
            return true;
        }

        // Convex CCW loop against segment a→b, by separating axes.
        static bool LoopSeg(Vector2[] p, Vector2 a, Vector2 b, bool oneSided, out Vector2 n, out float depth, out Vector2 point)
        {
            n = Vector2.zero; depth = float.MaxValue;
            Vector2 pc = Vector2.zero;
            foreach (Vector2 v in p) pc += v;
            pc = pc / p.Length;
            point = Closest(pc, a, b, out float u);
            for (int i = 0; i <= p.Length; i++)
            {
                bool segAxis = i == p.Length;
                Vector2 ax = segAxis ? Out(a, b) : Out(p[i], p[(i + 1) % p.Length]);
                if (ax == Vector2.zero) continue;
                float pmin = float.MaxValue, pmax = float.MinValue;
                foreach (Vector2 v in p) { float d = Dot(v, ax); pmin = Math.Min(pmin, d); pmax = Math.Max(pmax, d); }
                float s0 = Dot(a, ax), s1 = Dot(b, ax), smin = Math.Min(s0, s1), smax = Math.Max(s0, s1);
                float ov = Math.Min(pmax - smin, smax - pmin);
                if (ov < -Tol) return false;
                Vector2 dir; float dep;
                if (segAxis && oneSided) { dir = ax; dep = s0 - pmin; }
                else { dir = Dot(pc, ax) < (smin + smax) / 2 ? -ax : ax; dep = ov; }
                if (dep < depth) { depth = dep; n = dir; }
            }
            return true;
        }
    }
}
