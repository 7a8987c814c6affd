using UnityEngine;

public interface ILevelWinTarget
{
    // the editor marks and unmarks the goal with no game running
    void SetAsWinTarget(ManagerGame gameRef = null);
    void NoLongerWinTarget(ManagerGame gameRef = null);
    bool IsWinTarget { get; }
    LevelData.WinCondition GetWinCondition();
    Vector3 GetSpecificWinPoint();
}
