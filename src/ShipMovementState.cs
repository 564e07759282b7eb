using System;
using UnityEngine;

/// <summary>
/// One AI movement behaviour picked by ShipMovementManager. Subclasses set the thrust direction
/// (ship-local) and the wanted heading relative to the current one, then call base.Update, which
/// advances the state's clock and asks the completion delegate whether the state is done.
/// </summary>
public abstract class ShipMovementState
{
    public class CompletionEvalData
    {
        public Ship owner;
        /// <summary>How far (0..180 degrees) the ship still is from the heading this state wants.</summary>
        public float relativeAngleToTarget;
        public float distanceToTarget;
        /// <summary>Seconds since the state was entered.</summary>
        public float time;
    }

    private readonly ShipMovementState m_nextState;
    private readonly Func<CompletionEvalData, bool> m_completionDelegate;
    private readonly CompletionEvalData m_evalData = new CompletionEvalData();
    private float m_time;
    private bool m_isComplete;
    private float m_strafeSide = 1f;

    protected Vector2 m_relativeDirection;
    protected float m_relativeAngle;

    protected ShipMovementState(ShipMovementState nextState, Func<CompletionEvalData, bool> completionDelegate)
    {
        m_nextState = nextState;
        m_completionDelegate = completionDelegate;
    }

    public bool isComplete { get { return m_isComplete; } }
    public ShipMovementState nextState { get { return m_nextState; } }
    public Vector2 relativeDirection { get { return m_relativeDirection; } }
    public float relativeAngle { get { return m_relativeAngle; } }

    public virtual void Enter()
    {
        m_time = 0f;
        m_isComplete = false;
        // Strafing states keep one side for the whole time they run.
        m_strafeSide = UnityEngine.Random.value < 0.5f ? -1f : 1f;
    }

    public virtual void Exit()
    {
    }

    /// <summary>
    /// Runs from Ship.FixedUpdate, so the clock advances by the physics step.
    /// </summary>
    public virtual void Update(Ship owner, Ship target, float relativeAngleToEnemy, float distanceToEnemy)
    {
        m_time += Time.fixedDeltaTime;

        // The wanted heading is folded into -180..180; its size is the angle still to turn.
        float angle = m_relativeAngle % 360f;
        if (angle > 180f)
        {
            angle -= 360f;
        }
        else if (angle < -180f)
        {
            angle += 360f;
        }

        m_evalData.owner = owner;
        m_evalData.relativeAngleToTarget = Mathf.Abs(angle);
        m_evalData.distanceToTarget = distanceToEnemy;
        m_evalData.time = m_time;
        m_isComplete = m_completionDelegate != null && m_completionDelegate(m_evalData);
    }

    /// <summary>
    /// Signed degrees from the owner's up axis to the target (positive: target to the left).
    /// </summary>
    protected float CalculateRelativeAngleToTarget(Ship owner, Ship target)
    {
        return Utils.MathUtil.RelativeAngle(owner.gameObject, target.gameObject);
    }

    /// <summary>
    /// Ship-local thrust that moves forward and sideways at once, to the side chosen on Enter.
    /// </summary>
    protected Vector2 RelativeVector(Ship owner, Ship target)
    {
        return new Vector2(m_strafeSide, 1f).normalized;
    }
}
