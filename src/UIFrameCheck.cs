using UnityEngine;

public class UIFrameCheck : MonoBehaviour
{
    public static UIFrameCheck Instance { get; private set; }

    // set by whoever handles this frame's UICancel press, so it is handled once
    public bool CancelProcessed;

    void Awake()
    {
        Instance = this;
    }

    void LateUpdate()
    {
        CancelProcessed = false;
    }
}
