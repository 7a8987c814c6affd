/*
 * Loads the selected or debug level on Start, then applies the first game state. SetState ignores
 * a repeat of the current state. Each switch finds every IGameStateReactor, sorts them by
 * InitializationOrder, and calls OnStateChange on all of them before OnStateInitLate on all.
 * ResetState runs the same two passes with ResetState as the first call.
 */
using UnityEngine;

public class GameModeManager : MonoBehaviour {
    public GameState startState;

    private static GameModeManager m_Instance;
    private bool m_DidFirstSet = false;
    private GameState m_CurrentState;

    public bool DebugLoadOnStart;
    public TextAsset DebugLevelToLoad;

    void Awake() {
        // The static instance is whichever manager last ran Awake.
        m_Instance = this;
    }

    public static GameModeManager Instance {
        get { return m_Instance; }
    }

	// Use this for initialization
	void Start () {
        ManagerEditor me = FindObjectOfType<ManagerEditor>();
        if (DebugLoadOnStart) {
            if (me != null) {
                me.LoadLevelData(DebugLevelToLoad.text);
            }
        } else if (SelectedLevel.levelData != null && SelectedLevel.levelData.Length > 2) {
            if (me != null) {
                me.LoadLevelData(SelectedLevel.levelData);
            }
        }

        // None means no state was requested, so the inspector's startState is used.
        if (SelectedLevel.desiredGameState == GameState.None) {
            SetState(startState);
        } else {
            SetState(SelectedLevel.desiredGameState);
        }
	}

    public void SetState(GameState state) {
        // m_DidFirstSet lets the first request through even when it equals the field's default
        // value.
        if (state == m_CurrentState && m_DidFirstSet) {
            return;
        }
        m_CurrentState = state;
        m_DidFirstSet = true;
        _switchState(state);
    }

    public void ResetState() {
        IGameStateReactor[] reactors = FindObjectsOfType<IGameStateReactor>();
        // Array.Sort is not stable, so reactors with equal InitializationOrder run in no fixed
        // order.
        System.Array.Sort(reactors, delegate (IGameStateReactor x, IGameStateReactor y) {
            return x.InitializationOrder.CompareTo(y.InitializationOrder);
        });
        for (int i = 0; i < reactors.Length; i++) {
            reactors[i].ResetState(m_CurrentState);
        }
        // The late pass starts only after every reactor is reset, so it sees the whole scene
        // reset.
        for (int i = 0; i < reactors.Length; i++) {
            reactors[i].OnStateInitLate(m_CurrentState);
        }
    }

    private void _switchState(GameState state) {
        IGameStateReactor[] reactors = FindObjectsOfType<IGameStateReactor>();
        System.Array.Sort(reactors, delegate (IGameStateReactor x, IGameStateReactor y) {
            return x.InitializationOrder.CompareTo(y.InitializationOrder);
        });

        for (int i = 0; i < reactors.Length; i++) {
            reactors[i].OnStateChange(state);
        }

        for (int i = 0; i < reactors.Length; i++) {
            reactors[i].OnStateInitLate(state);
        }
    }
}
