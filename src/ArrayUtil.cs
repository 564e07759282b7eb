using UnityEngine;

/// <summary>
/// Class used for manipulating array related objects
/// </summary>
public class ArrayUtil
{
	/// <summary>
	/// Returns the one dimensional array index from two dimensional position
	/// </summary>
	public static int GetIndex(float x, float y, float width, float height)
	{
		// Points outside the grid return -1 instead of wrapping into another row.
		if (x < 0 || x >= width || y < 0 || y >= height)
			return -1;

		// The row is floored before it is multiplied, so a fractional y stays in its row.
		return Mathf.FloorToInt(x + Mathf.Floor(y) * width);
	}

	/// <summary>
	/// Returns the one dimensional array index from two dimensional position
	/// </summary>
	public static int GetIndex(int x, int y, int width, int height)
	{
		if (x < 0 || x >= width || y < 0 || y >= height)
			return -1;

		return x + y * width;
	}
	
	public static int HitDistanceSort (RaycastHit2D a, RaycastHit2D b) {
		// Equal distances are ties, so an element compared with itself returns 0.
		return 	a.distance.CompareTo(b.distance);
	}
}
