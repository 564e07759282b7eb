/// <summary>
/// Battle sides as Ship.side holds them. A side is also the layer of the ship's hull and cells,
/// and its shields sit on layer side + 2: the enemy uses layers 8 and 10, the hero 9 and 11
/// (12 is "Projectile").
/// </summary>
public static class ShipSide
{
    public const int Hero = 9;
    public const int Enemy = 8;
}
