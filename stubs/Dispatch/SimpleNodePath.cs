// Stand-in for Dispatch's SimpleNodePath: a path through the world positions of this object's children (its nodes), read live.
// Parameter t in [0, 1] runs over the path's whole length by distance, the closing segment back to the first node included when
// Cyclical (t wraps round then; an open path clamps t). OnChange is fired by Rebuild() and when Cyclical changes.
using UnityEngine;
using UnityEngine.Events;

namespace Dispatch
{
    public class SimpleNodePath : MonoBehaviour
    {
        public UnityEvent<SimpleNodePath> OnChange = new UnityEvent<SimpleNodePath>();
        [SerializeField] bool m_Cyclical;

        public bool Cyclical
        {
            get => m_Cyclical;
            set
            {
                if (m_Cyclical != value)
                {
                    m_Cyclical = value;
                    Rebuild();
                }
            }
        }

        public void Rebuild()
        {
            OnChange.Invoke(this);
        }

        public Vector3 Interpolate(float t) => InterpolateOnly(t, transform.childCount);

        // As Interpolate, over the first nodeCount nodes only.
        public Vector3 InterpolateOnly(float t, int nodeCount)
        {
            nodeCount = Mathf.Min(nodeCount, transform.childCount);
            if (nodeCount == 0)
            {
                return transform.position;
            }
            float total = Length(nodeCount);
            float d = (m_Cyclical ? Mathf.Repeat(t, 1f) : Mathf.Clamp01(t)) * total;
            int segments = Segments(nodeCount);
            for (int i = 0; i < segments; i++)
            {
                Vector3 a = Node(i, nodeCount), b = Node(i + 1, nodeCount);
                float len = Vector3.Distance(a, b);
                if (d <= len || i == segments - 1)
                {
                    return len > 0f ? Vector3.Lerp(a, b, d / len) : a;
                }
                d -= len;
            }
            return Node(0, nodeCount);
        }

        // The nearest point on the path to p; alongTrack is its parameter (as Interpolate takes).
        public Vector3 ClosestPointTo(Vector3 p, out float alongTrack)
        {
            int n = transform.childCount;
            alongTrack = 0f;
            if (n == 0)
            {
                return transform.position;
            }
            Vector3 best = Node(0, n);
            float bestDist = Vector3.Distance(p, best), bestAlong = 0f, walked = 0f;
            for (int i = 0; i < Segments(n); i++)
            {
                Vector3 a = Node(i, n), b = Node(i + 1, n), ab = b - a;
                float len = ab.magnitude;
                float f = len > 0f ? Mathf.Clamp01(Vector3.Dot(p - a, ab) / (len * len)) : 0f;
                Vector3 q = a + ab * f;
                float dist = Vector3.Distance(p, q);
                if (dist < bestDist)
                {
                    best = q;
                    bestDist = dist;
                    bestAlong = walked + f * len;
                }
                walked += len;
            }
            alongTrack = walked > 0f ? bestAlong / walked : 0f;
            return best;
        }

        Vector3 Node(int i, int nodeCount) => transform.GetChild(i % nodeCount).position;

        int Segments(int nodeCount) => m_Cyclical && nodeCount > 1 ? nodeCount : nodeCount - 1;

        float Length(int nodeCount)
        {
            float total = 0f;
            for (int i = 0; i < Segments(nodeCount); i++)
            {
                total += Vector3.Distance(Node(i, nodeCount), Node(i + 1, nodeCount));
            }
            return total;
        }
    }
}
