/*
 * Makes a rigged character mirror a physics-driven Gymnast once per LateUpdate while posing is on.
 * It copies the pelvis pose and places the IK hand and foot targets, spreading each pair sideways
 * along the pelvis forward axis. It then blends the elbow and knee bend hints toward reference
 * points according to how close the hands or ankles are to each blend center, and writes the live
 * joint angles onto the mapped rig bones. Awake caches every child's local pose and the bend
 * hints' rest positions relative to the pelvis. State changes and resets restore that cached pose,
 * and state changes also switch posing, IK and renderers on or off.
 */
using System.Collections.Generic;
using UnityEngine;

public class GymnastPoser : IGameStateReactor 
{
    public Transform RootTransform;
    public Transform PelvisTransform;

    public Transform Target_Left;
    public Transform Target_BendLeftElbow;
    /// <summary>
    /// Elbow hint rest position in PelvisTransform local space, captured in Awake; the other three
    /// base position fields follow the same rule for their own hints.
    /// </summary>
    private Vector3 m_Target_BendLeftElbowBasePos;

    public Transform Target_Right;
    public Transform Target_BendRightElbow;
    private Vector3 m_Target_BendRightElbowBasePos;

    public Transform Target_LeftFoot;
    public Transform Target_BendLeftKnee;
    private Vector3 m_Target_BendLeftKneeBasePos;

    public Transform Target_RightFoot;
    public Transform Target_BendRightKnee;
    private Vector3 m_Target_BendRightKneeBasePos;

    public Gymnast GymnastRef;
    
    public RootMotion.FinalIK.FullBodyBipedIK BipedIKRef;
    /// <summary>
    /// Each entry copies one live joint angle onto one rig bone every LateUpdate while posing is
    /// on.
    /// </summary>
    public JointMap[] JointMaps;

    public Vector3 PelvisRotOffset = Vector3.zero;

    public Vector3 Target_LeftPosOffset = Vector3.zero;
    public Vector3 Target_LeftRotOffset = Vector3.zero;
    public Vector3 Target_RightPosOffset = Vector3.zero;
    public Vector3 Target_RightRotOffset = Vector3.zero;
    /// <summary>
    /// Half the spacing between the two hand targets: each target is pushed this far along pelvis
    /// forward in opposite directions, so 0.25 puts them 0.5 apart.
    /// </summary>
    public float ArmGrabWidth = 0.25f;

    public Vector3 Target_LeftFootRotOffset = Vector3.zero;
    public Vector3 Target_RightFootRotOffset = Vector3.zero;
    /// <summary>
    /// Half the foot spacing, applied the same way as ArmGrabWidth, so 0.15 puts the feet 0.3
    /// apart.
    /// </summary>
    public float LegRestingWidth = 0.15f;

    public PositionalBlend[] ArmBendBlends;
    public PositionalBlend[] LegBendBlends;

    [System.Serializable]
    public class JointMap
    {
        public GymnastJoints.JointName joint;
        public Transform rigJointRef;
        public Vector3 rotOffset = Vector3.zero;
        public Vector3 preRotOffset = Vector3.zero;
        /// <summary>
        /// Multiplies the live angle before it becomes degrees about the X axis; a value of -1
        /// mirrors the rotation.
        /// </summary>
        public float angleScale = 1f;
    }

    /// <summary>
    /// Pulls both bend hints toward leftRef and rightRef as the tracked limb nears center: full
    /// weight inside minRadius, no weight beyond maxRadius, linear in between.
    /// </summary>
    [System.Serializable]
    public class PositionalBlend
    {
        public Transform center;
        public Transform leftRef;
        public Transform rightRef;
        public float minRadius = 0.3f;
        public float maxRadius = 1f;
    }

    
    /// <summary>
    /// One cached local position and rotation, replayed by _restoreBindPose to undo IK and joint
    /// posing.
    /// </summary>
    private class PoseRef
    {
        public Transform transform;
        public Vector3 localPos;
        public Quaternion localRot;
    }

    private List<PoseRef> m_BindPose = new List<PoseRef>();
    /// <summary>
    /// Gates all posing in LateUpdate; OnStateChange sets it, and it stays true until the first
    /// state change.
    /// </summary>
    private bool m_PoseOn = true;

    private void Awake()
    {
        // bookmark all poseable objects for restoring if needed:
        foreach (var t in GetComponentsInChildren<Transform>())
        {
            // add rewind component:
            if (t.GetComponent<Replayable_BasicKinematic>() == null)
            {
                t.gameObject.AddComponent<Replayable_BasicKinematic>();
            }

            // cache base pose - it might not be the BIND pose, since we'll be setting via IK
            PoseRef pr = new PoseRef();
            pr.transform = t;
            pr.localPos = t.localPosition;
            pr.localRot = t.localRotation;
            m_BindPose.Add(pr);
        }

        // find base arm/leg positions:
        m_Target_BendLeftElbowBasePos = PelvisTransform.InverseTransformPoint(Target_BendLeftElbow.position);
        m_Target_BendRightElbowBasePos = PelvisTransform.InverseTransformPoint(Target_BendRightElbow.position);
        m_Target_BendLeftKneeBasePos = PelvisTransform.InverseTransformPoint(Target_BendLeftKnee.position);
        m_Target_BendRightKneeBasePos = PelvisTransform.InverseTransformPoint(Target_BendRightKnee.position);
    }

    public override void OnStateChange(GameState state)
    {
        base.OnStateChange(state);

        // Restoring first means every state starts from the pose cached in Awake rather than from
        // the last IK frame; states other than the three below get only this reset.
        _restoreBindPose();

        // Replay keeps the rig visible with posing and IK off, Play turns both on, and Editor
        // turns both off and hides the renderers.
        if (state == GameState.Replay) 
        {
            m_PoseOn = false;
            BipedIKRef.enabled = false;
            _show(true);
        }
        else if (state == GameState.Play) 
        {
            m_PoseOn = true;
            BipedIKRef.enabled = true;
            _show(true);
        }
        else if (state == GameState.Editor)
        {
            m_PoseOn = false;
            BipedIKRef.enabled = false;
            _show(false);
        }
    }

    public override void OnStateInitLate(GameState state)
    {
        base.OnStateInitLate(state);
    }

    public override void ResetState(GameState state)
    {
        base.ResetState(state);

        _restoreBindPose();
    }

    private void LateUpdate()
    {
        if (m_PoseOn)
        {
            // always attempt to find gymnast reference:
            if (GymnastRef == null) 
            {
                // Searched every frame until found, so a Gymnast that appears later is still
                // picked up; its debug visuals are hidden once, at the moment it is found.
                GymnastRef = FindObjectOfType<Gymnast>();
                if (GymnastRef != null) 
                {
                    var dbgVis = GymnastRef.GetComponent<GymnastDebugVisuals>();
                    if (dbgVis != null) 
                    {
                        dbgVis.SetVisible(false);
                    }
                }
            }

            if (GymnastRef == null) 
            {
                return;
            }

            // Fetched each frame; the JointMaps loop below calls into it, so the gymnast must
            // carry this component.
            GymnastJoints joints = GymnastRef.GetComponent<GymnastJoints>();

            GymnastBodyPart pelvis = GymnastRef.GetBodyPart(GymnastBodyPart.PartType.Pelvis);
            Vector3 pelvisForward = pelvis.transform.forward;
            // Root and pelvis snap to the physics pelvis position so the IK targets set below are
            // solved around the same body.
            RootTransform.position = pelvis.transform.position;
            PelvisTransform.position = pelvis.transform.position;
            PelvisTransform.rotation = pelvis.transform.rotation * Quaternion.Euler(PelvisRotOffset);

            // arms:
            GymnastBodyPart hands = GymnastRef.GetBodyPart(GymnastBodyPart.PartType.Hand);
            // A single Hand body part drives both hand targets; after each side's local position
            // offset is applied, left is shifted along positive pelvis forward and right along
            // negative.
            Target_Left.position = hands.transform.TransformPoint(Target_LeftPosOffset) + (pelvisForward * ArmGrabWidth);
            Target_Left.rotation = hands.transform.rotation * Quaternion.Euler(Target_LeftRotOffset);
            Target_Right.position = hands.transform.TransformPoint(Target_RightPosOffset) - (pelvisForward * ArmGrabWidth);
            Target_Right.rotation = hands.transform.rotation * Quaternion.Euler(Target_RightRotOffset);

            // feet:
            GymnastBodyPart ankles = GymnastRef.GetBodyPart(GymnastBodyPart.PartType.Foot);
            // Both feet come from the single Foot body part and are separated the same way, by
            // LegRestingWidth.
            Target_LeftFoot.position = ankles.transform.position + (pelvisForward *  LegRestingWidth);
            Target_LeftFoot.rotation = ankles.transform.rotation * Quaternion.Euler(Target_LeftFootRotOffset);
            Target_RightFoot.position = ankles.transform.position - (pelvisForward * LegRestingWidth);
            Target_RightFoot.rotation = ankles.transform.rotation * Quaternion.Euler(Target_RightFootRotOffset);

            // update bend targets to follow hands, ankles:
            _calculateBendTarget(hands.transform.position, ArmBendBlends, 
                m_Target_BendLeftElbowBasePos, m_Target_BendRightElbowBasePos,
                Target_BendLeftElbow, Target_BendRightElbow);

            // Knee hints use the same blend pass, keyed on ankle distance instead of hand
            // distance; both passes run after PelvisTransform is updated because their base
            // positions are pelvis-relative.
            _calculateBendTarget(ankles.transform.position, LegBendBlends,
                m_Target_BendLeftKneeBasePos, m_Target_BendRightKneeBasePos,
                Target_BendLeftKnee, Target_BendRightKnee);

            // apply rigged joints:
            foreach (var j in JointMaps)
            {
                float angle = joints.GetLiveAngle(j.joint);
                // Rotation order is the pre offset, then the scaled angle about X, then rotOffset;
                // for an angle of 30 and an angleScale of -1, the middle term is -30 degrees about
                // X.
                j.rigJointRef.localRotation = Quaternion.Euler(j.preRotOffset) * Quaternion.Euler(angle * j.angleScale, 0f, 0f) * Quaternion.Euler(j.rotOffset);
            }
        }
    }

    /// <summary>
    /// Each blend lerps L and R from their current values toward its own refs, so blends chain in
    /// array order and a later full-weight blend overrides earlier ones; a null array leaves the
    /// hints where they are.
    /// </summary>
    private void _calculateBendTarget(Vector3 limbPos, PositionalBlend[] blends, Vector3 leftBase, Vector3 rightBase, Transform bendLeft, Transform bendRight)
    {
        if (blends == null) 
        {
            return;
        }

        // Start from the rest hints re-projected through the current pelvis.
        Vector3 L = PelvisTransform.TransformPoint(leftBase);
        Vector3 R = PelvisTransform.TransformPoint(rightBase);

        foreach (var b in blends) 
        {
            float dist = Vector3.Distance(limbPos, b.center.position);
            // Passing max first gives 1 at minRadius and 0 at maxRadius; with 0.3 and 1, a
            // distance of 0.65 yields t = 0.5, and the clamp pins closer or farther distances to 1
            // or 0.
            float t = Mathf.Clamp01(Mathf.InverseLerp(b.maxRadius, b.minRadius, dist));

            L = (b.leftRef.position * t) + (L * (1f - t));
            R = (b.rightRef.position * t) + (R * (1f - t));
        }

        // write result to rig references:
        bendLeft.position = L;
        bendRight.position = R;
    }

    private void _restoreBindPose()
    {
        // Walks every transform cached in Awake, including those since moved by IK or by
        // JointMaps.
        foreach (var pr in m_BindPose)
        {
            pr.transform.localPosition = pr.localPos;
            pr.transform.localRotation = pr.localRot;
        }
    }

    private void _show(bool show)
    {
        // Covers renderers on active descendants only, since GetComponentsInChildren skips
        // inactive objects without its includeInactive flag.
        foreach (var r in GetComponentsInChildren<Renderer>())
        {
            r.enabled = show;
        }
    }

    /// <summary>
    /// When selected in the Scene view, draws arm blends in yellow and leg blends in blue.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        if (ArmBendBlends != null) 
        {
            _drawBlends(ArmBendBlends, Color.yellow);
        }

        if (LegBendBlends != null) 
        {
            _drawBlends(LegBendBlends, Color.blue);
        }
    }

    private void _drawBlends(PositionalBlend[] blends, Color col)
    {
        Gizmos.color = col;
        foreach (var s in blends) 
        {
            // Inner circle is drawn opaque and outer circle at quarter alpha; the lines link the
            // center to both reference points.
            _drawCircle(s.center.position, s.minRadius, new Color(col.r, col.g, col.b, 1f));
            _drawCircle(s.center.position, s.maxRadius, new Color(col.r, col.g, col.b, 0.25f));

            Gizmos.color = col;
            Gizmos.DrawLine(s.center.position, s.leftRef.position);
            Gizmos.DrawLine(s.center.position, s.rightRef.position);
        }
    }

    private void _drawCircle(Vector3 pos, float radius, Color c)
    {
        Gizmos.color = c;
        int segments = 16;
        for (int i=0; i<segments; ++i)
        {
            float a = (float)i / (float)segments;
            float b = (float)(i+1) / (float)segments;

            float a1 = Mathf.PI * 2f * a;
            float b1 = Mathf.PI * 2f * b;

            // The circle lies in this transform's local YZ plane and is built from 16 straight
            // chords around the center.
            Gizmos.DrawLine(
                pos + transform.TransformDirection(new Vector3(0f, Mathf.Sin(a1) * radius, Mathf.Cos(a1) * radius)), 
                pos + transform.TransformDirection(new Vector3(0f, Mathf.Sin(b1) * radius, Mathf.Cos(b1) * radius)));
        }
    }
}
