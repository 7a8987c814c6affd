/*
 * MarkCheckpoint records position, rotation, velocity and angular velocity for every child
 * rigidbody, and ResetToCheckpoint writes them back.
 */
using System.Collections.Generic;
using UnityEngine;

public class CheckpointReactorBasePhysics : MonoBehaviour, ICheckpointReactor {
    private class RigidBodySnapshot {
        public Rigidbody rb;
        public Vector3 pos;
        public Quaternion rot;
        public Vector3 vel;
        public Vector3 omega;
    }

    private List<RigidBodySnapshot> m_Snapshots = new List<RigidBodySnapshot>();

    public void MarkCheckpoint() {
        // Each mark replaces the previous snapshot; bodies added after the mark are not restored.
        m_Snapshots.Clear();
        Rigidbody[] rbs = GetComponentsInChildren<Rigidbody>();
        foreach (var rb in rbs) {
            var sn = new RigidBodySnapshot();
            sn.rb = rb;
            sn.pos = rb.position;
            sn.rot = rb.rotation;
            sn.vel = rb.velocity;
            sn.omega = rb.angularVelocity;
            m_Snapshots.Add(sn);
        }
    }

    public void ResetToCheckpoint() {
        // Before any mark the list is empty and nothing is restored.
        foreach (var sn in m_Snapshots) {
            Rigidbody rb = sn.rb;
            rb.position = sn.pos;
            rb.rotation = sn.rot;
            rb.velocity = sn.vel;
            rb.angularVelocity = sn.omega;
        }
    }
}
