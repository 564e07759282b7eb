// Stand-in for Unity's UnityEngine.EventSystems: the EventSystem raycasts the UI graphics under a screen
// point (topmost first) and, as Unity's input module does, turns a press and release of mouse button 0
// over the same Button or Toggle into a click.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
            currentEventSystem = eventSystem;
        }

        public EventSystem currentEventSystem { get; private set; }
        public bool used { get; private set; }

        public void Use()
        {
            used = true;
        }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left = 0,
            Right = 1,
            Middle = 2
        }

        public PointerEventData(EventSystem eventSystem)
            : base(eventSystem)
        {
        }

        public int pointerId { get; set; } = -1;
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public InputButton button { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
        public float distance { get; set; }
        public int index { get; set; }
        public int depth { get; set; }
        public int sortingOrder { get; set; }
        public Vector2 screenPosition { get; set; }
        public bool isValid { get { return gameObject != null; } }
    }

    // Receives a press of the pointer over its object's graphic.
    public interface IPointerDownHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public class EventSystem : UIBehaviour
    {
        private static EventSystem s_current;
        private Selectable m_pressed;

        // Host hook (not Unity API): what lies over the whole screen and takes the pointer wherever it falls (as a
        // popup's background does), or null. A raycast hits only the graphics inside it, then it.
        public static System.Func<GameObject> Cover;

        // The active EventSystem; one is made when the scene has none.
        public static EventSystem current
        {
            // Unlike Unity, where current is null when no EventSystem is active, this getter
            // always gives one and builds it if needed.
            get { return Ensure(); }
            set { s_current = value; }
        }

        internal static EventSystem Ensure()
        {
            if (s_current == null || !s_current.isActiveAndEnabled)
            {
                s_current = Object.FindObjectOfType<EventSystem>();
                if (s_current == null)
                {
                    s_current = new GameObject("EventSystem").AddComponent<EventSystem>();
                }
            }
            return s_current;
        }

        public bool IsPointerOverGameObject()
        {
            return IsPointerOverGameObject(-1);
        }

        /// <summary>
        /// pointerId is ignored. The current mouse position is raycast at call time rather than
        /// using the last processed pointer event, as Unity does.
        /// </summary>
        public bool IsPointerOverGameObject(int pointerId)
        {
            List<RaycastResult> hits = new List<RaycastResult>();
            RaycastAll(new PointerEventData(this) { position = Input.mousePosition }, hits);
            return hits.Count > 0;
        }

        // Active graphics under a canvas that are raycast targets, not blocked by a CanvasGroup and whose
        // rectangle holds the pointer, topmost (latest drawn) first.
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            List<(Graphic g, int[] key)> hits = new List<(Graphic, int[])>();
            foreach (Graphic g in Object.FindObjectsOfType<Graphic>())
            {
                RectTransform rt = g.rectTransform;
                Canvas canvas = g.canvas;
                if (rt == null || canvas == null || !g.isActiveAndEnabled || !g.raycastTarget || !CanvasGroup.Allows(g.transform, false))
                {
                    continue;
                }
                Canvas root = canvas.rootCanvas;
                Camera cam = root.renderMode == RenderMode.ScreenSpaceOverlay ? null
                    : root.worldCamera != null ? root.worldCamera
                    : root.renderMode == RenderMode.WorldSpace ? Camera.main : null;
                if (RectTransformUtility.RectangleContainsScreenPoint(rt, eventData.position, cam))
                {
                    hits.Add((g, DrawKey(g.transform, root, canvas)));
                }
            }
            hits.Sort((a, b) => Compare(b.key, a.key));
            GameObject cover = Cover?.Invoke();
            if (cover != null)
            {
                hits.RemoveAll(h => !h.g.transform.IsChildOf(cover.transform));
            }
            for (int i = 0; i < hits.Count; i++)
            {
                Graphic g = hits[i].g;
                raycastResults.Add(new RaycastResult
                {
                    gameObject = g.gameObject,
                    index = i,
                    depth = hits[i].key.Length,
                    sortingOrder = g.canvas.sortingOrder,
                    screenPosition = eventData.position
                });
            }
            if (cover != null)
            {
                raycastResults.Add(new RaycastResult { gameObject = cover, index = hits.Count, screenPosition = eventData.position });
            }
        }

        // Overlay canvases above the others, then sorting order, then hierarchy order (later is on top).
        private static int[] DrawKey(Transform t, Canvas root, Canvas canvas)
        {
            List<int> path = new List<int>();
            for (; t.parent != null; t = t.parent)
            {
                path.Insert(0, t.GetSiblingIndex());
            }
            path.Insert(0, EngineHost.RootIndex(t));
            path.Insert(0, canvas.sortingOrder);
            path.Insert(0, root.renderMode == RenderMode.ScreenSpaceOverlay ? 1 : 0);
            return path.ToArray();
        }

        private static int Compare(int[] a, int[] b)
        {
            for (int i = 0; i < a.Length && i < b.Length; i++)
            {
                if (a[i] != b[i])
                {
                    return a[i].CompareTo(b[i]);
                }
            }
            return a.Length.CompareTo(b.Length);
        }

        private Selectable TopSelectable()
        {
            List<RaycastResult> hits = new List<RaycastResult>();
            RaycastAll(new PointerEventData(this) { position = Input.mousePosition }, hits);
            return hits.Count > 0 ? hits[0].gameObject.GetComponentInParent<Selectable>() : null;
        }

        private void OnEnable()
        {
            if (s_current == null)
            {
                s_current = this;
            }
        }

        /// <summary>
        /// This does only part of an input module's work: mouse button 0 gives pointer-down and
        /// click, with no enter, exit, up, drag or scroll events as Unity's input modules send.
        /// </summary>
        private void Update()
        {
            if (s_current != this)
            {
                return;
            }
            if (Input.GetMouseButtonDown(0))
            {
                m_pressed = TopSelectable();
                List<RaycastResult> hits = new List<RaycastResult>();
                PointerEventData data = new PointerEventData(this) { position = Input.mousePosition };
                RaycastAll(data, hits);
                IPointerDownHandler handler = hits.Count > 0 ? hits[0].gameObject.GetComponentInParent<IPointerDownHandler>() : null;
                if (handler != null)
                {
                    handler.OnPointerDown(data);
                }
            }
            if (Input.GetMouseButtonUp(0))
            {
                Selectable pressed = m_pressed;
                m_pressed = null;
                if (pressed != null && TopSelectable() == pressed)
                {
                    pressed.Click();
                }
            }
        }
    }
}
