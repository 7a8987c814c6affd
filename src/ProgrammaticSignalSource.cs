/// <summary>
/// HasSignal reports only the public SignalOn flag, so setting that field drives the signal
/// directly.
/// </summary>
public class ProgrammaticSignalSource : SignalSource
{
    public bool SignalOn = false;
    
    public override bool HasSignal() {
        return SignalOn;
    }
}
