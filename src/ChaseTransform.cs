/*
 * Pulls this object toward Target in each physics step with a damped spring per axis. Position and
 * velocity are kept in fields, not read back from the transform, so outside changes to the
 * transform are overwritten in the next step. SnapNow sets that state to the target with zero
 * velocity.
 */
using UnityEngine;

public class ChaseTransform : MonoBehaviour {
    public Transform Target;
    public float SpringFrequency = 10;
    public float SpringDamping = 1;

    private Vector3 m_Pos;
    private Vector3 m_Vel;

    void FixedUpdate() {
        if (Target == null) {
            return;
        }
        // Each of x, y and z is integrated on its own, with the same frequency and damping.
        for (int i = 0; i < 3; i++) {
            float p = m_Pos[i];
            float v = m_Vel[i];
            WelleniaMath.calcDampedSimpleHarmonicMotion(ref p, ref v,
                                                    Target.position[i], Time.fixedDeltaTime,
                                                    SpringFrequency, SpringDamping);
            m_Pos[i] = p;
            m_Vel[i] = v;
        }
        transform.position = m_Pos;
    }

    // Sometimes when you tp from one place to another, you can see it.
    public void SnapNow() {
        // m_Pos starts at zero, so before a snap the object springs in from the origin. This call
        // needs a non-null Target.
        m_Pos = Target.position;
        m_Vel = Vector3.zero;
    }
}
