/*
 * Ship movement AI made of small states and a manager that picks among them. Each state subclass
 * sets a desired relative direction and heading in Update and then hands off to the base
 * ShipMovementState. Every state is built with an optional next state and a completion delegate.
 * ShipMovementManager keeps states tagged with angle and distance ranges. When the current state
 * completes, the manager follows its next-state link or picks at random among states whose ranges
 * contain the current absolute angle and distance. It exposes the current state's requested
 * direction and angle, or zero when no state is active.
 */
using UnityEngine;
using System.Collections.Generic;

public class BackwardTurnToEnemy : ShipMovementState {
    public BackwardTurnToEnemy(ShipMovementState nextState, System.Func<CompletionEvalData, bool> completionDelegate) : base(nextState, completionDelegate) {

    }

    public override void Update(Ship owner, Ship target, float relativeAngleToEnemy, float distanceToEnemy) {
        // With maxRange 10, a distance of 25 gives 12.5 > 10, so the ship moves relative up;
        // within twice maxRange it moves relative down while still turning toward the target.
        if ((distanceToEnemy * 0.5f) > owner.maxRange) {
            m_relativeDirection = Vector3.up;
        } else {
            m_relativeDirection = Vector3.down;
        }

        m_relativeAngle = CalculateRelativeAngleToTarget(owner, target);
        base.Update(owner, target, relativeAngleToEnemy, distanceToEnemy);
    }
}

public class DriftTurnToEnemy : ShipMovementState {
    public DriftTurnToEnemy(ShipMovementState nextState, System.Func<CompletionEvalData, bool> completionDelegate) : base(nextState, completionDelegate) {

    }

    public override void Update(Ship owner, Ship target, float relativeAngleToEnemy, float distanceToEnemy) {
        // A zero direction requests no thrust, so the ship only turns toward the target.
        m_relativeDirection = Vector3.zero;
        m_relativeAngle = CalculateRelativeAngleToTarget(owner, target);
        base.Update(owner, target, relativeAngleToEnemy, distanceToEnemy);
    }
}

public class ForwardAwayFromEnemy : ShipMovementState {
    public ForwardAwayFromEnemy(ShipMovementState nextState, System.Func<CompletionEvalData, bool> completionDelegate) : base(nextState, completionDelegate) {

    }

    public override void Update(Ship owner, Ship target, float relativeAngleToEnemy, float distanceToEnemy) {
        m_relativeDirection = Vector3.up;
        // Adding 180 points the requested heading directly away from the target.
        m_relativeAngle = CalculateRelativeAngleToTarget(owner, target) + 180;
        base.Update(owner, target, relativeAngleToEnemy, distanceToEnemy);
    }

    public override void Enter() {
        base.Enter();
    }
}

public class ForwardStrafeTurnToEnemy : ShipMovementState {
    public ForwardStrafeTurnToEnemy(ShipMovementState nextState, System.Func<CompletionEvalData, bool> completionDelegate) : base(nextState, completionDelegate) {

    }

    public override void Update(Ship owner, Ship target, float relativeAngleToEnemy, float distanceToEnemy) {
        // The movement direction comes from the base RelativeVector helper rather than a fixed
        // axis.
        m_relativeDirection = RelativeVector(owner, target);
        m_relativeAngle = CalculateRelativeAngleToTarget(owner, target);
        base.Update(owner, target, relativeAngleToEnemy, distanceToEnemy);
    }
}

public class ForwardTurnToEnemy : ShipMovementState {
    public ForwardTurnToEnemy(ShipMovementState nextState, System.Func<CompletionEvalData, bool> completionDelegate) : base(nextState, completionDelegate) {
    }

    public override void Update(Ship owner, Ship target, float relativeAngleToEnemy, float distanceToEnemy) {
        m_relativeDirection = Vector3.up;
        m_relativeAngle = CalculateRelativeAngleToTarget(owner, target);
        base.Update(owner, target, relativeAngleToEnemy, distanceToEnemy);
    }
}

/// <summary>
/// Update matches ForwardTurnToEnemy; when this state ends depends only on the delegate and next
/// state given at construction.
/// </summary>
public class ForwardTurnToEnemyUntilAtRange : ShipMovementState {
    public ForwardTurnToEnemyUntilAtRange(ShipMovementState nextState, System.Func<CompletionEvalData, bool> completionDelegate) : base(nextState, completionDelegate) {
    }

    public override void Update(Ship owner, Ship target, float relativeAngleToEnemy, float distanceToEnemy) {
        m_relativeDirection = Vector3.up;
        m_relativeAngle = CalculateRelativeAngleToTarget(owner, target);
        base.Update(owner, target, relativeAngleToEnemy, distanceToEnemy);
    }
}

public class ShipMovementManager {
    /// <summary>
    /// Angle and distance window in which a state may be chosen; both ranges include their ends.
    /// </summary>
    private class StateItem {
        public float minAngle;
        public float maxAngle;

        public float minDistance;
        public float maxDistance;

        public ShipMovementState state;
    }

    # region members
    private ShipMovementState m_currentState;

    /// <summary>
    /// Choice history: the state chosen last and the one chosen before it, used to keep one state
    /// from being picked every other time.
    /// </summary>
    private ShipMovementState m_lastState;
    private ShipMovementState m_beforeLastState;
    private List<StateItem> m_states = new List<StateItem>();
    # endregion

    public void ChangeState(float relativeAngleToEnemy, float distanceToEnemy) {
        if(m_currentState != null) {
            m_currentState.Exit();
        }

        // The absolute value lets one range cover both sides, so -40 and 40 both match a 0..45
        // window.
        float angle = Mathf.Abs(relativeAngleToEnemy);
        List<ShipMovementState> availableStates = new List<ShipMovementState>();
        foreach(StateItem item in m_states) {
            // Ranges are inclusive at both ends.
            if(angle >= item.minAngle && angle <= item.maxAngle && distanceToEnemy >= item.minDistance && distanceToEnemy <= item.maxDistance) {
                availableStates.Add(item.state);
            }
        }
        // The state used two choices ago is left out when others fit, so two states cannot simply
        // alternate.
        if(availableStates.Exists(s => s != m_beforeLastState)) {
            availableStates.RemoveAll(s => s == m_beforeLastState);
        }

        // When nothing fits, m_currentState stays on the state that was just exited, and no Enter
        // is called.
        if(availableStates.Count > 0) {
            // The int overload excludes its upper bound, so every fitting entry can be chosen; a
            // state added under several overlapping ranges is proportionally more likely.
            m_currentState = availableStates[Random.Range(0, availableStates.Count)];
            m_currentState.Enter();
            // Only states chosen here are recorded; states reached through nextState links do not
            // shift the history.
            m_beforeLastState = m_lastState;
            m_lastState = m_currentState;
        }
    }

    #region public interface

    # region properties

    public Vector2 requestedRelativeDirection {
        get {
            return m_currentState != null ? m_currentState.relativeDirection : Vector2.zero;
        }
    }

    public float requestedRelativeAngle {
        get {
            return m_currentState != null ? m_currentState.relativeAngle : 0;
        }
    }
    # endregion

    /// <summary>
    /// Entries are never deduplicated, so the same state may appear under several ranges.
    /// </summary>
    public void AddState(float minAngle, float maxAngle, float minDistance, float maxDistance, ShipMovementState state) {
        m_states.Add(new StateItem() { maxAngle = maxAngle, minAngle = minAngle, maxDistance = maxDistance, minDistance = minDistance, state = state });
    }

    public void Update(Ship owner, Ship target, float relativeAngleToEnemy, float distanceToEnemy) {
        if(m_currentState != null && m_currentState.isComplete) {
            if(m_currentState.nextState == null) {
                ChangeState(relativeAngleToEnemy, distanceToEnemy);
            } else {
                // A linked next state takes over without Exit on the finished state or Enter on
                // the new one.
                m_currentState = m_currentState.nextState;
            }
        }
        if(m_currentState != null) {
            m_currentState.Update(owner, target, relativeAngleToEnemy, distanceToEnemy);
            // A state that completes during its own Update is replaced by ChangeState at once; its
            // nextState is followed only when completion is found at the start of a later call.
            if(m_currentState.isComplete) {
                ChangeState(relativeAngleToEnemy, distanceToEnemy);
            }
        } else {
            // The first call, or any call with no current state, picks a state from the ranges.
            ChangeState(relativeAngleToEnemy, distanceToEnemy);
        }
    }

    public override string ToString() {
        // Returns the current state's text or the literal "null" when no state is set.
        return m_currentState != null ? m_currentState.ToString() : "null";
    }
    # endregion
}
