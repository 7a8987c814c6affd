using UnityEngine;

public class SimpleBounce : MonoBehaviour
{
    public float SpeedFactor = 1f;
    public float BouncesPerSecond = 2f;
    public Vector3 BounceOffset = new Vector3(0f, 10f, 0f);

    private Vector3 m_RestPos;
    private float m_Phase;

    void Awake()
    {
        m_RestPos = transform.localPosition;
    }

    void Update()
    {
        // phase accumulates so a change of speed does not make the bounce jump
        m_Phase = (m_Phase + Time.deltaTime * BouncesPerSecond * SpeedFactor) % 1f;
        transform.localPosition = m_RestPos + BounceOffset * Mathf.Abs(Mathf.Sin(m_Phase * Mathf.PI));
    }
}
