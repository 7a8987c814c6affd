/*
 * Aims a proxy arm at a grabbable the gymnast is heading toward. Each physics step it moves a
 * torso proxy toward where the real torso is predicted to be shortly ahead and searches a capsule
 * for grabbables. It picks one that lies along the centre-of-mass motion and points the proxy
 * arm's LimbIK at its grab anchor. A 0–1 weight, smoothed from the shoulder distance to that
 * object, is exposed together with the proxy shoulder and elbow angles.
 */
using UnityEngine;
using RootMotion.FinalIK;

public class GymnastAutoGrabber : MonoBehaviour
{
    public Gymnast GymnastRef;

    public Rigidbody TorsoRB;
    public float TimePrediction = 0.2f; // predict where we'll be this much time in advance
    public float PredictionSmoothing = 0.5f; // lerp factor for how we update our proxy

    public Transform TorsoProxy;
    public Transform ShoulderProxy;
    public Transform ElbowProxy;
    public Transform HandProxy;
    public CapsuleCollider GrabbableDetectorRef;
    public LimbIK ProxyArmIK;
    public Transform ProxyHand;
    public LayerMask GrabbableDetectionMask;

    /// <summary>
    /// Target weight is 1 at or inside FullWeightDist and 0 at or beyond ZeroWeightDist, linear
    /// between; a shoulder distance of 0.65 gives 0.5.
    /// </summary>
    public float FullWeightDist = 0.3f;
    public float ZeroWeightDist = 1.0f;
    public float WeightSmoothing = 0.2f;
    private float m_LastWeight = 0;

    private void Start()
    {
    }

    public float CurrentWeight { get { return m_LastWeight; } }

    /// <summary>
    /// Angle in degrees of the shoulder proxy's right axis within the torso proxy's local XY plane,
    /// in -180..180.
    /// </summary>
    public float ShoulderAngle
    {
        get
        {
            Vector3 localArmRightDir = TorsoProxy.InverseTransformDirection(ShoulderProxy.right);
            return Mathf.Atan2(localArmRightDir.y, localArmRightDir.x) * Mathf.Rad2Deg;
        }
    }

    /// <summary>
    /// The same measure for the elbow proxy relative to the shoulder proxy.
    /// </summary>
    public float ElbowAngle
    {
        get
        {
            Vector3 localArmRightDir = ShoulderProxy.InverseTransformDirection(ElbowProxy.right);
            return Mathf.Atan2(localArmRightDir.y, localArmRightDir.x) * Mathf.Rad2Deg;
        }
    }

    private void FixedUpdate()
    {
        // update the proxy positions based off the body position
        _updateTorsoProxy();

        // find the nearest Grabbable
        float closestDist;
        float shoulderDist;
        Grabbable g = _findTargetGrabbable(out closestDist, out shoulderDist);

        // update weight
        m_LastWeight = Mathf.Lerp(m_LastWeight, Mathf.InverseLerp(ZeroWeightDist, FullWeightDist, shoulderDist), WeightSmoothing);

        if (g != null)
        {
            // point the arm IK at the object's grab anchor
            ProxyArmIK.GetIKSolver().SetIKPosition(g.transform.TransformPoint(g.GetGrabAnchorPoint(ProxyHand.position)));
        }
    }

    private void _updateTorsoProxy()
    {
        Vector3 predPos = TorsoRB.position;
        Quaternion predRot = TorsoRB.rotation;
        // Example: at 5 rad/s and 0.2 s the predicted turn is 1 rad, about 57.3 degrees; turns of
        // 1 degree or less are skipped.
        predPos += TorsoRB.velocity * TimePrediction;
        float angAngle = TorsoRB.angularVelocity.magnitude * TimePrediction * Mathf.Rad2Deg;
        if (angAngle > 1)
        {
            predRot = Quaternion.AngleAxis(angAngle, TorsoRB.angularVelocity.normalized) * predRot;
        }

        // lerp between our current proxy->rb transforms
        TorsoProxy.transform.SetPositionAndRotation(
            Vector3.Lerp(TorsoProxy.transform.position, predPos, PredictionSmoothing),
            Quaternion.Lerp(TorsoProxy.rotation, predRot, PredictionSmoothing));
    }

    private Grabbable _findTargetGrabbable(out float closestDist, out float shoulderDist)
    {
        // capsule-based grabbable search: of the grabbables ahead of our motion,
        // pick the one closest to the detector capsule
        Vector3 com;
        Vector3 comVelocity;
        GymnastRef.GetCenterOfMassAndVelocity(out com, out comVelocity);

        shoulderDist = Mathf.Infinity;
        Vector3 capAxis = Vector3.zero;
        // Each capsule end sits half the height minus the radius from the centre along the axis
        // index (0 x, 1 y, 2 z), clamped at 0 so short capsules collapse to a sphere.
        capAxis[GrabbableDetectorRef.direction] = Mathf.Max(0f, GrabbableDetectorRef.height * 0.5f - GrabbableDetectorRef.radius);
        Vector3 capStart = GrabbableDetectorRef.transform.TransformPoint(GrabbableDetectorRef.center + capAxis);
        Vector3 capEnd = GrabbableDetectorRef.transform.TransformPoint(GrabbableDetectorRef.center - capAxis);
        Collider[] cols = Physics.OverlapCapsule(capStart, capEnd, GrabbableDetectorRef.radius, GrabbableDetectionMask.value);
        Debug.DrawLine(capStart, capEnd, Color.yellow);

        Grabbable targetGrabbable = null;
        closestDist = Mathf.Infinity;
        foreach (Collider col in cols)
        {
            Grabbable g = col.GetComponentInParent<Grabbable>();
            if (g != null)
            {
                // in the direction we're moving?
                Vector3 normal = (col.transform.position - com);
                Debug.DrawLine(com, com + normal, Color.green);
                Debug.DrawLine(com, com + comVelocity, Color.magenta);
                // A positive dot product means the collider's transform lies ahead of the
                // centre-of-mass motion; with zero velocity nothing qualifies.
                if (Vector3.Dot(comVelocity, normal) > 0)
                {
                    // closest to the grab detector capsule?
                    float detectorDist = Vector3.Distance(col.transform.position, GrabbableDetectorRef.transform.position);
                    if (detectorDist < closestDist)
                    {
                        closestDist = detectorDist;
                        targetGrabbable = g;
                        shoulderDist = Vector3.Distance(col.transform.position, ShoulderProxy.position);
                    }
                }
            }
        }
        return targetGrabbable;
    }
}
