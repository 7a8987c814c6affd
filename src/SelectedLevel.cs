/// <summary>
/// Static fields hold the selected level's name, text, set, index and mode flags, defaulting to
/// empty, null, zero and false.
/// </summary>
public static class SelectedLevel
{
    public static GameState desiredGameState = GameState.None;
    public static string levelName = "";
    public static string levelData = "";
    public static bool isUserLevel;
    public static bool isEditingLevel;
    public static LevelSet levelSet = null;
    public static int levelIdx = 0;
    public static bool isArena = false;
}
