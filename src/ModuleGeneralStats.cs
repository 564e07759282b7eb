/// <summary>
/// A module's rating shown as five dots; the value n lights dots 0..n. Off hides the stat.
/// </summary>
public enum ModuleGeneralStats
{
    Off = -1,
    VeryLow = 0,
    Low = 1,
    Medium = 2,
    High = 3,
    VeryHigh = 4
}
