/// <summary>
/// Two parameterless callbacks: one marks a checkpoint, the other resets to it.
/// </summary>
public interface ICheckpointReactor
{
    void MarkCheckpoint();
    void ResetToCheckpoint();
}
