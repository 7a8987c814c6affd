/*
 * A trigger pickup that can be collected once per reset, and only outside Editor and Replay
 * states. On first contact with a collider that has a GymnastBodyPart on it or an ancestor, it
 * sets the animator bool and reports AssetName to the scene's ManagerGame. State changes and
 * resets both clear the collected flag and the animator bool.
 */
using UnityEngine;

public class Collectible : PlaceableObject {
    public string CollectEventBooleanName = "OnCollected";
    public Animator AnimatorRef;

    private bool m_CanBeCollected;
    private bool m_Collected;

    void Start() {
        if (AnimatorRef == null) {
            // Falls back to an Animator on the same object; if there is none, the animation steps
            // are skipped.
            AnimatorRef = GetComponent<Animator>();
        }
    }

    void OnTriggerEnter(Collider other) {
        // dont re-trigger this.
        if (m_Collected) {
            return;
        }

        if (!m_CanBeCollected) {
            return;
        }

        // make sure it's a gymnast hand piece. dumb way to check this for now.
        GymnastBodyPart bp = other.GetComponentInParent<GymnastBodyPart>();
        if (bp != null) {
            m_Collected = true;
            if (AnimatorRef != null) {
                AnimatorRef.SetBool(CollectEventBooleanName, true);
            }

            // The scene is searched on each collection; if no manager is found, the pickup still
            // counts locally but is not reported.
            ManagerGame gameManager = FindObjectOfType<ManagerGame>();
            if (gameManager != null) {
                gameManager.OnGymnastCollected(AssetName);
            }
        }
    }

    public override void OnStateChange(GameState state) {
        base.OnStateChange(state);
        _setState(state);
    }

    public override void ResetState(GameState state) {
        base.ResetState(state);
        _setState(state);
    }

    private void _setState(GameState state) {
        // Everything is cleared first, then the two non-play states switch collection off.
        m_Collected = false;
        m_CanBeCollected = true;

        if (AnimatorRef != null) {
            AnimatorRef.SetBool(CollectEventBooleanName, false);
        }
        if (state == GameState.Editor) {
            m_CanBeCollected = false;
        } else if (state == GameState.Replay) {
            m_CanBeCollected = false;
        }
    }
}
