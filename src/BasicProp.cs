/*
 * Handles a placed prop's child rigidbodies across game states. It caches their start poses and
 * restores them with zero velocity on every state change or reset. It also toggles editor-only
 * colliders, hands serialization to IPropSerializer components on this object, and can act as a
 * grab-to-win target. Poses are cached again only when leaving None or Editor, so editor moves
 * become the new reset point but play-mode motion does not. Win subscriptions on child Grabbables
 * are removed on each state change.
 */
using System.Collections.Generic;
using UnityEngine;

public class BasicProp : PlaceableObject, ILevelWinTarget {
    public Collider[] EditorColliders;

    protected Rigidbody[] m_RBs;
    /// <summary>
    /// Keyed by each rigidbody found in Awake, so every body in m_RBs has an entry.
    /// </summary>
    private Dictionary<Rigidbody, RigidBodyStart> m_StartVals = new Dictionary<Rigidbody, RigidBodyStart>();
    private GameState m_PrevGameState = GameState.None;

    private bool m_IsWinTarget = false;
    private Transform m_WinTransform;
    private ManagerGame m_GameRef;

    private class RigidBodyStart {
        public Vector3 pos;
        public Quaternion rot;
    }

    void Awake() {
        m_RBs = GetComponentsInChildren<Rigidbody>();
        // Caching here means ResetState has entries even before the first state change.
        _cacheResetPositions();
    }

    public override void ResetState(GameState state) {
        foreach (var rb in m_RBs) {
            rb.velocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;

            RigidBodyStart rbs = m_StartVals[rb];
            if (rbs != null) {
                rb.transform.position = rbs.pos;
                rb.transform.rotation = rbs.rot;
            }

            ConfigurableJoint cj = rb.GetComponent<ConfigurableJoint>();
            // This applies only to joints with no connected body. It moves their anchor to match
            // the restored pose, so the joint is not pulled back toward where the body was.
            if (cj != null && cj.connectedBody == null) {
                cj.connectedAnchor = rb.transform.TransformPoint(cj.anchor);
            }
        }
    }

    public override void OnStateChange(GameState state) {
        // Editor→Play caches again; Play→Replay does not, so replay starts from the same poses as
        // play.
        if (m_PrevGameState == GameState.None || m_PrevGameState == GameState.Editor) {
            _cacheResetPositions();
        }
        _clearGrabbableCallbacks();
        // The win point goes back to the prop itself, and SetAsWinTarget may later narrow it to a
        // single grabbable.
        m_WinTransform = transform;
        _setEditorColliders(state == GameState.Editor);
        // ResetState runs after caching, so the restore uses the fresh snapshot.
        ResetState(state);
        m_PrevGameState = state;
    }

    protected void _cacheResetPositions() {
        foreach (var rb in m_RBs) {
            RigidBodyStart s = new RigidBodyStart();
            s.pos = rb.transform.position;
            s.rot = rb.transform.rotation;
            m_StartVals[rb] = s;
        }
    }

    private void _setEditorColliders(bool colOn) {
        if (EditorColliders == null) {
            return;
        }
        foreach (var c in EditorColliders) {
            c.enabled = colOn;
        }
    }

    public override void GetSerializeProperties(Dictionary<string, object> props) {
        // Searches only this object, not its children; every serializer writes into the same
        // dictionary, so a repeated key keeps the last value written.
        var serializables = GetComponents<IPropSerializer>();
        foreach (var ser in serializables) {
            ser.SerializeProperties(props);
        }
    }

    public override void ApplySerializedProperties(Dictionary<string, object> props) {
        var serializables = GetComponents<IPropSerializer>();
        foreach (var ser in serializables) {
            ser.ApplySerializedProperties(props);
        }
    }

    private void _clearGrabbableCallbacks() {
        m_IsWinTarget = false;
        var grabbables = GetComponentsInChildren<Grabbable>();
        foreach (var grab in grabbables) {
            grab.OnGrabbedEvent -= WinGrabCallback;
        }
    }

    public void SetAsWinTarget(ManagerGame gameRef) {
        m_GameRef = gameRef;
        m_IsWinTarget = true;
        Grabbable[] grabbables = GetComponentsInChildren<Grabbable>();
        foreach (var grab in grabbables) {
            // Removing before adding keeps a repeated call from subscribing twice.
            grab.OnGrabbedEvent -= WinGrabCallback;
            grab.OnGrabbedEvent += WinGrabCallback;
        }
        // if theres only one grabbable, it's the one to win on
        if (grabbables.Length == 1) {
            m_WinTransform = grabbables[0].transform;
        }
    }

    /// <summary>
    /// Does nothing; the subscriptions are removed by _clearGrabbableCallbacks on the next state
    /// change.
    /// </summary>
    public void NoLongerWinTarget(ManagerGame gameRef) {

    }

    /// <summary>
    /// A grab of any child grabbable by any gymnast wins the level; m_GameRef comes from
    /// SetAsWinTarget.
    /// </summary>
    private void WinGrabCallback(Gymnast gymnast) {
        m_GameRef.LevelWon();
    }

    public bool IsWinTarget {
        get { return m_IsWinTarget; }
    }

    public LevelData.WinCondition GetWinCondition() {
        return LevelData.WinCondition.GrabTarget;
    }

    public Vector3 GetSpecificWinPoint() {
        if (m_WinTransform != null) {
            return m_WinTransform.position;
        }
        else {
            return this.transform.position;
        }
    }
}
