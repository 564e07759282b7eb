using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sits on the battle's orthographic camera (unrotated, looking along +z) and keeps every ship
/// that is still flying in view. Ships call BumpZoom just before a warp and set panning after one,
/// which makes the camera catch up faster. IsVisible and ScreenPosition place the off-screen arrows.
/// </summary>
public class BattleCameraController : NonPersistentSingleton<BattleCameraController>
{
    [SerializeField] private float m_minSize = 10f;
    [SerializeField] private float m_margin = 1.3f;
    [SerializeField] private float m_followSpeed = 2f;
    [SerializeField] private float m_panSpeed = 6f;
    [SerializeField] private float m_bumpAmount = 0.05f;
    [SerializeField] private float m_edgePixels = 40f;

    private Camera m_camera;
    private List<Ship> m_targets = new List<Ship>();
    private bool m_panning;
    private float m_bump;

    public bool panning { set { m_panning = value; } }

    protected override void Awake()
    {
        base.Awake();
        m_camera = GetComponent<Camera>();
    }

    public void SetTargets(List<Ship> ships)
    {
        m_targets = new List<Ship>(ships);
    }

    /// <summary>
    /// A short zoom-in; it is renewed while called and eases out afterwards.
    /// </summary>
    public void BumpZoom()
    {
        m_bump = m_bumpAmount;
    }

    public bool IsVisible(Vector3 world)
    {
        Vector2 vp = ToViewport(world);
        return vp.x >= 0f && vp.x <= 1f && vp.y >= 0f && vp.y <= 1f;
    }

    /// <summary>
    /// Screen pixels of a world point; z is its distance in front of the camera, ready for
    /// Camera.ScreenToWorldPoint. Clamping keeps the point m_edgePixels inside the screen.
    /// </summary>
    public Vector3 ScreenPosition(Vector3 world, bool clampToScreenEdge)
    {
        Vector2 vp = ToViewport(world);
        float x = vp.x * Screen.width;
        float y = vp.y * Screen.height;
        if (clampToScreenEdge)
        {
            x = Mathf.Clamp(x, m_edgePixels, Screen.width - m_edgePixels);
            y = Mathf.Clamp(y, m_edgePixels, Screen.height - m_edgePixels);
        }
        return new Vector3(x, y, world.z - transform.position.z);
    }

    private Vector2 ToViewport(Vector3 world)
    {
        float halfHeight = m_camera != null ? m_camera.orthographicSize : m_minSize;
        float halfWidth = halfHeight * Aspect();
        Vector3 c = transform.position;
        return new Vector2((world.x - c.x) / (2f * halfWidth) + 0.5f, (world.y - c.y) / (2f * halfHeight) + 0.5f);
    }

    private static float Aspect()
    {
        return Screen.height > 0 ? (float)Screen.width / Screen.height : 1f;
    }

    private void LateUpdate()
    {
        if (m_camera == null)
        {
            return;
        }

        bool any = false;
        Vector2 min = Vector2.zero;
        Vector2 max = Vector2.zero;
        foreach (Ship ship in m_targets)
        {
            if (ship == null || !ship.gameObject.activeInHierarchy)
            {
                continue;
            }

            Vector2 p = ship.transform.position;
            float r = ship.gridSize.magnitude * 0.5f;
            Vector2 lo = new Vector2(p.x - r, p.y - r);
            Vector2 hi = new Vector2(p.x + r, p.y + r);
            min = any ? new Vector2(Mathf.Min(min.x, lo.x), Mathf.Min(min.y, lo.y)) : lo;
            max = any ? new Vector2(Mathf.Max(max.x, hi.x), Mathf.Max(max.y, hi.y)) : hi;
            any = true;
        }

        if (!any)
        {
            return;
        }

        float dt = Time.deltaTime;
        Vector2 centre = (min + max) * 0.5f;
        float size = Mathf.Max((max.y - min.y) * 0.5f, (max.x - min.x) * 0.5f / Aspect()) * m_margin;
        size = Mathf.Max(size, m_minSize) * (1f - m_bump);
        m_bump = Mathf.Max(0f, m_bump - dt * m_bumpAmount * 2f);

        float t = Mathf.Clamp01((m_panning ? m_panSpeed : m_followSpeed) * dt);
        Vector3 pos = transform.position;
        Vector2 moved = Vector2.Lerp(pos, centre, t);
        transform.position = new Vector3(moved.x, moved.y, pos.z);
        m_camera.orthographicSize = Mathf.Lerp(m_camera.orthographicSize, size, t);

        if (m_panning && (moved - centre).magnitude < 0.5f)
        {
            m_panning = false;
        }
    }
}
