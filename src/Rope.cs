/*
 * On the first entry into the game state, gives each link a loose-spring grabbable segment,
 * reusing one already on the link, and stops the link colliders from hitting each other. Because
 * m_Initialized is set once setup finishes, later entries into the game state skip this work and
 * keep the existing segments.
 */
using UnityEngine;

public class Rope : BasicProp
{
    public Transform[] Links;

    bool m_Initialized = false;

    public override void OnStateInitLate(GameState state) {
        base.OnStateInitLate(state);

        if (state == GameState.Game) {
            //set up the segments the first time we enter the game
            if (!m_Initialized) {
                _initNow();
            }
        }
    }

    void _initNow() {
        //add grabbable segments
        for (int i = 0; i < Links.Length; i++) {
            GrabbableSegment seg = Links[i].GetComponent<GrabbableSegment>();
            if (seg == null) {
                seg = Links[i].gameObject.AddComponent<GrabbableSegment>();
            }

            seg.grabType = Grabbable.GrabType.LooseSpring;
            seg.GrabAngleOffset = 90;
            seg.MaxOffset = 0.1f;

            //ignore collisions between the links
            for (int j = i + 1; j < Links.Length; j++) {
                // The inner loop starts at i + 1, so each pair of links is handled once.
                Physics.IgnoreCollision(Links[i].GetComponent<Collider>(), Links[j].GetComponent<Collider>(), true);
            }
        }

        m_Initialized = true;
    }
}
