/*
 * Turns a Grabbable's grab and release events into a signal that is on from a grab until the next
 * release, unsubscribing in OnDestroy after Cleanup.
 */
using UnityEngine;

public class Trigger_Grabbable : SignalSource 
{
    public Grabbable Target;

    private bool m_Grabbed;

    void Awake()
    {
        Target.OnGrabbedEvent += _grabbed;
        Target.OnReleasedEvent += _released;
    }

    void OnDestroy()
    {
        Cleanup();
        Target.OnGrabbedEvent -= _grabbed;
        Target.OnReleasedEvent -= _released;
    }

    public override bool HasSignal()
    {
        return m_Grabbed;
    }

    private void _grabbed(Gymnast g)
    {
        m_Grabbed = true;
    }

    private void _released(Gymnast g)
    {
        m_Grabbed = false;
    }


}
