using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

/// <summary>
/// Workspace for controlling the game UI. Attach this to the game UI prefab, and use the singleton instance to control visuals.
/// </summary>
public class GameUI : BaseMenu
{
    // singleton instance
    static GameUI m_Instance;

    // enums
    public enum TimerMode { CountUp = 0, CountDown = 1};

    // inspector vars
    public CanvasGroup TimerGroup;
    /// <summary>
    /// Fill amounts run 0..1 over the whole ring, split into maxSegs equal slices.
    /// </summary>
    public UnityEngine.UI.Image TimerCurrentSegRef;
    public UnityEngine.UI.Image TimerQueuedSegRef;
    public float FocusPunchDuration = 0.5f;
    Coroutine m_FocusPunchRoutine;
    public AnimationCurve FocusPunchCurve;
    public Animator FocusLockAnimator;
    public GameObject TimerRootRef;
    public TextMeshProUGUI TimerLabel;

    TimerMode m_TimerMode;
    float m_TimeAllowed = 60f;
    float m_ElapsedTime; // for count up
    float m_TimeRemaining; // for count down
    bool m_TimerActive;

    public GameObject ScoreRootRef;
    public TextMeshProUGUI ScoreLabel;
    public TextMeshProUGUI LastTrickcalloutLabel;
    public GameObject ComboRootRef;
    public TextMeshProUGUI ComboCounterRef;
    public float LastTrickCalloutDisplayDuration = 3f;
    public float ScoreIncrementSpringFrequency = 30f;
    public float ScoreIncrementSpringDamping = 1f;
    int m_actualScore;
    float m_displayScore;
    float m_displayScoreVel;

    public RectTransform TrickAccumulatorFrame;
    public RectTransform TrickAccumulator;
    public TextMeshProUGUI TrickAccumulatorCallout;
    public TextMeshProUGUI TrickAccumulatorTotal;
    public float AccumulatorPunchDuration = 0.5f;
    Coroutine m_AccumulatorPunchRoutine;
    public AnimationCurve AccumulatorPunchCurve;

    // delayed focus alpha
    float m_SetFocusAlphaIn;
    float m_SetFocusAlphaValue;

    public GameObject RetryPromptRef;
    public TextMeshProUGUI RetryPromptLabelRef;

    public VideoPlayerUI VideoPlayerRef;

    // Setup
    void Awake()
    {
        // The last GameUI to wake becomes the instance. LocManager and InputGlyphHelper must
        // already have instances here. The glyph lookup fetches its own player if that helper's
        // Start has not run yet.
        m_Instance = this;

        // hide game UI
        Hide(null, true);

        // hide prompt
        SetRetryPromptShowing(false);

        // retry prompt label
        RetryPromptLabelRef.text = LocManager.Instance.FormatTranslation("game_retry_reminder_prompt", InputGlyphHelper.Instance.GetGlyphStringForUI("Reset"), InputGlyphHelper.Instance.GetGlyphStringForUI("Menu"));
    }

    // public getter: singleton instance
    public static GameUI Instance { get { return m_Instance; } }

    // update the focus
    public void UpdateFocus(float timeRemaining, float segLength, int maxSegs, float elapsed)
    {
        // while time remains
        if(timeRemaining > 0f)
        {
            // fade in
            float t = Mathf.Clamp01(elapsed * 4f);
            // Max and Min keep the fades one-way, reaching full or zero after 0.25 s of elapsed.
            // Example: remaining 7, segLength 3, maxSegs 4 gives 2 queued segments, queued fill
            // 0.5 and current fill 0.5 + (1/3)·0.25 ≈ 0.583.
            TimerGroup.alpha = Mathf.Max(t, TimerGroup.alpha);

            // how many full segments are queued up?
            int numSegs = Mathf.FloorToInt(timeRemaining / segLength);

            // angle per seg
            float anglePerSeg = 1f/maxSegs;

            // get the amount filled within the current seg
            float timeInThisSeg = timeRemaining - numSegs * segLength;

            // assign the queue
            TimerQueuedSegRef.fillAmount = numSegs * anglePerSeg;

            // assign the real
            TimerCurrentSegRef.fillAmount = TimerQueuedSegRef.fillAmount + timeInThisSeg / segLength * anglePerSeg;
        }
        else
        {
            // fade out
            float t = 1f - Mathf.Clamp01(elapsed * 4f);
            // Never raises alpha, so a lower value already set is kept.
            TimerGroup.alpha = Mathf.Min(t, TimerGroup.alpha);
        }
    }

    // update every timestep
    void Update()
    {
        // delta time
        float deltaTime = Mathf.Clamp(Time.unscaledDeltaTime, 0f, 0.05f); // use a cap to avoid performance stutter cause issues that mess stopwatch timing

        // if timer is running
        if(m_TimerActive)
        {
            // count up
            if(m_TimerMode == TimerMode.CountUp)
            {
                // Timing uses unscaled time, so the timer keeps counting when Time.timeScale is 0.
                // A 1-second hitch adds only 0.05 s.
                m_ElapsedTime += deltaTime;
            }
            // count down
            else if(m_TimerMode == TimerMode.CountDown)
            {
                m_TimeRemaining -= deltaTime;
                // Clamped at zero, but the timer stays active. Callers detect expiry by reading
                // TimerValue.
                if(m_TimeRemaining < 0f)
                {
                    m_TimeRemaining = 0f;
                }
            }

            // update visual
            _updateTimerVisual();
        }

        // if we should be fading from the set point
        if(m_SetFocusAlphaIn > 0f)
        {
            // subtract time
            m_SetFocusAlphaIn -= deltaTime;

            // when that's expired
            if(m_SetFocusAlphaIn <= 0f)
            {
                // Applied once: m_SetFocusAlphaIn is now 0 or below, so this branch is not entered
                // again.
                _setFocusAlpha(m_SetFocusAlphaValue);
            }
        }

        // update display score
        if(Mathf.RoundToInt(m_displayScore) != m_actualScore)
        {
            // Unlike the timer, this uses scaled time, so the count animation freezes while
            // timeScale is 0. It stops once the rounded display matches, leaving the exact score
            // on the label.
            WelleniaMath.calcDampedSimpleHarmonicMotion(ref m_displayScore,
                ref m_displayScoreVel,
                m_actualScore,
                Time.deltaTime,
                ScoreIncrementSpringFrequency,
                ScoreIncrementSpringDamping);

            // update the score label
            int r = Mathf.RoundToInt(m_displayScore);
            // The N0 format uses the current culture's grouping, e.g. 12345 gives "12,345" under
            // en-US.
            ScoreLabel.text = r.ToString("N0");
        }
    }

    // set focus alpha
    public void SetFocusAlpha(float a, float afterDelay = 0f)
    {
        // Only exactly 0 applies at once. A delayed value is consumed by Update only while the
        // delay is positive.
        if(afterDelay == 0f)
        {
            _setFocusAlpha(a);
        }
        else
        {
            // A new delayed call replaces any pending one. An immediate call does not cancel a
            // pending one, which later overwrites it.
            m_SetFocusAlphaIn = afterDelay;
            m_SetFocusAlphaValue = a;
        }
    }
    void _setFocusAlpha(float a)
    {
        TimerGroup.alpha = a;
    }

    // punch focus
    public void PunchFocusScale()
    {
        // stop if we're running
        if(m_FocusPunchRoutine != null) StopCoroutine(m_FocusPunchRoutine);

        // start new
        m_FocusPunchRoutine = StartCoroutine(_punchRoutine());
    }

    // set focus locked
    public void SetFocusLocked(bool locked)
    {
        // "Locked" must match a bool parameter on the animator controller.
        FocusLockAnimator.SetBool("Locked", locked);
    }

    // routine for punching scale of timer rig
    IEnumerator _punchRoutine()
    {
        // Uses unscaled time so the punch plays while paused. A restart begins again from the
        // curve's start.
        float startTime = Time.unscaledTime;
        while(true)
        {
            // get lerp value
            float lerp = Mathf.Clamp01((Time.unscaledTime - startTime) / FocusPunchDuration);

            // evaluate the scale value based on the lerp
            float scaleAmt = FocusPunchCurve.Evaluate(lerp);
            // Curve values are absolute scale factors, not offsets from the current scale.
            TimerGroup.transform.localScale = Vector3.one * scaleAmt;

            // exit if we're done
            if(lerp >= 1f) break;

            // yield til the next frame
            yield return null;
        }

        // reset scale to default
        TimerGroup.transform.localScale = Vector3.one;

        // clear routine
        m_FocusPunchRoutine = null;
    }

    // set timer mode
    public void SetTimerMode(TimerMode m)
    {
        m_TimerMode = m;
    }

    // set time that's allowed
    public void SetTimeAllowed(float t)
    {
        // Takes effect only at the next ResetTimer or StartTimer(true). A running countdown keeps
        // its current remaining time.
        m_TimeAllowed = t;
    }

    // set timer visible
    public void SetTimerVisible(bool visible)
    {
        TimerRootRef.SetActive(visible);
        // Refreshes the label even when hiding, so it is current when shown again.
        _updateTimerVisual();
    }

    // start timer
    public void StartTimer(bool reset=true)
    {
        // reset vars
        if(reset)
        {
            m_ElapsedTime = 0f;
            // StartTimer(false) resumes from the values that StopTimer left.
            m_TimeRemaining = m_TimeAllowed;
        }

        // start it
        m_TimerActive = true;

        // update the visual
        _updateTimerVisual();
    }

    // stop timer
    public void StopTimer()
    {
        m_TimerActive = false;
    }

    // reset visual rr visuals
    public void ResetTimer()
    {
        // reset vars
        m_ElapsedTime = 0f;
        m_TimeRemaining = m_TimeAllowed;

        // update the visual
        _updateTimerVisual();
    }

    // timer currenttime
    public float TimerValue
    {
        get
        {
            // Switching mode does not reset the other field, so the value read can be stale until
            // reset.
            if(m_TimerMode == TimerMode.CountUp) return m_ElapsedTime;
            else return m_TimeRemaining;
        }
    }

    // set timer visual time
    void _updateTimerVisual()
    {
        if(m_TimerMode == TimerMode.CountUp)
        {
            TimerLabel.text = TimeFormatter.FormatSeconds(m_ElapsedTime);
        }
        else
        {
            TimerLabel.text = TimeFormatter.FormatSeconds(m_TimeRemaining);
        }
    }

    // prep score
    public void ResetScore()
    {
        // reset score display
        ScoreRootRef.SetActive(true);
        ScoreLabel.text = "0";
        LastTrickcalloutLabel.text = "";
        m_actualScore = 0;
        m_displayScore = 0f;
        m_displayScoreVel = 0f;
    }

    // add score
    public void AddScore(string trickDescription, int newScore)
    {
        // assign score
        m_actualScore = newScore;

        // assign callout
        CancelInvoke("_hideCallout");
        // The earlier hide was cancelled first, so every callout gets the full display duration
        // instead of being cleared by an older timer.
        LastTrickcalloutLabel.text = trickDescription;

        // invoke hide
        Invoke("_hideCallout", LastTrickCalloutDisplayDuration);
    }

    // hide callout
    void _hideCallout()
    {
        LastTrickcalloutLabel.text = "";
    }

    // set combo visible
    public void SetComboVisible(bool visible)
    {
        // assign
        ComboRootRef.SetActive(visible);
    }

    // set combo count
    public void SetComboCount(float val)
    {
        // assign string
        string str = val.ToString("N1") + "<size=40>x";
        // One decimal plus a TMP size tag that shrinks the "x", e.g. 2.5 gives "2.5<size=40>x".
        ComboCounterRef.text = str;
    }

    // set combo fill
    public void SetComboFill(float amount)
    {
        // get material
        ComboCounterRef.fontMaterial.SetVector("_FaceTex_ST", new Vector4(1f, 1f, 0f, amount));
    }

    // set visible
    public void SetTrickAccumulatorVisible(bool visible)
    {
        if(visible)
        {
            // enable it when disabled
            if(!TrickAccumulator.gameObject.activeSelf)
            {
                // get it
                TrickAccumulator.gameObject.SetActive(true);
                // Texts clear only on a hidden-to-shown change, so repeated visible calls keep the
                // current callout.
                TrickAccumulatorTotal.text = "";
                TrickAccumulatorCallout.text = "";
            }
        }
        else
        {
            TrickAccumulator.gameObject.SetActive(false);
        }
    }

    // add an item to the accumulator
    public void AccumulatorAddTrick(string trickDescription, int trickPoints, int totalPoints)
    {
        TrickAccumulatorCallout.text = string.Format("{0} +{1}", trickDescription, trickPoints.ToString("N0"));
        TrickAccumulatorTotal.text = totalPoints.ToString("N0");

        // also punch the scale
        if(m_AccumulatorPunchRoutine != null) StopCoroutine(m_AccumulatorPunchRoutine);
        m_AccumulatorPunchRoutine = StartCoroutine(_accumulatorPunchRoutine());
    }

    // is it visible?
    public bool AccumulatorIsVisible()
    {
        return TrickAccumulator.gameObject.activeSelf;
    }

    // routine for punching scale of timer rig
    IEnumerator _accumulatorPunchRoutine()
    {
        float startTime = Time.unscaledTime;
        while(true)
        {
            // get lerp value
            float lerp = Mathf.Clamp01((Time.unscaledTime - startTime) / AccumulatorPunchDuration);

            // evaluate the scale value based on the lerp
            float scaleAmt = AccumulatorPunchCurve.Evaluate(lerp);
            // Only the callout text scales, not the accumulator frame.
            TrickAccumulatorCallout.transform.localScale = Vector3.one * scaleAmt;

            // exit if we're done
            if(lerp >= 1f) break;

            // yield til the next frame
            yield return null;
        }

        // reset scale to default
        TrickAccumulatorCallout.transform.localScale = Vector3.one;

        // clear routine
        m_AccumulatorPunchRoutine = null;
    }

    // retry prompt nonsense
    public void SetRetryPromptShowing(bool showing)
    {
        RetryPromptRef.SetActive(showing);
    }

    public bool RetryPromptShowing { get { return RetryPromptRef.activeSelf; } }

    // show video
    public void ShowVideo(string videoName, System.Action onComplete)
    {
        // The clip is prepared before the menu shows, and onComplete goes to the video player.
        VideoPlayerRef.PrepareClip(videoName, onComplete);
        VideoPlayerRef.Show(null, null);
    }
}
