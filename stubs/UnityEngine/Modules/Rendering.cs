// Stand-in for Unity's rendering types (Camera, renderers, Sprite, Texture2D, Material, Shader, Light,
// TextMesh, Font, GUI, Gizmos): values are kept and the camera maths is computed; nothing is drawn.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        private float m_aspect = -1f;

        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public int cullingMask { get; set; } = -1;
        public float depth { get; set; }

        public float aspect
        {
            get { return m_aspect > 0f ? m_aspect : (float)Screen.width / Screen.height; }
            set { m_aspect = value; }
        }

        // The first enabled, active camera tagged "MainCamera", else the first enabled, active camera.
        public static Camera main
        {
            get
            {
                // Unlike Unity, which gives null when no enabled camera is tagged "MainCamera",
                // this falls back to the first enabled, active camera.
                Camera[] all = Object.FindObjectsOfType<Camera>().Where(c => c.isActiveAndEnabled).ToArray();
                return all.FirstOrDefault(c => c.CompareTag("MainCamera")) ?? all.FirstOrDefault();
            }
        }

        public void ResetAspect()
        {
            m_aspect = -1f;
        }

        private float HalfHeight(float z)
        {
            return orthographic ? orthographicSize : z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
        }

        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            float h = HalfHeight(v.z);
            Vector3 local = new Vector3((v.x * 2f - 1f) * h * aspect, (v.y * 2f - 1f) * h, v.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToViewportPoint(Vector3 w)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (w - transform.position);
            float h = HalfHeight(local.z);
            return new Vector3(local.x / (h * aspect) * 0.5f + 0.5f, local.y / h * 0.5f + 0.5f, local.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 s)
        {
            return ViewportToWorldPoint(ScreenToViewportPoint(s));
        }

        public Vector3 WorldToScreenPoint(Vector3 w)
        {
            return ViewportToScreenPoint(WorldToViewportPoint(w));
        }

        public Vector3 ScreenToViewportPoint(Vector3 s)
        {
            return new Vector3(s.x / Screen.width, s.y / Screen.height, s.z);
        }

        public Vector3 ViewportToScreenPoint(Vector3 v)
        {
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }

        public Ray ScreenPointToRay(Vector3 s)
        {
            Vector3 near = ScreenToWorldPoint(new Vector3(s.x, s.y, nearClipPlane));
            Vector3 dir = orthographic ? transform.forward : near - transform.position;
            return new Ray(near, dir);
        }
    }

    public abstract class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        internal Texture2D()
            : this(64, 64)
        {
        }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Sprite : Object
    {
        // A blank sprite: 100 x 100 pixels at 100 pixels per unit, pivot in the centre.
        internal Sprite()
            : this(null, new Rect(0f, 0f, 100f, 100f), new Vector2(50f, 50f), 100f)
        {
        }

        private Sprite(Texture2D texture, Rect rect, Vector2 pivotPixels, float pixelsPerUnit)
        {
            this.texture = texture;
            this.rect = rect;
            pivot = pivotPixels;
            this.pixelsPerUnit = pixelsPerUnit;
        }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public Bounds bounds
        {
            get
            {
                Vector2 size = new Vector2(rect.width, rect.height);
                return new Bounds((size * 0.5f - pivot) / pixelsPerUnit, size / pixelsPerUnit);
            }
        }

        // pivot is normalised (0..1) as in Unity.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite(texture, rect, new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit);
        }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Always returns a new Shader with the given name, unlike Unity, which returns null when
        /// no shader of that name is found.
        /// </summary>
        public static Shader Find(string name)
        {
            return new Shader { name = name };
        }
    }

    public class Material : Object
    {
        private Dictionary<string, object> m_props = new Dictionary<string, object>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            m_props = new Dictionary<string, object>(source.m_props);
        }

        internal Material()
            : this((Shader)null)
        {
        }

        public Shader shader { get; set; }

        private T Get<T>(string name, T fallback)
        {
            object v;
            return m_props.TryGetValue(name, out v) && v is T ? (T)v : fallback;
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Vector2 mainTextureScale { get { return Get("_MainTex_Scale", Vector2.one); } set { m_props["_MainTex_Scale"] = value; } }
        public Vector2 mainTextureOffset { get { return Get("_MainTex_Offset", Vector2.zero); } set { m_props["_MainTex_Offset"] = value; } }

        public void SetTexture(string name, Texture value) { m_props[name] = value; }
        public Texture GetTexture(string name) { return Get<Texture>(name, null); }
        public void SetFloat(string name, float value) { m_props[name] = value; }
        public float GetFloat(string name) { return Get(name, 0f); }
        public void SetColor(string name, Color value) { m_props[name] = value; }
        public Color GetColor(string name) { return Get(name, Color.white); }
    }

    public abstract class Renderer : Component
    {
        private Material m_material;
        private bool m_instanced;

        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";

        public Material sharedMaterial
        {
            get { return m_material; }
            set { m_material = value; m_instanced = false; }
        }

        // The first read makes this renderer its own copy of the shared material, as Unity does.
        public Material material
        {
            get
            {
                if (!m_instanced)
                {
                    m_material = m_material != null ? new Material(m_material) { name = m_material.name + " (Instance)" } : new Material((Shader)null);
                    m_instanced = true;
                }
                return m_material;
            }
            set
            {
                m_material = value;
                m_instanced = true;
            }
        }

        public virtual Bounds bounds
        {
            get { return new Bounds(transform.position, Vector3.zero); }
        }

        // The axis-aligned box around a local box carried into world space by the transform.
        internal Bounds WorldBounds(Bounds local)
        {
            Vector3 min = local.min, max = local.max;
            Bounds b = new Bounds(transform.TransformPoint(min), Vector3.zero);
            b.Encapsulate(transform.TransformPoint(new Vector3(min.x, max.y, min.z)));
            b.Encapsulate(transform.TransformPoint(new Vector3(max.x, min.y, min.z)));
            b.Encapsulate(transform.TransformPoint(max));
            return b;
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }

        public override Bounds bounds
        {
            get { return sprite != null ? WorldBounds(sprite.bounds) : base.bounds; }
        }
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] m_positions = new Vector3[2];

        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;

        public int positionCount
        {
            get { return m_positions.Length; }
            set { System.Array.Resize(ref m_positions, value); }
        }

        public void SetVertexCount(int count)
        {
            positionCount = count;
        }

        public void SetPosition(int index, Vector3 position)
        {
            m_positions[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            return m_positions[index];
        }

        public void SetColors(Color start, Color end)
        {
            startColor = start;
            endColor = end;
        }

        public void SetWidth(float start, float end)
        {
            startWidth = start;
            endWidth = end;
        }
    }

    public class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
    }

    public class Font : Object
    {
    }

    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
        public Color color { get; set; } = Color.white;
        public float range { get; set; } = 10f;
    }

    // Immediate-mode GUI: nothing is drawn; a button is never pressed.
    public static class GUI
    {
        public static void Box(Rect position, string text)
        {
        }

        public static void Label(Rect position, string text)
        {
        }

        public static bool Button(Rect position, string text)
        {
            return false;
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }
    }
}
