/*
 * Holds a single checkpoint flag, reachable only through the explicit ICheckpointTarget
 * implementation, so callers need a reference of that interface type.
 */
using UnityEngine;

public class BasicCheckpointTarget : MonoBehaviour, ICheckpointTarget {
    bool ICheckpointTarget.IsCheckpoint() {
        return m_IsCheckpoint;
    }

    void ICheckpointTarget.SetAsCheckpoint(bool checkpoint) {
        m_IsCheckpoint = checkpoint;
    }

    private bool m_IsCheckpoint = false;
}
