/*
 * In each physics step, forces the rigidbody onto the z = 0 plane and removes x and y rotation, so
 * only rotation about z remains.
 */
using UnityEngine;

public class Constrained2DBody : MonoBehaviour {
    private Rigidbody m_RB;
	// Use this for initialization
	void Awake () {
        m_RB = GetComponent<Rigidbody>();
	}

    void FixedUpdate() {
        {
            Vector3 ppos = m_RB.position;
            ppos.z = 0;
            m_RB.position = ppos;
        }
        {
            Quaternion prot = m_RB.rotation;
            // Rotation goes through Euler angles so that only the z component is kept.
            Vector3 euler = prot.eulerAngles;
            euler.x = 0;
            euler.y = 0;
            m_RB.rotation = Quaternion.Euler(euler);
        }
    }
}
