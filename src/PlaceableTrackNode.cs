/*
 * Editor handle for one point on a track; the track's points are sibling transforms in order. A
 * move that comes within MinDistFromSiblings of the previous or next sibling is rejected by
 * returning prevPos. Editor hooks are passed to MyTrack when it is set.
 */
using UnityEngine;

public class PlaceableTrackNode : PlaceableObject {
    [HideInInspector]
    public Track MyTrack;
    public float MinDistFromSiblings = 0.1f;

    public override Vector3 ValidateMove(Vector3 prevPos, Vector3 newPos) {
        // Needs a parent; the sibling index is this node's position along the track.
        int idx = transform.GetSiblingIndex();
        if (idx > 0) {
            Vector3 prevSiblingPos = transform.parent.GetChild(idx-1).position;
            float d = Vector3.Distance(prevSiblingPos, newPos);
            // With MinDistFromSiblings 0.1, a new position 0.05 from the previous node is rejected
            // and the node stays at prevPos.
            if (d <= MinDistFromSiblings) {
                return prevPos;
            }
        }
        // The last child has no next sibling to check.
        if (idx < transform.parent.childCount - 1) {
            Vector3 nextSiblingPos = transform.parent.GetChild(idx+1).position;
            float d = Vector3.Distance(nextSiblingPos, newPos);
            if (d <= MinDistFromSiblings) {
                return prevPos;
            }
        }

        return newPos;
    }

    public override void OnSelected() {
        if (MyTrack != null) {
            MyTrack.TrackNodeSelected(transform);
        }
    }

    public override void OnMoved(Vector3 prevPos, Vector3 newPos) {
        if (MyTrack != null) {
            MyTrack.TrackNodeMoved(transform, prevPos, newPos);
        }
    }

    public override void OnDropped() {
        if (MyTrack != null) {
            MyTrack.TrackNodeDropped(transform);
        }
    }

    public override void OnRemoved() {
        if (MyTrack != null) {
            MyTrack.TrackNodeRemoved(transform);
        }
    }
}
