using System;

/// <summary>
/// Which module kinds a grid cell takes and which kind a module is; a cell takes a module when
/// they share a flag. Dual cells carry two flags (their ToString then holds a comma).
/// </summary>
[Flags]
public enum ModuleTypes
{
    None = 0,
    Internal = 1,
    External = 2,
    Engine = 4
}
