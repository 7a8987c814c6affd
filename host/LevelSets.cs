// Host: the level-set assets (LevelSet with TextAsset levels), made from the level files shipped in Levels/.
using System;
using System.IO;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// Builds the two level sets lazily, on first access to either property, from .lvl files read
    /// out of the Levels folder under the application's base directory: three tutorial levels with
    /// no arena, and two challenge levels plus an arena level.
    /// </summary>
    public static class LevelSets
    {
        static LevelSet s_Tutorial;
        static LevelSet s_Challenge;

        public static LevelSet Tutorial { get { Load(); return s_Tutorial; } }
        public static LevelSet Challenge { get { Load(); return s_Challenge; } }

        static void Load()
        {
            // Both sets are rebuilt whenever either is missing, so if a read throws midway the
            // next access tries both again.
            if (s_Tutorial != null && s_Challenge != null)
                return;
            s_Tutorial = Make("levelset_tutorial", true, null, "tutorial_01", "tutorial_02", "tutorial_03");
            s_Challenge = Make("levelset_challenge", false, "arena_01", "challenge_01", "challenge_02");
        }

        static LevelSet Make(string name, bool isTutorial, string arena, params string[] levels)
        {
            LevelSet set = ScriptableObject.CreateInstance<LevelSet>();
            set.name = name;
            set.isTutorial = isTutorial;
            set.Levels = Array.ConvertAll(levels, Entry);
            // A null arena gives an empty entry; otherwise the arena file is read like the others,
            // so arena_01 comes from Levels/arena_01.lvl.
            set.ArenaLevel = arena != null ? Entry(arena) : new LevelSet.LevelEntry();
            return set;
        }

        static LevelSet.LevelEntry Entry(string level)
        {
            string path = Path.Combine(AppContext.BaseDirectory, "Levels", level + ".lvl");
            return new LevelSet.LevelEntry { level = new TextAsset(File.ReadAllText(path)) { name = level } };
        }
    }
}
