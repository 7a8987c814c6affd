/*
 * A serialized asset grouping level text assets, with a tutorial flag and a separate arena level.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "levelset", menuName = "Gymnast2/LevelSet", order = 99)]
public class LevelSet : ScriptableObject
{
    [System.Serializable]
    public class LevelEntry
    {
        public TextAsset level;
    }

    public bool isTutorial;
    public LevelEntry[] Levels;
    public LevelEntry ArenaLevel;
}
