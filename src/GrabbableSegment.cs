/*
 * Lets a hand grab anywhere along one local axis, up to a set distance from the segment's origin.
 */
using UnityEngine;

public class GrabbableSegment : Grabbable {
    public Vector3 LocalGrabAxis = Vector3.up;
    public float MaxOffset = 99.9f;

    public override Vector3 GetGrabAnchorPoint(Vector2 handPos) {
        // The hand's Vector2 becomes a Vector3 with z = 0. Scale keeps only the axis part, so
        // (0.2, 1.5, 0) with axis up gives (0, 1.5, 0), clamped to MaxOffset.
        Vector3 t = transform.InverseTransformPoint(handPos);
        return Vector3.ClampMagnitude(Vector3.Scale(t, LocalGrabAxis), MaxOffset);
    }
}
