/*
 * Draws a hanging wire between SourceRef and DestRef with this object's LineRenderer, as two cubic
 * Bezier halves that meet at a sag point below the midpoint. The sag gets shallower as the ends
 * move apart, and the sag point follows its target through WelleniaMath's damped harmonic step on
 * each axis, so it lags and settles when the ends move. Game-state changes and resets snap the sag
 * point and zero its velocity, so a new state does not start mid-swing.
 */
using UnityEngine;

public class VisualWire : IGameStateReactor
{
    LineRenderer m_LR;

    public Transform SourceRef;
    public Transform DestRef;

    //these are both (wire length, sag height)
    public Vector2 SagShort = new Vector2(0.3f, 1f);
    public Vector2 SagLong = new Vector2(3f, 0.3f);

    public float EndHandleFactor = 0.3f;
    public float SagHandleFactor = 0.5f;

    public float SagSpringFrequency = 30f;
    public float SagSpringDamper = 0.9f;

    public float ZPos = 1f;

    /// <summary>
    /// Points per Bezier half; the renderer gets 2 * SegmentSections + 1 points.
    /// </summary>
    public int SegmentSections = 6;

    Vector3 m_SagPos = Vector3.zero;
    Vector3 m_SagVel = Vector3.zero;
    void Awake()
    {
        m_LR = GetComponent<LineRenderer>();
    }
    public void SnapSagPos()
    {
        m_SagPos = _calculateSagPos();
        m_SagVel = Vector3.zero;
    }

    public override void OnStateChange(GameState state)
    {
        base.OnStateChange(state);
        SnapSagPos();
    }


    public override void ResetState(GameState state)
    {
        base.ResetState(state);
        SnapSagPos();
    }
    private Vector3 _calculateSagPos()
    {
        // Without both ends, the sag snaps to this object's own position.
        if (SourceRef == null || DestRef == null)
        {
            return transform.position;
        }
        Vector3 p0 = SourceRef.position;
        Vector3 p1 = DestRef.position;
        Vector3 slope = p1 - p0;
        Vector3 middle = Vector3.Lerp(p0, p1, 0.5f);

        float slopeMag = slope.magnitude;
        // Example: a length of 1.65 gives InverseLerp(0.3, 3, 1.65) = 0.5 and a sag of Lerp(1,
        // 0.3, 0.5) = 0.65; lengths are clamped, so under 0.3 the sag is 1 and over 3 it is 0.3.
        float sagFactor = Mathf.InverseLerp(SagShort.x, SagLong.x, slopeMag);
        float sagY = Mathf.Lerp(SagShort.y, SagLong.y, sagFactor);
        Vector3 sagPos = middle + new Vector3(0f, -sagY, 0f);

        //now we finally set Z
        sagPos.z = ZPos;
        return sagPos;
    }

    void LateUpdate()
    {
        if (m_LR != null && SourceRef != null && DestRef != null)
        {
            Vector3 p0 = SourceRef.position;
            p0.z = ZPos;
            Vector3 p0dir = SourceRef.right;
            Vector3 p1 = DestRef.position;
            p1.z = ZPos;
            Vector3 p1dir = DestRef.right;

            Vector3 slope = p1 - p0;
            Vector3 middle = Vector3.Lerp(p0, p1, 0.5f);


            // Both end directions flip together, decided by the source's direction alone.
            if (Vector3.Dot(p0dir, slope) < 0f)
            {
                //points aimed away from each other? invert the vector
                p0dir = -p0dir;
                p1dir = -p1dir;
            }
            float slopeMag = slope.magnitude;
            slope.Normalize();
            float sagFactor = Mathf.InverseLerp(SagShort.x, SagLong.x, slopeMag);
            float sagY = Mathf.Lerp(SagShort.y, SagLong.y, sagFactor);
            Vector3 sagTarget = middle + new Vector3(0f, -sagY, 0f);
            for (int i = 0; i < 3; i++)
            {
                float pval = m_SagPos[i];
                float vval = m_SagVel[i];
                WelleniaMath.calcDampedSimpleHarmonicMotion(ref pval, ref vval, sagTarget[i], Time.deltaTime, SagSpringFrequency, SagSpringDamper);
                m_SagPos[i] = pval;
                m_SagVel[i] = vval;
            }
            Vector3 sag = m_SagPos;
            int extraPositions = SegmentSections * 2 + 1;
            m_LR.positionCount = extraPositions;
            for (int i = 0; i < 2; i++)
            {
                Vector3 bezP0 = i == 0 ? p0 : sag;
                // End handles follow each end's right axis, while the handles at the sag lie along
                // the normalized end-to-end direction; all are scaled by half the wire length.
                Vector3 bezP0c = i == 0 ? (p0dir * slopeMag * 0.5f * EndHandleFactor) : (slope * slopeMag * 0.5f * SagHandleFactor);
                Vector3 bezP1 = i == 0 ? sag : p1;
                Vector3 bezP1c = i == 0 ? (slope * slopeMag * 0.5f * SagHandleFactor) : (p1dir * slopeMag * 0.5f * EndHandleFactor);

                Vector3 bezC0a = bezP0 + bezP0c;
                // Subtracting places the second control point behind the end point along its
                // handle.
                Vector3 bezC0b = bezP1 - bezP1c;

                // The first half stops one step short of the sag point so that point is written
                // once; with 6 sections, indices 0 to 5 and then 6 to 12 fill all 13 points.
                for (int k = 0; k <= (i == 0 ? SegmentSections - 1 : SegmentSections); k++)
                {
                    float intr = (float)k / (float)SegmentSections;
                    Vector3 xt = Vector3.zero;
                    WelleniaMath.bezierInterp(ref bezP0, ref bezC0a, ref bezP1, ref bezC0b, intr, ref xt);
                    m_LR.SetPosition(i * SegmentSections + k, xt);
                }

            }
        }
    }
}
