/*
 * Signal source whose output is a flag set directly by tutorial scripts.
 */
using UnityEngine;

public class Tutorial01SigSrc : SignalSource
{
    public bool SignalOn = false;
    public override bool HasSignal()
    {
        return SignalOn;
    }
}
