using UnityEngine;

public class UIFrameCheck : MonoBehaviour
{
    static UIFrameCheck m_Instance;
    public static UIFrameCheck Instance { get { return m_Instance; } }

    // set by whoever handles this frame's UICancel press, so it is handled once
    public bool CancelProcessed;

    void Awake()
    {
        m_Instance = this;
    }

    void LateUpdate()
    {
        CancelProcessed = false;
    }
}
