using System;

/// <summary>
/// Module categories as bits. The leaves are the categories of single modules; Weapons, Defense and
/// System are the three groups (unions of their leaves), and All holds every bit, so a lookup with
/// &amp; finds a module by its leaf or its group. The weapon leaves are the low three bits.
/// The tech tree's column names are aliases of the leaves of the three groups.
/// </summary>
[Flags]
public enum ModuleCategories
{
    Ballistic = 1,
    Missile = 2,
    Energy = 4,
    Armor = 8,
    Shield = 16,
    DefenseSystem = 32,
    Engine = 64,
    Power = 128,
    Utility = 256,
    Support = 512,

    Weapons = Ballistic | Missile | Energy,
    Defense = Armor | Shield | DefenseSystem,
    System = Engine | Power | Utility | Support,
    All = Weapons | Defense | System,

    Cannon = Ballistic,
    Bomb = Missile,
    DeathCannon = Energy,
    Block = Armor,
    SmallBlock = Shield,
    Hull = DefenseSystem,
    RepairKit = Support,
    UtilityModule = Power | Utility
}
