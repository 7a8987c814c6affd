/*
 * Drives a physics body along a Track by moving the connected anchor of its ConfigurableJoint each
 * physics step, so the joint pulls the body toward a point on the path rather than placing it
 * there. In PingPong and Loop styles a phase value m_AnimI advances with time, is shaped by the
 * selected CurveAsset and mapped to a track position. SlideFreely instead projects the body's
 * predicted position onto the path. An optional signal processor can gate the motion or run the
 * phase forward and backward. The settings UI, property serialisation and checkpoints all read and
 * write the same fields, and resets go through _reset, which looks up the curve again and re-seats
 * the body.
 */
using System.Collections.Generic;
using UnityEngine;

public class TrackMover : IGameStateReactor, IObjectSettingsTarget, IPropSerializer, ICheckpointReactor
{
    public TrackMover.MovementStyle movementStyle;
    public TrackMover.SignalBehavior signalBehavior;
    public SignalProcessor MySignalProcessor;
    public CurveAsset[] CurveOptions;

    // Name of the curve that's selected for this track
    public string SelectedCurve = "";

    // Curve that controls how we interpolate along the track
    private CurveAsset m_Curve = null;
    // How long does a complete movement cycle take (bidirectional) in seconds
    public float MovementDuration = 5;
    // How far ahead in the future (seconds, based on velocity) do we predict the target's position before time warping to the track?
    public float MovementPrediction;
    /// <summary>
    /// Phase at which motion starts after a reset, on the same 0-2 scale as m_AnimI; the settings
    /// UI shows it as 0-1 plus a direction.
    /// </summary>
    public float StartInterp;
    /// <summary>
    /// Counted down in seconds by FixedUpdate; zero turns the end pauses off.
    /// </summary>
    public float PauseDuration; // Pause at both ends of track
    public ConfigurableJoint TargetJoint;
    public Rigidbody TargetBody;

    /// <summary>
    /// Slider limits for the duration and pause settings.
    /// </summary>
    private static float sDurationRangeMin = 1f;
    private static float sDurationrangeMax = 20f;
    private static float sPauseDurationRangeMin = 0f;
    private static float sPauseDurationRangeMax = 10f;

    /// <summary>
    /// Keys written by SerializeProperties and read by ApplySerializedProperties; renaming one
    /// stops values saved under the old key from being read.
    /// </summary>
    private static string sPropCurve = "trackCurve";
    private static string sPropMovementDuration = "trackMovementDur";
    private static string sPropStartInterp = "trackStartInterp";
    private static string sPropPauseDuration = "trackPauseDur";
    private static string sPropSignalBehaviour = "signalBehaviour";

    // Practical interp is 0-1 for forward, 1-2 for backward
    private float m_AnimI;
    private Track m_Track;
    private float m_PauseLeft;

    /// <summary>
    /// Phase and remaining pause saved by MarkCheckpoint for the PingPong and Loop styles.
    /// </summary>
    private float m_CheckpointI;
    private float m_CheckpointPauseLeft;

    // Lazily tracked for signal behaviours
    private bool m_HadSignal;

    #region Checkpoint/serialisation data

    // Only used for SlideFreely
    private Vector3 m_CheckpointAnchor = Vector3.zero;
    // We need to store all the info needed to reset the physics state
    private Vector3 m_CheckpointTargetPos = Vector3.zero;

    #endregion

    /// <summary>
    /// For any style other than SlideFreely, _reset replaces the stored style with Loop or PingPong
    /// depending on whether the path is cyclical.
    /// </summary>
    public enum MovementStyle
    {
        PingPong,
        Loop,
        SlideFreely
    }

    /// <summary>
    /// The integer values are serialised and also used as dropdown indices, so the order of the
    /// members matters.
    /// </summary>
    public enum SignalBehavior
    {
        MoveWithSignal,
        StopWithSignal,
        ReverseIfNoSignal,
    }

    /// <summary>
    /// Raw phase before curve evaluation.
    /// </summary>
    public float CurrentInterp
    {
        get { return m_AnimI; }
    }

    /// <summary>
    /// Assigning OnPathChanged replaces any callback already set on the Track, and clearing
    /// autoConfigureConnectedAnchor keeps the connectedAnchor values written later as they are,
    /// instead of Unity recomputing them.
    /// </summary>
    void Awake() 
	{
        // Initial cache
        m_Track = GetComponent<Track>();
        m_Track.OnPathChanged = _pathChanged;

        TargetJoint.autoConfigureConnectedAnchor = false;

        // Initial tweak
        _findCurve();
    }

    void FixedUpdate()
    {
        // A signal only counts when a processor exists and its first input is set; otherwise the
        // signal behaviour is ignored and the movement style alone decides.
        bool signalProcHasInput = MySignalProcessor != null && MySignalProcessor.Inputs.Count > 0 && MySignalProcessor.Inputs[0] != null;
        // Reverse if no signal - note that we don't pause at both ends of this
        if (signalProcHasInput && signalBehavior == SignalBehavior.ReverseIfNoSignal)
        {
            bool curHasSignal = MySignalProcessor.HasSignal();
            // Every change of signal, on or off, restarts the pause.
            if (curHasSignal != m_HadSignal)
            {
                // Immediate pause on signal change
                m_PauseLeft = PauseDuration;
            }

            float dir = curHasSignal ? 1 : -1;
            if (m_PauseLeft > 0)
            {
                m_PauseLeft -= Time.fixedDeltaTime;
            }
            else
            {
                // The phase runs forward with a signal and backward without one, and is clamped to
                // 0-0.9999 so it never wraps. For example, with MovementDuration 5 and a 0.02 s
                // step it moves 0.004 per step.
                m_AnimI = Mathf.Clamp(m_AnimI + ((Time.fixedDeltaTime / MovementDuration) * dir), 0, 0.9999f);                
            }

            // With no curve found, t stays 0 and the target is the start of the track.
            float t = (m_Curve != null) ? m_Curve.Evaluate(m_AnimI, CurveAsset.EvaluateMethod.Loop) : 0;
            var target = m_Track.Interpolate(t);
            Debug.DrawLine(target - new Vector3(0, 0.05f, 0), target + new Vector3(0, 0.05f, 0), Color.yellow);
            Debug.DrawLine(target - new Vector3(0.05f, 0f, 0), target + new Vector3(0.05f, 0f, 0f), Color.yellow);
            // The body is woken so that a sleeping rigidbody responds to the moved anchor.
            TargetJoint.connectedAnchor = target;
            TargetBody.WakeUp();
            m_HadSignal = curHasSignal;
        }
        else if (movementStyle == MovementStyle.PingPong || movementStyle == MovementStyle.Loop)
        {
            bool move = true;
            // Check signal
            if (signalProcHasInput)
            {
                // No case exists for ReverseIfNoSignal here, so with that setting the body keeps
                // moving.
                switch (signalBehavior)
                {
                    case SignalBehavior.MoveWithSignal:
                        move = MySignalProcessor.HasSignal();
                        break;
                    case SignalBehavior.StopWithSignal:
                        move = !MySignalProcessor.HasSignal();
                        break;
                }
            }
            // The phase before the step is kept so the code can tell when it crosses 1 or wraps
            // past 2.
            float preMoveI = m_AnimI;
            // Pausing
            if (m_PauseLeft > 0)
            {
                m_PauseLeft -= Time.fixedDeltaTime;
            }
            else if (move)
            {
                // Wraps into 0-2. Each pass from 0 to 1 takes MovementDuration seconds: with 5 s
                // and a 0.02 s step the phase moves 0.004 per step, so it needs 250 steps.
                m_AnimI = Mathf.Repeat(m_AnimI + (Time.fixedDeltaTime / MovementDuration), 2);
            }

            // Do we open the pause gap?
            if (preMoveI < 1 && m_AnimI >= 1)
            {
                // Only for non-zero pause durations
                if (PauseDuration > 0)
                {
                    // Crossing 1 snaps the phase to the end so the pause starts exactly there;
                    // with no pause the overshoot is kept.
                    m_AnimI = 1; // overshot, will been clamped by ping-pong eval
                    m_PauseLeft = PauseDuration;
                }
            }
            else if (preMoveI > 1 && m_AnimI < 1 && PauseDuration > 0)
            {
                // Only a wrap past 2 can take the phase from above 1 to below 1, for example 1.998
                // + 0.004 becoming 0.002, which is then snapped to 0.
                m_AnimI = 0; // overshoot
                m_PauseLeft = PauseDuration;
            }

			// The evaluation mode comes from the movement style here, while the placement methods
			// take it from whether the path is cyclical.
			CurveAsset.EvaluateMethod evalMethod = CurveAsset.EvaluateMethod.Loop;
			if (movementStyle == MovementStyle.PingPong)
			{
				evalMethod = CurveAsset.EvaluateMethod.PingPong;
			}
			float t = (m_Curve != null) ? m_Curve.Evaluate(m_AnimI, evalMethod) : 0;
            var target = m_Track.Interpolate(t);

            // Debug draw
            Debug.DrawLine(target - new Vector3(0, 0.05f, 0), target + new Vector3(0, 0.05f, 0), Color.red);
            Debug.DrawLine(target - new Vector3(0.05f, 0f, 0), target + new Vector3(0.05f, 0f, 0f), Color.red);
            TargetJoint.connectedAnchor = target;
            TargetBody.WakeUp();

        }
        else if (movementStyle == MovementStyle.SlideFreely)
        {
            // Find the predicted position of the target
            Vector3 tgtPos = TargetBody.transform.TransformPoint(TargetJoint.anchor);
            // Velocity is taken at the world point of the joint anchor, and the prediction looks
            // MovementPrediction seconds ahead.
            Vector3 tgtVel = TargetBody.GetPointVelocity(tgtPos);
            Vector3 predicted = tgtPos + (tgtVel * MovementPrediction);

            float alongTrack;
            // Find the lowest distance node on the track
            Vector3 target = m_Track.Path.ClosestPointTo(predicted, out alongTrack);

            // Debug draw
            Debug.DrawLine(target - new Vector3(0, 0.05f, 0), target + new Vector3(0, 0.05f, 0), Color.red);
            Debug.DrawLine(target - new Vector3(0.05f, 0f, 0), target + new Vector3(0.05f, 0f, 0f), Color.red);

            // Evaluate back onto curve
            target = m_Track.Interpolate(alongTrack);

            // Debug draw
            Debug.DrawLine(target - new Vector3(0, 0.05f, 0), target + new Vector3(0, 0.05f, 0), Color.blue);
            Debug.DrawLine(target - new Vector3(0.05f, 0f, 0), target + new Vector3(0.05f, 0f, 0f), Color.blue);

            TargetJoint.connectedAnchor = target;
            TargetBody.WakeUp();
        }
    }

    /// <summary>
    /// Every state change resets the mover. In Editor the behaviour is disabled, so Unity stops
    /// calling FixedUpdate.
    /// </summary>
    public override void OnStateChange(GameState state)
    {
        _reset();
        if (state == GameState.Editor)
        {
            enabled = false;
        }
        else
        {
            // Always on in other states
            enabled = true;
        }
    }

    public override void ResetState(GameState state)
    {
        _reset();
    }

    /// <summary>
    /// Looks up the curve by SelectedCurve again, so curve changes made in the settings take effect
    /// here.
    /// </summary>
    private void _reset()
    {
        // Reset everything
        _findCurve();  // better to do these things once per reset / pathchange

        m_AnimI = StartInterp;

        // The pause is armed only when starting exactly at phase 0 or 1, not at 2.
        if (Mathf.Approximately(m_AnimI, 0) || Mathf.Approximately(m_AnimI, 1))
        {
            m_PauseLeft = PauseDuration;
        }
        else
        {
            m_PauseLeft = 0;
        }
        // SlideFreely puts the body at the track start with no velocity and the anchor on it. Any
        // other style is set from the path's cyclicity, and the body is moved to the start phase.
        if (movementStyle == MovementStyle.SlideFreely)
        {
            TargetBody.transform.position = m_Track.Interpolate(0);
            TargetBody.velocity = Vector3.zero;
            TargetBody.angularVelocity = Vector3.zero;
            TargetJoint.connectedAnchor = TargetBody.transform.position;
        }
        else
        {
            if (m_Track.Path.Cyclical)
            {
                movementStyle = MovementStyle.Loop;
            }
            else
            {
                movementStyle = MovementStyle.PingPong;
            }

            PlaceTargetAtStartInterp();
        }
    }

    /// <summary>
    /// Only moves the body again; the phase and the cached curve are left as they are.
    /// </summary>
    private void _pathChanged(Track track)
    {
        PlaceTargetAtStartInterp();
    }

    /// <summary>
    /// Sets the transform directly, without touching velocity; the joint anchor follows on the next
    /// FixedUpdate.
    /// </summary>
    public void PlaceTargetAtStartInterp()
    {
        CurveAsset.EvaluateMethod evalMethod = CurveAsset.EvaluateMethod.Loop;
        if (!m_Track.Path.Cyclical)
        {
            evalMethod = CurveAsset.EvaluateMethod.PingPong;
        }
        float t = (m_Curve != null) ? m_Curve.Evaluate(StartInterp, evalMethod) : 0;

        var target = m_Track.Interpolate(t);

        TargetBody.transform.position = target;
    }

    /// <summary>
    /// Same mapping as PlaceTargetAtStartInterp, but for any phase given.
    /// </summary>
    public void PlaceTargetAtInterp(float interp)
    {
        CurveAsset.EvaluateMethod evalMethod = CurveAsset.EvaluateMethod.Loop;
        if (!m_Track.Path.Cyclical)
        {
            evalMethod = CurveAsset.EvaluateMethod.PingPong;
        }
        float t = (m_Curve != null) ? m_Curve.Evaluate(interp, evalMethod) : 0;

        var target = m_Track.Interpolate(t);

        TargetBody.transform.position = target;
    }

    #region IObjectSettingsTarget

    // For settings UI
    private bool m_SettingsIsForward = true;

    /// <summary>
    /// The pause slider reuses the duration label formatter. The start slider works in 0-1: on a
    /// non-cyclical path a phase above 1 is mirrored and marked backward, so StartInterp 1.3 shows
    /// as 0.7 backward.
    /// </summary>
    public void AddObjectSettingsUI(EditMenu menu)
    {
        menu.ObjectSettingsAddCurveSelect("mover_curve_type", CurveOptions, SelectedCurve, _curveChanged);
        menu.ObjectSettingsAddSlider("mover_duration", sDurationRangeMin, sDurationrangeMax, true,
            MovementDuration, _durationChanged, _durationValueProvider);
        menu.ObjectSettingsAddSlider("mover_pause_duration", sPauseDurationRangeMin, sPauseDurationRangeMax, true,
            PauseDuration, _pauseChanged, _durationValueProvider);
        // StartInterp can range 0-2 but we only provide 0-1 and a direction option
        // If track is cyclical we just treat the whole thing as 0-1 - distance along track should remain uniform
        float startInterp = StartInterp;
        if (m_Track.Path.Cyclical)
        {
            startInterp = Mathf.Repeat(startInterp, 1);
        }
        else if (startInterp < 1)
        {
            m_SettingsIsForward = true;
        }
        else
        {
            m_SettingsIsForward = false;
            startInterp = 2 - startInterp;
        }
        menu.ObjectSettingsAddSlider("mover_start_interp", 0, 1, false,
            startInterp, _startInterpChanged, _startInterpValueProvider);
        string[] dropdownElems = new[]
        {
            LocManager.Instance.Translate("mover_signal_behaviour_move_with"),
            LocManager.Instance.Translate("mover_signal_behaviour_stop_with"),
            LocManager.Instance.Translate("mover_signal_behaviour_reverse_with")
        };
        // The dropdown index is cast straight to SignalBehavior, so the three strings must follow
        // the enum order.
        menu.ObjectSettingsAddDropdown("mover_signal_behaviour", dropdownElems, (int) signalBehavior, delegate(int newVal)
        {
            signalBehavior = (SignalBehavior) newVal;
        });
    }

    private void _findCurve()
    {
        // Store the result in m_curve, so no lookup needed after this
        m_Curve = CurveAsset.FindCurve(SelectedCurve, CurveOptions);
    }

    /// <summary>
    /// Only the name is stored; m_Curve is looked up again on the next _reset.
    /// </summary>
    private void _curveChanged(string newName)
    {
        SelectedCurve = newName;
        EditMenu.ObjectSettingsChanged = true;
    }

    private void _durationChanged(float d)
    {
        MovementDuration = d;
        EditMenu.ObjectSettingsChanged = true;
    }

    private void _pauseChanged(float d)
    {
        PauseDuration = d;
        EditMenu.ObjectSettingsChanged = true;
    }

    private string _durationValueProvider(float d)
    {
        return LocManager.Instance.FormatTranslation("mover_duration_value", d);
    }

    /// <summary>
    /// When moving backward the slider value v becomes 2 - v, so 0.7 gives 1.3. Reaching 1 going
    /// forward, or 0 going backward, flips the direction for the next drag, which lets one slider
    /// cover the whole 0-2 range. The body is then moved to show the new start point.
    /// </summary>
    private void _startInterpChanged(float v)
    {
        if (m_Track.Path.Cyclical)
        {
            StartInterp = v;
            m_SettingsIsForward = true;
        }
        else
        {
            if (m_SettingsIsForward)
            {
                StartInterp = v;
                if (v >= 1)
                {
                    m_SettingsIsForward = !m_SettingsIsForward;
                }
            }
            else
            {
                StartInterp = 1 + (1 - v);
                if (v <= 0)
                {
                    m_SettingsIsForward = !m_SettingsIsForward;
                }
            }
        }

        PlaceTargetAtStartInterp();
        EditMenu.ObjectSettingsChanged = true;
    }

    /// <summary>
    /// In backward mode the label shows 1 - v as a percentage, so 0.7 displays as 30 with the
    /// backward word. Cyclical paths show no direction.
    /// </summary>
    private string _startInterpValueProvider(float v)
    {
        float intval = v;
        if (!m_Track.Path.Cyclical && !m_SettingsIsForward)
        {
            intval = 1 - intval;
        }
        string dir = LocManager.Instance.Translate(m_SettingsIsForward ? "mover_start_interp_forward" : "mover_start_interp_backward");
		if (m_Track.Path.Cyclical) 
		{
			dir = "";
		}
        return LocManager.Instance.FormatTranslation("mover_start_interp_value", (intval * 100).ToString("N0"), dir);
    }

    #endregion

    #region IPropSerializer

    /// <summary>
    /// The signal behaviour is stored as its integer value.
    /// </summary>
    public void SerializeProperties(Dictionary<string, object> props)
    {
        props[sPropCurve] = SelectedCurve;
        props[sPropMovementDuration] = MovementDuration;
        props[sPropStartInterp] = StartInterp;
        props[sPropPauseDuration] = PauseDuration;
        props[sPropSignalBehaviour] = (int)signalBehavior;
    }

    public void ApplySerializedProperties(Dictionary<string, object> props)
    {
        // The curve name is read with the dictionary indexer, so the key must be present; the
        // other fields go through LevelSerializer helpers given their current values.
        SelectedCurve = props[sPropCurve] as string;
        MovementDuration = LevelSerializer.DeserializeFloat(props, sPropMovementDuration, MovementDuration);
        StartInterp = LevelSerializer.DeserializeFloat(props, sPropStartInterp, StartInterp);
        PauseDuration = LevelSerializer.DeserializeFloat(props, sPropPauseDuration, PauseDuration);
        signalBehavior = (SignalBehavior)LevelSerializer.DeserializeInt(props, sPropSignalBehaviour, (int)signalBehavior);
        // Need to reset to apply the new settings
        _reset();
    }

    #endregion

    #region ICheckpointReactor

    /// <summary>
    /// SlideFreely saves the joint anchor and the other styles save the phase and remaining pause;
    /// every style saves the body position. Velocities are not recorded.
    /// </summary>
    public void MarkCheckpoint()
    {
        if (movementStyle == MovementStyle.SlideFreely)
        {
            m_CheckpointAnchor = TargetJoint.connectedAnchor;
        }
        else
        {
            m_CheckpointI = m_AnimI;
            m_CheckpointPauseLeft = m_PauseLeft;
        }

        m_CheckpointTargetPos = TargetBody.position;
    }

    /// <summary>
    /// Restores what MarkCheckpoint saved for the current style and puts the body back by setting
    /// Rigidbody.position.
    /// </summary>
    public void ResetToCheckpoint()
    {
        if (movementStyle == MovementStyle.SlideFreely)
        {
            TargetJoint.connectedAnchor = m_CheckpointAnchor;
        }
        else
        {
            m_AnimI = m_CheckpointI;
            m_PauseLeft = m_CheckpointPauseLeft;
        }

        TargetBody.position = m_CheckpointTargetPos;
    }

    #endregion

}
