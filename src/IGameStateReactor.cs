using UnityEngine;

/// <summary>
/// Base component for objects notified of game state changes; all three hooks do nothing by
/// default.
/// </summary>
public abstract class IGameStateReactor : MonoBehaviour
{
    public int InitializationOrder;

    public virtual void OnStateChange(GameState state)
    {
    }

    public virtual void ResetState(GameState state)
    {
    }

    public virtual void OnStateInitLate(GameState state)
    {
    }
}
