/*
 * Drives a ragdoll's ConfigurableJoints toward per-joint target angles in degrees. Callers set
 * targets, which are clamped to each joint's angular X limits plus padding. Each physics step the
 * current angle moves toward its target by at most MaxJointSpeed degrees per second and is written
 * as the joint's target rotation, with spring, damper and max force from its PoweredJoint
 * settings. Live data is indexed by JointName and built in Start; before then the accessors that
 * check for it return defaults or do nothing.
 */
using System;
using UnityEngine;

public class GymnastJoints : MonoBehaviour
{
    public enum JointName : int
    {
        Neck,
        Stomach,
        Waist,
        Knee,
        Ankle,
        Shoulder,
        Elbow,
        Wrist,
        Toes,
        SIZE,
        None = SIZE
    }

    [Serializable]
    public class PoweredJoint
    {
        public ConfigurableJoint     jointRef;
        public JointName             jointName = JointName.SIZE;
        public float                 Spring    = 100.0f;
        public float                 Damper    = 10.0f;
        public float                 MaxTorque = 500.0f;
    }
    private class LiveJoint
    {
        public ConfigurableJoint    hingeRef;
        public PoweredJoint         pjRef;
        /// <summary>
        /// targetAngle is the clamped request; currentAngle is the rate-limited value actually sent
        /// to the joint drive.
        /// </summary>
        public float                targetAngle;
        public float                currentAngle;
        public Vector2              connectedAnchor = Vector2.zero;
        /// <summary>
        /// springFactor scales only the drive's maximum force, not spring or damper.
        /// </summary>
        public float                springFactor    = 1.0f;
    }

    public  PoweredJoint[]  PoweredJointList;
    public float            MaxJointSpeed                   = 360.0f;
    public float            AngleCalculationDistance        = 0.5f;
    public float            GizmoOffsetDistance             = 0.1f;

    private LiveJoint[]     m_LiveJoints;
    /// <summary>
    /// Lets targets exceed the joint limits by 10 degrees: with limits -90..90, a request of 120
    /// becomes 100.
    /// </summary>
    private static float sLimitPadding = 10.0f;

    private void Start()
    {
        // The joint rigidbodies are static during their first update - so even if the joint says they'd push
        // the character in certain directions, the rigidbodies don't move anywhere. Easy fix: Just don't
        // set up the joints until the first frame. This is MUCH better to do than make our own user scripts
        // have to do this, because then they might forget and it's hard to catch later on.
        _setupJoints();
    }

    private void FixedUpdate()
    {
        for (int jnIdx = 0; jnIdx < m_LiveJoints.Length; ++jnIdx)
        {
            var jointData   = m_LiveJoints[jnIdx];
            _updateJoint(jointData, jnIdx == (int)JointName.Shoulder);
        }
    }

    public void SetTargetAngleNormalized(JointName jointName, float normalizedAngle)
    {
        var hj          = m_LiveJoints[(int)jointName];
        // 0 gives the low limit, 1 the high limit and 0.5 their midpoint; Lerp clamps, so the
        // padding does not apply.
        hj.targetAngle  = Mathf.Lerp(hj.hingeRef.lowAngularXLimit.limit, hj.hingeRef.highAngularXLimit.limit, normalizedAngle);
    }

    public void SetTargetAngle(JointName jointName, float angle)
    {
        if(m_LiveJoints == null)
        {
            return;
        }

        var joint       = m_LiveJoints[(int)jointName];
        joint.targetAngle = Mathf.Clamp(angle, joint.hingeRef.lowAngularXLimit.limit - sLimitPadding, joint.hingeRef.highAngularXLimit.limit + sLimitPadding);
    }

    public bool IsAngleInRange(JointName jointName, float angle)
    {
        if (m_LiveJoints == null)
        {
            return true;
        }

        var joint = m_LiveJoints[(int)jointName];
        // Uses the same padded range as SetTargetAngle, so true means that call would keep the
        // angle unchanged.
        return angle >= joint.hingeRef.lowAngularXLimit.limit - sLimitPadding && angle <= joint.hingeRef.highAngularXLimit.limit + sLimitPadding;
    }
    
    public float GetTargetAngle(JointName jointName)
    {
        if (m_LiveJoints == null)
        {
            return 0.0f;
        }

        // Returns the clamped target, not the rate-limited angle the joint is moving through.
        return m_LiveJoints[(int)jointName].targetAngle;
    }

    /// <summary>
    /// Measures the angle between this joint's right axis and its connected body's right axis
    /// through the dot product, with the sign from the cross product's z negated. For A = (1,0,0)
    /// and B = (0,1,0) the cross z is +1, giving -90. When the Stomach joint's forward faces away
    /// from world +z, the result becomes 360 minus that value.
    /// </summary>
    public float GetLiveAngle(JointName jointName)
    {
        if(m_LiveJoints == null)
        {
            return 0.0f;
        }

        var upper       = m_LiveJoints[(int)JointName.Stomach];
        var lower       = m_LiveJoints[(int)jointName];

        var upperForward    = upper.hingeRef.transform.forward;

        var A           = lower.hingeRef.transform.right;
        var B           = lower.hingeRef.connectedBody.transform.right;
        var AxB         = Vector3.Cross(A, B);
        var acosAngle   = Mathf.Acos(Mathf.Clamp(Vector3.Dot(A, B), -1.0f, 1.0f)) * Mathf.Rad2Deg * -Mathf.Sign(AxB.z);
        var isPositiveSigned = Vector3.Dot(upperForward, Vector3.forward) > 0.0f;
        return !isPositiveSigned ? 360.0f - acosAngle : acosAngle;
    }

    public void SetSpringFactor(JointName jointName, float factor)
    {
        if (m_LiveJoints == null)
        {
            return;
        }

        // A factor of 0.5 halves the drive's maximum force from the next physics step on.
        m_LiveJoints[(int)jointName].springFactor  = factor;
    }

    private void _setupJoints()
    {
        // One slot per JointName; a later list entry with the same name replaces an earlier one.
        m_LiveJoints    = new LiveJoint[(int)JointName.SIZE];
        foreach (var poweredJoint in PoweredJointList)
        {
            var jn          = (int)poweredJoint.jointName;
            var rb          = poweredJoint.jointRef.GetComponent<Rigidbody>();

            LiveJoint jointData = new LiveJoint();
            jointData.pjRef = poweredJoint;
            jointData.targetAngle = 0.0f;
            jointData.hingeRef = poweredJoint.jointRef;

            // A point AngleCalculationDistance along the joint's local x from its anchor, stored
            // in the connected body's local space with z dropped by the Vector2 cast.
            var anchorWorld = poweredJoint.jointRef.transform.TransformPoint(
                poweredJoint.jointRef.anchor + new Vector3(AngleCalculationDistance, 0.0f, 0.0f));
            jointData.connectedAnchor = (Vector2)poweredJoint.jointRef.connectedBody.transform.InverseTransformPoint(anchorWorld);
            m_LiveJoints[jn] = jointData;
        }
    }

    private void _updateJoint(LiveJoint joint, bool doDebug)
    {
        // Step towards target angle
        joint.currentAngle = Mathf.MoveTowards(joint.currentAngle, joint.targetAngle, MaxJointSpeed * Time.fixedDeltaTime);

        // Set joint drive and target rotation
        var drive                   = joint.hingeRef.angularXDrive;
        drive.positionSpring        = joint.pjRef.Spring;
        drive.positionDamper        = joint.pjRef.Damper;
        drive.maximumForce          = joint.pjRef.MaxTorque * joint.springFactor;
        joint.hingeRef.angularXDrive          = drive;
        // The target is a rotation about the joint's local X axis, matching the angular X limits
        // used for clamping.
        joint.hingeRef.targetRotation         = Quaternion.Euler(joint.currentAngle, 0.0f, 0.0f);
    }

    private void OnDrawGizmosSelected()
    {
        if(m_LiveJoints == null)
        {
            return;
        }
    }
}
