/*
 * Base for objects a gymnast can grab. It holds grab settings, raises grab and release events with
 * the gymnast, and its anchor point is zero unless a subclass overrides it.
 */
using UnityEngine;

public class Grabbable : MonoBehaviour {
    public enum GrabType {
        FreeSpin,
        LooseSpring,
        HardSpring
    }
    public GrabType grabType;
    public bool AllowUpsideDownGrab;
    public float GrabAngleOffset;
    public System.Action<Gymnast> OnGrabbedEvent;
    public System.Action<Gymnast> OnReleasedEvent;

    public virtual void OnGrabbed(Gymnast g) {
        // With no subscribers the delegate is null, so it is checked before being invoked.
        if (OnGrabbedEvent != null) {
            OnGrabbedEvent(g);
        }
    }
    public virtual void OnReleased(Gymnast g) {
        if (OnReleasedEvent != null) {
            OnReleasedEvent(g);
        }
    }

    public virtual Vector3 GetGrabAnchorPoint(Vector2 handPos) {
        return Vector3.zero;
    }
}
