/// <summary>
/// The player's side as older battle UI names it; the same value as ShipSide.Hero.
/// </summary>
public static class Side
{
    public const int Player = ShipSide.Hero;
}
