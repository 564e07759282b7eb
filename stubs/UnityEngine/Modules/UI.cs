// Stand-in for Unity's UI (UnityEngine.UI and the Canvas types): graphics keep their values, selectables
// keep their state and fire their events; Button.Press / Toggle.Press / InputField.EnterText are the
// host's hands on them. Nothing is drawn; an overlay canvas sizes itself to the screen.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    /// <summary>
    /// The scale for ScreenSpaceCamera is worked out from cam.orthographicSize whatever the
    /// camera's projection, so a perspective camera gets an ortho-sized canvas here. Unity instead
    /// sizes the canvas to the camera's view at planeDistance, which for a perspective camera
    /// depends on its field of view.
    /// </summary>
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2
    }

    public enum TextAnchor
    {
        UpperLeft, UpperCenter, UpperRight,
        MiddleLeft, MiddleCenter, MiddleRight,
        LowerLeft, LowerCenter, LowerRight
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public int sortingOrder { get; set; }
        public float planeDistance { get; set; } = 100f;
        public float scaleFactor { get; set; } = 1f;

        public bool isRootCanvas
        {
            get { Transform p = transform.parent; return p == null || p.GetComponentInParent<Canvas>() == null; }
        }

        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    Canvas c = t.GetComponent<Canvas>();
                    if (c != null)
                    {
                        root = c;
                    }
                }
                return root;
            }
        }

        /// <summary>
        /// Here this only re-runs Fit on every canvas. Unity's ForceUpdateCanvases also rebuilds
        /// pending layout and graphics before returning.
        /// </summary>
        public static void ForceUpdateCanvases()
        {
            foreach (Canvas c in Object.FindObjectsOfType<Canvas>())
            {
                c.Fit();
            }
        }

        // A root screen-space canvas covers the screen: in overlay mode world units are pixels; with a
        // camera the canvas stands planeDistance in front of it, scaled to fill its view.
        internal void Fit()
        {
            RectTransform rt = transform as RectTransform;
            if (rt == null || !isRootCanvas || renderMode == RenderMode.WorldSpace)
            {
                return;
            }
            Camera cam = worldCamera;
            float scale = renderMode == RenderMode.ScreenSpaceCamera && cam != null
                ? 2f * cam.orthographicSize / Screen.height
                : 1f;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.zero;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(Screen.width, Screen.height) / scaleFactor;
            rt.localScale = Vector3.one * (scale * scaleFactor);
            if (renderMode == RenderMode.ScreenSpaceCamera && cam != null)
            {
                rt.rotation = cam.transform.rotation;
                rt.position = cam.transform.position + cam.transform.forward * planeDistance;
            }
            else
            {
                rt.rotation = Quaternion.identity;
                rt.position = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
            }
        }

        private void OnEnable()
        {
            Fit();
        }

        private void LateUpdate()
        {
            Fit();
        }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }

        // Whether the groups above t let it be interacted with (interactable) or hit (blocksRaycasts).
        internal static bool Allows(Transform t, bool interaction)
        {
            for (; t != null; t = t.parent)
            {
                foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
                {
                    if (!g.isActiveAndEnabled)
                    {
                        continue;
                    }
                    if (!(interaction ? g.interactable : g.blocksRaycasts))
                    {
                        return false;
                    }
                    if (g.ignoreParentGroups)
                    {
                        return true;
                    }
                }
            }
            return true;
        }
    }

    public static class RectTransformUtility
    {
        // cam null: the rectangle's world units are screen pixels (overlay canvas).
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            Vector3 world;
            if (cam == null)
            {
                world = new Vector3(screenPoint.x, screenPoint.y, rect.position.z);
            }
            else
            {
                Ray ray = cam.ScreenPointToRay(screenPoint);
                Vector3 n = rect.rotation * Vector3.forward;
                float den = Vector3.Dot(ray.direction, n);
                if (Mathf.Abs(den) < 1e-6f)
                {
                    return false;
                }
                world = ray.GetPoint(Vector3.Dot(rect.position - ray.origin, n) / den);
            }
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
        {
            return RectangleContainsScreenPoint(rect, screenPoint, null);
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            Vector2 local;
            return ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out local) && rect.rect.Contains(local);
        }
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform { get { return transform as RectTransform; } }
        public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        private string m_text = "";

        public string text { get { return m_text; } set { m_text = value ?? ""; } }
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public TextAnchor alignment { get; set; }
    }

    public class Image : MaskableGraphic
    {
        private float m_fillAmount = 1f;

        public Sprite sprite { get; set; }

        public float fillAmount
        {
            get { return m_fillAmount; }
            set { m_fillAmount = Mathf.Clamp01(value); }
        }
    }

    public class Selectable : UIBehaviour
    {
        private Graphic m_targetGraphic;

        public bool interactable { get; set; } = true;

        // Unset, it is the Graphic on the same object (what Unity's editor fills in).
        public Graphic targetGraphic
        {
            get { return m_targetGraphic != null ? m_targetGraphic : (m_targetGraphic = GetComponent<Graphic>()); }
            set { m_targetGraphic = value; }
        }

        public Image image
        {
            get { return targetGraphic as Image; }
            set { targetGraphic = value; }
        }

        // Interactable itself and not blocked by a CanvasGroup above it.
        public virtual bool IsInteractable()
        {
            return interactable && CanvasGroup.Allows(transform, true);
        }

        internal bool CanPress()
        {
            return this != null && isActiveAndEnabled && IsInteractable();
        }

        // What a click on this selectable does (EventSystem calls it for a pointer click).
        internal virtual void Click()
        {
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        // Host hook (not Unity API): a player's tap. onClick runs only when the button is active,
        // enabled and interactable; returns whether it ran.
        public bool Press()
        {
            if (!CanPress())
            {
                return false;
            }
            onClick.Invoke();
            return true;
        }

        internal override void Click()
        {
            Press();
        }
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        private bool m_isOn;

        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
        public Graphic graphic { get; set; }

        public bool isOn
        {
            get { return m_isOn; }
            set
            {
                if (m_isOn == value)
                {
                    return;
                }
                m_isOn = value;
                onValueChanged.Invoke(value);
            }
        }

        // Host hook (not Unity API): a player's tap flips isOn when the toggle can be pressed.
        public bool Press()
        {
            if (!CanPress())
            {
                return false;
            }
            isOn = !isOn;
            return true;
        }

        internal override void Click()
        {
            Press();
        }
    }

    public class InputField : Selectable
    {
        public class SubmitEvent : UnityEvent<string>
        {
        }

        public class OnChangeEvent : UnityEvent<string>
        {
        }

        private string m_text = "";

        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public int characterLimit { get; set; }
        public Text textComponent { get; set; }

        public string text
        {
            get { return m_text; }
            set
            {
                string v = value ?? "";
                if (characterLimit > 0 && v.Length > characterLimit)
                {
                    v = v.Substring(0, characterLimit);
                }
                if (v == m_text)
                {
                    return;
                }
                m_text = v;
                if (textComponent != null)
                {
                    textComponent.text = v;
                }
                onValueChanged.Invoke(v);
            }
        }

        // Host hook (not Unity API): a player types value and finishes editing.
        public bool EnterText(string value)
        {
            if (!CanPress())
            {
                return false;
            }
            text = value;
            onEndEdit.Invoke(m_text);
            return true;
        }
    }

    public class ScrollRect : UIBehaviour
    {
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        private Vector2 m_normalizedPosition = new Vector2(0f, 1f);

        public RectTransform content { get; set; }
        public float scrollSensitivity { get; set; } = 1f;
        public Vector2 velocity { get; set; }
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

        /// <summary>
        /// In this stub the setter only stores the value and raises onValueChanged; content is
        /// never moved, and the getter returns the stored value. In Unity the setter shifts the
        /// content rect, and the getter is computed from where the content and viewport bounds
        /// actually lie.
        /// </summary>
        public Vector2 normalizedPosition
        {
            get { return m_normalizedPosition; }
            set
            {
                if (value == m_normalizedPosition)
                {
                    return;
                }
                m_normalizedPosition = value;
                onValueChanged.Invoke(value);
            }
        }

        public float horizontalNormalizedPosition
        {
            get { return m_normalizedPosition.x; }
            set { normalizedPosition = new Vector2(value, m_normalizedPosition.y); }
        }

        public float verticalNormalizedPosition
        {
            get { return m_normalizedPosition.y; }
            set { normalizedPosition = new Vector2(m_normalizedPosition.x, value); }
        }

        public void StopMovement()
        {
            velocity = Vector2.zero;
        }
    }
}
