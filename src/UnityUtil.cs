using UnityEngine;

public static class UnityUtil
{
    /// <summary>
    /// A copy of original that keeps its name (no "(Clone)" suffix).
    /// </summary>
    public static T Instantiate<T>(T original) where T : Object
    {
        T copy = Object.Instantiate(original);
        copy.name = original.name;
        return copy;
    }
}
