/*
 * Reports its Source processor's signal, or false when there is no source.
 */
using UnityEngine;

public class Wire : MonoBehaviour
{
    public SignalProcessor Source;
    public bool HasSignal()
    {
        return Source != null && Source.HasSignal();
    }
}
