/*
 * Draws an aim indicator at a bar. The gadget sits on the bar and faces the shoulder, a
 * unit-length line points toward the hand, and the range line's colour shows whether the aim is
 * valid.
 */
using UnityEngine;

public class BarAimGadget : MonoBehaviour {
    public LineRenderer mLineRenderer;
    public LineRenderer mRangeRenderer;

    public Gradient InvalidGradient;
    public Gradient ValidGradient;

    public void UpdateAim(Vector3 barPos, Vector3 shoulderPos, Vector3 handPos, bool isValid) {
        transform.position = barPos;
        transform.LookAt(shoulderPos);

        Vector3 lpos = mLineRenderer.transform.InverseTransformPoint(handPos);
        // Dropping local z keeps the line in the renderer's plane. Normalizing gives length 1
        // whatever the hand's distance; a hand on the local z axis gives a zero vector.
        lpos.z = 0;
        mLineRenderer.SetPosition(0, Vector3.zero);
        mLineRenderer.SetPosition(1, lpos.normalized * 1);

        mRangeRenderer.colorGradient = isValid ? ValidGradient : InvalidGradient;
    }
}
