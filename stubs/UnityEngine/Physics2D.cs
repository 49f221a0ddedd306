// Stand-in for UnityEngine's 2D physics (Collider2D and its shapes, Rigidbody2D, Physics2D): only the members the game's scripts call; nothing is simulated beyond velocity moves, ray casts and trigger-enter messages.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>A 2D collider: a shape in its object's space that ray casts and triggers see while enabled.</summary>
    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }

        /// <summary>The Rigidbody2D on this object or the nearest parent that has one (as the engine attaches it).</summary>
        internal Rigidbody2D AttachedRigidbody()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                Rigidbody2D body = t.GetComponent<Rigidbody2D>();
                if (body != null)
                {
                    return body;
                }
            }
            return null;
        }

        /// <summary>The shape in world space, or null if it has none (degenerate scale, too few points).</summary>
        internal virtual Shape2D WorldShape()
        {
            return null;
        }

        /// <summary>Product of the local scales up the parents (rotation ignored).</summary>
        internal static void LossyScale(Transform t, out float sx, out float sy)
        {
            sx = 1f;
            sy = 1f;
            for (Transform c = t; c != null; c = c.parent)
            {
                Vector3 s = c.localScale;
                sx *= s.x;
                sy *= s.y;
            }
        }

        internal static Vector2 ToWorld(Transform t, float x, float y)
        {
            Vector3 p = t.TransformPoint(new Vector3(x, y, 0f));
            return new Vector2(p.x, p.y);
        }
    }

    /// <summary>A circle of <see cref="radius"/> around its object's position, scaled by the larger of the object's x/y scales.</summary>
    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        internal override Shape2D WorldShape()
        {
            LossyScale(transform, out float sx, out float sy);
            float r = radius * Math.Max(Math.Abs(sx), Math.Abs(sy));
            // The circle always sits on the object's position, and the box below is always centred
            // on it: this stub has no offset, while Unity's Collider2D shifts the shape by its
            // offset property.
            Vector3 p = transform.position;
            if (float.IsNaN(r) || float.IsInfinity(r))
            {
                return null;
            }
            return Shape2D.Circle(new Vector2(p.x, p.y), Math.Abs(r));
        }
    }

    /// <summary>A box of <see cref="size"/> centred on its object, turned and scaled with it.</summary>
    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = new Vector2(1f, 1f);

        internal override Shape2D WorldShape()
        {
            float hx = size.x * 0.5f;
            float hy = size.y * 0.5f;
            Vector2[] corners =
            {
                ToWorld(transform, -hx, -hy),
                ToWorld(transform, hx, -hy),
                ToWorld(transform, hx, hy),
                ToWorld(transform, -hx, hy),
            };
            return Shape2D.Box(corners, this);
        }
    }

    /// <summary>Segments between consecutive points in its object's local space; closed only if the last point repeats the first.</summary>
    public class EdgeCollider2D : Collider2D
    {
        private Vector2[] pointArray = { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };

        /// <summary>The points in local space; the getter returns a copy, as the engine does.</summary>
        public Vector2[] points
        {
            get { return (Vector2[])pointArray.Clone(); }
            // The setter is internal here, so game scripts cannot assign points as they can in
            // Unity, where the setter is public; a null array becomes an empty one, and the array
            // is copied in.
            internal set { pointArray = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
        }

        /// <summary>Takes the array as the new points without copying (the caller hands it over).</summary>
        internal void SetPointsNoCopy(Vector2[] newPoints)
        {
            pointArray = newPoints ?? new Vector2[0];
        }

        internal int PointCount => pointArray.Length;

        internal override void OnCloned()
        {
            base.OnCloned();
            pointArray = (Vector2[])pointArray.Clone();
        }

        internal override Shape2D WorldShape()
        {
            if (pointArray.Length == 0)
            {
                return null;
            }
            Vector2[] world = new Vector2[pointArray.Length];
            for (int i = 0; i < pointArray.Length; i++)
            {
                world[i] = ToWorld(transform, pointArray[i].x, pointArray[i].y);
            }
            return Shape2D.Chain(world);
        }
    }

    /// <summary>3D collider: only a type here (primitives carry one; the game destroys it).</summary>
    public class Collider : Component
    {
    }

    /// <summary>Moves its object by <see cref="linearVelocity"/> every frame; no forces, no gravity, no collisions.</summary>
    public class Rigidbody2D : Component
    {
        public Vector2 linearVelocity { get; set; }

        internal override void EngineUpdate(float deltaTime)
        {
            Vector2 v = linearVelocity;
            if (v.x == 0f && v.y == 0f)
            {
                return;
            }
            Vector3 p = transform.position;
            transform.position = new Vector3(p.x + v.x * deltaTime, p.y + v.y * deltaTime, p.z);
        }
    }

    /// <summary>The result of a 2D ray cast; <see cref="collider"/> is null when nothing was hit.</summary>
    public struct RaycastHit2D
    {
        /// <summary>
        /// Unity's RaycastHit2D converts implicitly to bool, true when a collider was hit; this
        /// stub has no such conversion, so a caller must compare collider with null.
        /// </summary>
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
        public float distance { get; internal set; }
    }

    public static class Physics2D
    {
        /// <summary>All layers but "Ignore Raycast" (layer 2).</summary>
        internal const int DefaultRaycastLayers = ~(1 << 2);

        private const float Epsilon = 1e-9f;

        /// <summary>Pairs that overlapped at the last Simulate.</summary>
        private static HashSet<ColliderPair> overlapping = new HashSet<ColliderPair>();

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction)
        {
            return Raycast(origin, direction, float.PositiveInfinity, DefaultRaycastLayers);
        }

        /// <summary>
        /// Nearest hit along the ray among enabled colliders on active in-scene objects whose layer is in the mask.
        /// A collider containing the origin is hit at the origin (distance 0). A zero direction returns the collider
        /// under the origin point.
        /// </summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            RaycastHit2D best = default(RaycastHit2D);
            float bestDistance = float.PositiveInfinity;
            double len = Math.Sqrt((double)direction.x * direction.x + (double)direction.y * direction.y);
            bool pointQuery = len < Epsilon;
            Vector2 dir = pointQuery ? new Vector2(0f, 0f) : new Vector2((float)(direction.x / len), (float)(direction.y / len));

            foreach (Collider2D collider in Engine.SceneComponents<Collider2D>())
            {
                if (collider == null || !collider.enabled)
                {
                    continue;
                }
                int layer = collider.gameObject.layer;
                if (layer < 0 || layer > 31 || (layerMask & (1 << layer)) == 0)
                {
                    continue;
                }
                Shape2D shape = collider.WorldShape();
                if (shape == null)
                {
                    continue;
                }
                if (pointQuery)
                {
                    if (shape.ContainsPoint(origin))
                    {
                        RaycastHit2D hit = default(RaycastHit2D);
                        hit.collider = collider;
                        hit.point = origin;
                        hit.normal = new Vector2(0f, 0f);
                        hit.distance = 0f;
                        return hit;
                    }
                    continue;
                }
                if (shape.Raycast(origin, dir, out float t, out Vector2 normal) && t <= distance && t < bestDistance)
                {
                    bestDistance = t;
                    best.collider = collider;
                    best.point = new Vector2(origin.x + dir.x * t, origin.y + dir.y * t);
                    best.normal = normal;
                    best.distance = t;
                }
            }
            return best;
        }

        /// <summary>
        /// Called by the frame loop once per frame after rigidbodies moved: sends OnTriggerEnter2D to both objects of
        /// every pair (a collider with a Rigidbody2D and a trigger collider, on different objects) that overlaps now
        /// and did not overlap at the last call.
        /// </summary>
        internal static void Simulate(float deltaTime)
        {
            // deltaTime is not used: this only compares overlaps and sends trigger-enter messages,
            // while Unity's Physics2D.Simulate advances the whole simulation by that step; no exit
            // or stay messages are sent.
            List<Collider2D> colliders = new List<Collider2D>();
            foreach (Collider2D collider in Engine.SceneComponents<Collider2D>())
            {
                if (collider != null && collider.enabled)
                {
                    colliders.Add(collider);
                }
            }

            int n = colliders.Count;
            Shape2D[] shapes = new Shape2D[n];
            bool[] hasBody = new bool[n];
            for (int i = 0; i < n; i++)
            {
                shapes[i] = colliders[i].WorldShape();
                hasBody[i] = colliders[i].AttachedRigidbody() != null;
            }

            HashSet<ColliderPair> now = new HashSet<ColliderPair>();
            List<ColliderPair> entered = new List<ColliderPair>();
            for (int i = 0; i < n; i++)
            {
                if (shapes[i] == null)
                {
                    continue;
                }
                for (int j = i + 1; j < n; j++)
                {
                    if (shapes[j] == null)
                    {
                        continue;
                    }
                    Collider2D a = colliders[i];
                    Collider2D b = colliders[j];
                    if (ReferenceEquals(a.gameObject, b.gameObject))
                    {
                        continue;
                    }
                    // A pair passes only when one collider has a Rigidbody2D and the other is a
                    // trigger. So a trigger that carries its own body and touches a non-trigger
                    // collider with no body sends nothing here, while Unity sends OnTriggerEnter2D
                    // for such a pair. For example, a trigger with a Rigidbody2D touching a plain
                    // static box gives no message.
                    if (!((hasBody[i] && b.isTrigger) || (hasBody[j] && a.isTrigger)))
                    {
                        continue;
                    }
                    if (!Shape2D.Overlap(shapes[i], shapes[j]))
                    {
                        continue;
                    }
                    ColliderPair pair = new ColliderPair(a, b);
                    now.Add(pair);
                    if (!overlapping.Contains(pair))
                    {
                        entered.Add(pair);
                    }
                }
            }
            overlapping = now;

            foreach (ColliderPair pair in entered)
            {
                if (pair.A != null && pair.B != null)
                {
                    Engine.SendMessage(pair.A.gameObject, "OnTriggerEnter2D", pair.B);
                }
                if (pair.A != null && pair.B != null)
                {
                    Engine.SendMessage(pair.B.gameObject, "OnTriggerEnter2D", pair.A);
                }
            }
        }

        /// <summary>An unordered pair of colliders compared by identity.</summary>
        private readonly struct ColliderPair : IEquatable<ColliderPair>
        {
            public readonly Collider2D A;
            public readonly Collider2D B;

            public ColliderPair(Collider2D a, Collider2D b)
            {
                A = a;
                B = b;
            }

            public bool Equals(ColliderPair other)
            {
                return (ReferenceEquals(A, other.A) && ReferenceEquals(B, other.B))
                    || (ReferenceEquals(A, other.B) && ReferenceEquals(B, other.A));
            }

            public override bool Equals(object obj)
            {
                return obj is ColliderPair other && Equals(other);
            }

            public override int GetHashCode()
            {
                return RuntimeHelpers.GetHashCode(A) ^ RuntimeHelpers.GetHashCode(B);
            }
        }
    }

    /// <summary>A collider's shape in world space: circle, convex quad (box) or open chain of segments (edge).</summary>
    internal sealed class Shape2D
    {
        internal enum Kind
        {
            Circle,
            Box,
            Chain,
        }

        internal Kind kind;
        internal Vector2 center;
        internal float radius;
        /// <summary>Box: 4 corners in order around the box. Chain: the points.</summary>
        internal Vector2[] points;
        /// <summary>Box: the collider, for its local-space ray test.</summary>
        internal BoxCollider2D box;

        internal static Shape2D Circle(Vector2 center, float radius)
        {
            return new Shape2D { kind = Kind.Circle, center = center, radius = radius };
        }

        internal static Shape2D Box(Vector2[] corners, BoxCollider2D box)
        {
            foreach (Vector2 c in corners)
            {
                if (float.IsNaN(c.x) || float.IsNaN(c.y) || float.IsInfinity(c.x) || float.IsInfinity(c.y))
                {
                    return null;
                }
            }
            return new Shape2D { kind = Kind.Box, points = corners, box = box };
        }

        internal static Shape2D Chain(Vector2[] points)
        {
            return new Shape2D { kind = Kind.Chain, points = points };
        }

        // ---- small vector helpers (doubles for the intermediate sums) ----

        private static double Cross(double ax, double ay, double bx, double by)
        {
            return ax * by - ay * bx;
        }

        private static double SegmentDistanceSq(Vector2 p, Vector2 a, Vector2 b)
        {
            double ex = (double)b.x - a.x;
            double ey = (double)b.y - a.y;
            double px = (double)p.x - a.x;
            double py = (double)p.y - a.y;
            double len2 = ex * ex + ey * ey;
            double t = len2 > 0 ? (px * ex + py * ey) / len2 : 0;
            if (t < 0)
            {
                t = 0;
            }
            else if (t > 1)
            {
                t = 1;
            }
            double dx = px - ex * t;
            double dy = py - ey * t;
            return dx * dx + dy * dy;
        }

        private static int Orientation(Vector2 a, Vector2 b, Vector2 c)
        {
            double v = Cross((double)b.x - a.x, (double)b.y - a.y, (double)c.x - a.x, (double)c.y - a.y);
            return v > 0 ? 1 : (v < 0 ? -1 : 0);
        }

        private static bool OnSegment(Vector2 a, Vector2 b, Vector2 p)
        {
            return Math.Min(a.x, b.x) <= p.x && p.x <= Math.Max(a.x, b.x)
                && Math.Min(a.y, b.y) <= p.y && p.y <= Math.Max(a.y, b.y);
        }

        private static bool SegmentsIntersect(Vector2 a, Vector2 b, Vector2 c, Vector2 d)
        {
            int o1 = Orientation(a, b, c);
            int o2 = Orientation(a, b, d);
            int o3 = Orientation(c, d, a);
            int o4 = Orientation(c, d, b);
            if (o1 != o2 && o3 != o4)
            {
                return true;
            }
            return (o1 == 0 && OnSegment(a, b, c)) || (o2 == 0 && OnSegment(a, b, d))
                || (o3 == 0 && OnSegment(c, d, a)) || (o4 == 0 && OnSegment(c, d, b));
        }

        /// <summary>Inside or on a convex polygon given in either winding.</summary>
        private static bool InConvex(Vector2[] poly, Vector2 p)
        {
            int sign = 0;
            for (int i = 0; i < poly.Length; i++)
            {
                int o = Orientation(poly[i], poly[(i + 1) % poly.Length], p);
                if (o == 0)
                {
                    continue;
                }
                if (sign == 0)
                {
                    sign = o;
                }
                else if (o != sign)
                {
                    return false;
                }
            }
            // A flat (zero-area) polygon contains nothing.
            return sign != 0;
        }

        /// <summary>Even-odd test against the polygon closed from the last point back to the first.</summary>
        private static bool InPolygon(Vector2[] poly, Vector2 p)
        {
            bool inside = false;
            for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
            {
                Vector2 a = poly[i];
                Vector2 b = poly[j];
                if ((a.y > p.y) != (b.y > p.y))
                {
                    double x = a.x + ((double)p.y - a.y) * ((double)b.x - a.x) / ((double)b.y - a.y);
                    if (p.x < x)
                    {
                        inside = !inside;
                    }
                }
            }
            return inside;
        }

        // ---- point and ray queries ----

        internal bool ContainsPoint(Vector2 p)
        {
            switch (kind)
            {
                case Kind.Circle:
                {
                    double dx = (double)p.x - center.x;
                    double dy = (double)p.y - center.y;
                    return dx * dx + dy * dy <= (double)radius * radius;
                }
                case Kind.Box:
                    return InConvex(points, p);
                default:
                    // A chain of three or more points counts as a closed polygon by the even-odd
                    // rule, so a zero-direction ray inside an edge loop finds that collider here,
                    // while Unity's edge colliders enclose no area.
                    return points.Length >= 3 && InPolygon(points, p);
            }
        }

        /// <summary>Ray from origin along the unit direction; t is the world distance to the hit.</summary>
        internal bool Raycast(Vector2 origin, Vector2 dir, out float t, out Vector2 normal)
        {
            switch (kind)
            {
                case Kind.Circle:
                    return RaycastCircle(origin, dir, out t, out normal);
                case Kind.Box:
                    return RaycastBox(origin, dir, out t, out normal);
                default:
                    return RaycastChain(origin, dir, out t, out normal);
            }
        }

        private bool RaycastCircle(Vector2 origin, Vector2 dir, out float t, out Vector2 normal)
        {
            t = 0f;
            normal = new Vector2(0f, 0f);
            double ox = (double)origin.x - center.x;
            double oy = (double)origin.y - center.y;
            double r2 = (double)radius * radius;
            double c = ox * ox + oy * oy - r2;
            if (c <= 0)
            {
                // The origin is inside: hit at the origin, facing back along the ray.
                normal = new Vector2(-dir.x, -dir.y);
                return true;
            }
            double b = ox * dir.x + oy * dir.y;
            if (b >= 0)
            {
                return false;
            }
            double disc = b * b - c;
            if (disc < 0)
            {
                return false;
            }
            double tt = -b - Math.Sqrt(disc);
            if (tt < 0)
            {
                tt = 0;
            }
            t = (float)tt;
            double hx = ox + dir.x * tt;
            double hy = oy + dir.y * tt;
            double len = Math.Sqrt(hx * hx + hy * hy);
            normal = len > 0 ? new Vector2((float)(hx / len), (float)(hy / len)) : new Vector2(-dir.x, -dir.y);
            return true;
        }

        private bool RaycastBox(Vector2 origin, Vector2 dir, out float t, out Vector2 normal)
        {
            t = 0f;
            normal = new Vector2(0f, 0f);
            // Local space: the ray maps affinely, so the ray parameter is the same as in world space.
            Transform tr = box.transform;
            Vector3 lo = tr.InverseTransformPoint(new Vector3(origin.x, origin.y, 0f));
            Vector3 lend = tr.InverseTransformPoint(new Vector3(origin.x + dir.x, origin.y + dir.y, 0f));
            double ox = lo.x;
            double oy = lo.y;
            double dx = (double)lend.x - lo.x;
            double dy = (double)lend.y - lo.y;
            if (double.IsNaN(ox) || double.IsNaN(oy) || double.IsNaN(dx) || double.IsNaN(dy)
                || double.IsInfinity(ox) || double.IsInfinity(oy) || double.IsInfinity(dx) || double.IsInfinity(dy))
            {
                return false;
            }
            double hx = Math.Abs(box.size.x) * 0.5;
            double hy = Math.Abs(box.size.y) * 0.5;
            if (Math.Abs(ox) <= hx && Math.Abs(oy) <= hy)
            {
                normal = new Vector2(-dir.x, -dir.y);
                return true;
            }

            double tmin = double.NegativeInfinity;
            double tmax = double.PositiveInfinity;
            int axis = -1;
            if (!Slab(ox, dx, hx, 0, ref tmin, ref tmax, ref axis) || !Slab(oy, dy, hy, 1, ref tmin, ref tmax, ref axis))
            {
                return false;
            }
            if (tmin > tmax || tmin < 0 || axis < 0)
            {
                return false;
            }
            t = (float)tmin;

            // The face entered: its two corners in world space give the normal.
            Vector2[] c = points; // (-,-), (+,-), (+,+), (-,+)
            Vector2 a;
            Vector2 b;
            if (axis == 0)
            {
                bool plus = dx < 0; // entering the +x face when moving towards -x
                a = plus ? c[1] : c[0];
                b = plus ? c[2] : c[3];
            }
            else
            {
                bool plus = dy < 0;
                a = plus ? c[2] : c[0];
                b = plus ? c[3] : c[1];
            }
            double ex = (double)b.x - a.x;
            double ey = (double)b.y - a.y;
            double nx = -ey;
            double ny = ex;
            double nl = Math.Sqrt(nx * nx + ny * ny);
            if (nl <= 0)
            {
                normal = new Vector2(-dir.x, -dir.y);
                return true;
            }
            nx /= nl;
            ny /= nl;
            if (nx * dir.x + ny * dir.y > 0)
            {
                nx = -nx;
                ny = -ny;
            }
            normal = new Vector2((float)nx, (float)ny);
            return true;
        }

        private static bool Slab(double o, double d, double h, int index, ref double tmin, ref double tmax, ref int axis)
        {
            if (Math.Abs(d) < 1e-15)
            {
                return Math.Abs(o) <= h;
            }
            double t1 = (-h - o) / d;
            double t2 = (h - o) / d;
            if (t1 > t2)
            {
                double tmp = t1;
                t1 = t2;
                t2 = tmp;
            }
            if (t1 > tmin)
            {
                tmin = t1;
                axis = index;
            }
            if (t2 < tmax)
            {
                tmax = t2;
            }
            return true;
        }

        private bool RaycastChain(Vector2 origin, Vector2 dir, out float t, out Vector2 normal)
        {
            t = 0f;
            normal = new Vector2(0f, 0f);
            double best = double.PositiveInfinity;
            for (int i = 0; i + 1 < points.Length; i++)
            {
                Vector2 a = points[i];
                Vector2 b = points[i + 1];
                double ex = (double)b.x - a.x;
                double ey = (double)b.y - a.y;
                double denom = Cross(dir.x, dir.y, ex, ey);
                if (Math.Abs(denom) < 1e-15)
                {
                    continue;
                }
                double ax = (double)a.x - origin.x;
                double ay = (double)a.y - origin.y;
                double tt = Cross(ax, ay, ex, ey) / denom;
                double u = Cross(ax, ay, dir.x, dir.y) / denom;
                if (tt < 0 || u < 0 || u > 1 || tt >= best)
                {
                    continue;
                }
                best = tt;
                double nl = Math.Sqrt(ex * ex + ey * ey);
                double nx = -ey / nl;
                double ny = ex / nl;
                if (nx * dir.x + ny * dir.y > 0)
                {
                    nx = -nx;
                    ny = -ny;
                }
                normal = new Vector2((float)nx, (float)ny);
            }
            if (double.IsPositiveInfinity(best))
            {
                return false;
            }
            t = (float)best;
            return true;
        }

        // ---- overlap tests ----

        internal static bool Overlap(Shape2D a, Shape2D b)
        {
            if (a.kind > b.kind)
            {
                Shape2D tmp = a;
                a = b;
                b = tmp;
            }
            switch (a.kind)
            {
                case Kind.Circle:
                    switch (b.kind)
                    {
                        case Kind.Circle:
                        {
                            double dx = (double)a.center.x - b.center.x;
                            double dy = (double)a.center.y - b.center.y;
                            double rr = (double)a.radius + b.radius;
                            return dx * dx + dy * dy < rr * rr;
                        }
                        case Kind.Box:
                            return CircleQuad(a, b.points);
                        default:
                            return CircleChain(a, b.points);
                    }
                case Kind.Box:
                    if (b.kind == Kind.Box)
                    {
                        return QuadQuad(a.points, b.points);
                    }
                    return QuadChain(a.points, b.points);
                default:
                    // Edge colliders do not touch each other.
                    return false;
            }
        }

        private static bool CircleQuad(Shape2D circle, Vector2[] quad)
        {
            if (InConvex(quad, circle.center))
            {
                return true;
            }
            double r2 = (double)circle.radius * circle.radius;
            for (int i = 0; i < quad.Length; i++)
            {
                if (SegmentDistanceSq(circle.center, quad[i], quad[(i + 1) % quad.Length]) < r2)
                {
                    return true;
                }
            }
            return false;
        }

        private static bool CircleChain(Shape2D circle, Vector2[] chain)
        {
            double r2 = (double)circle.radius * circle.radius;
            if (chain.Length == 1)
            {
                return SegmentDistanceSq(circle.center, chain[0], chain[0]) < r2;
            }
            for (int i = 0; i + 1 < chain.Length; i++)
            {
                if (SegmentDistanceSq(circle.center, chain[i], chain[i + 1]) < r2)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Separating-axis test on the edge normals of both convex quads; touching is not overlapping.</summary>
        private static bool QuadQuad(Vector2[] p, Vector2[] q)
        {
            return !HasSeparatingAxis(p, q) && !HasSeparatingAxis(q, p);
        }

        private static bool HasSeparatingAxis(Vector2[] p, Vector2[] q)
        {
            for (int i = 0; i < p.Length; i++)
            {
                Vector2 a = p[i];
                Vector2 b = p[(i + 1) % p.Length];
                double nx = -((double)b.y - a.y);
                double ny = (double)b.x - a.x;
                if (nx == 0 && ny == 0)
                {
                    continue;
                }
                Project(p, nx, ny, out double minP, out double maxP);
                Project(q, nx, ny, out double minQ, out double maxQ);
                if (maxP <= minQ || maxQ <= minP)
                {
                    return true;
                }
            }
            return false;
        }

        private static void Project(Vector2[] poly, double nx, double ny, out double min, out double max)
        {
            min = double.PositiveInfinity;
            max = double.NegativeInfinity;
            foreach (Vector2 v in poly)
            {
                double d = v.x * nx + v.y * ny;
                min = Math.Min(min, d);
                max = Math.Max(max, d);
            }
        }

        private static bool QuadChain(Vector2[] quad, Vector2[] chain)
        {
            foreach (Vector2 p in chain)
            {
                if (InConvex(quad, p))
                {
                    return true;
                }
            }
            for (int i = 0; i + 1 < chain.Length; i++)
            {
                for (int k = 0; k < quad.Length; k++)
                {
                    if (SegmentsIntersect(chain[i], chain[i + 1], quad[k], quad[(k + 1) % quad.Length]))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
