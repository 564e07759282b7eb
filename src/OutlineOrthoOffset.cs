using UnityEngine;

/// <summary>
/// One of the 8 shifted copies of a ship sprite that together draw its outline. Each frame it moves
/// a fixed number of screen pixels in its direction (index 1..8, counter-clockwise from right), so
/// the outline keeps its width whatever the camera zoom. Larger ship classes get a wider outline;
/// the shipyard and reroll views set offsetMultiplier to widen it further.
/// </summary>
public class OutlineOrthoOffset : MonoBehaviour
{
    private const float BASE_PIXELS = 1f;
    private const float PIXELS_PER_SIZE = 0.25f;

    public int index = 1;
    public int shipSize;
    public float offsetMultiplier = 1f;

    private void LateUpdate()
    {
        Camera cam = Camera.main;
        if (cam == null || Screen.height <= 0)
        {
            return;
        }

        float worldPerPixel = 2f * cam.orthographicSize / Screen.height;
        float pixels = (BASE_PIXELS + shipSize * PIXELS_PER_SIZE) * offsetMultiplier;
        float angle = (index - 1) * 45f * Mathf.Deg2Rad;

        // The offset is wanted in world units; the parent's scale is divided out.
        Vector3 scale = transform.parent != null ? transform.parent.lossyScale : Vector3.one;
        float sx = Mathf.Abs(scale.x) > 0.0001f ? scale.x : 1f;
        float sy = Mathf.Abs(scale.y) > 0.0001f ? scale.y : 1f;

        Vector3 local = transform.localPosition;
        local.x = Mathf.Cos(angle) * pixels * worldPerPixel / sx;
        local.y = Mathf.Sin(angle) * pixels * worldPerPixel / sy;
        transform.localPosition = local;
    }
}
