/*
 * Runs one play session of a level: it spawns the gymnast, watches its airborne motion each
 * physics step to build trick points, and turns finished tricks into score with a combo
 * multiplier. Game state changes drive the lifecycle. Entering Play calls _startGame or resumes
 * after a replay, Editor calls _cleanupGame, and Replay freezes play. The gymnast reports grabs,
 * releases, twists, knockouts and pickups through the public OnGymnast methods, and grabbing a
 * checkpoint object stores state that RetryNow can restore later. Update places an on-screen arrow
 * toward the level's win target and ends arena rounds when the timer runs out, while the Pressed
 * methods handle menu buttons.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using Rewired;
using TMPro;
using Cinemachine;
using UnityEngine.UI;
using System.Linq;
using UnityEngine.Assertions;

public class ManagerGame : IGameStateReactor {
    public Gymnast GymnastPrefabRef;
    public GameUI GameUIRef;
    public Camera MainCameraRef;
    public CinemachineVirtualCamera GameplayCamRef;
    public ChaseTransform GameplayFocusTarget;
    public PauseMenu PauseMenuRef;
    public GameObject PauseMenuResumeButton;
    public LevelCompleteMenu LevelCompleteMenuRef;
    public RectTransform LevelEndIndicatorFrame;
    public RectTransform LevelEndIndicator;
    public SimpleBounce LevelEndIndicatorBouncer;
    public float LevelEndIndicatorPosSmoothing = 10f;
    public float LevelEndIndicatorAngleSmoothing = 40f;
    public float LevelEndIndicatorOffScreenRotOffset = 90f;
    public float LevelEndIndicatorOffScreenBounceFactor = 0.33f;

    public AnimationCurve RotationPointsFactorCurve;
    public int MaxRotationSegmentPoints = 1000;
    public float ReverseRotationMultiplier = 2f;
    public float RotationDegreesPerSegment = 45f;

    /// <summary>
    /// Counts the RotationDegreesPerSegment boundaries scored in the current trick. It is the curve
    /// input for the next rotation award, so the first crossing is scored at curve(0).
    /// </summary>
    private int m_GymnastTrickAccumulatedRotationSegments;

    public AnimationCurve AirtimePointsFactorCurve;
    public int MaxAirtimePoints = 5000;
    public float SecondsPerAirtimeSegment = 1f;

    public int BaseTwistPoints = 50;
    public float TwistPointsPowerIncrement = 0.5f;
    public int RoundPointIncrementsBasis = 25;

    /// <summary>
    /// Signed sum of the per-step spine rotation in degrees since the trick started. Its absolute
    /// value divided by RotationDegreesPerSegment gives the segments crossed.
    /// </summary>
    private float m_GymnastTrickAccumulatedRotation;
    /// <summary>
    /// Head-minus-pelvis direction from the previous physics step, compared with the current one to
    /// get that step's rotation.
    /// </summary>
    private Vector3 m_GymnastTrickLastSpine = Vector3.down;
    private Vector3 m_GymnastTrickLastToHands = Vector3.down;
    /// <summary>
    /// Signed swing measure from the latest non-tricking step. It is kept as the reference that
    /// decides whether a spin counts as reverse.
    /// </summary>
    private float m_GymnastSwingRotationDir;
    /// <summary>
    /// Sign of the first scored rotation segment in this trick, zero until then. Later segments
    /// score only when they spin the same way.
    /// </summary>
    private float m_GymnastTrickFlipDir;

    private float m_GymnastAccumulatedAirtime;
    private int m_GymnastAccumulatedAirtimeSegments;

    private int m_GymnastAccumulatedTwists;

    private int m_GymnastTrickAccumulatedPoints;
    private bool m_GymnastTricking;
    private bool m_AllowScoring = true;
    /// <summary>
    /// Unscaled fixed time after which the trick accumulator may hide. Each award pushes it one
    /// second later.
    /// </summary>
    private float m_AccumulatorDissappearTime;

    public AnimationCurve ComboMultiplierCurve;
    public float MaxComboDuration = 5f;
    public float ComboGainPerTrick = 2.5f;
    private int m_CurrentCombo;
    /// <summary>
    /// Seconds left in the combo window. When it runs out, FixedUpdate sets the combo back to zero.
    /// </summary>
    private float m_ComboTimeRemaining;

    private Gymnast m_Gymnast;
    private GymnastController m_GymnastControls;
    /// <summary>
    /// Seconds since the gymnast last held a grip, compared with AirTimeBeforeRetryPrompt.
    /// </summary>
    private float m_GymnastAirTime;
    public float AirTimeBeforeRetryPrompt = 5f;
    private int m_Score;
    private bool m_LevelWon;
    /// <summary>
    /// Set when a checkpoint grab is stored. RetryNow uses it to choose between restoring the
    /// checkpoint and a full restart.
    /// </summary>
    private bool m_HasMidlevelCheckpoint;
    /// <summary>
    /// Names picked up since the last retry. It is cleared on a KO or retry and compared by count
    /// with m_AllCollectibles when the level is won.
    /// </summary>
    private List<string> m_PendingCollectedItems = new List<string>();
    private List<string> m_AllCollectibles = new List<string>();
    public ReplayManager ReplayRef;
    /// <summary>
    /// True while a replay is showing, so the next Play state resumes the run instead of starting a
    /// new one.
    /// </summary>
    private bool m_InReplay;

    /// <summary>
    /// Both menus are hidden first so later steps start from a known menu state; PausePressed then
    /// sees the pause menu as hidden and pauses rather than resumes. Returning from a replay of an
    /// unfinished run restarts physics and the timer and opens the pause menu, while a finished run
    /// gets its level-complete menu back. Entering Replay stops Update and FixedUpdate and, for an
    /// unfinished run, freezes physics and the timer.
    /// </summary>
    public override void OnStateChange(GameState state) {
        LevelCompleteMenuRef.Hide(null, true);
        PauseMenuRef.Hide(null, true);
        if (state == GameState.Play) {
            GameUIRef.gameObject.SetActive(true);
            GameplayFocusTarget.enabled = true;
            if (m_InReplay) {
                if (!m_LevelWon) {
                    Physics.autoSimulation = true;
                    GameUIRef.StartTimer(false);
                    this.PausePressed();
                }
                else {
                    LevelCompleteMenuRef.Show(null, null);
                }
                m_InReplay = false;
            }
            else {
                // Any other entry into Play is a fresh run.
                _startGame();
                PauseMenuRef.Hide(null, true);
            }
            // Re-enabled here because Editor and Replay disable the component, which halts Update
            // and FixedUpdate.
            this.enabled = true;
            m_GymnastAirTime = 0f;
        }
        else if (state == GameState.Editor) {
            _cleanupGame();
            this.enabled = false;
            m_InReplay = false;
            PauseMenuRef.Hide(null, true);
        }
        else if (state == GameState.Replay) {
            this.enabled = false;
            m_InReplay = true;
            m_GymnastControls.ResetFocus();
            if (!m_LevelWon) {
                Physics.autoSimulation = false;
                GameUIRef.StopTimer();
                GameplayFocusTarget.enabled = false;
            }
            m_Gymnast.OnEnterReplay();
            PauseMenuRef.Hide(null, true);
            LevelCompleteMenuRef.Hide(null, true);
        }
    }

    /// <summary>
    /// Runs after state initialisation so the level's win target can be found. The target is handed
    /// this manager so it can report the win.
    /// </summary>
    public override void OnStateInitLate(GameState state) {
        if (state == GameState.Play && LevelData.Instance.winTarget != null) {
            ILevelWinTarget winTarget = LevelData.Instance.winTarget.GetComponent<ILevelWinTarget>();
            if (winTarget != null) {
                winTarget.SetAsWinTarget(this);
            }
        }
    }
    
    void Update() {
        // position level end indicator
        if (LevelData.Instance.winTarget != null) {
            Vector3 targetPoint = LevelData.Instance.winTarget.GetComponent<ILevelWinTarget>().GetSpecificWinPoint();
            Vector2 scrPos = MainCameraRef.WorldToViewportPoint(targetPoint);
            // Viewport coordinates run from 0 to 1, so scaling by the frame size gives a position
            // in frame pixels. Subtracting half the frame size then puts the frame centre at the
            // origin.
            Vector2 sizeScrPos = new Vector3(scrPos.x * this.LevelEndIndicatorFrame.rect.width, scrPos.y * this.LevelEndIndicatorFrame.rect.height);
            Vector2 anchorCenter = this.LevelEndIndicatorFrame.rect.size * 0.5f;
            Vector2 sizeScrPosWithCenterAtZero = sizeScrPos - anchorCenter;
            bool showingArrow = false;

            // clamp and measure x and y sides
            float absX = Mathf.Abs(Vector3.Dot(sizeScrPosWithCenterAtZero, Vector3.right));
            // A target past a side edge has its vector shortened along its own direction until x
            // reaches the edge, which keeps the angle. Example: an 800x600 frame and viewport
            // point (1.5, 0.5) give a centred vector of (800, 0) and a ratio of 1. The new length
            // is 400, so the result is (400, 0) on the right edge.
            if (absX > this.LevelEndIndicatorFrame.rect.width * 0.5f) {
                float ratio = absX / sizeScrPosWithCenterAtZero.magnitude;
                sizeScrPosWithCenterAtZero = sizeScrPosWithCenterAtZero.normalized * (this.LevelEndIndicatorFrame.rect.width * 0.5f / ratio);
                showingArrow = true;
            }
            // The y test runs on the vector already clamped in x, so a target beyond a corner ends
            // up inside both limits.
            float absY = Mathf.Abs(Vector3.Dot(sizeScrPosWithCenterAtZero, Vector3.up));
            if (absY >= this.LevelEndIndicatorFrame.rect.height * 0.5f) {
                float ratio = absY / sizeScrPosWithCenterAtZero.magnitude;
                sizeScrPosWithCenterAtZero = sizeScrPosWithCenterAtZero.normalized * (this.LevelEndIndicatorFrame.rect.height * 0.5f / ratio);
                showingArrow = true;
            }

            // Position and angle are eased toward their targets with lerps scaled by frame time,
            // not set directly.
            this.LevelEndIndicator.anchoredPosition = Vector2.Lerp(this.LevelEndIndicator.anchoredPosition, anchorCenter + sizeScrPosWithCenterAtZero, this.LevelEndIndicatorPosSmoothing * Time.deltaTime);

            // On screen the indicator stays upright. Off screen it points along the clamped
            // direction plus LevelEndIndicatorOffScreenRotOffset, so (400, 0) gives 0 + 90 = 90
            // degrees with the default offset.
            float desiredAngle = !showingArrow ? 0f : Mathf.Atan2(sizeScrPosWithCenterAtZero.y, sizeScrPosWithCenterAtZero.x) * Mathf.Rad2Deg + this.LevelEndIndicatorOffScreenRotOffset;
            this.LevelEndIndicator.localEulerAngles = new Vector3(0f, 0f, Mathf.LerpAngle(this.LevelEndIndicator.localEulerAngles.z, desiredAngle, this.LevelEndIndicatorAngleSmoothing * Time.deltaTime));
            // While pointing off screen the bounce runs slower, at a third of normal speed with
            // the default factor.
            this.LevelEndIndicatorBouncer.SpeedFactor = showingArrow ? this.LevelEndIndicatorOffScreenBounceFactor : 1f;
        }

        // finish arena if time's up
        if (!m_LevelWon && LevelData.Instance.levelType == LevelData.LevelType.Arena &&
            GameUIRef.TimerValue <= 0f) {
            // only do arena win if gymnast has touched the ground and is stable
            if (m_Gymnast.IsRoundEndAllowed) {
                LevelWon();
            }
        }
    }

    /// <summary>
    /// Scores tricks once per physics step. While the gymnast is airborne, outside tutorials and
    /// with scoring allowed, the first step starts a trick and later steps add rotation and airtime
    /// awards until a significant collision. Once no longer airborne, the open trick is banked
    /// through _scoreTrick and the swing direction is recorded for classifying the next spin. The
    /// step then ticks the combo window and decides whether the retry prompt shows.
    /// </summary>
    void FixedUpdate() {
        bool istrickingthisframe = _gymnastIsTricking && LevelData.Instance.levelType != LevelData.LevelType.Tutorial;
        if (!m_AllowScoring) {
            istrickingthisframe = false;
        }
        if (istrickingthisframe) {
            Vector3 spine = m_Gymnast.GetBodyPart(GymnastBodyPart.PartType.Head).transform.position - m_Gymnast.GetBodyPart(GymnastBodyPart.PartType.Pelvis).transform.position;
            spine.Normalize();
            // The first airborne step only resets the counters and scores no rotation, because
            // m_GymnastTrickLastSpine still holds an older pose until the end of this step.
            if (!m_GymnastTricking) {
                // start a trick
                m_GymnastTricking = true;
                m_GymnastAccumulatedAirtime = 0f;
                m_GymnastAccumulatedAirtimeSegments = 0;
                m_GymnastAccumulatedTwists = 0;
                m_GymnastTrickAccumulatedRotation = 0f;
                m_GymnastTrickAccumulatedRotationSegments = 0;
                m_GymnastTrickAccumulatedPoints = 0;
                m_GymnastTrickFlipDir = 0f;
            }
            else if (!m_Gymnast.HasHadSignificantCollisionSinceRelease) {
                // For unit vectors, the z part of their cross product is the sine of the signed
                // angle between them in the screen plane. asin therefore gives this step's
                // rotation in degrees, and the clamp keeps rounding error inside asin's domain.
                float spinePlaneZ = Mathf.Asin(Mathf.Clamp(Vector3.Dot(Vector3.Cross(spine, m_GymnastTrickLastSpine), Vector3.forward), -1f, 1f)) * Mathf.Rad2Deg;
                // A change in the segment count before and after adding the step means a boundary
                // was crossed. With 45 degrees per segment, going from 40 to 50 degrees changes
                // the count from 0 to 1.
                int prevRotationSegments = Mathf.FloorToInt(Mathf.Abs(m_GymnastTrickAccumulatedRotation) / this.RotationDegreesPerSegment);
                m_GymnastTrickAccumulatedRotation += spinePlaneZ;
                int newRotationSegments = Mathf.FloorToInt(Mathf.Abs(m_GymnastTrickAccumulatedRotation) / this.RotationDegreesPerSegment);
                // Once the first segment fixes m_GymnastTrickFlipDir, steps spinning the other way
                // score nothing, though they still change the accumulated rotation.
                if (m_GymnastTrickFlipDir == 0f || Mathf.Approximately(Mathf.Sign(spinePlaneZ), Mathf.Sign(m_GymnastTrickFlipDir))) {
                    if (prevRotationSegments != newRotationSegments) {
                        // A spin counts as reverse when its sign differs from the swing direction
                        // recorded just before release.
                        bool reverse = !Mathf.Approximately(Mathf.Sign(spinePlaneZ), Mathf.Sign(m_GymnastSwingRotationDir));
                        if (m_GymnastTrickFlipDir == 0f) {
                            m_GymnastTrickFlipDir = Mathf.Sign(spinePlaneZ);
                        }
                        float reverseRotationMultiplier = reverse ? this.ReverseRotationMultiplier : 1f;
                        // The award is the curve at the count of segments already scored, times
                        // MaxRotationSegmentPoints, times the reverse multiplier, rounded to a
                        // RoundPointIncrementsBasis multiple. A curve value of 0.3 with defaults
                        // gives 300, or 600 for a reverse spin.
                        int newRotationPoints = this._roundScore(Mathf.RoundToInt(RotationPointsFactorCurve.Evaluate(m_GymnastTrickAccumulatedRotationSegments) * MaxRotationSegmentPoints * reverseRotationMultiplier));
                        if (newRotationPoints > 0) {
                            m_GymnastTrickAccumulatedPoints += newRotationPoints;
                            // Non-reverse spins are forward unless the step is negative, and
                            // reverse spins are reverse-forward when the step is zero or positive,
                            // otherwise reverse-back.
                            string trickDescripKey = "trick_progress_description_fwd_spin";
                            if (!reverse) {
                                if (spinePlaneZ < 0f) {
                                    trickDescripKey = "trick_progress_description_back_spin";
                                }
                            }
                            else {
                                if (spinePlaneZ >= 0f) {
                                    trickDescripKey = "trick_progress_description_reverse_fwd_spin";
                                }
                                else {
                                    trickDescripKey = "trick_progress_description_reverse_back_spin";
                                }
                            }
                            GameUIRef.SetTrickAccumulatorVisible(true);
                            GameUIRef.AccumulatorAddTrick(LocManager.Instance.Translate(trickDescripKey), newRotationPoints, m_GymnastTrickAccumulatedPoints);
                            // Keeps the accumulator on screen at least one more unscaled second
                            // after each award.
                            m_AccumulatorDissappearTime = Time.fixedUnscaledTime + 1f;
                        }
                        m_GymnastTrickAccumulatedRotationSegments++;
                    }
                }
                // Airtime reuses the segment variables. With SecondsPerAirtimeSegment at 1 and a
                // 0.02 s fixed step, a boundary is crossed every 50 steps and awards the curve at
                // segments so far, times MaxAirtimePoints.
                prevRotationSegments = Mathf.FloorToInt(m_GymnastAccumulatedAirtime / this.SecondsPerAirtimeSegment);
                m_GymnastAccumulatedAirtime += Time.fixedDeltaTime;
                newRotationSegments = Mathf.FloorToInt(m_GymnastAccumulatedAirtime / this.SecondsPerAirtimeSegment);
                if (prevRotationSegments != newRotationSegments) {
                    int newAirtimePoints = this._roundScore(Mathf.RoundToInt(AirtimePointsFactorCurve.Evaluate(m_GymnastAccumulatedAirtimeSegments) * MaxAirtimePoints));
                    if (newAirtimePoints > 0) {
                        m_GymnastTrickAccumulatedPoints += newAirtimePoints;
                        GameUIRef.SetTrickAccumulatorVisible(true);
                        GameUIRef.AccumulatorAddTrick(LocManager.Instance.Translate("trick_progress_description_airtime"), newAirtimePoints, m_GymnastTrickAccumulatedPoints);
                        m_AccumulatorDissappearTime = Time.fixedUnscaledTime + 1f;
                    }
                    m_GymnastAccumulatedAirtimeSegments++;
                }
            }
            // Stored on every airborne step, including the first one and those after a collision,
            // so each delta is measured against the step just before.
            m_GymnastTrickLastSpine = spine;
        }
        else {
            // ending a trick
            if (m_GymnastTricking) {
                // Landing, grabbing or a disallowed state closes the open trick and banks its
                // points.
                this._scoreTrick();
            }
            if (GameUIRef.AccumulatorIsVisible() && Time.fixedUnscaledTime > m_AccumulatorDissappearTime) {
                GameUIRef.SetTrickAccumulatorVisible(false);
            }

            // The change in pelvis-to-hands direction gives the swing's signed rate. Only the
            // latest step's value survives to the moment of release.
            Vector3 toHands = m_Gymnast.GetBodyPart(GymnastBodyPart.PartType.Hand).transform.position - m_Gymnast.GetBodyPart(GymnastBodyPart.PartType.Pelvis).transform.position;
            toHands.Normalize();
            float lrSwingPlaneZ = Mathf.Clamp(Vector3.Dot(Vector3.Cross(toHands, m_GymnastTrickLastToHands), Vector3.forward),-1f,1f);
            m_GymnastSwingRotationDir = lrSwingPlaneZ;
            m_GymnastTrickLastToHands = toHands;
        }

        if (m_ComboTimeRemaining > 0f) {
            m_ComboTimeRemaining -= Time.fixedDeltaTime;
            if (m_ComboTimeRemaining <= 0f) {
                m_CurrentCombo = 0;
                GameUIRef.SetComboVisible(false);
            }
            else {
                // The fill grows as the window drains: with MaxComboDuration at 5 and 3.75 s left,
                // it shows 0.25.
                GameUIRef.SetComboFill(1f - m_ComboTimeRemaining / MaxComboDuration);
            }
        }

        // handle retry prompt
        bool retryPromptPending = false;
        // Air time counts only while the gymnast holds nothing, and any grip resets it.
        if (!m_Gymnast.IsGrabbingOrKneeHanging) {
            m_GymnastAirTime += Time.fixedDeltaTime;
            if (m_GymnastAirTime > AirTimeBeforeRetryPrompt) {
                retryPromptPending = true;
            }
        }
        else {
            m_GymnastAirTime = 0f;
        }
        if (m_Gymnast.IsKOed) {
            retryPromptPending = true;
        }
        // In arenas the prompt, whether triggered by air time or a KO, waits until the gymnast is
        // on the ground.
        if (LevelData.Instance.levelType == LevelData.LevelType.Arena) {
            if (retryPromptPending) {
                retryPromptPending = m_Gymnast.OnGround;
            }
        }

        // The UI is only called when the wanted state differs from what it shows.
        if (GameUIRef.RetryPromptShowing != retryPromptPending) {
            GameUIRef.SetRetryPromptShowing(retryPromptPending);
        }
    }

    /// <summary>
    /// Multiplies the open trick's points by the combo curve at the current combo count, so the
    /// first trick of a combo uses curve(0); 1200 points with curve(2) = 1.5 adds 1800. Each scored
    /// trick raises the combo and adds ComboGainPerTrick seconds to the window, up to
    /// MaxComboDuration. It then shows the multiplier the next trick will get. A trick with no
    /// points, or one ended while scoring is off, leaves the combo untouched.
    /// </summary>
    private void _scoreTrick() {
        if (m_GymnastTricking) {
            m_GymnastTricking = false;
            if (m_GymnastTrickAccumulatedPoints > 0 && m_AllowScoring) {
                float multiplier = ComboMultiplierCurve.Evaluate(m_CurrentCombo);
                m_Score += Mathf.RoundToInt(m_GymnastTrickAccumulatedPoints * multiplier);
                GameUIRef.AddScore("trick!", m_Score);
                m_CurrentCombo++;
                m_ComboTimeRemaining = Mathf.Clamp(m_ComboTimeRemaining + ComboGainPerTrick, 0f, MaxComboDuration);
                GameUIRef.SetComboVisible(true);
                GameUIRef.SetComboCount(ComboMultiplierCurve.Evaluate(m_CurrentCombo));
            }
        }
    }

    /// <summary>
    /// Airborne means not holding, not on the mat and not on the ground. Both rotation scoring and
    /// twist scoring use this test.
    /// </summary>
    bool _gymnastIsTricking {
        get { return !m_Gymnast.IsGrabbingOrKneeHanging && !m_Gymnast.IsOnMat && !m_Gymnast.OnGround; }
    }

    /// <summary>
    /// Rounds down to a multiple of RoundPointIncrementsBasis, with at least one increment. With
    /// 25, a raw 137 becomes 125 and a raw 0 becomes 25.
    /// </summary>
    private int _roundScore(int rawScore) {
        return Mathf.Max(rawScore / this.RoundPointIncrementsBasis, 1) * this.RoundPointIncrementsBasis;
    }

    /// <summary>
    /// Pausing sets time scale 0 and stops the timer while the menu shows. A second press goes
    /// through ResumePressed.
    /// </summary>
    public void PausePressed() {
        if (!PauseMenuRef.IsShowing) {
            Debug.Log("pause");
            Time.timeScale = 0f;
            PauseMenuRef.Show(null, null);
            GameUIRef.StopTimer();
        }
        else {
            this.ResumePressed();
        }
    }
    
    /// <summary>
    /// Restores the configured game speed rather than 1.
    /// </summary>
    public void ResumePressed() {
        Debug.Log("resume");
        Time.timeScale = GameSettings.gameSpeedTimeScale;
        PauseMenuRef.Hide(null, false);
        GameUIRef.StartTimer(false);
    }

    /// <summary>
    /// Asks for a partial retry, which RetryNow may turn into a checkpoint restore or a full
    /// restart.
    /// </summary>
    public void ResetPressed() {
        Debug.Log("reset");
        Time.timeScale = GameSettings.gameSpeedTimeScale;
        PauseMenuRef.Hide(null, true);
        RetryNow(false);
    }

    public void EditPressed() {
        GameModeManager.Instance.SetState(GameState.Editor);

        GameplayFocusTarget.Target = null;
    }

    public void WatchReplayPressed() {
        GameModeManager.Instance.SetState(GameState.Replay);
    }

    public void RetryPressed() {
		Debug.Log ("retry");
        Time.timeScale = GameSettings.gameSpeedTimeScale;
		PauseMenuRef.Hide(null, true);
        RetryNow(true);
	}

    /// <summary>
    /// Partial arena retries are ignored while the gymnast is airborne and not knocked out.
    /// </summary>
    public void RetryNow(bool fullRetry) {
        // don't actually retry if they're not on the ground, or haven't been KOed
        if (!fullRetry && LevelData.Instance.levelType == LevelData.LevelType.Arena && !m_Gymnast.OnGround && !m_Gymnast.IsKOed) {
            return;
        }

        // wasFullRetry tells the gymnast whether to return to the start. fullRetry decides whether
        // score, timer, replay and level state restart, or whether the checkpoint is restored.
        // They differ for an arena retry without a stored checkpoint: the gymnast goes back to the
        // start, but score and timer continue and _restoreCheckpoint runs.
        bool wasFullRetry = fullRetry;

        // Without a checkpoint, challenge and tutorial levels upgrade a partial retry to a full
        // restart.
        if (!m_HasMidlevelCheckpoint && !fullRetry) {
            if (LevelData.Instance.levelType == LevelData.LevelType.Challenge || LevelData.Instance.levelType == LevelData.LevelType.Tutorial) {
                fullRetry = true;
                wasFullRetry = true;
            }
            else {
                // arenas use checkpointing by default
                fullRetry = false;
                wasFullRetry = true;
            }
        }

        // Free play always restarts fully, overriding the choices above.
        if (LevelData.Instance.levelType == LevelData.LevelType.FreePlay) {
            fullRetry = wasFullRetry = true;
        }

        m_Gymnast.OnResetPressed(wasFullRetry);
        m_GymnastControls.ResetFocus();

        // Moves the camera focus straight to the reset pose instead of chasing it.
        GameplayFocusTarget.SnapNow();

        GameUIRef.StartTimer(fullRetry);
        // Toggling the virtual camera off and on runs its enable path again after the snap.
        GameplayCamRef.enabled = false;
        GameplayCamRef.enabled = true;

        _resetTrick();
        
        // Pickups since the last retry are dropped in either case.
        m_PendingCollectedItems.Clear();
        m_LevelWon = false;

        // A full retry resets game-mode state, score, scoring permission and the checkpoint flag,
        // and starts a new replay recording.
        if (fullRetry) {
			GameModeManager.Instance.ResetState();
            m_Score = 0;
            m_AllowScoring = true;
            GameUIRef.ResetScore();
            m_HasMidlevelCheckpoint = false;
            this.ReplayRef.Prepare();
            this.ReplayRef.StartRecording();
        }
        else {
            this._restoreCheckpoint();
        }
    }

	/// <summary>
	/// Restores time scale 1, since pause leaves it at 0, before loading the menus scene.
	/// </summary>
	public void QuitPressed() {
        Time.timeScale = 1f;
        MenuManager.PrepBackToLast(null);
        SceneManager.LoadScene("menus");
	}

    /// <summary>
    /// The camera follows the held object. Grabbing any object whose PlaceableObject reports itself
    /// as a checkpoint stores a checkpoint again on each such grab.
    /// </summary>
    public void OnGymnastGrab(Grabbable b) {
        GameplayFocusTarget.Target = b.transform;

        PlaceableObject obj = b.GetComponentInParent<PlaceableObject>();
        if (obj != null) {
            ICheckpointTarget cpt = obj.GetComponent<ICheckpointTarget>();
            if (cpt != null && cpt.IsCheckpoint()) {
                _storeCheckpoint();
            }
        }
    }

    public void OnGymnastRelease() {
        GameplayFocusTarget.Target = m_Gymnast.GetCameraTarget();
    }

    /// <summary>
    /// In free play a KO stops further scoring until a full retry. In an arena a KO ends the round
    /// as a win.
    /// </summary>
    public void OnGymnastKO() {
        if (LevelData.Instance.levelType == LevelData.LevelType.FreePlay) {
            m_AllowScoring = false;
        }
        m_PendingCollectedItems.Clear(); // no collections for KOs

        if (!m_LevelWon && LevelData.Instance.levelType == LevelData.LevelType.Arena) {
            LevelWon();
        }
    }

    public void OnGymnastOnGround() {
    }

    /// <summary>
    /// Duplicate names are stored as separate entries.
    /// </summary>
    public void OnGymnastCollected(string collectibleName) {
        m_PendingCollectedItems.Add(collectibleName);
    }

    /// <summary>
    /// Twist points grow as a power of BaseTwistPoints, with exponent 1 + TwistPointsPowerIncrement
    /// × twists so far. With defaults the first twist gives 50, the second gives 50^1.5 ≈ 354
    /// rounded to 350, and the third gives 2500. Twists outside airborne states are neither scored
    /// nor counted.
    /// </summary>
    public void OnGymnastTwist() {
        if (this._gymnastIsTricking) {
            float twistPointPower = 1f + (this.TwistPointsPowerIncrement * m_GymnastAccumulatedTwists);
            int newTwistPoints = this._roundScore(Mathf.RoundToInt(Mathf.Pow(BaseTwistPoints, twistPointPower)));
            Debug.Log("twist points +" + newTwistPoints + ", twists=" + m_GymnastAccumulatedTwists);
            if (newTwistPoints > 0) {
                m_GymnastTrickAccumulatedPoints += newTwistPoints;
                GameUIRef.SetTrickAccumulatorVisible(true);
                GameUIRef.AccumulatorAddTrick(LocManager.Instance.Translate("trick_progress_description_twist"), newTwistPoints, m_GymnastTrickAccumulatedPoints);
                m_AccumulatorDissappearTime = Time.fixedUnscaledTime + 1f;
            }
            m_GymnastAccumulatedTwists++;
        }
    }

    /// <summary>
    /// Pops the input ownership that LevelWon gave the level-complete menu, then retries fully.
    /// </summary>
    public void LevelCompleteRetryPressed() {
        Time.timeScale = GameSettings.gameSpeedTimeScale;
        LevelCompleteMenuRef.Hide(null, true);
        InputOwner.PopOwner(LevelCompleteMenuRef.gameObject);
        GameUIRef.Show(null, null);
        RetryNow(true);
    }

    /// <summary>
    /// The next index is clamped to the last entry, so on the final level this reloads the same
    /// level. With no level set nothing happens; otherwise the entry is written to SelectedLevel
    /// and the current scene is reloaded by build index.
    /// </summary>
    public void LevelCompleteNextPressed() {
        if (SelectedLevel.levelSet != null) {
            int nextLevelIdx = Mathf.Min(SelectedLevel.levelIdx + 1, SelectedLevel.levelSet.Levels.Length - 1);
            LevelSet.LevelEntry ent = SelectedLevel.levelSet.Levels[nextLevelIdx];
            SelectedLevel.levelName = ent.level.name;
            SelectedLevel.levelData = ent.level.text;
            SelectedLevel.levelIdx = nextLevelIdx;
            SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
        }
    }

    public void LevelCompleteQuitPressed() {
        Time.timeScale = 1f;
        MenuManager.PrepBackToLast(null);
        SceneManager.LoadScene("menus");
    }

    public void LevelCompleteReplayPressed() {
		GameModeManager.Instance.SetState(GameState.Replay);
	}
    
    /// <summary>
    /// Pops the menu's input ownership before switching to the editor.
    /// </summary>
    public void LevelCompleteEditPressed() {
		Time.timeScale = 1f;
        InputOwner.PopOwner(LevelCompleteMenuRef.gameObject);
		EditPressed();
	}
	
	/// <summary>
	/// Starts a fresh run by resetting score and flags and listing every Collectible's asset name
	/// for the all-collected check. It spawns the gymnast at the GymnastStartPos if one exists,
	/// then turns on physics and input with the gymnast as sole input owner. It also sets the timer
	/// mode and starts replay recording.
	/// </summary>
	private void _startGame() {
        m_Score = 0;
        m_AllowScoring = true;
        m_LevelWon = false;
        m_HasMidlevelCheckpoint = false;

        _resetTrick();
        
        m_PendingCollectedItems.Clear();

        m_AllCollectibles.Clear();
        foreach (Collectible c in FindObjectsOfType<Collectible>()) {
            m_AllCollectibles.Add(c.AssetName);
        }

        GymnastStartPos gymStart = FindObjectOfType<GymnastStartPos>();
        if (gymStart != null) {
            m_Gymnast = Instantiate<Gymnast>(GymnastPrefabRef);
            // Back-reference the gymnast uses for its callbacks into this manager.
            m_Gymnast.GameRef = this;
            m_Gymnast.transform.SetPositionAndRotation(gymStart.transform.position, gymStart.transform.rotation);

            m_GymnastControls = m_Gymnast.GetComponent<GymnastController>();
        }

        Physics.autoSimulation = true;

		LevelEndIndicator.gameObject.SetActive(LevelData.Instance.winTarget != null);

        // update view
        GameUIRef.SetTrickAccumulatorVisible(false);
        ReInput.players.GetPlayer(0).controllers.maps.SetMapsEnabled(true, "Default");
        // Priority 50 puts the gameplay camera in control; _cleanupGame drops it to 0.
        GameplayCamRef.Priority = 50;
        GameplayFocusTarget.Target = m_Gymnast.GetCameraTarget();
        GameplayFocusTarget.SnapNow();
        InputOwner.ClearAll();
        InputOwner.PushOwner(m_Gymnast.gameObject);
        
        // show UI
        GameUIRef.Show(null, null);
        // Challenge and free play count up; other types count down, with arenas taking
        // LevelData.arenaTime.
        bool addTimer = LevelData.Instance.levelType == LevelData.LevelType.Challenge || LevelData.Instance.levelType == LevelData.LevelType.FreePlay;
        GameUIRef.SetTimerMode(addTimer ? GameUI.TimerMode.CountUp : GameUI.TimerMode.CountDown);

        if (LevelData.Instance.levelType == LevelData.LevelType.Arena) {
            GameUIRef.SetTimeAllowed(LevelData.Instance.arenaTime);
        }
        GameUIRef.SetTimerVisible(true);
        GameUIRef.StartTimer(true);
		GameUIRef.ResetScore();
		GameUIRef.SetComboVisible(false);

        // set up replays
        this.ReplayRef.Prepare();
        this.ReplayRef.StartRecording();

        // Time scale is set last, after every system is ready.
        Time.timeScale = GameSettings.gameSpeedTimeScale;
    }

	/// <summary>
	/// Undoes _startGame. Focus is reset before the gymnast is destroyed; then physics and the
	/// Default input map go off, camera priority drops, the UI and timer stop, and replay recording
	/// ends.
	/// </summary>
	private void _cleanupGame() {
        if (m_Gymnast != null) {
            m_GymnastControls.ResetFocus();
            Destroy(m_Gymnast.gameObject);
            m_Gymnast = null;
        }

		Physics.autoSimulation = false;
        ReInput.players.GetPlayer(0).controllers.maps.SetMapsEnabled(false, "Default");
        GameplayCamRef.Priority = 0;
		GameUIRef.Hide(null, true);
        GameUIRef.StopTimer();

        this.ReplayRef.StopRecording();
    }

    /// <summary>
    /// Ends the run, banking any open trick first so it counts. Progress is saved only when the
    /// level name is longer than two characters. All-collected needs at least one pending pickup
    /// and a pending count equal to the level's total.
    /// </summary>
    public void LevelWon() {
        m_LevelWon = true;
        m_GymnastControls.ResetFocus();

        Debug.Log("level won!");

        if (m_GymnastTricking) {
            this._scoreTrick();
        }

        bool allCollected = false;
        if (SelectedLevel.levelName != null && SelectedLevel.levelName.Length > 2) {
            // mark level complete, merge in any collectibles that were picked up
            PlayerSave.Current.MarkComplete(SelectedLevel.levelName, this.GameUIRef.TimerValue, m_Score);
            if (m_PendingCollectedItems.Count > 0 && m_PendingCollectedItems.Count == m_AllCollectibles.Count) {
                PlayerSave.Current.MarkAllCollected(SelectedLevel.levelName);
                allCollected = true;
            }
            PlayerSave.Current.Serialize();
        }
        
		GameUIRef.Hide(null, true);
        GameUIRef.StopTimer();
        // Leaves slow motion behind the menu. The retry, edit and quit handlers set the time scale
        // again.
        Time.timeScale = 0.1f;
        InputOwner.PushOwner(this.LevelCompleteMenuRef.gameObject);
        LevelCompleteMenuRef.SetScoreAndTime(GameUIRef.TimerValue, m_Score, allCollected);
        LevelCompleteMenuRef.Show(null, null);
    }
    
    /// <summary>
    /// Marks the gymnast and every ICheckpointReactor under any PlaceableObject, so RetryNow can
    /// later return to this point.
    /// </summary>
    private void _storeCheckpoint() {
        m_HasMidlevelCheckpoint = true;

        m_Gymnast.MarkCheckpoint();
        foreach (PlaceableObject obj in FindObjectsOfType<PlaceableObject>()) {
            ICheckpointReactor[] reactors = obj.GetComponentsInChildren<ICheckpointReactor>();
            foreach (ICheckpointReactor reactor in reactors) {
                reactor.MarkCheckpoint();
            }
        }
    }

    /// <summary>
    /// Resets only the reactors; the gymnast's own reset comes from OnResetPressed in RetryNow.
    /// </summary>
    private void _restoreCheckpoint() {
        foreach (PlaceableObject obj in FindObjectsOfType<PlaceableObject>()) {
            ICheckpointReactor[] reactors = obj.GetComponentsInChildren<ICheckpointReactor>();
            foreach (ICheckpointReactor reactor in reactors) {
                reactor.ResetToCheckpoint();
            }
        }
    }

    /// <summary>
    /// Clears trick and combo counters and hides their UI, while m_GymnastTricking keeps its value.
    /// </summary>
    private void _resetTrick() {
        m_GymnastAccumulatedAirtime = 0f;
        m_GymnastAccumulatedAirtimeSegments = 0;
        m_GymnastAccumulatedTwists = 0;
        m_GymnastTrickAccumulatedRotation = 0f;
        m_GymnastTrickAccumulatedRotationSegments = 0;
        m_GymnastTrickAccumulatedPoints = 0;
        GameUIRef.SetTrickAccumulatorVisible(false);
        m_CurrentCombo = 0;
        GameUIRef.SetComboVisible(false);
        m_GymnastAirTime = 0f;
    }
}
