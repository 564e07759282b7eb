using UnityEngine;

/// <summary>
/// Brakes (thrusts against its own drift) while turning to face the enemy.
/// </summary>
public class StopTurnToEnemy : ShipMovementState
{
    public StopTurnToEnemy(ShipMovementState nextState, System.Func<CompletionEvalData, bool> completionDelegate) : base(nextState, completionDelegate)
    {
    }

    public override void Update(Ship owner, Ship target, float relativeAngleToEnemy, float distanceToEnemy)
    {
        m_relativeDirection = Vector2.zero;
        Rigidbody2D body = owner.GetComponent<Rigidbody2D>();
        if (body != null && body.velocity.magnitude > 0.1f)
        {
            // World velocity expressed in the ship's axes, reversed.
            Vector2 up = owner.transform.up;
            Vector2 right = new Vector2(up.y, -up.x);
            Vector2 velocity = body.velocity;
            m_relativeDirection = -new Vector2(velocity.x * right.x + velocity.y * right.y, velocity.x * up.x + velocity.y * up.y).normalized;
        }

        m_relativeAngle = CalculateRelativeAngleToTarget(owner, target);
        base.Update(owner, target, relativeAngleToEnemy, distanceToEnemy);
    }
}
