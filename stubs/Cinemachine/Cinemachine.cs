// Stand-in for Cinemachine: virtual cameras and their transposer as plain components keeping their values (no camera is driven).
using UnityEngine;

namespace Cinemachine
{
    [System.Serializable]
    public struct LensSettings
    {
        public float FieldOfView;
    }

    public class CinemachineVirtualCamera : MonoBehaviour
    {
        public int m_Priority = 10;
        public LensSettings m_Lens = new LensSettings { FieldOfView = 60f };
        public int Priority { get => m_Priority; set => m_Priority = value; }

        // The pipeline components sit on this object or its children (null when there is none, as in Cinemachine).
        public T GetCinemachineComponent<T>() where T : CinemachineComponentBase => GetComponentInChildren<T>();
    }

    public abstract class CinemachineComponentBase : MonoBehaviour
    {
    }

    public class CinemachineTransposer : CinemachineComponentBase
    {
        public Vector3 m_FollowOffset = Vector3.back * 10f;
    }
}
