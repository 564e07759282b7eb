using ShipBuilding.Modules;

namespace UI
{
    /// <summary>
    /// Sent by Module when it is destroyed (also by the imminent explosion of a whole ship).
    /// </summary>
    public class ModuleDestroyedEvent : EventManager.IEvent
    {
        public Module module;
    }

    /// <summary>
    /// Sent by Module.TakeDamage with the damage left after armour.
    /// </summary>
    public class ModuleDamagedEvent : EventManager.IEvent
    {
        public Module module;
        public float damage;
    }

    /// <summary>
    /// Sent once per module, the first time its health drops under half.
    /// </summary>
    public class ModuleLostHalfHealth : EventManager.IEvent
    {
        public Module module;
    }
}
