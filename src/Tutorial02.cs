/*
 * Runs the second tutorial, moving a track-mounted bar through aiming, travel, pull-up and
 * avoidance steps. The serialized signal source is connected to the processor whose children hold
 * that mover and bar, and the mover is set to MoveWithSignal, so each step steers the bar by
 * switching SignalOn and changing MovementDuration. The sequence starts from ResetState or
 * OnStateInitLate in the Running state. Update advances the timer- and position-driven steps,
 * while _poseMatched advances the pull-up step. Two message screens are used, told apart by their
 * x position.
 */
using UnityEngine;

public class Tutorial02 : BasicProp
{
    public float AimDotThreshold = 0.95f;
    public float MoverMidpoint = 0.38f;
    public float IntroTimerDuration = 5f;
    enum TutorialStep
    {
        Intro,
        AimAtBar,
        TravelTime,
        DoPullups,
        AvoidStuff
    }
    TutorialStep m_Step = TutorialStep.Intro;
    float m_Timer = 0f;

    MessageScreen m_Screen;
    MessageScreen m_SecondScreen;
    PlayerHolder m_Holder;
    PoseMatcher m_Matcher;
    Gymnast m_Gymnast;
    TrackMover m_FirstMover;
    Grabbable m_FirstBar;
    BarAimGadget m_AimGadget;
    /// <summary>
    /// Instantiated once in _findReferences and reused across restarts.
    /// </summary>
    public BarAimGadget AimGadgetPrefab;
    [SerializeField]
    Tutorial01SigSrc m_SigSrc;
    [SerializeField]
    SignalProcessor m_SigInput;
    public Collider EditorCollider;
    public AnimationCurve MidpointApproachSpeedCurve;
    public override void OnStateChange(GameState state)
    {
        if (state != GameState.Running)
        {
            _stopSequence();
        }
        // The editing collider is enabled only in the Editor state.
        EditorCollider.enabled = state == GameState.Editor;
    }


    public override void ResetState(GameState state)
    {
        base.ResetState(state);
        if (state == GameState.Running)
        {
            _findReferences();
            _startSequence();
        }
    }
    public override void OnStateInitLate(GameState state)
    {
        base.OnStateInitLate(state);
        if (state == GameState.Running)
        {
            _findReferences();
            _startSequence();
        }

    }

    void _startSequence()
    {
        m_Step = TutorialStep.Intro;
        m_Screen.ShowMessage("tutorial_02_intro", false);
        m_Timer = IntroTimerDuration;

        m_FirstMover.movementStyle = TrackMover.MovementStyle.PingPong;
        m_FirstMover.signalBehavior = TrackMover.SignalBehavior.MoveWithSignal;
        m_Matcher.SetDisplay(false);
        m_Matcher.enabled = false;
        m_SigSrc.SignalOn = false;


    }
    /// <summary>
    /// Only resets the step; _startSequence restores the timer and the mover settings.
    /// </summary>
    void _stopSequence()
    {
        m_Step = TutorialStep.Intro;
    }
    void Update()
    {
        if (m_Timer > 0f)
        {
            m_Timer -= Time.deltaTime;
            if (m_Timer <= 0f)
            {
                // Only the Intro step reacts when the timer expires.
                if(m_Step == TutorialStep.Intro)
                {
                    m_Step = TutorialStep.AimAtBar;
                    m_FirstMover.MovementDuration = 30f;
                    m_Screen.ShowMessage("tutorial_02_aim", false);
                    m_AimGadget.gameObject.SetActive(true);
                }
            }
        }
        if(m_Step == TutorialStep.AimAtBar)
        {
            Vector3 barPos = m_FirstBar.transform.position;
            Vector3 handBasePos = m_Gymnast.GetBodyPart(GymnastBodyPart.PartType.UpperArm).transform.position;
            Vector3 handTipPos = m_Gymnast.GetBodyPart(GymnastBodyPart.PartType.Hand).transform.position;
            Vector3 idealAimVector = barPos - handBasePos;
            Vector3 humanAimVector = handTipPos - handBasePos;
            idealAimVector.Normalize();
            humanAimVector.Normalize();
            // Both vectors start at the upper arm; with the default threshold of 0.95 the hand
            // must point within about 18 degrees of the bar.
            float dot = Vector3.Dot(idealAimVector, humanAimVector);
            m_SigSrc.SignalOn = dot > AimDotThreshold;
            
            //update gadget:
            m_AimGadget.UpdateAim(barPos, handBasePos, handTipPos, m_SigSrc.SignalOn);

            // Applied after the gadget update, so the gadget can still show a good aim while the
            // signal is forced off near the start of the track (interp below 0.05).
            if(m_FirstMover.CurrentInterp < 0.05f)
            {
                m_SigSrc.SignalOn = false;
            }

            if (m_Gymnast.IsGrabbing)
            {
                m_Step = TutorialStep.TravelTime;
                m_FirstMover.MovementDuration = 15f;
                m_Screen.ShowMessage("tutorial_02_aim_end", false);
                m_SigSrc.SignalOn = true;
                m_AimGadget.gameObject.SetActive(false);
                m_Holder.ReleaseNow();
            }
        }
        if(m_Step == TutorialStep.TravelTime)
        {
            // The distance from the midpoint chooses the duration from the curve; e.g. interp 0.2
            // with midpoint 0.38 evaluates the curve at 0.18.
            float modInterp = Mathf.Abs(m_FirstMover.CurrentInterp - MoverMidpoint);
            float newDur = MidpointApproachSpeedCurve.Evaluate(modInterp);
            m_FirstMover.MovementDuration = newDur;
            // Fires once the bar is past the midpoint but short of the track end (interp 1).
            if(m_FirstMover.CurrentInterp > MoverMidpoint && m_FirstMover.CurrentInterp < 1f)
            {
                m_Step = TutorialStep.DoPullups;
                m_Screen.ShowMessage(LocManager.Instance.FormatTranslation("tutorial_02_pullup_intro",
                    new object[] { InputGlyphHelper.Instance.GetGlyphStringForUI("PullArms") }), true);
                m_SigSrc.SignalOn = false;
                m_Matcher.SetDisplay(true);
                m_Matcher.enabled = true;

            }
        }
        if(m_Step == TutorialStep.AvoidStuff)
        {
            // Inverts the second input: the bar's signal is on exactly while m_SigInput reports
            // none.
            m_SigSrc.SignalOn = !m_SigInput.HasSignal();
        }
    }
    void _findReferences()
    {
        MessageScreen[] screens = GameObject.FindObjectsOfType<MessageScreen>();
        //find the two screens by comparing their x positions
        float minX = float.PositiveInfinity;
        float maxX = float.NegativeInfinity;
        MessageScreen screen1 = null;
        MessageScreen screen2 = null;
        // The leftmost screen becomes the main one and the rightmost the second; with a single
        // screen both fields refer to it.
        foreach (MessageScreen ms in screens)
        {
            if(ms.transform.position.x > maxX)
            {
                maxX = ms.transform.position.x;
                screen2 = ms;
            }
            if(ms.transform.position.x < minX)
            {
                minX = ms.transform.position.x;
                screen1 = ms;
            }
        }
        m_Screen = screen1;
        m_SecondScreen = screen2;
        m_SecondScreen.ShowMessage("", false);
        m_Holder = GameObject.FindObjectOfType<PlayerHolder>();
        m_Matcher = GameObject.FindObjectOfType<PoseMatcher>();
        // Overrides the matcher's match time every time the references are refreshed.
        m_Matcher.MatchTimeDuration = 0.5f;
        // Both the mover and the bar come from the children of the first processor connected to
        // the signal source.
        m_FirstMover = m_SigSrc.GetConnectedProcessors()[0].gameObject.GetComponentInChildren<TrackMover>();
        m_FirstBar = m_SigSrc.GetConnectedProcessors()[0].gameObject.GetComponentInChildren<Grabbable>();
        m_Gymnast = GameObject.FindObjectOfType<Gymnast>();
        Debug.Log("got gymnast");
        if (m_AimGadget == null)
        {
            m_AimGadget = GameObject.Instantiate<BarAimGadget>(AimGadgetPrefab);
        }
        m_AimGadget.gameObject.SetActive(false);
        if (m_Matcher != null)
        {
            m_Matcher.OnPoseMatched = _poseMatched;
        }
    }
    void _poseMatched(int poseIdx)
    {
        if (m_Step == TutorialStep.DoPullups)
        {
            // Pose 5 only swaps the message; pose 9 or any later index ends the pull-ups and
            // starts avoidance with a 50-second mover duration.
            if (poseIdx == 5)
            {
                m_Screen.ShowMessage(LocManager.Instance.FormatTranslation("tutorial_02_legup_intro", 
                    new object[] { InputGlyphHelper.Instance.GetGlyphStringForUI("PullLegs") }), true);
            }
            else if (poseIdx >= 9)
            {
                m_Matcher.SetDisplay(false);
                m_Matcher.enabled = false;
                m_Screen.ShowMessage(LocManager.Instance.FormatTranslation("tutorial_02_avoid_stuff_intro", 
                    new object[] { InputGlyphHelper.Instance.GetGlyphStringForUI("PullArms"), 
                        InputGlyphHelper.Instance.GetGlyphStringForUI("PullLegs")}), true);
                m_SecondScreen.ShowMessage("tutorial_02_trigger_reminder", false);
                m_Step = TutorialStep.AvoidStuff;
                m_FirstMover.MovementDuration = 50f;
                m_SigSrc.SignalOn = true;
            }
        }
    }
}
