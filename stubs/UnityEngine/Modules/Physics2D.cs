// Stand-in for Unity's 2D physics: Rigidbody2D integration each fixed step, colliders in world space,
// Physics2D ray/circle casts and overlaps filtered by layer mask, LayerMask. No contacts are resolved.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode2D
    {
        Force = 0,
        Impulse = 1
    }

    public struct LayerMask
    {
        // Unity's built-in layers and the further names the game's files use (8..11 are the ships'
        // side and shield layers, so further names start at 12).
        private static readonly string[] s_names =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "", "", "", "", "Projectile"
        };

        private int m_mask;

        public int value { get { return m_mask; } set { m_mask = value; } }

        public static implicit operator int(LayerMask mask)
        {
            return mask.m_mask;
        }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask m;
            m.m_mask = intVal;
            return m;
        }

        public static int NameToLayer(string layerName)
        {
            int i = Array.IndexOf(s_names, layerName);
            return string.IsNullOrEmpty(layerName) ? -1 : i;
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames)
            {
                int l = NameToLayer(n);
                if (l >= 0)
                {
                    mask |= 1 << l;
                }
            }
            return mask;
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; set; }
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public Vector2 centroid { get; set; }
        public float distance { get; set; }
        public float fraction { get; set; }
        public Rigidbody2D rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
        public Transform transform { get { return collider != null ? collider.transform : null; } }

        public static implicit operator bool(RaycastHit2D hit)
        {
            return hit.collider != null;
        }
    }

    public class Rigidbody2D : Component
    {
        private Vector2 m_force;
        private float m_torque;
        private float m_inertia = -1f;

        public Rigidbody2D()
        {
            Physics2D.EnsureHooked();
        }

        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public Vector2 velocity { get; set; }
        public float angularVelocity { get; set; }
        public float gravityScale { get; set; } = 1f;
        public bool isKinematic { get; set; }
        public Vector2 centerOfMass { get; set; }

        public Vector2 worldCenterOfMass { get { return transform.TransformPoint(centerOfMass); } }

        // Set explicitly, or mass times the mean squared radius of the attached colliders' area.
        public float inertia
        {
            get { return m_inertia > 0f ? m_inertia : mass * Physics2D.UnitInertia(this); }
            set { m_inertia = value; }
        }

        public Vector2 position
        {
            get { return transform.position; }
            // Sets the position at once, unlike Unity, where MovePosition moves the body there
            // during the next physics update.
            set { Vector3 p = transform.position; transform.position = new Vector3(value.x, value.y, p.z); }
        }

        public float rotation
        {
            // Sets the rotation at once, unlike Unity, where MoveRotation turns the body during
            // the next physics update.
            get { return transform.eulerAngles.z; }
            set { Vector3 e = transform.eulerAngles; transform.rotation = Quaternion.Euler(e.x, e.y, value); }
        }

        public void AddForce(Vector2 force)
        {
            AddForce(force, ForceMode2D.Force);
        }

        public void AddForce(Vector2 force, ForceMode2D mode)
        {
            if (mode == ForceMode2D.Impulse)
            {
                velocity += force / mass;
            }
            else
            {
                m_force += force;
            }
        }

        public void AddRelativeForce(Vector2 relativeForce)
        {
            AddRelativeForce(relativeForce, ForceMode2D.Force);
        }

        public void AddRelativeForce(Vector2 relativeForce, ForceMode2D mode)
        {
            AddForce(transform.rotation * (Vector3)relativeForce, mode);
        }

        public void AddTorque(float torque)
        {
            AddTorque(torque, ForceMode2D.Force);
        }

        public void AddTorque(float torque, ForceMode2D mode)
        {
            if (mode == ForceMode2D.Impulse)
            {
                angularVelocity += torque / inertia * Mathf.Rad2Deg;
            }
            else
            {
                m_torque += torque;
            }
        }

        public void AddForceAtPosition(Vector2 force, Vector2 position)
        {
            AddForceAtPosition(force, position, ForceMode2D.Force);
        }

        public void AddForceAtPosition(Vector2 force, Vector2 position, ForceMode2D mode)
        {
            Vector2 r = position - worldCenterOfMass;
            AddForce(force, mode);
            AddTorque(r.x * force.y - r.y * force.x, mode);
        }

        public void MovePosition(Vector2 position)
        {
            this.position = position;
        }

        public void MoveRotation(float angle)
        {
            rotation = angle;
        }

        internal void Step(float dt)
        {
            if (!isKinematic)
            {
                Vector2 v = velocity + (m_force / mass + Physics2D.gravity * gravityScale) * dt;
                velocity = v * (1f / (1f + drag * dt));
                float w = angularVelocity + m_torque / inertia * Mathf.Rad2Deg * dt;
                angularVelocity = w * (1f / (1f + angularDrag * dt));
            }
            m_force = Vector2.zero;
            m_torque = 0f;
            Transform t = transform;
            Vector2 delta = velocity * dt;
            if (delta.x != 0f || delta.y != 0f)
            {
                t.position += new Vector3(delta.x, delta.y, 0f);
            }
            if (angularVelocity != 0f)
            {
                t.rotation = Quaternion.AngleAxis(angularVelocity * dt, Vector3.forward) * t.rotation;
            }
        }
    }

    // A collider's outline in world space: a polygon (closed) or a circle.
    internal sealed class Shape2D
    {
        public Vector2[] poly;
        public Vector2 center;
        public float radius;

        private static float Cross(Vector2 a, Vector2 b)
        {
            return a.x * b.y - a.y * b.x;
        }

        public Bounds Bounds()
        {
            if (poly == null)
            {
                return new Bounds(center, new Vector3(radius * 2f, radius * 2f, 0f));
            }
            Vector2 min = poly.Length > 0 ? poly[0] : Vector2.zero, max = min;
            foreach (Vector2 p in poly)
            {
                min = Vector2.Min(min, p);
                max = Vector2.Max(max, p);
            }
            return new Bounds((min + max) * 0.5f, max - min);
        }

        public bool Contains(Vector2 p)
        {
            if (poly == null)
            {
                return (p - center).sqrMagnitude <= radius * radius;
            }
            bool inside = false;
            for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
            {
                Vector2 a = poly[i], b = poly[j];
                if ((a.y > p.y) != (b.y > p.y) && p.x < (b.x - a.x) * (p.y - a.y) / (b.y - a.y) + a.x)
                {
                    inside = !inside;
                }
            }
            return inside;
        }

        public Vector2 ClosestPoint(Vector2 p)
        {
            if (Contains(p))
            {
                return p;
            }
            if (poly == null)
            {
                return center + (p - center).normalized * radius;
            }
            Vector2 best = p;
            float bestD = float.MaxValue;
            for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
            {
                Vector2 c = ClosestOnSegment(poly[j], poly[i], p);
                float d = (c - p).sqrMagnitude;
                if (d < bestD)
                {
                    bestD = d;
                    best = c;
                }
            }
            return best;
        }

        private static Vector2 ClosestOnSegment(Vector2 a, Vector2 b, Vector2 p)
        {
            Vector2 e = b - a;
            float len = e.sqrMagnitude;
            float s = len > 0f ? Mathf.Clamp01(Vector2.Dot(p - a, e) / len) : 0f;
            return a + e * s;
        }

        // First t in [0, max] at which a circle of radius r moving from o along unit dir d touches the
        // shape (r = 0: a ray). Returns false on a miss.
        public bool Cast(Vector2 o, Vector2 d, float max, float r, out float t, out Vector2 point, out Vector2 normal)
        {
            t = float.MaxValue;
            Vector2 start = ClosestPoint(o);
            if ((start - o).sqrMagnitude <= r * r)
            {
                t = 0f;
                point = start;
                normal = -d;
                return true;
            }
            if (poly == null)
            {
                RayCircle(o, d, center, radius + r, ref t);
            }
            else
            {
                for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
                {
                    Vector2 a = poly[j], b = poly[i];
                    if (r > 0f)
                    {
                        Vector2 n = new Vector2(b.y - a.y, a.x - b.x).normalized * r;
                        RaySegment(o, d, a + n, b + n, ref t);
                        RaySegment(o, d, a - n, b - n, ref t);
                        RayCircle(o, d, a, r, ref t);
                    }
                    else
                    {
                        RaySegment(o, d, a, b, ref t);
                    }
                }
            }
            if (t > max)
            {
                point = normal = Vector2.zero;
                return false;
            }
            Vector2 at = o + d * t;
            point = ClosestPoint(at);
            normal = r > 0f || poly == null ? (at - (poly == null ? center : point)).normalized : EdgeNormal(point, d);
            return true;
        }

        private Vector2 EdgeNormal(Vector2 p, Vector2 d)
        {
            Vector2 best = -d;
            float bestD = float.MaxValue;
            for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
            {
                float dist = (ClosestOnSegment(poly[j], poly[i], p) - p).sqrMagnitude;
                if (dist < bestD)
                {
                    bestD = dist;
                    Vector2 e = poly[i] - poly[j];
                    best = new Vector2(e.y, -e.x).normalized;
                }
            }
            return Vector2.Dot(best, d) > 0f ? -best : best;
        }

        private static void RaySegment(Vector2 o, Vector2 d, Vector2 a, Vector2 b, ref float t)
        {
            Vector2 e = b - a;
            float den = Cross(d, e);
            if (Mathf.Abs(den) < 1e-9f)
            {
                return;
            }
            Vector2 ao = a - o;
            float tt = Cross(ao, e) / den;
            float s = Cross(ao, d) / den;
            if (tt >= 0f && s >= 0f && s <= 1f && tt < t)
            {
                t = tt;
            }
        }

        private static void RayCircle(Vector2 o, Vector2 d, Vector2 c, float r, ref float t)
        {
            Vector2 m = o - c;
            float b = Vector2.Dot(m, d);
            float q = m.sqrMagnitude - r * r;
            float disc = b * b - q;
            if (disc < 0f)
            {
                return;
            }
            float tt = -b - Mathf.Sqrt(disc);
            if (tt < 0f)
            {
                tt = 0f;
            }
            if (tt < t)
            {
                t = tt;
            }
        }
    }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }

        public Rigidbody2D attachedRigidbody { get { return GetComponentInParent<Rigidbody2D>(); } }

        public Bounds bounds { get { return WorldShape(World()).Bounds(); } }

        public bool OverlapPoint(Vector2 point)
        {
            Affine w = World();
            return MayTouch(w, point, Vector2.zero, 0f, 0f) && WorldShape(w).Contains(point);
        }

        // The transform as a 2D affine map: origin and images of the local x and y unit vectors.
        internal struct Affine
        {
            public Vector2 o, ex, ey;

            public Vector2 Map(Vector2 p)
            {
                return o + ex * p.x + ey * p.y;
            }
        }

        internal Affine World()
        {
            Transform t = transform;
            Vector2 o = t.TransformPoint(Vector3.zero);
            return new Affine { o = o, ex = (Vector2)t.TransformPoint(Vector3.right) - o, ey = (Vector2)t.TransformPoint(Vector3.up) - o };
        }

        internal abstract Shape2D WorldShape(Affine w);

        // Largest distance of the outline from offset, in local units.
        internal abstract float LocalRadius();

        // Cheap test: can a circle of radius r moving from o along d (up to max) touch the bounding circle?
        internal bool MayTouch(Affine w, Vector2 o, Vector2 d, float max, float r)
        {
            Vector2 c = w.Map(offset);
            float reach = LocalRadius() * Mathf.Sqrt(w.ex.sqrMagnitude + w.ey.sqrMagnitude) + r;
            float t = Mathf.Clamp(Vector2.Dot(c - o, d), 0f, max);
            return (o + d * t - c).sqrMagnitude <= reach * reach;
        }

        internal Vector2[] ToWorld(Affine w, Vector2[] local)
        {
            Vector2[] r = new Vector2[local.Length];
            for (int i = 0; i < local.Length; i++)
            {
                r[i] = w.Map(local[i] + offset);
            }
            return r;
        }

        // Area and polar second moment (density 1) about the transform origin.
        internal abstract void MassData(out float area, out float secondMoment);
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        internal override Shape2D WorldShape(Affine w)
        {
            Vector2 h = size * 0.5f;
            return new Shape2D { poly = ToWorld(w, new[] { new Vector2(-h.x, -h.y), new Vector2(-h.x, h.y), new Vector2(h.x, h.y), new Vector2(h.x, -h.y) }) };
        }

        internal override float LocalRadius()
        {
            return size.magnitude * 0.5f;
        }

        internal override void MassData(out float area, out float secondMoment)
        {
            area = size.x * size.y;
            secondMoment = area * ((size.x * size.x + size.y * size.y) / 12f + offset.sqrMagnitude);
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        internal override Shape2D WorldShape(Affine w)
        {
            return new Shape2D { center = w.Map(offset), radius = radius * Mathf.Max(w.ex.magnitude, w.ey.magnitude) };
        }

        internal override float LocalRadius()
        {
            return radius;
        }

        internal override void MassData(out float area, out float secondMoment)
        {
            area = Mathf.PI * radius * radius;
            secondMoment = area * (radius * radius * 0.5f + offset.sqrMagnitude);
        }
    }

    public class PolygonCollider2D : Collider2D
    {
        private Vector2[] m_points = { new Vector2(-0.5f, -0.5f), new Vector2(-0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, -0.5f) };

        public Vector2[] points
        {
            get { return (Vector2[])m_points.Clone(); }
            set { m_points = value != null ? (Vector2[])value.Clone() : new Vector2[0]; }
        }

        internal override Shape2D WorldShape(Affine w)
        {
            return new Shape2D { poly = ToWorld(w, m_points) };
        }

        internal override float LocalRadius()
        {
            float r = 0f;
            foreach (Vector2 p in m_points)
            {
                r = Mathf.Max(r, p.sqrMagnitude);
            }
            return Mathf.Sqrt(r);
        }

        internal override void MassData(out float area, out float secondMoment)
        {
            area = 0f;
            secondMoment = 0f;
            for (int i = 0, j = m_points.Length - 1; i < m_points.Length; j = i++)
            {
                Vector2 a = m_points[j] + offset, b = m_points[i] + offset;
                float cross = a.x * b.y - a.y * b.x;
                area += cross * 0.5f;
                secondMoment += cross * (a.sqrMagnitude + Vector2.Dot(a, b) + b.sqrMagnitude) / 12f;
            }
            area = Mathf.Abs(area);
            secondMoment = Mathf.Abs(secondMoment);
        }
    }

    public static class Physics2D
    {
        public const int IgnoreRaycastLayer = 4;
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;

        private static bool s_hooked;

        // The game's project is set in space: no gravity unless someone sets it.
        public static Vector2 gravity { get; set; } = Vector2.zero;
        public static bool queriesHitTriggers { get; set; } = true;

        internal static void EnsureHooked()
        {
            if (!s_hooked)
            {
                s_hooked = true;
                EngineHost.PhysicsStep += Simulate;
            }
        }

        // Moves every active Rigidbody2D by one fixed step.
        public static void Simulate()
        {
            float dt = Time.fixedDeltaTime;
            foreach (Rigidbody2D rb in Object.FindObjectsOfType<Rigidbody2D>())
            {
                if (rb.gameObject.activeInHierarchy)
                {
                    rb.Step(dt);
                }
            }
        }

        internal static float UnitInertia(Rigidbody2D rb)
        {
            float area = 0f, moment = 0f;
            foreach (Collider2D c in rb.GetComponents<Collider2D>())
            {
                float a, m;
                c.MassData(out a, out m);
                area += a;
                moment += m;
            }
            return area > 1e-6f ? moment / area : 1f;
        }

        private static IEnumerable<Collider2D> Candidates(int layerMask)
        {
            foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>())
            {
                if (c.enabled && ((1 << c.gameObject.layer) & layerMask) != 0 && (queriesHitTriggers || !c.isTrigger)
                    && c.gameObject.activeInHierarchy)
                {
                    yield return c;
                }
            }
        }

        private static List<RaycastHit2D> Cast(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask)
        {
            List<RaycastHit2D> hits = new List<RaycastHit2D>();
            bool pointTest = direction.sqrMagnitude < 1e-12f;
            Vector2 d = pointTest ? Vector2.zero : direction.normalized;
            if (pointTest)
            {
                distance = 0f;
            }
            foreach (Collider2D c in Candidates(layerMask))
            {
                Collider2D.Affine w = c.World();
                if (!c.MayTouch(w, origin, d, distance, radius))
                {
                    continue;
                }
                Shape2D s = c.WorldShape(w);
                float t;
                Vector2 point, normal;
                if (pointTest)
                {
                    Vector2 closest = s.ClosestPoint(origin);
                    if ((closest - origin).sqrMagnitude > radius * radius)
                    {
                        continue;
                    }
                    t = 0f;
                    point = closest;
                    normal = Vector2.zero;
                }
                else if (!s.Cast(origin, d, distance, radius, out t, out point, out normal))
                {
                    continue;
                }
                hits.Add(new RaycastHit2D
                {
                    collider = c,
                    point = point,
                    normal = normal,
                    distance = t,
                    fraction = float.IsInfinity(distance) || distance <= 0f ? 0f : t / distance,
                    centroid = origin + d * t
                });
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction)
        {
            return Raycast(origin, direction, float.PositiveInfinity, DefaultRaycastLayers);
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance)
        {
            return Raycast(origin, direction, distance, DefaultRaycastLayers);
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            return Cast(origin, 0f, direction, distance, layerMask).FirstOrDefault();
        }

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction)
        {
            return RaycastAll(origin, direction, float.PositiveInfinity, DefaultRaycastLayers);
        }

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance)
        {
            return RaycastAll(origin, direction, distance, DefaultRaycastLayers);
        }

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            return Cast(origin, 0f, direction, distance, layerMask).ToArray();
        }

        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction)
        {
            return CircleCast(origin, radius, direction, float.PositiveInfinity, DefaultRaycastLayers);
        }

        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance)
        {
            return CircleCast(origin, radius, direction, distance, DefaultRaycastLayers);
        }

        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask)
        {
            return Cast(origin, radius, direction, distance, layerMask).FirstOrDefault();
        }

        public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask)
        {
            return Cast(origin, radius, direction, distance, layerMask).ToArray();
        }

        // A 3D ray against the colliders' planes (z of each collider's transform), nearest first.
        public static RaycastHit2D[] GetRayIntersectionAll(Ray ray)
        {
            return GetRayIntersectionAll(ray, float.PositiveInfinity, DefaultRaycastLayers);
        }

        public static RaycastHit2D[] GetRayIntersectionAll(Ray ray, float distance)
        {
            return GetRayIntersectionAll(ray, distance, DefaultRaycastLayers);
        }

        public static RaycastHit2D[] GetRayIntersectionAll(Ray ray, float distance, int layerMask)
        {
            List<RaycastHit2D> hits = new List<RaycastHit2D>();
            Vector3 d = ray.direction;
            if (Mathf.Abs(d.z) < 1e-9f)
            {
                return Cast(ray.origin, 0f, d, distance, layerMask).ToArray();
            }
            foreach (Collider2D c in Candidates(layerMask))
            {
                float t = (c.transform.position.z - ray.origin.z) / d.z;
                if (t < 0f || t > distance)
                {
                    continue;
                }
                Vector3 p = ray.GetPoint(t);
                if (c.OverlapPoint(p))
                {
                    hits.Add(new RaycastHit2D { collider = c, point = p, distance = t, normal = -(Vector2)d, centroid = p });
                }
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }

        public static Collider2D OverlapPoint(Vector2 point, int layerMask = DefaultRaycastLayers)
        {
            return OverlapPointAll(point, layerMask).FirstOrDefault();
        }

        public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask = DefaultRaycastLayers)
        {
            return Candidates(layerMask).Where(c => c.OverlapPoint(point)).ToArray();
        }

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
        {
            return OverlapCircleAll(point, radius, layerMask).FirstOrDefault();
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
        {
            return Cast(point, radius, Vector2.zero, 0f, layerMask).Select(h => h.collider).ToArray();
        }
    }
}
