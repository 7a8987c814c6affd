/*
 * Poses a chain of hinged bamboo sections so that the pole starts bent by an editable angle, and
 * keeps a separate bar body fixed relative to the last section. Awake records the bar's offset in
 * that section's local space. SetStartAngle rotates each section about its joint axis relative to
 * its connected body, shifts it so the two joint anchors meet, and then places the bar from the
 * stored offset. The angle is set by the settings slider or by deserialization, and
 * OnStateInitLate applies it again.
 */
using System.Collections.Generic;
using UnityEngine;

public class BambooPole : IGameStateReactor, IObjectSettingsTarget, IPropSerializer {
    public Rigidbody BarRef;
    public BambooSection[] Sections;

    public AnimationCurve AngleFactorCurve;

    private Vector3 m_BarOffset = Vector3.zero;
    private float m_StartAngle = 0;
    /// <summary>
    /// The slider shows this range divided by five (−9 to 9), and _angleChanged multiplies by five
    /// again, so the applied angle spans −45 to 45 degrees.
    /// </summary>
    private static float sAngleRange = 45;
    private static string sPropStartAngle = "startAngle";

    [System.Serializable]
    public class BambooSection {
        public Rigidbody body;
        public HingeJoint joint;
    }

    void Awake() {
        // This is measured before any bending, so the bar keeps the same pose relative to the tip
        // for every angle.
        m_BarOffset = Sections[Sections.Length - 1].body.transform.InverseTransformPoint(BarRef.transform.position);
    }

    public override void OnStateChange(GameState state) {
        base.OnStateChange(state);
    }

    public override void OnStateInitLate(GameState state) {
        base.OnStateInitLate(state);
        SetStartAngle(m_StartAngle);
    }

    public override void ResetState(GameState state) {
        base.ResetState(state);
    }

    public void SetStartAngle(float angle) {
        m_StartAngle = angle;
        // Section 0 is the base and is never moved. Sections are posed in index order, so a
        // section connected to an earlier one sees that one's new pose.
        for (int i = 1; i < Sections.Length; i++) {
            // Maps i = 1 … Length−1 onto 0 … 1 along the curve; with 5 sections, i=1 gives 0 and
            // i=4 gives 1. The divisor is nonzero only with at least three sections.
            float offT = (i - 1) / (float)(Sections.Length - 2);
            float f = AngleFactorCurve.Evaluate(offT);
            var sec = Sections[i];
            Vector3 baseAxis = sec.joint.connectedBody.transform.InverseTransformDirection(sec.joint.axis);
            // With angle 30 and a curve value of 0.5, this section turns 15 degrees relative to
            // its connected body.
            float offAngle = angle * f;
            sec.body.transform.rotation = sec.joint.connectedBody.transform.rotation * Quaternion.AngleAxis(offAngle, baseAxis);

            Vector3 prev = sec.joint.connectedBody.transform.TransformPoint(sec.joint.connectedAnchor);
            Vector3 cur = sec.body.transform.TransformPoint(sec.joint.anchor);

            // Moves the section so that its own anchor lands on the connected body's anchor, which
            // closes the gap the rotation opened.
            Vector3 offVec = prev - cur;
            sec.body.transform.Translate(offVec, Space.World);
        }
        // bar pos
        {
            var sec = Sections[Sections.Length - 1];
            BarRef.transform.position = sec.body.transform.TransformPoint(m_BarOffset);
        }
    }

    public void AddObjectSettingsUI(EditMenu menu) {
        menu.ObjectSettingsAddSlider("bamboo_start_angle", -sAngleRange/5, sAngleRange/5, true, m_StartAngle / 5.0f, _angleChanged, _angleValProvider);
    }

    private void _angleChanged(float a) {
        SetStartAngle(a * 5.0f);
    }

    private string _angleValProvider(float a) {
        return LocManager.Instance.FormatTranslation("bamboo_start_angle_val", (a*5.0f).ToString("N0"));
    }

    public void SerializeProperties(Dictionary<string, object> props) {
        props[sPropStartAngle] = m_StartAngle;
    }

    public void ApplySerializedProperties(Dictionary<string, object> props) {
        // This only stores the angle; the pose is applied in OnStateInitLate.
        m_StartAngle = LevelSerializer.DeserializeFloat(props, sPropStartAngle, 0);
    }
}
