/// <summary>
/// How well a weapon does against a defense, or a defense against a weapon kind, worst first.
/// </summary>
public enum ModuleStats
{
    Useless,
    Weak,
    Average,
    Good,
    Excellent,
    Perfect
}
