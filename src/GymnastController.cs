/*
 * Turns one Rewired player's sticks and buttons into target joint angles on GymnastJoints each
 * frame. Stick direction and deflection pass through per-joint curves. Pull-arm and pull-leg axes
 * then bend elbow, shoulder, knee and waist, optionally blended toward an auto-grab pose. Twist
 * presses are queued: each holds a fixed pose for a short delay and then flips the whole gymnast
 * 180 degrees about a pivot between hand, foot and pelvis. Focus presses bank slow-motion time
 * that drives Time.timeScale, a post-process volume and the UI. Input is read only while
 * InputOwner reports this object as owner.
 */
using Rewired;
using System;
using UnityEngine;

public class GymnastController : MonoBehaviour
{
    public enum TargetInput
    {
        ArmStick,
        LegStick
    }
    public enum InputSignal
    {
        StickAngle,
        StickMagnitude
    }

    [Serializable]
    public class JointMapping
    {
        public TargetInput targetInput;
        public GymnastJoints.JointName targetJoint;
        public InputSignal inputSignal;
        public AnimationCurve controllerToAngle;
        /// <summary>
        /// Written after each mapping is applied: lastAngle holds the target as GymnastJoints
        /// stored it after clamping, and wasUnheld whether the stick was inside its dead zone.
        /// </summary>
        [HideInInspector] public float lastAngle;
        [HideInInspector] public bool wasUnheld;
    }

    /// <summary>
    /// Rewired player index, resolved to a Player once in Start.
    /// </summary>
    public int PlayerIndex;

    [Header("Joint Mappings")]
    public JointMapping[] JointMaps;

    [Header("Joint Parameters")]
    public float PullArmsMaxAngle    = 120.0f;
    public float PullLegsMaxAngle    = 120.0f;
    public float PullLegsHipFactor   = 0.5f;
    /// <summary>
    /// Stick vectors are rotated by this many degrees before their angle is taken; it also shifts
    /// the unheld defaults.
    /// </summary>
    public float AngleOffset         = 45.0f;
    /// <summary>
    /// Degrees kept clear on each side of ±180 when clamping the stick angle.
    /// </summary>
    public float AngleDeadZone       = 10.0f;
    private static float sAngleFlipLimit    = 135.0f;
    /// <summary>
    /// Stick lengths below this count as unheld; above it, length is rescaled to 0..1.
    /// </summary>
    public float MagnitudeDeadZone   = 0.4f;

    [Header("Focus System")]
    public float FocusDuration       = 3.0f;
    public int   MaxFocusQueues      = 4;
    public float FocusTimeScale      = 0.25f;
    /// <summary>
    /// Seconds of real time the focus button must be held to cancel active focus.
    /// </summary>
    public float FocusCancelTimeout  = 1.0f;

    [Header("Twisting System")]
    public float TwistPositionDelay = 0.1f;

    [Header("Autograb System")] 
    public GymnastAutoGrabber AutoGrabRef;

    private Gymnast         m_Gymnast;
    private GymnastJoints   m_JointsRef;
    private Player          m_InputPlayer;
    private int             m_inputLegX,
                            m_inputLegY,
                            m_inputArmX,
                            m_InputArmY,
                            m_InputAction,
                            m_InputTwist,
                            m_ResetAction,
                            m_FocusAction,
                            m_PullArmsAction,
                            m_PullLegsAction,
                            m_MenuAction;
    private float           m_PrevLegAngle;
    private float           m_PrevArmAngle;

    // Focus stuff
    public AnimationCurve FocusInCurve;
    public AnimationCurve FocusOutCurve;
    public UnityEngine.Rendering.PostProcessing.PostProcessVolume FocusVolume;

    /// <summary>
    /// Seconds the focus button has been held, measured in unscaled time.
    /// </summary>
    private float m_FocusHeld;
    /// <summary>
    /// Banked focus seconds; set to 999.9 while locked.
    /// </summary>
    private float m_FocusTimeLeft;
    /// <summary>
    /// Real seconds since focus began or ended; used as the input to the in and out curves.
    /// </summary>
    private float m_FocusElapsed;
    private bool  m_FocusLocked;

    // Twisting stuff
    private int  m_QueuedTwists;
    /// <summary>
    /// m_QueuedTwists counts presses not yet started; m_Twisting is true while the twist pose is
    /// held and m_TwistCountdown runs down from TwistPositionDelay.
    /// </summary>
    private bool m_Twisting;
    private float m_TwistCountdown;

    private void Start()
    {
        // Action ids are resolved by name once; the names must match actions defined in the
        // Rewired input setup.
        m_InputPlayer           = ReInput.players.GetPlayer(PlayerIndex);
        m_inputLegX             = ReInput.mapping.GetActionId("LegsHorizontal");
        m_inputLegY             = ReInput.mapping.GetActionId("LegsVertical");
        m_inputArmX             = ReInput.mapping.GetActionId("ArmsHorizontal");
        m_InputArmY             = ReInput.mapping.GetActionId("ArmsVertical");
        m_InputAction           = ReInput.mapping.GetActionId("Action");
        m_ResetAction           = ReInput.mapping.GetActionId("Reset");
        m_FocusAction           = ReInput.mapping.GetActionId("Focus");
        m_MenuAction            = ReInput.mapping.GetActionId("Menu");
        m_InputTwist            = ReInput.mapping.GetActionId("Twist");
        m_PullArmsAction        = ReInput.mapping.GetActionId("PullArms");
        m_PullLegsAction        = ReInput.mapping.GetActionId("PullLegs");
        // Both components are looked up on this same GameObject, not on parents.
        m_Gymnast               = GetComponent<Gymnast>();
        m_JointsRef             = GetComponent<GymnastJoints>();
    }

    private void Update()
    {
        if (InputOwner.IsOwner(gameObject))
        {
            // Twisting input
            if (m_InputPlayer.GetButtonDown(m_InputTwist))
            {
                // Presses are counted rather than flagged, so rapid presses chain into consecutive
                // twists.
                ++m_QueuedTwists;
            }
        }

        // At most one queued twist starts per frame, and only after the previous flip has
        // finished.
        if (!m_Twisting && m_QueuedTwists > 0)
        {
            --m_QueuedTwists;
            m_TwistCountdown = TwistPositionDelay;
            m_Twisting       = true;
        }

        if (m_Twisting)
        {
            // While twisting, stick mapping is skipped and every joint targets the twist pose: 90
            // degrees for the shoulder, 0 for all others.
            for (int jn = 0; jn < (int)GymnastJoints.JointName.SIZE; ++jn)
            {
                var jointName = (GymnastJoints.JointName)jn;
                m_JointsRef.SetTargetAngle(jointName, _getTwistingTargetAngle(jointName));
            }
        }
        else
        {
            // A non-owner keeps zero sticks, so both fall inside the dead zone and take their
            // unheld defaults.
            Vector2 legStick = Vector2.zero;
            Vector2 armStick = Vector2.zero;

            if (InputOwner.IsOwner(gameObject))
            {
                legStick = m_InputPlayer.GetAxis2D(m_inputLegX, m_inputLegY);
                armStick = m_InputPlayer.GetAxis2D(m_inputArmX, m_InputArmY);
            }

            bool legUnheld;
            // Unheld defaults are -90 + offset for legs and 90 + offset for arms, so with offset
            // 45 these are -45 and 135 degrees.
            float legAngle = _calculateAngle(legStick, AngleOffset, AngleDeadZone, MagnitudeDeadZone, -90.0f + AngleOffset, out legUnheld);

            bool armUnheld;
            float armAngle = _calculateAngle(armStick, AngleOffset, AngleDeadZone, MagnitudeDeadZone, 90.0f + AngleOffset, out armUnheld);

            // InverseLerp clamps, so a dead zone of 0.4 maps lengths up to 0.4 to 0, length 0.7 to
            // 0.5, and 1.0 to 1.
            float legMagnitude = Mathf.InverseLerp(MagnitudeDeadZone, 1.0f, legStick.magnitude);
            float armMagnitude = Mathf.InverseLerp(MagnitudeDeadZone, 1.0f, armStick.magnitude);

            foreach (var pair in JointMaps)
            {
                float signal = 0.0f;
                bool unheld = false;

                // A StickAngle mapping feeds degrees into its curve, while a StickMagnitude
                // mapping feeds the 0..1 deflection and counts as unheld at exactly 0.
                if(pair.inputSignal == InputSignal.StickAngle)
                {
                    signal = (pair.targetInput == TargetInput.ArmStick) ? armAngle : legAngle;
                    unheld = (pair.targetInput == TargetInput.ArmStick) ? armUnheld : legUnheld;
                }
                else if(pair.inputSignal == InputSignal.StickMagnitude)
                {
                    signal = (pair.targetInput == TargetInput.ArmStick) ? armMagnitude : legMagnitude;
                    unheld = signal <= 0.0f;
                }

                // Each curve turns its signal into joint degrees; SetTargetAngle then clamps the
                // result to the joint's padded limits.
                float angle = pair.controllerToAngle.Evaluate(signal);

                m_JointsRef.SetTargetAngle(pair.targetJoint, angle);

                pair.lastAngle = m_JointsRef.GetTargetAngle(pair.targetJoint);
                pair.wasUnheld = unheld;
            }

            // save prev angles
            m_PrevLegAngle = legAngle;
            m_PrevArmAngle = armAngle;

            // Resetting elbow and knee here overrides any JointMaps entry for them, so the pulls
            // below start from zero, or from the nearest padded limit if zero lies outside it.
            m_JointsRef.SetTargetAngle(GymnastJoints.JointName.Elbow, 0.0f);
            m_JointsRef.SetTargetAngle(GymnastJoints.JointName.Knee, 0.0f);

            // Pull arms
            float pullArms = InputOwner.IsOwner(gameObject) ? m_InputPlayer.GetAxis(m_PullArmsAction) : 0.0f;
            // An arm-pull value of 1 with PullArmsMaxAngle 120 moves the elbow target from 0 to
            // 120 and the shoulder target from s to s - 120.
            float elbowAngle = m_JointsRef.GetTargetAngle(GymnastJoints.JointName.Elbow);
            float shoulderAngle = m_JointsRef.GetTargetAngle(GymnastJoints.JointName.Shoulder);
            float newElbowAngle = elbowAngle + PullArmsMaxAngle * pullArms;
            float newShoulderAngle = shoulderAngle - PullArmsMaxAngle * pullArms;

            // Assist only applies while the gymnast is neither grabbing nor knee hanging; at
            // weight 0.25 both angles move a quarter of the way to the auto-grab pose, and Lerp
            // clamps weights above 1.
            if (GameSettings.grabAssist == GameSettings.GrabAssist.Enabled &&
                AutoGrabRef.CurrentWeight > 0.0f &&
                !m_Gymnast.IsGrabbingOrKneeHanging)
            {
                newElbowAngle = Mathf.Lerp(newElbowAngle, AutoGrabRef.ElbowAngle, AutoGrabRef.CurrentWeight);
                newShoulderAngle = Mathf.Lerp(newShoulderAngle, AutoGrabRef.ShoulderAngle, AutoGrabRef.CurrentWeight);
            }

            m_JointsRef.SetTargetAngle(GymnastJoints.JointName.Elbow, newElbowAngle);
            m_JointsRef.SetTargetAngle(GymnastJoints.JointName.Shoulder, newShoulderAngle);

            // pull legs
            float pullLegs = InputOwner.IsOwner(gameObject) ? m_InputPlayer.GetAxis(m_PullLegsAction) : 0.0f;
            // A leg-pull value of 1 with PullLegsMaxAngle 120 and hip factor 0.5 moves the knee
            // target from 0 to -120 and raises the waist target by 60.
            float kneeAngle = m_JointsRef.GetTargetAngle(GymnastJoints.JointName.Knee);
            float waistAngle = m_JointsRef.GetTargetAngle(GymnastJoints.JointName.Waist);
            float newKneeAngle = kneeAngle - PullLegsMaxAngle * pullLegs;
            float newWaistAngle = waistAngle + PullLegsMaxAngle * pullLegs * PullLegsHipFactor;
            m_JointsRef.SetTargetAngle(GymnastJoints.JointName.Knee, newKneeAngle);
            m_JointsRef.SetTargetAngle(GymnastJoints.JointName.Waist, newWaistAngle);
        }

        if (InputOwner.IsOwner(gameObject))
        {
            // Action, Reset and Menu each fire only on the frame the button goes down.
            if (m_InputPlayer.GetButtonDown(m_InputAction))
            {
                m_Gymnast.OnActionPressed();
            }

            if (m_InputPlayer.GetButtonDown(m_ResetAction))
            {
                m_Gymnast.GameRef.RetryNow(false);
            }

            if (m_InputPlayer.GetButtonDown(m_MenuAction))
            {
                GetComponent<Gymnast>().GameRef.PausePressed();
            }

            // Focus input
            if (m_InputPlayer.GetButtonDown(m_FocusAction))
            {
                // Each press banks more focus or, near the cap, locks focus.
                _goFocus();
            }

            // canceling focus
            // can go into slo-mo focus still
            if (m_InputPlayer.GetButton(m_FocusAction))
            {
                // Hold time uses unscaled time so slow motion does not lengthen the cancel delay;
                // the pressing frame has already called _goFocus, so a long hold banks time and
                // then clears it.
                m_FocusHeld += Time.unscaledDeltaTime;

                if (m_FocusHeld >= FocusCancelTimeout &&
                    m_FocusTimeLeft > 0.0f)
                {
                    _cancelFocus();
                }
            }
            else
            {
                // Releasing restarts the hold timer, so the cancel needs one continuous hold.
                m_FocusHeld = 0.0f;
            }
        }

        if (InputOwner.IsOwner(gameObject))
        {
            // Only the owning controller updates focus, so only it writes Time.timeScale and the
            // focus UI.
            _updateFocus();
        }

        if (m_Twisting)
        {
            // The countdown uses scaled time: focus slow motion stretches the pose hold in real
            // time, and at timeScale 0 it does not advance.
            m_TwistCountdown -= Time.deltaTime;

            if (m_TwistCountdown <= 0.0f)
            {
                // Clearing the flag first lets the next queued twist start on the following frame.
                m_Twisting = false;
                _twistNow();
            }
        }
    }

    /// <summary>
    /// Returns the stick direction in degrees after rotating it by offsetAngle, clamped to ±(180 -
    /// angleDeadZone); below magDeadZone it returns defaultVal unclamped with isUnheld set. With
    /// offset 45, straight up gives 135, straight down gives -45, and any direction within 10
    /// degrees of up-left lands near ±180 and is clamped to ±170, so it cannot jump from +180 to
    /// -180.
    /// </summary>
    private float _calculateAngle(Vector2 stick, float offsetAngle, float angleDeadZone, float magDeadZone, float defaultVal, out bool isUnheld)
    {
        // filter outputs
        if(stick.magnitude < magDeadZone)
        {
            isUnheld = true;
            return defaultVal;
        }

        Vector2 inputVec = new Vector2(stick.x, stick.y);

        // apply offsets
        inputVec = Quaternion.Euler(0.0f, 0.0f, offsetAngle) * inputVec;

        isUnheld = false;

        // clamp to allowable directions
        float angle = Mathf.Clamp(Mathf.Atan2(inputVec.y, inputVec.x) * Mathf.Rad2Deg, -180.0f + angleDeadZone, 180.0f - angleDeadZone);

        // debugging
        Debug.DrawLine(Vector3.zero, Vector3.up, Color.white);
        Debug.DrawLine(Vector3.zero, Vector3.right, Color.white);
        Debug.DrawLine(Vector3.zero, Vector3.down, Color.white);
        Debug.DrawLine(Vector3.zero, Vector3.left, Color.white);
        // The debug lines are drawn from the world origin and appear only in the editor views.
        Debug.DrawLine(Vector3.zero, Quaternion.Euler(0.0f, 0.0f, 180.0f + offsetAngle + angleDeadZone) * new Vector3(1.0f, 0.0f, 0.0f), Color.blue);
        Debug.DrawLine(Vector3.zero, Quaternion.Euler(0.0f, 0.0f, 180.0f + offsetAngle - angleDeadZone) * new Vector3(1.0f, 0.0f, 0.0f), Color.blue);
        Debug.DrawLine(Vector3.zero, new Vector3(stick.x, stick.y), Color.yellow);
        Debug.DrawLine(Vector3.zero, Quaternion.Euler(0.0f, 0.0f, angle) * new Vector3(1.0f, 0.0f, 0.0f), Color.red);

        return angle;
    }

    /// <summary>
    /// Starting from an empty bank with defaults, presses yield 3, 6, 9 and 12 seconds. The next
    /// press finds less than half a duration (1.5 s) of room left and locks focus instead. While
    /// locked, further presses do nothing; m_FocusElapsed is not reset, so the in-curve continues.
    /// </summary>
    private void _goFocus()
    {
        float focusMax = FocusDuration * MaxFocusQueues;
        if (!m_FocusLocked)
        {
            if(focusMax - m_FocusTimeLeft < FocusDuration * 0.5f)
            {
                m_FocusLocked   = true;
                m_FocusTimeLeft = 999.9f;
                GameUI.Instance.SetFocusLocked(true);
            }
            else
            {
                m_FocusTimeLeft = Mathf.Clamp(m_FocusTimeLeft + FocusDuration, 0.0f, FocusDuration * MaxFocusQueues);
                GameUI.Instance.PunchFocusScale();
            }

            m_Gymnast.SetIsFocused(true);
        }
    }

    private void _cancelFocus()
    {
        ResetFocus();
    }

    /// <summary>
    /// Clears the bank and the curve clock and drops the post-process weight to 0 immediately
    /// rather than easing it. A locked focus is unlocked, and the UI alpha call gets 0.5 as its
    /// second argument instead of 0.
    /// </summary>
    public void ResetFocus()
    {
        m_FocusTimeLeft = 0.0f;
        m_FocusElapsed  = 0.0f;
        if (FocusVolume != null)
        {
            FocusVolume.weight   = 0.0f;
        }

        if (m_FocusLocked)
        {
            m_FocusLocked = false;
            GameUI.Instance.SetFocusLocked(false);
            GameUI.Instance.SetFocusAlpha(0.0f, 0.5f);
        }
        else
        {
            GameUI.Instance.SetFocusAlpha(0.0f, 0.0f);
        }

        m_Gymnast.SetIsFocused(false);
    }

    /// <summary>
    /// While time is banked, the in-curve at elapsed real seconds blends timeScale from game speed
    /// toward the focus factor. Min means this branch only ever lowers timeScale, so a timeScale of
    /// 0 stays 0. The bank also stops draining while timeScale is 0. On running out, elapsed
    /// restarts at 0 so the out-curve plays from its start. The out branch only raises timeScale,
    /// through Max, and skips timeScale 0 so it does not restart a stopped clock.
    /// </summary>
    private void _updateFocus()
    {
        if (m_FocusTimeLeft > 0.0f)
        {
            float factor = FocusInCurve.Evaluate(m_FocusElapsed);
            Time.timeScale = Mathf.Min(Mathf.Lerp(GameSettings.gameSpeedTimeScale, GameSettings.focusFactorTimeScale, factor), Time.timeScale);

            if(Time.timeScale > 0.0f)
            {
                m_FocusTimeLeft -= Time.unscaledDeltaTime;
            }

            if (m_FocusTimeLeft > 0.0f)
            {
                m_FocusElapsed += Time.unscaledDeltaTime;
            }
            else
            {
                m_FocusElapsed = 0.0f;
                m_Gymnast.SetIsFocused(false);
            }
        }
        else
        {
            float factor = FocusOutCurve.Evaluate(m_FocusElapsed);
            if (Time.timeScale > 0.0f)
            {
                Time.timeScale = Mathf.Max(Time.timeScale, Mathf.Lerp(GameSettings.focusFactorTimeScale, GameSettings.gameSpeedTimeScale, factor));
            }

            m_FocusElapsed += Time.unscaledDeltaTime;
        }

        GameUI.Instance.UpdateFocus(m_FocusTimeLeft, FocusDuration, MaxFocusQueues, m_FocusElapsed);

        if (FocusVolume != null)
        {
            // Each frame closes 20% of the gap to 1 or 0: 0, 0.2, 0.36, 0.488 and so on, so the
            // fade speed depends on frame rate.
            FocusVolume.weight += ((m_FocusTimeLeft > 0.0f ? 1.0f : 0.0f) - FocusVolume.weight) * 0.2f;
        }
    }

    /// <summary>
    /// Shoulder gets 90 degrees and every other joint 0.
    /// </summary>
    private float _getTwistingTargetAngle(GymnastJoints.JointName joint)
    {
        float angle = 0.0f;
        if (joint == GymnastJoints.JointName.Shoulder)
        {
            angle = 90.0f;
        }

        return angle;
    }

    private void _twistNow()
    {
        // Release any held grabs so that we're not dragging on anything during the twist
        if (m_Gymnast.IsGrabbing)
        {
            m_Gymnast.ReleaseNow(true);
        }

        // The relevant body parts for determining our twist pivot are the hands, the feet, and the pelvis
        m_Gymnast.WillTwist();
        var hand = m_Gymnast.GetBodyPart(GymnastBodyPart.PartType.Hand);
        var foot = m_Gymnast.GetBodyPart(GymnastBodyPart.PartType.Foot);
        var pelvis = m_Gymnast.GetBodyPart(GymnastBodyPart.PartType.Pelvis);

        // The pivot weights the pelvis by one half and the hand and foot by one quarter each.
        var midpoint = Vector3.Lerp(Vector3.Lerp(hand.transform.position, foot.transform.position, 0.5f), pelvis.transform.position, 0.5f);

        var helper = new GameObject("TwistHelper");

        helper.transform.position = midpoint;
        // LookAt aims the helper's forward axis at the hand, using world +z as its up hint.
        helper.transform.LookAt(hand.transform.position, Vector3.forward);

        Debug.DrawLine(hand.transform.position, foot.transform.position, Color.blue, 3.0f);
        Debug.DrawLine(Vector3.Lerp(hand.transform.position, foot.transform.position, 0.5f), pelvis.transform.position, Color.blue, 3.0f);

        // Now we need to reparent the gymnast to the helper so that rotation rotates us about the correct pivot spot.
        m_Gymnast.transform.SetParent(helper.transform, true);

        // Rotate 360d/2 = 180d on Z Axis.
        helper.transform.Rotate(Vector3.forward, 180.0f);

        // Reparent back onto the original parent.
        m_Gymnast.transform.SetParent(null);

        m_Gymnast.DidTwist();

        // The gymnast is detached first so that destroying the helper does not take the gymnast
        // with it.
        Destroy(helper);
    }
}
