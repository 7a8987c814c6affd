/*
 * Runs the third tutorial: it counts laps of a tripwire track, where a lap is the track reaching
 * its last node, then teaches focus and release. A coroutine cycles three intro messages under an
 * intro camera while Update counts laps. Reaching RequiredGiantCount moves on to the focus steps,
 * where Update switches between ExplainFocus and RemindRelease as focus changes and ends in
 * Airborn once the gymnast lets go. OnStateChange only refreshes references on entering Running;
 * the sequence starts from ResetState or OnStateInitLate, and leaving Running stops it.
 */
using UnityEngine;
using System.Collections;
using Cinemachine;

public class Tutorial03 : BasicProp
{


    enum TutorialStep
    {
        None,
        ExplainSwinging,
        ExplainFocus,
        RemindRelease,
        Airborn,
    }
    TutorialStep m_Step = TutorialStep.None;

    public Collider EditorCollider;
    MessageScreen m_Screen;
    public CinemachineVirtualCamera IntroCameraRef;
    public int RequiredGiantCount = 5;
    [SerializeField]
    SignalProcessor m_SigInput;
    TripwireTrack m_TripwireTrack;
    [SerializeField]
    GameObject SwingPromptGraphic;
    public float IntroMessageDelay = 3f;
    Coroutine m_IntroMessage = null;
    int m_GiantCount;
    /// <summary>
    /// The node seen last frame, so each node change is handled once.
    /// </summary>
    int m_LastNode;
    Gymnast m_Gymnast;
    void Update()
    {
        if (m_Step == TutorialStep.ExplainSwinging)
        {
            int cn = m_TripwireTrack.CurrentNode;
            if (cn != m_LastNode)
            {
                // A lap is the current node reaching NodeCount; the track is reset after each lap.
                if (cn == m_TripwireTrack.NodeCount)
                {
                    m_GiantCount++;
                    Debug.Log("giant!");
                    // The first lap ends the intro camera even if the intro messages are still
                    // running.
                    if (IntroCameraRef.enabled)
                        IntroCameraRef.enabled = false;
                    // Example with the default of 5: laps 1 to 4 show tutorial_03_giant_1 to _4
                    // and the fifth moves to ExplainFocus, after which the step change stops any
                    // further counting.
                    if (m_GiantCount == RequiredGiantCount)
                    {
                        m_Step = TutorialStep.ExplainFocus;
                        SwingPromptGraphic.SetActive(false);
                        if (m_IntroMessage != null)
                        {
                            StopCoroutine(m_IntroMessage);
                            m_IntroMessage = null;
                        }
                        m_Screen.ShowMessage(LocManager.Instance.FormatTranslation("tutorial_03_focus_intro", 
                            new object[] { InputGlyphHelper.Instance.GetGlyphStringForUI("Focus") }), true);
                    }
                    else
                    {
                        m_Screen.ShowMessage("tutorial_03_giant_" + m_GiantCount, false);
                    }
                    m_TripwireTrack.ResetNow();
                }
                m_LastNode = cn;
            }
        }
        else if(m_Step == TutorialStep.ExplainFocus)
        {
            if(m_Gymnast.IsFocused)
            {
                m_Step = TutorialStep.RemindRelease;
                m_Screen.ShowMessage(LocManager.Instance.FormatTranslation("tutorial_03_release_prompt", 
                    new object[] { InputGlyphHelper.Instance.GetGlyphStringForUI("Action") }), true);
            }
            // Checked after the focus test, so letting go in the same frame ends in Airborn.
            if (!m_Gymnast.IsGrabbingOrKneeHanging)
            {
                m_Step = TutorialStep.Airborn;
                m_Screen.ShowMessage("tutorial_03_released", false);
            }
        }
        else if (m_Step == TutorialStep.RemindRelease)
        {
            if (!m_Gymnast.IsFocused)
            {
                // Losing focus before the release sends the step back, with a reminder message.
                m_Step = TutorialStep.ExplainFocus;
                m_Screen.ShowMessage(LocManager.Instance.FormatTranslation("tutorial_03_remind_focus", 
                    new object[] { InputGlyphHelper.Instance.GetGlyphStringForUI("Focus") }), true);
            }
            if (!m_Gymnast.IsGrabbingOrKneeHanging)
            {
                m_Step = TutorialStep.Airborn;
                m_Screen.ShowMessage("tutorial_03_released", false);
            }
        }
    }

    public override void OnStateChange(GameState state)
    {
        base.OnStateChange(state);
        if (state == GameState.Running)
        {
            _findReferences();
            
        }
        else
        {
            _stopSequence();
        }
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
        m_Step = TutorialStep.ExplainSwinging;
        m_GiantCount = 0;
        SwingPromptGraphic.SetActive(true);
        // Stops a previous intro coroutine so that a reset does not run two at once.
        if (m_IntroMessage != null)
        {
            StopCoroutine(m_IntroMessage);
            m_IntroMessage = null;
        }

        IntroCameraRef.enabled = true;
        m_IntroMessage = StartCoroutine(_introMsgSequence());
    }
    void _stopSequence()
    {
        if (m_IntroMessage != null)
        {
            StopCoroutine(m_IntroMessage);
            m_IntroMessage = null;
        }
        IntroCameraRef.enabled = false;
        m_Step = TutorialStep.None;
    }
    void _findReferences()
    {
        m_Gymnast = GameObject.FindObjectOfType<Gymnast>();
        // Overwrites the serialized m_SigInput with this object's own processor; the source of its
        // first input supplies the tripwire track.
        m_SigInput = GetComponent<SignalProcessor>();
        m_TripwireTrack = m_SigInput.Inputs[0].Source.GetComponent<TripwireTrack>();
        m_Screen = GameObject.FindObjectOfType<MessageScreen>();
    }
    IEnumerator _introMsgSequence()
    {
        int msgCount = 3;
        for(int i = 0;i < msgCount; i++)
        {
            m_Screen.ShowMessage("tutorial_03_swing_" + i, false);
            // With the default 3-second delay the three messages span 9 seconds before the intro
            // camera is turned off.
            yield return new WaitForSeconds(IntroMessageDelay);
        }
        IntroCameraRef.enabled = false;
    }
}
