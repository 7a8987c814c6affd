/*
 * Runs the first tutorial as a small state machine driven by game-state callbacks, a countdown
 * timer in Update and pose-match callbacks from the scene's PoseMatcher. Entering the Running
 * state plays an intro video first, while a reset within Running goes straight to the intro
 * message. After IntroTimerDuration the player copies three poses and is told to grab the bar;
 * once the gymnast grabs, the holder is released for the drop step. The signal source on this
 * object is turned on for the bar-grab step and off again at the grab.
 */
using UnityEngine;

public class Tutorial01 : BasicProp
{

    enum TutorialStep
    {
        WatchingVideo,
        Intro,
        PoseMatches,
        GrabBar,
        Drop
    }
    TutorialStep m_Step = TutorialStep.Intro;
    MessageScreen m_Screen;
    PlayerHolder m_Holder;
    PoseMatcher m_Matcher;
    Tutorial01SigSrc m_SigSrc;
    Gymnast m_Gymnast;
    public float IntroTimerDuration = 3f;
    public float DropMessageDelay = 4f;
    /// <summary>
    /// Counts down in Update, and 0 means no expiry is pending; only expiry in the Intro step acts,
    /// so the drop delay simply runs out.
    /// </summary>
    float m_Timer = 0f;
    public override void OnStateChange(GameState state)
    {
        base.OnStateChange(state);
        if (state == GameState.Running)
        {
            _findReferences();
            _startSequence(true);
        }
        else
        {
            // Any other state halts the sequence and cancels a pending timer expiry.
            _stopSequence();
        }
    }
    public override void ResetState(GameState state)
    {
        base.ResetState(state);
        if (state == GameState.Running)
        {
            _findReferences();
            _startSequence(false);
        }
    }

    void _startSequence(bool isFresh)
    {
        m_Matcher.SetDisplay(false);
        m_Matcher.enabled = false;
        if (isFresh)
        {
            m_Step = TutorialStep.WatchingVideo;
            // _videoEnded is the completion callback, so the intro message and timer wait for the
            // video.
            GameUI.Instance.ShowVideo("BasicControls", _videoEnded);
        }
        else
        {
            _videoEnded();
        }

    }
    void _videoEnded()
    {
        m_Step = TutorialStep.Intro;
        m_Screen.ShowMessage("tutorial_01_intro", false);
        m_Timer = IntroTimerDuration;
    }

    void _stopSequence()
    {
        m_Step = TutorialStep.Intro;
        m_Timer = 0f;
    }
    void Update()
    {
        if(m_Timer > 0f)
        {
            m_Timer -= Time.deltaTime;
            if (m_Timer <= 0f)
            {
                switch(m_Step)
                {
                    case TutorialStep.Intro:
                        {
                            m_Step = TutorialStep.PoseMatches;
                            m_Matcher.SetDisplay(true);
                            m_Matcher.enabled = true;
                            // Three entries, matching the three pose messages handled in
                            // _poseMatched.
                            m_Matcher.PoseSequence = new int[] { 1, 2, 1 };

                            m_Matcher.SetPose(0);
                            m_Screen.ShowMessage("tutorial_01_pose_0", false);
                        }
                        break;

                    default:
                        break;
                }
            }
        }
        if (m_Step == TutorialStep.GrabBar)
        {
            // Runs once, because the step moves to Drop before the release.
            if (m_Gymnast.IsGrabbing)
            {
                m_Step = TutorialStep.Drop;
                m_Screen.ShowMessage(LocManager.Instance.FormatTranslation("tutorial_01_drop_prep", 
                    new object[] { InputGlyphHelper.Instance.GetGlyphStringForUI("Action") }), true);
                m_Timer = DropMessageDelay;
                m_SigSrc.SignalOn = false;
                m_Holder.ReleaseNow();
            }
        }
    }
    void _findReferences()
    {
        m_Screen = GameObject.FindObjectOfType<MessageScreen>();
        m_Holder = GameObject.FindObjectOfType<PlayerHolder>();
        m_Matcher = GameObject.FindObjectOfType<PoseMatcher>();
        m_SigSrc = GetComponent<Tutorial01SigSrc>();
        m_Gymnast = GameObject.FindObjectOfType<Gymnast>();
        // Plain assignment, so this replaces any handler the matcher had.
        m_Matcher.OnPoseMatched = _poseMatched;
    }
    void _poseMatched(int idx)
    {
        Debug.Log("pose matched:" + idx);
        if (m_Step == TutorialStep.PoseMatches)
        {
            // Example: idx 0 shows tutorial_01_pose_1, idx 1 shows pose_2, and idx 2 or higher
            // ends the pose step.
            if (idx < 2)
            {
                m_Screen.ShowMessage("tutorial_01_pose_" + (idx + 1), false);
            }
            else
            {
                m_Step = TutorialStep.GrabBar;
                m_Matcher.SetDisplay(false);
                m_Matcher.enabled = false;
                m_Screen.ShowMessage("tutorial_01_bar_grab", false);
                m_SigSrc.SignalOn = true;
            }
        }
    }
}
