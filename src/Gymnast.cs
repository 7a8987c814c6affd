/*
 * Drives a ragdoll gymnast. It finds its body parts on wake-up, pins the hand to a grabbable with
 * a hinge joint when the hand's trigger touches one, and detaches it on action, reset or knockout.
 * Collision callbacks from the body parts feed a bounded log of significant impacts, which drives
 * win-mat landing, stun and knockout. FixedUpdate then runs the mat rest timer, stun spring
 * blending, delayed collision re-enabling, knee-hang detection and the on-ground check, reporting
 * outcomes to the game manager. Snapshots taken at Start or at a checkpoint restore rigidbody
 * state on reset.
 */
using System.Collections.Generic;
using UnityEngine;
using Rewired;

public class Gymnast : MonoBehaviour
{
    public ManagerGame GameRef;

    /// <summary>
    /// Filled once in Awake from every GymnastBodyPart under this object; GetBodyPart, the mat rest
    /// check and the joint lookups all scan this list.
    /// </summary>
    private List<GymnastBodyPart> m_BodyParts = new List<GymnastBodyPart>();
    /// <summary>
    /// If several parts share the Hand type, Awake keeps the last one found; m_Forearm likewise
    /// keeps the last part of type Arm.
    /// </summary>
    private GymnastBodyPart m_Hand;
    private GymnastBodyPart m_Forearm;
    public GymnastBodyPart TorsoRef;

    /// <summary>
    /// The Loose spring pair applies to LooseSpring grabbables and the Hard pair to every other
    /// type except FreeSpin, which gets no spring at all.
    /// </summary>
    [Header("Grabbing")]
    public float LooseGrabSpring = 150;
    public float LooseGrabDamper = 20;
    public float HardGrabSpring = 2000;
    public float HardGrabDamper = 200;
    /// <summary>
    /// Seconds after a release before the released object's collider collides with the hand and
    /// forearm again; until then that collider also cannot be grabbed.
    /// </summary>
    public float BarRegrabCooldown = 0.1f;
    /// <summary>
    /// Seconds after any release before the hand may grab anything, compared against
    /// m_BarReleaseTime.
    /// </summary>
    public float BarNewGrabCooldown = 0.2f;

    /// <summary>
    /// Non-null only between _grab and _release, in step with m_HandGrabJoint.
    /// </summary>
    private Grabbable m_HandGrabbedObj = null;
    private HingeJoint m_HandGrabJoint;
    private Collider m_HandCollider;
    private Collider m_ForearmCollider;
    /// <summary>
    /// Time.time of the last release; -1 means none, so the new-grab cooldown check passes from the
    /// very first frame.
    /// </summary>
    private float m_BarReleaseTime = -1;

    /// <summary>
    /// A pending restoration of contact between a released object's collider and the hand and
    /// forearm colliders, due at fixed time reenableTime.
    /// </summary>
    private class CollisionReEnable
    {
        public Collider col;
        public float reenableTime;
    }

    private List<CollisionReEnable> m_ColReenableList = new List<CollisionReEnable>();

    [Header("Knee Hand Detection")]
    public SphereCollider KneeHangDetectorCollider;
    /// <summary>
    /// The knee sphere must keep finding some grabbable for this many seconds in a row before
    /// IsKneeHanging turns true.
    /// </summary>
    public float KneeHangTimeThreshold = 0.6667f;
    /// <summary>
    /// Buffer for OverlapSphereNonAlloc; overlaps beyond its 16 slots are not reported.
    /// </summary>
    private Collider[] m_KneeHangColliderList = new Collider[16];
    private Grabbable m_KneeHangGrabbable = null;
    private float m_KneeHangElapsed = 0;

    /// <summary>
    /// Compared against impulse divided by the fixed step, so it is an average contact force over
    /// one physics step.
    /// </summary>
    public float SignificantCollisionThreshold = 3;

    private class SignificantCollision
    {
        public GymnastBodyPart bodyPart;
        public Collider otherCollider;
        public Vector3 point;
        public float impact;
        public float impactTime;
        public LandingMat landingMat;
    }

    /// <summary>
    /// Capacity of the impact log, read in Awake to size m_CollisionLog; m_CollisionLogSize counts
    /// filled entries, oldest at index 0 and newest at count-1.
    /// </summary>
    public int CollisionLogSize = 32;
    private SignificantCollision[] m_CollisionLog;
    private int m_CollisionLogSize;

    [Header("Landing Detection")]
    public float LandingMatRestVel = 2;
    public float LandingMatRestOmega = 1;
    public float LandingMatRestTime = 1.0f;
    private LandingMat m_TargetMat = null;
    private float m_TargetMatHitTime = 0.0f;
    private float m_TargetMatRestTimer = 0.0f;
    /// <summary>
    /// Only the first win-mat hit of a run arms the landing check; this flag is cleared only by
    /// OnResetPressed.
    /// </summary>
    private bool m_HaveHitTarget = false;

    [Header("K.O. System")]
    public float KOImpactMag = 30;
    public float MinImpactStunDuration = 1;
    public float MaxImpactStunDuration = 3;
    public float BaseImpactStunMag = 30;
    public float MaxImpactStunMag = 50;
    /// <summary>
    /// Both curves are sampled with t in 0..1 and their product scales every joint spring during a
    /// stun.
    /// </summary>
    public AnimationCurve StunInJointPowerFactorCurve;
    public AnimationCurve StunOutJointPowerFactorCurve;
    public float StunTransitionDuration = 0.33f;
    public GymnastKOEffect KOEffectRef;

    // local state
    private bool m_KOed = false;
    private bool m_Stunned = false;
    private float m_StunTimeElapsed = 0;
    private float m_StunTimeDuration = 0;

    [Header("On Ground Detection")]
    public float OnGroundVelocitySmoothing = 0.3f;
    public float OnGroundVelocityThreshold = 3;
    public float OnGroundDuration = 1.0f;

    bool m_CollisionResetPending = false;
    bool m_OnGround = false;
    float m_OnGroundTimer = 0;
    Vector3 m_OnGroundSmoothedVel = Vector3.zero;
    GymnastJoints m_Joints;

    private ResetSnapshot m_ResetSnapshot = new ResetSnapshot();
    private ResetSnapshot m_CheckpointSnapshot = new ResetSnapshot();

    [Header("Trajectory Preview")]
    public TrajectoryPreview TrajectoryPreviewPrefab;
    TrajectoryPreview m_TrajectoryPreview;
    bool m_IsFocused;

    public class ResetSnapshot
    {
        public class PartSnapshot
        {
            public GymnastBodyPart partRef;
            public Vector3 pos;
            public Quaternion angle;
            public Vector3 vel;
            public Vector3 omega;
        };

        public List<PartSnapshot> Parts = new List<PartSnapshot>();
        public Grabbable GrabbedObj;

        /// <summary>
        /// Records position, rotation and linear and angular velocity of each GymnastBodyPart
        /// rigidbody under the gymnast, plus the grabbed object if a hand joint exists.
        /// </summary>
        public void Capture(Gymnast gymnast)
        {
            Parts.Clear();
            GrabbedObj = gymnast.IsGrabbing ? gymnast.m_HandGrabbedObj : null;
            foreach (GymnastBodyPart p in gymnast.GetComponentsInChildren<GymnastBodyPart>())
            {
                PartSnapshot snap = new PartSnapshot();
                Rigidbody rb = p.GetComponent<Rigidbody>();
                snap.partRef = p;
                snap.pos = rb.position;
                snap.angle = rb.rotation;
                snap.vel = rb.velocity;
                snap.omega = rb.angularVelocity;
                Parts.Add(snap);
            }
        }

        /// <summary>
        /// Writes the captured values back; a snapshot never captured has no parts and no grabbed
        /// object, so it changes nothing.
        /// </summary>
        public void Reset(Gymnast gymnast)
        {
            foreach (PartSnapshot p in Parts)
            {
                Rigidbody rb = p.partRef.GetComponent<Rigidbody>();
                rb.position = p.pos;
                rb.rotation = p.angle;
                rb.velocity = p.vel;
                rb.angularVelocity = p.omega;
                // Setting the transform too makes the pose visible at once rather than after the
                // next physics sync.
                rb.transform.SetPositionAndRotation(rb.position, rb.rotation);
            }
            // ForceGrab releases any current grab first and attaches without sending grab events.
            if (GrabbedObj != null)
                gymnast.ForceGrab(GrabbedObj);
        }
    };

    /// <summary>
    /// Caches the hand and forearm parts and colliders that grabbing needs, sizes the impact log
    /// and creates the trajectory preview this gymnast owns.
    /// </summary>
    private void Awake()
    {
        GymnastBodyPart[] bodyParts = GetComponentsInChildren<GymnastBodyPart>();
        m_BodyParts.Clear();
        foreach (GymnastBodyPart bp in bodyParts)
        {
            if (bp.partType == GymnastBodyPart.PartType.Hand)
            {
                m_Hand = bp;
                m_HandCollider = m_Hand.GetComponentInChildren<Collider>();
            }
            if (bp.partType == GymnastBodyPart.PartType.Arm)
            {
                m_Forearm = bp;
                m_ForearmCollider = m_Forearm.GetComponentInChildren<Collider>();
            }
            m_BodyParts.Add(bp);
        }
        m_HandGrabJoint = null;
        m_CollisionLog = new SignificantCollision[CollisionLogSize];
        m_Joints = GetComponent<GymnastJoints>();
        m_KneeHangElapsed = 0;
        m_KneeHangGrabbable = null;
        m_IsFocused = false;
        // This instance is destroyed in OnDestroy.
        m_TrajectoryPreview = Instantiate(TrajectoryPreviewPrefab);
    }

    private void Start()
    {
        // Runs after every Awake, so the starting pose becomes the target of a full reset.
        m_ResetSnapshot.Capture(this);
    }

    private void FixedUpdate()
    {
        // A knockout freezes every check below until OnResetPressed clears it.
        if(m_KOed)
        {
            return;
        }

        // sanity check: find the max velocity and angular velocity on all our bones
        // if they're within a certain bound for a certain amount of time, finish the round
        if (m_TargetMat != null)
        {
            // The check uses the fastest part, so one moving limb keeps the timer at zero; with
            // LandingMatRestTime 1 and a 0.02 s step, 50 consecutive still steps win.
            float maxVel = 0;
            float maxOmega = 0;
            foreach (GymnastBodyPart bp in m_BodyParts)
            {
                Rigidbody bprb = bp.GetComponent<Rigidbody>();
                maxVel = Mathf.Max(maxVel, bprb.velocity.magnitude);
                maxOmega = Mathf.Max(maxOmega, bprb.angularVelocity.magnitude);
            }
            if (maxVel <= LandingMatRestVel && maxOmega <= LandingMatRestOmega)
            {
                // semi-stationary
                m_TargetMatRestTimer += Time.fixedDeltaTime;
                if (m_TargetMatRestTimer >= LandingMatRestTime)
                {
                    GameRef.LevelWon();
                    // Clearing the target stops repeated wins, and m_HaveHitTarget stays true so
                    // the mat cannot re-arm.
                    m_TargetMat = null;
                }
            }
            else
            {
                // wasn't stationary long enough; cancel the check
                m_TargetMatRestTimer = 0;
            }
        }

        // handle stun lerp
        if (m_Stunned)
        {
            m_StunTimeElapsed += Time.fixedDeltaTime;

            // Example: duration 2 and transition 0.33; at elapsed 0.165 stunInT is 0.5, while
            // stunOutT stays clamped at 0 until elapsed reaches 1.67, then climbs to 1 at 2.
            float stunInT = Mathf.Clamp01(m_StunTimeElapsed / StunTransitionDuration);
            float stunOutT = Mathf.Clamp01((m_StunTimeElapsed - (m_StunTimeDuration - StunTransitionDuration)) / StunTransitionDuration);
            float stunInFactor = StunInJointPowerFactorCurve.Evaluate(stunInT);
            float stunOutFactor = StunOutJointPowerFactorCurve.Evaluate(stunOutT);
            float springFactor = stunInFactor * stunOutFactor;

            // Forced to 1 at the end so the joints return to full strength whatever the curves end
            // on.
            if (m_StunTimeElapsed >= m_StunTimeDuration)
            {
                springFactor = 1;
            }

            _setJointsSpringFactor(springFactor);

            if (m_StunTimeElapsed >= m_StunTimeDuration)
            {
                m_Stunned = false;
                KOEffectRef.SetStunEnabled(false);
            }
        }

        // handle reenabling collision for stuns
        for (int i = 0; i < m_ColReenableList.Count; ++i)
        {
            CollisionReEnable cr = m_ColReenableList[i];
            if (Time.fixedTime >= cr.reenableTime)
            {
                _reEnableCollision(cr);
                // Removing the entry shifts later ones down; decrementing i keeps the next entry
                // from being skipped.
                m_ColReenableList.Remove(cr);
                --i;
                continue;
            }
        }

        // check for grabbable objects near the knee hang sphere
        int numHits = 0;
        {
            bool haveResult = false;
            // The first overlapped collider with a Grabbable in its parents wins, so the hit order
            // decides which object is kept.
            numHits = Physics.OverlapSphereNonAlloc(KneeHangDetectorCollider.transform.position, KneeHangDetectorCollider.radius, m_KneeHangColliderList);
            for (int i = 0; i < numHits; ++i)
            {
                Grabbable g = m_KneeHangColliderList[i].GetComponentInParent<Grabbable>();
                if (g != null)
                {
                    haveResult = true;
                    m_KneeHangGrabbable = g;
                    break;
                }
            }
            if (!haveResult)
                m_KneeHangGrabbable = null;
        }

        // update state
        if (m_KneeHangGrabbable != null)
        {
            m_KneeHangElapsed += Time.fixedDeltaTime;
        }
        else
        {
            m_KneeHangElapsed = 0;
        }

        // we're not grabbed nor knee hanging
        // find the center of mass of our hips and femurs, if their velocities are under some threshold for long enough,
        // then CUT. we're done with the round
        if (!m_OnGround && IsGrabbingOrKneeHanging == false)
        {
            Vector3 com;
            Vector3 comVelocity;
            GetCenterOfMassAndVelocity(out com, out comVelocity);

            // An exponential moving average; from rest with a steady 10 m/s and smoothing 0.3 the
            // value goes 3, 5.1, 6.57.
            m_OnGroundSmoothedVel = Vector3.Lerp(m_OnGroundSmoothedVel, comVelocity, OnGroundVelocitySmoothing);

            if (m_OnGroundSmoothedVel.magnitude < OnGroundVelocityThreshold)
            {
                m_OnGroundTimer += Time.fixedDeltaTime;

                // The timer must strictly exceed OnGroundDuration; since m_OnGround then stays
                // true until reset, the manager hears of it once.
                if (m_OnGroundTimer > OnGroundDuration)
                {
                    m_OnGround = true;
                    GameRef.OnGymnastOnGround();
                    return;
                }
            }
            else
            {
                m_OnGroundTimer = 0;
            }
        }
    }

    /// <summary>
    /// Refreshes the preview every frame only while focused and hanging; otherwise the last preview
    /// stays until something clears it.
    /// </summary>
    public void Update()
    {
        // trajectory preview
        if (m_IsFocused && IsGrabbingOrKneeHanging)
        {
            Vector3 com;
            Vector3 comVel;
            GetCenterOfMassAndVelocity(out com, out comVel);
            m_TrajectoryPreview.UpdatePreview(com, comVel);
        }
    }

    private void OnDestroy()
    {
        if (m_TrajectoryPreview != null)
        {
            Destroy(m_TrajectoryPreview.gameObject);
            m_TrajectoryPreview = null;
        }
    }

    /// <summary>
    /// An unweighted average of the position and velocity of the first part of each of the four
    /// types, not a mass-weighted centre; each type must exist, since a missing one yields null
    /// from GetBodyPart.
    /// </summary>
    public void GetCenterOfMassAndVelocity(out Vector3 com, out Vector3 comVel)
    {
        com = Vector3.zero;
        comVel = Vector3.zero;
        GymnastBodyPart.PartType[] parts =
        {
            GymnastBodyPart.PartType.Torso,
            GymnastBodyPart.PartType.Pelvis,
            GymnastBodyPart.PartType.Head,
            GymnastBodyPart.PartType.Femur
        };
        foreach (GymnastBodyPart.PartType pt in parts)
        {
            GymnastBodyPart bp = GetBodyPart(pt);
            Rigidbody rb = bp.GetComponent<Rigidbody>();
            com += bp.transform.position;
            comVel += rb.velocity;
        }
        com /= parts.Length;
        comVel /= parts.Length;
    }

    /// <summary>
    /// Only releases; grabbing happens by hand trigger contact in BodyPartTrigger.
    /// </summary>
    public void OnActionPressed()
    {
        if (m_HandGrabJoint != null)
        {
            // release!
            _release();
        }
    }

    public void ReleaseNow(bool allowInstantRegrab = false)
    {
        if (m_HandGrabJoint != null)
        {
            _release();
            // Clears the new-grab cooldown and restores every pending collision at once, so the
            // same object can be grabbed on the next trigger event.
            if (allowInstantRegrab)
            {
                m_BarReleaseTime = -1;
                foreach (CollisionReEnable cr in m_ColReenableList)
                {
                    _reEnableCollision(cr);
                }
                m_ColReenableList.Clear();
            }
        }
    }

    public void SetIsFocused(bool focused)
    {
        m_IsFocused = focused;

        // clear out the preview if we're losing focus and we're grabbed
        if (!focused && IsGrabbingOrKneeHanging)
            m_TrajectoryPreview.ClearPreview();
    }

    public bool IsFocused
    {
        get { return m_IsFocused; }
    }

    public void MarkCheckpoint()
    {
        m_CheckpointSnapshot.Capture(this);
    }

    /// <summary>
    /// Releases before teleporting so the joint and OnReleased event are handled first, then
    /// restores all pending collisions so no object stays ignored after the reset.
    /// </summary>
    public void OnResetPressed(bool fullReset)
    {
        if (m_HandGrabJoint != null)
        {
            // release it properly, then clean up
            _release();
            m_BarReleaseTime = -1;
        }
        foreach (CollisionReEnable cr in m_ColReenableList)
        {
            _reEnableCollision(cr);
        }
        m_ColReenableList.Clear();

        // A full reset returns to the Start pose; otherwise the last MarkCheckpoint pose is used.
        if (fullReset)
            m_ResetSnapshot.Reset(this);
        else
            m_CheckpointSnapshot.Reset(this);

        m_HaveHitTarget = false;
        m_TargetMat = null;
        m_TargetMatHitTime = 0;
        m_TargetMatRestTimer = 0;
        m_BarReleaseTime = -1;
        m_CollisionResetPending = true;
        m_CollisionLogSize = 0;
        for (int i = 0; i < CollisionLogSize; ++i) m_CollisionLog[i] = null;
        m_KOed = false;
        m_Stunned = false;
        m_StunTimeElapsed = 0;
        // Restores joint strength that a stun or knockout lowered.
        _setJointsSpringFactor(1.0f);
        KOEffectRef.ResetNow();
        m_OnGround = false;
        m_OnGroundTimer = 0;
        m_TrajectoryPreview.ClearPreview();
    }

    public void OnEnterReplay()
    {
        m_TrajectoryPreview.ClearPreview();
    }

    /// <summary>
    /// Returns the first match in m_BodyParts order, or null if none has the type.
    /// </summary>
    public GymnastBodyPart GetBodyPart(GymnastBodyPart.PartType desiredType)
    {
        GymnastBodyPart found = null;
        foreach (GymnastBodyPart bp in m_BodyParts)
        {
            if (bp.partType == desiredType)
            {
                found = bp;
                break;
            }
        }
        return found;
    }

    public enum CollisionEventType
    {
        Enter,
        Stay,
        Exit
    }

    // Get collisions from any of our body parts
    public void BodyPartCollision(GymnastBodyPart part, Collision collision, CollisionEventType type)
    {
        if (type == CollisionEventType.Enter)
        {
            // Example: an impulse of 0.2 over a 0.02 s step gives 10, above the default threshold
            // of 3.
            float mag = collision.impulse.magnitude / Time.fixedDeltaTime;
            // if the collision is significant, record it and check for a mat hit
            LandingMat landingMat = collision.collider.GetComponentInParent<LandingMat>();
            // Hits on a win-target mat are logged even when soft, so a gentle landing still arms
            // the landing check.
            if (mag >= SignificantCollisionThreshold || (landingMat != null && landingMat.IsWinTarget))
            {
                // Logging must come first because _checkMatLanding reads the newest log entry.
                _logCollision(part, collision, mag);

                // check for mat landing
                _checkMatLanding();

                // handle KO
                _checkKO(part, collision);
            }
        }
    }

    /// <summary>
    /// When the log is full, entries shift left to drop the oldest; with capacity 32 the 33rd
    /// impact lands at index 31 and the count stays 32.
    /// </summary>
    private void _logCollision(GymnastBodyPart part, Collision collision, float impactMag)
    {
        SignificantCollision sc = new SignificantCollision();
        sc.bodyPart = part;
        sc.impact = impactMag;
        sc.impactTime = Time.time;
        sc.otherCollider = collision.collider;
        sc.landingMat = collision.collider.GetComponentInParent<LandingMat>();

        int index;
        if (m_CollisionLogSize == CollisionLogSize)
        {
            // move everything one spot to the left, the one on the very left gets cut off
            for (int i = 0; i < CollisionLogSize - 1; ++i)
            {
                m_CollisionLog[i] = m_CollisionLog[i + 1];
            }
        }

        index = m_CollisionLogSize < CollisionLogSize ? m_CollisionLogSize : CollisionLogSize - 1;
        m_CollisionLog[index] = sc;
        m_CollisionLogSize = Mathf.Min(m_CollisionLogSize + 1, CollisionLogSize);
    }

    /// <summary>
    /// Arms the landing on the first win-target hit; while armed, a significant hit on anything
    /// with no LandingMat in its parents disarms it, and because m_HaveHitTarget stays true, only a
    /// reset allows arming again.
    /// </summary>
    private void _checkMatLanding()
    {
        SignificantCollision lastCollision = m_CollisionLog[m_CollisionLogSize - 1];
        if (m_TargetMat == null)
        {
            if (!m_HaveHitTarget && lastCollision.landingMat != null && lastCollision.landingMat.IsWinTarget)
            {
                m_TargetMat = lastCollision.landingMat;
                m_TargetMatHitTime = Time.time;
                m_TargetMatRestTimer = 0;
                m_HaveHitTarget = true;
            }
        }
        else
        {
            // a significant hit on something other than a mat cancels the landing
            if (lastCollision.landingMat == null)
            {
                m_TargetMat = null;
                m_TargetMatRestTimer = 0;
            }
        }
    }

    // get trigger events from any of our body parts
    public void BodyPartTrigger(GymnastBodyPart part, Collider collider, CollisionEventType type)
    {
        if (type == CollisionEventType.Enter || type == CollisionEventType.Stay)
        {
            // hand touching a grabbable, not already grabbing, and bar regrab cooldown has elapsed
            if (
                part.partType == GymnastBodyPart.PartType.Hand &&
                m_HandGrabJoint == null &&
                (Time.time - m_BarReleaseTime) >= BarNewGrabCooldown &&
                !m_KOed
            )
            {
                // Colliders still waiting for re-enable are skipped, so a released object stays
                // ungrabbable for BarRegrabCooldown even after BarNewGrabCooldown passes.
                bool skipBar = false;
                foreach (CollisionReEnable cr in m_ColReenableList)
                {
                    if (cr.col == collider)
                    {
                        skipBar = true;
                        break;
                    }
                }
                if (!skipBar)
                {
                    // Looks for Grabbable on the collider's own object only, unlike the knee-hang
                    // search, which also checks parents.
                    Grabbable g = collider.GetComponent<Grabbable>();
                    if (g != null)
                        _grab(g);
                }
            }
        }
    }

    /// <summary>
    /// Used by snapshot reset; attaches without notifying the manager or the grabbable.
    /// </summary>
    private void ForceGrab(Grabbable g)
    {
        if (IsGrabbing)
            ReleaseNow(true);
        _grab(g, false);
    }

    /// <summary>
    /// Pins the hand's origin to the grab anchor with a hinge about the hand's local forward axis,
    /// which GetGrabAnchorPoint gives in the grabbable's local space.
    /// </summary>
    private void _grab(Grabbable grabbable, bool sendEvents = true)
    {
        m_HandGrabbedObj = grabbable;
        Vector3 grabAnchor = grabbable.GetGrabAnchorPoint(m_Hand.transform.position);

        m_HandGrabJoint = m_Hand.gameObject.AddComponent<HingeJoint>();
        m_HandGrabJoint.autoConfigureConnectedAnchor = false;
        m_HandGrabJoint.anchor = Vector3.zero;
        m_HandGrabJoint.axis = Vector3.forward;
        Rigidbody grabParentRb = grabbable.GetComponentInParent<Rigidbody>();
        if (grabParentRb != null)
        {
            m_HandGrabJoint.connectedBody = grabParentRb;
            // With a rigidbody in the grabbable's parents the anchor is in that body's local
            // space; otherwise the joint attaches to the world and the anchor is a world point.
            m_HandGrabJoint.connectedAnchor = grabParentRb.transform.InverseTransformPoint(grabbable.transform.TransformPoint(grabAnchor));
        }
        else
        {
            m_HandGrabJoint.connectedAnchor = grabbable.transform.TransformPoint(grabAnchor);
        }

        if (grabbable.grabType != Grabbable.GrabType.FreeSpin)
        {
            JointSpring js = m_HandGrabJoint.spring;
            js.spring = grabbable.grabType == Grabbable.GrabType.LooseSpring ? LooseGrabSpring : HardGrabSpring;
            js.damper = grabbable.grabType == Grabbable.GrabType.LooseSpring ? LooseGrabDamper : HardGrabDamper;

            Vector3 localdir = m_Hand.transform.InverseTransformDirection(grabbable.transform.right);
            // The spring target is the angle of the grabbable's right axis in the hand's local XY
            // plane plus GrabAngleOffset, wrapped into -180..180; 170 plus an offset of 30 gives
            // 200, stored as -160.
            float angle = Mathf.Atan2(localdir.y, localdir.x) * Mathf.Rad2Deg + grabbable.GrabAngleOffset;
            if (angle > 180) angle -= 360;
            else if (angle < -180) angle += 360;

            js.targetPosition = angle;

            m_HandGrabJoint.spring = js;
            m_HandGrabJoint.useSpring = true;
        }
        Collider grabCol = grabbable.GetComponent<Collider>();
        // Hand and forearm stop colliding with the held object so contact does not push against
        // the joint; _release queues the restore.
        Physics.IgnoreCollision(grabCol, m_ForearmCollider, true);
        Physics.IgnoreCollision(grabCol, m_HandCollider, true);

        if (sendEvents)
        {
            GameRef.OnGymnastGrab(grabbable);
            grabbable.OnGrabbed(this);
        }
        m_TrajectoryPreview.ClearPreview();
    }

    /// <summary>
    /// Requires an active grab, since it reads the held object and joint.
    /// </summary>
    private void _release()
    {
        CollisionReEnable cr = new CollisionReEnable();
        cr.col = m_HandGrabbedObj.GetComponent<Collider>();
        cr.reenableTime = Time.fixedTime + BarRegrabCooldown;
        m_ColReenableList.Add(cr);
        // The component is removed after this frame, but nulling the field makes IsGrabbing false
        // at once.
        Destroy(m_HandGrabJoint);
        m_HandGrabJoint = null;
        m_BarReleaseTime = Time.time;
        m_HandGrabbedObj.OnReleased(this);
        m_HandGrabbedObj = null;
        GameRef.OnGymnastRelease();
    }

    private void _reEnableCollision(CollisionReEnable cr)
    {
        Physics.IgnoreCollision(m_HandCollider, cr.col, false);
        Physics.IgnoreCollision(m_ForearmCollider, cr.col, false);
    }

    public Transform GetCameraTarget()
    {
        return TorsoRef.transform;
    }

    public bool IsGrabbing
    {
        get { return m_HandGrabJoint != null; }
    }

    public bool IsKneeHanging
    {
        get { return m_KneeHangGrabbable != null && m_KneeHangElapsed >= KneeHangTimeThreshold; }
    }

    public bool IsGrabbingOrKneeHanging
    {
        get { return IsGrabbing || IsKneeHanging; }
    }

    public bool IsOnMat
    {
        get { return m_TargetMat != null; }
    }

    public bool OnGround
    {
        get { return m_OnGround; }
    }

    /// <summary>
    /// True only while free and off a mat when the newest logged impact came after the last
    /// release; with no release since reset (-1), any logged impact counts.
    /// </summary>
    public bool HasHadSignificantCollisionSinceRelease
    {
        get
        {
            if (IsGrabbing)
            {
                return false;
            }
            else if (IsOnMat)
            {
                return false;
            }
            else if (m_CollisionLogSize == 0)
            {
                return false;
            }

            return m_CollisionLog[m_CollisionLogSize - 1].impactTime > m_BarReleaseTime;
        }
    }

    private void _checkKO(GymnastBodyPart part, Collision col)
    {
        if (m_KOed) return;

        // Recomputed here and scaled by any ImpactDamageFactor on the other collider's parents, so
        // the KO and stun thresholds see weighted impacts.
        float magnitude = col.impulse.magnitude / Time.fixedDeltaTime;
        float impactFactor = 1.0f;

        ImpactDamageFactor idf = col.collider.GetComponentInParent<ImpactDamageFactor>();
        if (idf != null)
        {
            impactFactor = idf.DamageFactor;
        }
        magnitude *= impactFactor;

        // head with enough magnitude?
        if (part.partType == GymnastBodyPart.PartType.Head && magnitude >= KOImpactMag)
        {
            m_KOed = true;
            if (m_Stunned)
            {
                m_Stunned = false;
                KOEffectRef.SetStunEnabled(false);
            }
            KOEffectRef.EnableKOEffect();
            if (IsGrabbing)
                _release();
            _setJointsSpringFactor(0);

            GameRef.OnGymnastKO();
        }

        // check if we need to be stunned
        if (!m_Stunned && !m_KOed)
        {
            // scale our values
            float factor = part.StunImpactRequiredMagnitudeFactor;
            // Example: base 30, max 50, part factor 1 and magnitude 40 give t 0.5 and a stun of 2
            // s between the 1 and 3 s limits; an ongoing stun is never extended.
            float baseMag = BaseImpactStunMag * factor;
            float maxMag = MaxImpactStunMag * factor;
            if (magnitude >= baseMag)
            {
                float t = Mathf.InverseLerp(baseMag, maxMag, magnitude);
                Debug.Log("stunFactor:" + t);
                float stunDuration = Mathf.Lerp(MinImpactStunDuration, MaxImpactStunDuration, t);
                m_Stunned = true;
                m_StunTimeElapsed = 0;
                m_StunTimeDuration = stunDuration;
                KOEffectRef.SetStunEnabled(true);
            }
        }
    }

    /// <summary>
    /// Applies the factor to each joint index from 0 up to SIZE.
    /// </summary>
    private void _setJointsSpringFactor(float factor)
    {
        for (int i = 0; i < (int)GymnastJoints.JointName.SIZE; ++i)
        {
            m_Joints.SetSpringFactor((GymnastJoints.JointName)i, factor);
        }
    }

    public bool IsKOed
    {
        get { return m_KOed; }
    }

    /// <summary>
    /// The manager may end the round if any one condition holds: hanging, on a win mat, knocked
    /// out, or hit since the last release.
    /// </summary>
    public bool IsRoundEndAllowed
    {
        get
        {
            // false as default case, if we return false it means manager blocks round completion
            bool ret = false;
            if (IsGrabbingOrKneeHanging) ret = true;
            if (IsOnMat) ret = true;
            if (m_KOed) ret = true;
            if (HasHadSignificantCollisionSinceRelease) ret = true;
            return ret;
        }
    }

    // twist stuff
    public void WillTwist()
    {
    }

    /// <summary>
    /// Forwards the twist to the game manager.
    /// </summary>
    public void DidTwist()
    {
        GameRef.OnGymnastTwist();
    }
}
