/*
 * A value pair of ints with component-wise + and -, value equality and a hash that agrees with it,
 * so it can serve as a dictionary key.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// A whole-number grid position or size. Serialized as {"x":..,"y":..}.
/// </summary>
[Serializable]
public struct IntVector2
{
    public int x;
    public int y;

    public IntVector2(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    /// <summary>
    /// Kept out of JSON; it is x² + y² with no square root, so (3, 4) gives 25.
    /// </summary>
    [JsonIgnore]
    public int sqrMagnitude
    {
        get { return x * x + y * y; }
    }

    public Vector2 ToVector2()
    {
        return new Vector2(x, y);
    }

    public static IntVector2 operator +(IntVector2 a, IntVector2 b)
    {
        return new IntVector2(a.x + b.x, a.y + b.y);
    }

    public static IntVector2 operator -(IntVector2 a, IntVector2 b)
    {
        return new IntVector2(a.x - b.x, a.y - b.y);
    }

    public static bool operator ==(IntVector2 a, IntVector2 b)
    {
        return a.x == b.x && a.y == b.y;
    }

    public static bool operator !=(IntVector2 a, IntVector2 b)
    {
        return !(a == b);
    }

    public override bool Equals(object obj)
    {
        return obj is IntVector2 && this == (IntVector2)obj;
    }

    public override int GetHashCode()
    {
        // Equal vectors always hash alike; each product may wrap past the int range, which the
        // default unchecked context allows.
        return x * 73856093 ^ y * 19349663;
    }

    public override string ToString()
    {
        return "(" + x + ", " + y + ")";
    }
}
