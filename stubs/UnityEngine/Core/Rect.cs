// Stand-in for Unity's Rect, Bounds, Ray and Ray2D value types (UnityEngine).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Rect : IEquatable<Rect>
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public Rect(Vector2 position, Vector2 size)
            : this(position.x, position.y, size.x, size.y)
        {
        }

        public static Rect zero { get { return new Rect(0f, 0f, 0f, 0f); } }
        public Vector2 position { get { return new Vector2(x, y); } set { x = value.x; y = value.y; } }
        public Vector2 size { get { return new Vector2(width, height); } set { width = value.x; height = value.y; } }
        public Vector2 center { get { return new Vector2(x + width / 2f, y + height / 2f); } }
        public Vector2 min { get { return new Vector2(xMin, yMin); } }
        public Vector2 max { get { return new Vector2(xMax, yMax); } }
        /// <summary>
        /// With a negative width or height, these pick the smaller and larger edge, so min, max,
        /// Contains and Overlaps treat a flipped rect as an ordinary one. In Unity, xMin is always
        /// x and xMax always x + width, and these four are also settable there.
        /// </summary>
        public float xMin { get { return Math.Min(x, x + width); } }
        public float yMin { get { return Math.Min(y, y + height); } }
        public float xMax { get { return Math.Max(x, x + width); } }
        public float yMax { get { return Math.Max(y, y + height); } }

        public bool Contains(Vector2 p)
        {
            return p.x >= xMin && p.x < xMax && p.y >= yMin && p.y < yMax;
        }

        public bool Contains(Vector3 p)
        {
            return Contains(new Vector2(p.x, p.y));
        }

        public bool Overlaps(Rect o)
        {
            return o.xMax > xMin && o.xMin < xMax && o.yMax > yMin && o.yMin < yMax;
        }

        public static bool operator ==(Rect a, Rect b) { return a.Equals(b); }
        public static bool operator !=(Rect a, Rect b) { return !a.Equals(b); }
        public bool Equals(Rect o) { return x == o.x && y == o.y && width == o.width && height == o.height; }
        public override bool Equals(object obj) { return obj is Rect && Equals((Rect)obj); }
        public override int GetHashCode() { return HashCode.Combine(x, y, width, height); }

        public override string ToString()
        {
            return "(x:" + Fmt.F1(x) + ", y:" + Fmt.F1(y) + ", width:" + Fmt.F1(width) + ", height:" + Fmt.F1(height) + ")";
        }
    }

    [Serializable]
    public struct Bounds
    {
        private Vector3 m_center;
        private Vector3 m_extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            m_center = center;
            m_extents = size * 0.5f;
        }

        public Vector3 center { get { return m_center; } set { m_center = value; } }
        public Vector3 size { get { return m_extents * 2f; } set { m_extents = value * 0.5f; } }
        public Vector3 extents { get { return m_extents; } set { m_extents = value; } }
        public Vector3 min { get { return m_center - m_extents; } }
        public Vector3 max { get { return m_center + m_extents; } }

        public bool Contains(Vector3 p)
        {
            Vector3 a = min, b = max;
            return p.x >= a.x && p.x <= b.x && p.y >= a.y && p.y <= b.y && p.z >= a.z && p.z <= b.z;
        }

        public void Encapsulate(Vector3 p)
        {
            Vector3 a = Vector3.Min(min, p), b = Vector3.Max(max, p);
            m_center = (a + b) * 0.5f;
            m_extents = (b - a) * 0.5f;
        }

        public override string ToString()
        {
            return "Center: " + m_center + ", Extents: " + m_extents;
        }
    }

    public struct Ray
    {
        private Vector3 m_direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            m_direction = direction.normalized;
        }

        public Vector3 origin { get; set; }
        public Vector3 direction { get { return m_direction; } set { m_direction = value.normalized; } }

        public Vector3 GetPoint(float distance)
        {
            return origin + m_direction * distance;
        }
    }

    public struct Ray2D
    {
        private Vector2 m_direction;

        public Ray2D(Vector2 origin, Vector2 direction)
        {
            this.origin = origin;
            m_direction = direction.normalized;
        }

        public Vector2 origin { get; set; }
        public Vector2 direction { get { return m_direction; } set { m_direction = value.normalized; } }

        public Vector2 GetPoint(float distance)
        {
            return origin + m_direction * distance;
        }
    }
}
