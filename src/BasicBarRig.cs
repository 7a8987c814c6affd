/*
 * In each LateUpdate, moves the bend transform to this object's x and y. It moves the root either
 * to this object as well (in the editor) or to the joint's connected anchor, and both keep their
 * own z. State changes set the editor flag and, during replay, stop the update and make the
 * rigidbody kinematic.
 */
using UnityEngine;

public class BasicBarRig : IGameStateReactor {
    public Transform RigRoot;
    public Transform RigBend;
    public ConfigurableJoint jointRef;
    private bool m_IsEdit = false;

    public void LateUpdate() {
        Vector3 wristLocal = RigBend.transform.position;
        Vector3 shoulderLocal = RigRoot.transform.position;

        wristLocal = new Vector3(transform.position.x, transform.position.y, wristLocal.z);
        if (m_IsEdit) {
            shoulderLocal = new Vector3(transform.position.x, transform.position.y, shoulderLocal.z);
        } else {
            // The connected anchor's x and y are used directly as world coordinates for the root.
            shoulderLocal = new Vector3(jointRef.connectedAnchor.x, jointRef.connectedAnchor.y, shoulderLocal.z);
        }

        RigBend.transform.position = wristLocal;
        RigRoot.transform.position = shoulderLocal;
    }

    public override void OnStateChange(GameState state) {
        base.OnStateChange(state);
        m_IsEdit = (state == GameState.Editor);
        if (state == GameState.Replay) {
            // Disabling the component stops LateUpdate, so the rig stays where it was during
            // replay.
            enabled = false;
            GetComponent<Rigidbody>().isKinematic = true;
        } else {
            enabled = true;
            GetComponent<Rigidbody>().isKinematic = false;
        }
    }
}
