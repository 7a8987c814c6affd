using UnityEngine;
using System;
using System.Collections.Generic;
using TMPro;

/// <summary>
/// Compares the live gymnast's joint angles with a sequence of poses. When the total error stays
/// within the green threshold for MatchTimeDuration seconds, it signals and moves on to the next
/// pose.
/// </summary>
public class PoseMatcher : PlaceableObject
{
    //the collection of poses
    public GymnastPose[] PoseList;

    //Placeable Props
    public int[] PoseSequence = new int[1];
	public float MatchTimeDuration = 3; //how long to hold the pose

    // Live matching data
    private float m_MatchTimer = 99;
    GymnastJoints m_LiveRef;

    public GameObject DisplayRoot;
	public TMPro.TextMeshProUGUI PercentLabelRef;
    public UnityEngine.UI.Image FillImgRef;

    public VisualJointRef[] JointRefs;

    [Serializable]
    public class VisualJointRef
    {
        public GymnastJoints.JointName jointName = GymnastJoints.JointName.Stomach;
        public UnityEngine.UI.Graphic jointGraphic; //this one actually shows on the overlay
        public Transform jointRoot; //this is the root we change the z rotation on
        /// <summary>
        /// The live angle is computed as (angle + rotOffset) * rotFactor, so the offset is applied
        /// before the scale.
        /// </summary>
        public float rotFactor = 1;
        public float rotOffset = 0;
    }

    int m_PoseIndex;    //index into the PoseSequence, determines what gets used
    GymnastPose m_Pose; //the active pose

    public float jointSlop = 2;                            // how many degrees a joint can be off before it matters
    public float jointGreenRange = 10;                     // how many total degrees of error can be "forgiven" before all joints get forgiven
    public Gradient jointGradient = new Gradient();     // the gradient that goes along with how close a joint is 0 (green) to 180 (red) degrees off

    // Signaling
    SignalSource m_SigSrc;

    // Listener for pose events
    public delegate void PoseMatchEvent(int idx);
    /// <summary>
    /// Receives the index into PoseSequence, not into PoseList.
    /// </summary>
    public PoseMatchEvent OnPoseMatched;

    void Awake() {
        m_SigSrc = GetComponent<SignalSource>();
    }

    public override void OnStateChange(GameState state) {
        //dont do anything in the editor or in replay mode
        switch (state) {
            // Only these states switch matching off; Game switches it back on in OnStateInitLate.
            case GameState.Editor:
            case GameState.Replay:
                enabled = false;
                SetDisplay(false);
                break;
        }
    }

    /// <summary>
    /// when we transition to the game state, start trying to match the pose
    /// </summary>
    /// <param name="state"></param>
    public override void OnStateInitLate(GameState state) {
        //called after we transition to each state
        if (state == GameState.Game) {
            // Uses the first GymnastJoints found. If there is none, Update does nothing.
            m_LiveRef = FindObjectOfType<GymnastJoints>();
            enabled = true;
            _resetPose();
            SetDisplay(true);
        }
    }

    public void SetDisplay(bool visible) {
        DisplayRoot.SetActive(visible);
    }

    void Update() {
        if (m_LiveRef != null && m_Pose != null) {
            float totalDifferenceFromPose = 0;

            // Joints without a VisualJointRef add no error, yet they still count toward
            // greenPossible below.
            for (int i = 0; i < (int)GymnastJoints.JointName.SIZE; i++) {
                GymnastJoints.JointName testJoint = (GymnastJoints.JointName)i;

                VisualJointRef jointRef = _findJointRef(testJoint);

                //find this joint in the Live gymnast, compare to the pose
                if (jointRef != null) {
                    float liveVal = (m_LiveRef.GetLiveAngle(testJoint) + jointRef.rotOffset) * jointRef.rotFactor;
                    // Folds a single wrap into -180..180, so 200 becomes -160.
                    if (liveVal > 180f) {
                        liveVal = liveVal - 360;
                    } else if (liveVal < -180f) {
                        liveVal = liveVal + 360;
                    }

                    float poseVal = m_Pose.GetAngleForJoint(testJoint);

                    // Shortest angular distance, 0..180: live 170 against pose -170 gives 20, not
                    // 340.
                    float jointDifference = Mathf.Abs(Mathf.DeltaAngle(liveVal, poseVal));
                    // Errors under jointSlop count as zero, so jitter does not add up. Errors
                    // above it count in full: with a slop of 2, 2.5 stays 2.5.
                    if (jointDifference < jointSlop) {
                        jointDifference = 0;
                    }

                    totalDifferenceFromPose += jointDifference;

                    //update the visuals
                    jointRef.jointRoot.localEulerAngles = new Vector3(0, 0, -poseVal);
                    jointRef.jointGraphic.color = jointGradient.Evaluate(jointDifference/180.0f);
                }
            }

            //if joints are "close enough", give some "slop" to the total
            float greenPossible = jointGreenRange * (int)GymnastJoints.JointName.SIZE; // total error allowed across all joints to count as green
            // This is 1 at or below greenPossible and falls linearly to 0 at five times it. With a
            // limit of 100, a total of 300 gives 0.5.
            float matchPercent = 1 - Mathf.Clamp01(Mathf.InverseLerp(greenPossible, greenPossible * 5, totalDifferenceFromPose)); //1 when green, 0 when they are WAYYYYY off
            PercentLabelRef.text = LocManager.Instance.FormatTranslation("pose_match_percent", matchPercent);

            //only count down if we are close enough
            if (totalDifferenceFromPose <= greenPossible) {
                //start the clock if the user is correct
                m_MatchTimer -= Time.deltaTime;

                // The fill goes from 0 to 1 as the timer counts down from MatchTimeDuration.
                FillImgRef.fillAmount = 1 - Mathf.Clamp01(m_MatchTimer / MatchTimeDuration);

                if (m_MatchTimer <= 0) {
                    //send our signal
                    if (m_SigSrc != null) {
                        m_SigSrc.SendSignalMessage(m_PoseIndex);
                    }

                    if (OnPoseMatched != null) {
                        OnPoseMatched(m_PoseIndex);
                    }

                    //move onto the next pose; the last one is matched once
                    enabled = m_PoseIndex < PoseSequence.Length - 1;
                    _movePose();
                    m_MatchTimer = MatchTimeDuration;
                }
            }
            else {
                //back to the top
                m_MatchTimer = MatchTimeDuration;
                FillImgRef.fillAmount = 0;
            }
        }
    }

    /// <summary>
    /// Find the given Joint Reference.
    /// </summary>
    /// <param name="joint"></param>
    /// <returns></returns>
    VisualJointRef _findJointRef(GymnastJoints.JointName joint) {
        // The first entry with a matching name wins.
        foreach (var t in JointRefs) {
            if (t.jointName == joint) {
                return t;
            }
        }

        return null;
    }

    /// <summary>
    /// Set the pose to match by its index in the sequence
    /// </summary>
    public void SetPose(int idx) {
        // Out-of-range indices are clamped. Every PoseSequence value must be a valid PoseList
        // index.
        m_PoseIndex = Mathf.Clamp(idx, 0, PoseSequence.Length - 1);
        m_Pose = PoseList[PoseSequence[m_PoseIndex]];
        m_MatchTimer = MatchTimeDuration;
    }

    /// <summary>
    /// Resets the pose to 0 (for starting a game)
    /// </summary>
    void _resetPose() {
        m_PoseIndex = 0;
        if (PoseList != null && PoseSequence != null) {
            m_Pose = PoseList[PoseSequence[m_PoseIndex]];
            m_MatchTimer = MatchTimeDuration;
        }
    }

    /// <summary>
    /// Go to the next pose in the list in order to match against it
    /// </summary>
    void _movePose(int dir = 1) {
        // Moving past either end stays on the first or last pose.
        m_PoseIndex = Mathf.Clamp(m_PoseIndex + dir, 0, PoseSequence.Length - 1);
        m_Pose = PoseList[PoseSequence[m_PoseIndex]];
        m_MatchTimer = MatchTimeDuration;
    }

    //Serialized Properties
    static string sPropSequence = "poseSequence";
    public override void GetSerializeProperties(Dictionary<string, object> props) {
        base.GetSerializeProperties(props);

        if (PoseSequence != null) {
            List<int> sequenceInt = new List<int>(PoseSequence);
            props[sPropSequence] = sequenceInt;
        }
    }

    public override void ApplySerializedProperties(Dictionary<string, object> props) {
        base.ApplySerializedProperties(props);

        if (props.ContainsKey(sPropSequence)) {
            // Each element must be a boxed long, as the loaded data provides; it is unboxed as
            // long and then narrowed to int.
            List<object> list = props[sPropSequence] as List<object>;
            PoseSequence = new int[list.Count];
            for (int i = 0; i < list.Count; i++) {
                PoseSequence[i] = (int)((long)list[i]);
            }
        }
    }
}
