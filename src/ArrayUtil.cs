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

		// Floors after combining, so fractional x and y can land in neighbouring cells.
		return Mathf.FloorToInt(x + y * width);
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
		// Never returns 0, so equal distances are not treated as ties.
		return 	a.distance < b.distance ? -1 : 1;
	}
}
