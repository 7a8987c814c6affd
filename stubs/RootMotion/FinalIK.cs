// Stand-in for RootMotion FinalIK: IK components that keep their targets (no IK is solved).
using UnityEngine;

namespace RootMotion.FinalIK
{
    [System.Serializable]
    public class IKSolver
    {
        public Vector3 IKPosition;

        public void SetIKPosition(Vector3 position)
        {
            IKPosition = position;
        }
    }

    public abstract class IK : MonoBehaviour
    {
        public IKSolver solver = new IKSolver();

        public IKSolver GetIKSolver() => solver;
    }

    public class LimbIK : IK
    {
    }

    public class FullBodyBipedIK : IK
    {
    }
}
