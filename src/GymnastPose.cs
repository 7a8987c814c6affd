/*
 * Stores per-joint target angles for a pose and looks one up by joint.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "pose", menuName = "Gymnast2/GymnastPose", order = 99)]
public class GymnastPose : ScriptableObject
{
    [System.Serializable]
    public class JointAngle
    {
        public GymnastJoints.JointName joint;
        [Range(-180, 180)]
        public float angle;
    }

    public JointAngle[] jointAngles;

    /// <summary>
    /// Returns 0 when the array is missing or has no entry for the joint; with duplicate entries,
    /// the first one wins.
    /// </summary>
    public float GetAngleForJoint(GymnastJoints.JointName joint)
    {
        if (jointAngles == null)
            return 0;

        foreach (var ja in jointAngles)
        {
            if (ja.joint == joint)
                return ja.angle;
        }
        return 0;
    }
}
