/*
 * Marks a serialized field with a property attribute that holds no data.
 */
using UnityEngine;

public class EnumFlagsAttribute : PropertyAttribute
{
    public EnumFlagsAttribute() { }
}
