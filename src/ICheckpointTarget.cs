/// <summary>
/// Lets an object be asked whether it is a checkpoint, and be flagged as one.
/// </summary>
public interface ICheckpointTarget
{
    bool IsCheckpoint();
    void SetAsCheckpoint(bool checkpoint);
}
