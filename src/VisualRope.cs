/*
 * Holds a fixed array of rope points between two transforms. Awake sizes the array and lays it
 * straight; FixedUpdate integrates the inner points, then pulls neighbours to a common segment
 * length. Other code can read or overwrite single points.
 */
using UnityEngine;

// A rope of points hanging between two ends, stepped by Verlet integration while AutoSimulate is on.
public class VisualRope : MonoBehaviour
{
    public struct RopePoint
    {
        public Vector3 pos;
        public Vector3 prevPos;
    }

    public Transform StartPoint;
    public Transform EndPoint;
    /// <summary>
    /// Must be at least 2, since with 1 both the lerp and the segment length divide by zero.
    /// </summary>
    public int Points = 10;
    // rope length relative to the distance between the ends at reset
    public float Slack = 1f;
    public Vector3 Gravity = new Vector3(0f, -9.81f, 0f);
    public float Damping = 0.98f;
    public int ConstraintIterations = 10;
    public bool AutoSimulate;

    private RopePoint[] m_Points;
    private float m_SegmentLength;

    public int PointCount
    {
        get { return m_Points.Length; }
    }

    void Awake()
    {
        // The point count is fixed here; changing Points later has no effect on the array.
        m_Points = new RopePoint[Points];
        ResetRope();
    }

    public RopePoint GetPointAt(int i)
    {
        return m_Points[i];
    }

    public void UpdatePointAt(int i, RopePoint point)
    {
        m_Points[i] = point;
    }

    // lays the points in a straight line between the ends, at rest
    public void ResetRope()
    {
        Vector3 a = StartPoint.position;
        Vector3 b = EndPoint.position;
        for (int i = 0; i < m_Points.Length; i++)
        {
            // Even spacing: with 10 points, point i sits at i/9 of the way.
            m_Points[i].pos = Vector3.Lerp(a, b, (float)i / (m_Points.Length - 1));
            m_Points[i].prevPos = m_Points[i].pos;
        }
        // Slack stretches each segment: ends 9 apart with Slack 1.5 and 10 points give 1.5 per
        // segment, so the rope sags.
        m_SegmentLength = Vector3.Distance(a, b) * Slack / (m_Points.Length - 1);
    }

    void FixedUpdate()
    {
        if (!AutoSimulate)
        {
            return;
        }
        int last = m_Points.Length - 1;
        // Verlet adds acceleration times dt squared; velocity is implied by pos minus prevPos.
        Vector3 step = Gravity * (Time.fixedDeltaTime * Time.fixedDeltaTime);
        // Only inner points integrate; the ends are pinned to the transforms right after.
        for (int i = 1; i < last; i++)
        {
            Vector3 vel = (m_Points[i].pos - m_Points[i].prevPos) * Damping;
            m_Points[i].prevPos = m_Points[i].pos;
            m_Points[i].pos += vel + step;
        }
        m_Points[0].pos = StartPoint.position;
        m_Points[last].pos = EndPoint.position;

        // keep neighbours one segment apart; the ends stay held
        for (int k = 0; k < ConstraintIterations; k++)
        {
            for (int i = 0; i < last; i++)
            {
                Vector3 d = m_Points[i + 1].pos - m_Points[i].pos;
                float dist = d.magnitude;
                // Coincident points give no direction, so they are skipped.
                if (dist <= 0f)
                {
                    continue;
                }
                // Corrects the whole length error. For example, dist 2 with segment 1.5 gives fix
                // = d*0.25, split in half between the two points when both can move.
                Vector3 fix = d * ((dist - m_SegmentLength) / dist);
                bool moveA = i > 0;
                bool moveB = i + 1 < last;
                if (moveA && moveB)
                {
                    fix *= 0.5f;
                }
                if (moveA)
                {
                    m_Points[i].pos += fix;
                }
                if (moveB)
                {
                    m_Points[i + 1].pos -= fix;
                }
            }
        }
    }
}
