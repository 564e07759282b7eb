/// <summary>
/// Singleton component that declares no members of its own.
/// </summary>
public class Cheats : BehaviourSingleton<Cheats> 
{

}
