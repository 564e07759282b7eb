/// <summary>
/// Sent by EffectManager.SpawnExplosion; lights react to the size of the blast.
/// </summary>
public class ExplosionOccuredEvent : EventManager.IEvent
{
    public float explosionRadius;
}
