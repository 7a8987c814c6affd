using UnityEngine;

/// <summary>
/// Keeps a swinging bar's joint target at its current angle, so the joint does not pull the bar
/// back to where it started.
/// </summary>
public class SlackTrapeze : IGameStateReactor
{
    public Rigidbody BarBodyRef;
    public Rigidbody AnchorBodyRef;
    public ConfigurableJoint BarJointRef;

    float m_StartAngle;

    bool m_InEditor = false;
    bool m_InGame = false;

    VisualRope[] m_Ropes;

    void Awake() {
        m_Ropes = GetComponentsInChildren<VisualRope>();
    }

    void FixedUpdate() {
        if (m_InGame) {
            //track the angle, subtract the starting angle
            float rotationAngle = (_calculateAngle() - m_StartAngle) * Mathf.Rad2Deg;

            //reset the idle target to match this angle
            BarJointRef.targetRotation = Quaternion.Euler(0, 0, rotationAngle);
        }
        else if (m_InEditor) {
            //when in the level editor, move the ropes back
            foreach (var r in m_Ropes) {
                // In the editor the ropes are reset on every physics step, which keeps them at
                // their rest shape.
                r.ResetRope();
            }
        }
    }

    public override void OnStateChange(GameState state) {
        base.OnStateChange(state);
    }

    public override void OnStateInitLate(GameState state) {
        base.OnStateInitLate(state);

        if (state == GameState.Game) {
            m_InGame = true;
            m_InEditor = false;

            //enable the ropes and reset them
            foreach (var r in m_Ropes) {
                r.AutoSimulate = true;
                r.ResetRope();
            }

            //cache the starting angle
            m_StartAngle = _calculateAngle();
        }
        else {
            //switching to another mode
            m_InGame = false;
            // Replay and other states are neither game nor editor, so their ropes stay frozen and
            // are not reset.
            m_InEditor = state == GameState.Editor;

            foreach (var r in m_Ropes) {
                r.AutoSimulate = false;
            }
        }
    }

    public override void ResetState(GameState state) {
        base.ResetState(state);
    }

    float _calculateAngle() {
        // The conversion to Vector2 drops z, so the angle lies in the XY plane.
        Vector2 diff = AnchorBodyRef.transform.position - BarBodyRef.transform.position;

        // Atan2(x, y) measures from +y toward +x: an anchor straight above gives 0, and a diff of
        // (1, 1) gives π/4.
        return Mathf.Atan2(diff.x, diff.y);
    }
}
