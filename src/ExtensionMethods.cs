using UnityEngine;

/// <summary>
/// A static class that holds all of our extension methods
/// </summary>
public static class ExtensionMethods
{
    public static Vector2 GetRectWorldSize(this RectTransform rectTransform)
    {
        Vector3[] corner = new Vector3[4];

        rectTransform.GetWorldCorners(corner);

        // World corners run bottom-left, top-left, top-right, bottom-right, so corners 0 and 2
        // span the full rect.
        return new Vector2(corner[2].x - corner[0].x, corner[2].y - corner[0].y);
    }
}
