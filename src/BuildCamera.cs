using UnityEngine;
using Holoville.HOTween;

public class BuildCamera : NonPersistentSingleton<BuildCamera>
{
    /// The ship all these modules and modifiers are from.
    [SerializeField] Ship m_ship;
    public Ship ship
    {
        get
        {
            return m_ship;
        }
        set
        {
            m_ship = value;
            m_state = States.ZoomedOut;
        }
    }
    public float zoomOutDuration
    {
        get
        {
            return m_zoomOutDuration;
        }
    }
    public bool isBuyingShip
    {
        get;set;
    }
    public float emptySlotZoomOutOrthosize
    {
        get
        {
            return m_emptySlotZoomOutOrthosize;
        }
    }

    /// Determines the movement speed of the camera when zoomed in.
    [SerializeField] float m_scrollSpeed = 10f;
    [SerializeField] float m_zoomOutDuration = 2f;
    [SerializeField] float m_zoomOutDelay = 5f;

    /// Stuff for the zoom in movement.
    [SerializeField] float m_zoomInDuration = 1f;
    [SerializeField] float m_zoomInSize = 8f;
    [SerializeField] Holoville.HOTween.EaseType m_zoomEase = Holoville.HOTween.EaseType.EaseInOutQuad;

    /// How long do we look for the user dragging their mouse when zoomed out with a module?
    [SerializeField] float m_dragCheckTime = 0.2f;

    /// How sensitive zooming in when dragging.
    [SerializeField] float m_zoomInMovementThreshold = 2f;

    // Screen-scroll related.
    [SerializeField] float m_edgeScrollDelay = 0.3f;
    [SerializeField] float m_edgeScrollMargin = 0.2f;

    /// How close to zoom out when ship exists.
    float m_zoomOutOrthoSize = 10f;

    /// How close to zoom out when not viewing ships?
    [SerializeField] float m_emptySlotZoomOutOrthosize = 10f;

    /// Old mouse position for zooming related stuff.
    Vector3 m_oldMousePosition;

    /// Timers for dragging.
    float m_dragTimer;
    float m_dragCheckTimer;

    /// Determines the current state of the camera.
    enum States
    {
        ZoomedOut,
        ZoomingOut,
        ZoomedIn,
        ZoomingIn,
    }

    /// Current state of the camera.
    States m_state = States.ZoomedOut;

    /// Determines if we are dragging a module out of the shipyard.
    bool m_draggingModule;

    /// Do we want to continue zooming in despite the user not being near the ship?
    bool m_forcedZoom;

    /// Disable zooming if we start dragging a module from the grid.
    bool m_dragStartedAtGrid = false;

    /// Was the pointer not inside any UI objects or ship colliders?
    bool m_wasInArea;

    /// Make sure we can't switch during pinch.
    bool m_manualZoom;

    /// Reference to the touch camera.
    Camera m_camera;

    float m_lastPinchDistance;
    protected override void Awake()
    {
        isBuyingShip = false;
        base.Awake();

        m_camera = GetComponent<Camera>();
    }

    void Update()
    {
        if (m_ship != null && m_ship.isBeingBuilt)
        {
            // Two touches always mean a pinch: it overrides any state, and the zoom tween is
            // stopped so it does not fight the manual size change.
            if (Input.touchCount == 2)
            {
                m_state = States.ZoomedIn;

                // Stop zoom out movement.
                Holoville.HOTween.HOTween.Kill(m_camera);

                m_manualZoom = true;

                // Handle pinch.
                HandlePinch();
            }

            else if (Input.touchCount <= 1)
            {
                // Automatically zoom out if touch release and not at correct zoom.
                if (Input.touchCount == 0 && m_camera.orthographicSize > m_zoomOutOrthoSize && !Holoville.HOTween.HOTween.IsTweening(m_camera))
                {
                    ZoomOutToShip(0f);

                    // Done pinching! :D
                    m_manualZoom = false;
                }

                // A negative value marks "no previous pinch" so the first pinch frame causes no
                // jump.
                m_lastPinchDistance = -1f;
            }
        }

        switch (m_state)
        {
            case States.ZoomingOut:
            case States.ZoomingIn:
                m_dragCheckTimer = 0f;
                break;

            case States.ZoomedIn:
                // True when the pointer is over neither UI nor ship colliders.
                bool inArea = MouseOverFix.Instance.isOver == false;

                // Re-anchoring when the pointer comes back into the area stops the camera jumping
                // by the distance moved while outside it.
                if (Input.GetMouseButtonDown(0) || (inArea && inArea != m_wasInArea))
                {
                    m_oldMousePosition = Input.mousePosition;
                }
                m_wasInArea = inArea;

                if (MouseOverFix.Instance.isOver == false && m_draggingModule == false && Input.touchCount == 1)
                {
                    // Drag the camera around.
                    if (Input.GetMouseButton(0))
                    {
                        // Calculate new pos.
                        Vector3 newPos = m_oldMousePosition - Input.mousePosition;

                        // Convert from pixel to world coordinate space.
                        newPos *= (m_camera.orthographicSize * 2f) / Screen.height;

                        // Apply new pos.
                        m_oldMousePosition = Input.mousePosition;

                        // Kill tweening.
                        HOTween.Kill(m_camera);
                        HOTween.Kill(m_camera.transform);

                        transform.position += newPos;

                        // Apply new pos.
                        m_oldMousePosition = Input.mousePosition;
                    }

                    // Zoom out.
                    if (Input.GetMouseButtonUp(0) && !m_manualZoom)
                    {
                        ZoomOutToShip(m_zoomOutDelay);
                    }
                }
                break;
        }

        // Clamp
        if (m_ship != null && m_ship.isBeingBuilt && !Holoville.HOTween.HOTween.IsTweening(m_ship.transform))
        {
            Vector3 newPos = transform.position;
            newPos.x = Mathf.Clamp(newPos.x, m_ship.transform.position.x - m_ship.gridSize.x / 2f, m_ship.transform.position.x + m_ship.gridSize.x / 2f);
            newPos.y = Mathf.Clamp(newPos.y, m_ship.transform.position.y - m_ship.gridSize.y / 2f, m_ship.transform.position.y + m_ship.gridSize.y / 2f);

            transform.position = newPos;
        }
    }

    /// Handle pinch functionallity.
    void HandlePinch()
    {
        Touch one = Input.touches[0];
        Touch two = Input.touches[1];
        var distance = (one.position - two.position).magnitude;

        // The difference is divided by the current size and scaled by 0.2, so the same finger
        // movement changes the size less when zoomed out.
        float zoomChange = m_lastPinchDistance - distance;
        if (m_lastPinchDistance < 0)
        {
            zoomChange = 0;
        }

        // Zoom change.
        zoomChange /= m_camera.orthographicSize;
        zoomChange *= 0.2f;
        m_camera.orthographicSize += zoomChange;

        // Bounds.
        if (m_camera.orthographicSize < m_zoomInSize)
        {
            m_camera.orthographicSize = m_zoomInSize;
        }

        // Remember.
        m_lastPinchDistance = distance;
    }

    // Zoom in to the center of the screen. Not used anymore.
    void ZoomToCenterOfScreen()
    {
        ZoomTo(m_camera.transform.position);
    }

    /// Zoom to cursor.
    void ZoomToCursor()
    {
        // Update mouse pos.
        Vector3 mousePos = m_camera.ScreenToWorldPoint(Input.mousePosition);

        // Calculate new pos.
        Vector3 pos = new Vector3(Screen.width / 2f, Screen.height / 2f) - Input.mousePosition;

        // Convert from pixel to world coordinate space, at the size ZoomTo zooms to, so the point
        // under the cursor stays there.
        float cameraMainSize = UI.ShipyardUI.Instance.GetCameraSize();
        pos *= ((m_zoomInSize > cameraMainSize ? cameraMainSize - 1f : m_zoomInSize) * 2f) / Screen.height;
        mousePos += pos;

        ZoomTo(mousePos);
    }

    /// Zoom to position.
    void ZoomTo(Vector3 pos)
    {
        // Kill tween.
        HOTween.Kill(m_camera);

        // Kill position tween.
        HOTween.Kill(m_camera.transform);

        // Zoom in to the position where the mouse was pressed.
        m_state = States.ZoomingIn;

        // Clamp pos to ship.
        pos.x = Mathf.Clamp(pos.x,
            m_ship.transform.position.x - m_ship.gridSize.x / 2f,
            m_ship.transform.position.x + m_ship.gridSize.x / 2f);
        pos.y = Mathf.Clamp(pos.y,
            m_ship.transform.position.y - m_ship.gridSize.y / 2f,
            m_ship.transform.position.y + m_ship.gridSize.y / 2f);

        // Tween position.
        HOTween.To(m_camera.transform, m_zoomInDuration, "position", pos, false, m_zoomEase, 0f);

        float size = m_zoomInSize;
        float cameraMainSize = UI.ShipyardUI.Instance.GetCameraSize();
        // The zoom-in size must stay below the shipyard camera size, otherwise zooming in would
        // widen the view.
        if (size > cameraMainSize)
        {
            size = cameraMainSize - 1f;
        }

        // Tween ortho size.
        HOTween.To(m_camera, m_zoomInDuration, new Holoville.HOTween.TweenParms().Prop("orthographicSize", size).Ease(m_zoomEase).OnComplete(OnZoomInComplete));
    }

    void OnZoomInComplete()
    {
        m_state = States.ZoomedIn;
    }

    /// Zooms out to the ship.
    public void ZoomOutToShip(float delay, bool instant = false, bool centerCamera = true)
    {
        // Don't care about ship stuff.
        if (m_ship == null)
        {
            HOTween.To(m_camera, m_zoomOutDuration, new Holoville.HOTween.TweenParms().Delay(delay).Prop("orthographicSize", m_emptySlotZoomOutOrthosize).Ease(m_zoomEase).OnComplete(OnZoomOutComplete).OnStart(OnZoomOutStart));
            return;
        }

        // While building, the view fits the grid plus two units of height, with 10% margin.
        float size = m_ship.isBeingBuilt ? UI.ShipyardUI.Instance.ConvertSizeToOrthoSize(m_ship.gridSize.x, m_ship.gridSize.y+2f)*1.1f : UI.ShipyardUI.Instance.GetCameraSize();
        Vector3 pos = UI.ShipyardUI.Instance.GetCameraPosition();
        if (m_ship.isBeingBuilt)
            pos.y = 0.6f;

        // Stored so that Update can tell when a pinch has left the view wider than this.
        m_zoomOutOrthoSize = size;

        if (!instant)
        {
            // Kill position tween.
            HOTween.Kill(m_camera);

            // The state changes to ZoomingOut only when the delayed tween actually starts, so the
            // camera stays usable during the delay.
            HOTween.To(m_camera, m_zoomOutDuration, new Holoville.HOTween.TweenParms().Delay(delay).Prop("orthographicSize", size).Ease(m_zoomEase).OnComplete(OnZoomOutComplete).OnStart(OnZoomOutStart));

            if (centerCamera)
            {
                // Kill position tween.
                HOTween.Kill(m_camera.transform);

                HOTween.To(m_camera.transform, m_zoomOutDuration, "position", pos, false, m_zoomEase, delay);
            }
        }
        else
        {
            m_state = States.ZoomedOut;
            m_camera.orthographicSize = size;
            transform.position = pos;
        }
    }

    void OnZoomOutStart()
    {
        m_state = States.ZoomingOut;
    }

    void OnZoomOutComplete()
    {
        m_state = States.ZoomedOut;
        EventManager.Send(new UI.ShipyardUI.ShowShipGridEvent());
    }

    /// Called by ModuleSlot.
    public void OnModuleDrag()
    {
        switch (m_state)
        {
            case States.ZoomedOut:
                if (m_draggingModule)
                {
                    m_dragCheckTimer += Time.deltaTime;
                }
                else
                {
                    m_dragCheckTimer = 0f;
                }

                // Zoom in only after the drag has lasted m_dragCheckTime and the pointer has
                // almost stopped. Moving faster than the threshold restarts the wait.
                if (m_dragCheckTimer > m_dragCheckTime)
                {
                    // Calculate the distance moved, should be 0 when stopping.
                    Vector3 moved = m_oldMousePosition - Input.mousePosition;
                    m_oldMousePosition = Input.mousePosition;

                    if (moved.magnitude < m_zoomInMovementThreshold)
                    {
                        if (!m_manualZoom)
                        {
                            ZoomToCursor();
                        }                       
                    }
                    else
                    {
                        m_dragCheckTimer = 0f;
                    }
                }
                break;

            case States.ZoomedIn:
                if (MouseOverFix.Instance.isOver == false)
                {
                    m_dragTimer += Time.deltaTime;
                    // Edge-scroll strength ramps from 0 to m_scrollSpeed over the second after
                    // m_edgeScrollDelay.
                    float force = Mathf.Clamp(m_dragTimer - m_edgeScrollDelay, 0f, 1f) * m_scrollSpeed;

                    Vector2 pointerPos = new Vector2(Input.mousePosition.x / Screen.width, Input.mousePosition.y / Screen.height);
                    Vector3 move = transform.position;

                    // Inside a margin the push grows linearly with depth. Example: margin 0.2,
                    // pointer at x 0.05 gives 0.15 * force to the left.
                    if (pointerPos.x < m_edgeScrollMargin)
                    {
                        move.x -= force * -(pointerPos.x - m_edgeScrollMargin);
                    }

                    if (pointerPos.x > 1f - m_edgeScrollMargin)
                    {
                        move.x += force * (pointerPos.x - (1f - m_edgeScrollMargin));
                    }

                    if (pointerPos.y < m_edgeScrollMargin)
                    {
                        move.y -= force * -(pointerPos.y - m_edgeScrollMargin);
                    }

                    if (pointerPos.y > 1f - m_edgeScrollMargin)
                    {
                        move.y += force * (pointerPos.y - (1f - m_edgeScrollMargin));
                    }

                    // force scales the step again, so the speed grows roughly with the square of
                    // the ramp.
                    transform.position += (move - transform.position) * Time.deltaTime * force;
                }
                break;
        }
    }

    /// Called by ModuleSlot.
    public void OnModuleDragEnd()
    {
        m_draggingModule = false;
        m_dragTimer = 0f;

        // If a zoom-in was still running, the zoom out starts at once without the usual delay.
        if (m_state == States.ZoomingIn)
        {
            ZoomOutToShip(0f);
        }
        else
        {
            ZoomOutToShip(m_zoomOutDelay);
        }
    }

    public void OnShipChanged()
    {
        ZoomOutToShip(0f, true);
    }

    /// <summary>
    /// Called by ModuleSlot.
    /// </summary>
    /// <param name="startedAtGrid">Disable zooming in.</param>
    public void OnModuleDragStart(bool startedAtGrid = false)
    {
        // Starting at 2 s puts the timer past a typical check time at once, so a grid-started drag
        // decides quickly rather than waiting.
        m_dragCheckTimer = startedAtGrid ? 2f : 0f;

        m_draggingModule = true;

        // Kill tween.
        HOTween.Kill(m_camera);

        // Kill position tween.
        HOTween.Kill(m_camera.transform);

        // Killing the tweens leaves no callback to finish the transition, so a half-done zoom is
        // treated as zoomed out.
        if (m_state == States.ZoomingOut || m_state == States.ZoomingIn)
        {
            m_state = States.ZoomedOut;
        }
    }

    public void ResetZoomOut()
    {
        // Only the ZoomedIn state gets a delayed zoom out.
        if (m_state != States.ZoomingOut && m_state != States.ZoomingIn && m_state != States.ZoomedOut)
        {
            ZoomOutToShip(m_zoomOutDelay);
        }
    }
}
