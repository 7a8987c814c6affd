/*
 * Sets up one physics limb of the gymnast: on Awake it finds the Gymnast on this object or a
 * parent and tunes its Rigidbody. Each physics step it pins the limb to the z = 0 plane. It
 * forwards every collision and trigger callback to that Gymnast, tagged as Enter, Stay or Exit.
 */
using UnityEngine;

public class GymnastBodyPart : MonoBehaviour
{
    public enum PartType
    {
        Head,
        Torso,
        Arm,
        Leg,
        Hand,
        Foot,
        Pelvis,
        UpperArm,
        Femur,
        Toes
    }

    public float             StunImpactRequiredMagnitudeFactor = 1.0f;
    public PartType          partType                          = PartType.Torso;

    private Rigidbody m_RB;
    protected Gymnast m_Gymnast;

    private void Awake()
    {
        m_Gymnast               = GetComponentInParent<Gymnast>();
        m_RB                    = GetComponent<Rigidbody>();
        // A cap of 999.9 rad/s effectively lifts Unity's low default limit, so fast swings and
        // spins are not clamped.
        m_RB.maxAngularVelocity = 999.9f;
        m_RB.angularDrag        = 0.001f;
        m_RB.drag               = 0.0f;
    }

    private void FixedUpdate()
    {
        // The position is written directly rather than through a force, so any z drift from joints
        // or collisions snaps back each step.
        Vector3 pos = m_RB.position;
        pos.z        = 0.0f;
        m_RB.position = pos;
    }

    private void OnCollisionEnter(Collision collision)
    {
        m_Gymnast.BodyPartCollision(this, collision, Gymnast.CollisionEventType.Enter);
    }

    private void OnCollisionStay(Collision collision)
    {
        m_Gymnast.BodyPartCollision(this, collision, Gymnast.CollisionEventType.Stay);
    }

    private void OnCollisionExit(Collision collision)
    {
        m_Gymnast.BodyPartCollision(this, collision, Gymnast.CollisionEventType.Exit);
    }

    private void OnTriggerEnter(Collider col)
    {
        m_Gymnast.BodyPartTrigger(this, col, Gymnast.CollisionEventType.Enter);
    }

    private void OnTriggerStay(Collider col)
    {
        m_Gymnast.BodyPartTrigger(this, col, Gymnast.CollisionEventType.Stay);
    }

    private void OnTriggerExit(Collider col)
    {
        m_Gymnast.BodyPartTrigger(this, col, Gymnast.CollisionEventType.Exit);
    }
}
