/*
 * Keeps one player's progress in memory: per-level completion counts, best time, best score, a
 * collectibles flag, and the names of unlocked level sets. It writes this to a JSON .sav file in
 * the SaveData folder under Unity's persistent data path, or reads it back from one. The mark and
 * query methods only edit the in-memory dictionary and list; nothing reaches disk until Serialize
 * is called. Deserialize builds a new instance from a file, while Current is a shared instance
 * created empty on first access. Both directions use the static key strings at the bottom, so they
 * must stay in step.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using MiniJSON;

public class PlayerSave 
{
    /// <summary>
    /// Name without extension used by the parameterless Serialize; Deserialize sets it only when
    /// the file exists.
    /// </summary>
    public string Filename = "";
    public string PlayerName = "player";

    private Dictionary<string, LevelEntry> m_LevelData = new Dictionary<string, LevelEntry>();
    private List<string> m_UnlockedLevelSets = new List<string>();

    /// <summary>
    /// Never returns null: if none was assigned, a blank save is created on first read.
    /// </summary>
    static public PlayerSave Current
    {
        get
        {
            if (m_current == null) 
            {
                m_current = new PlayerSave();
            }
            return m_current;
        }
        set
        {
            m_current = value;
        }
    }

    public bool HasCompletedLevel(string name)
    {
        // Any entry counts, including one created only by MarkAllCollected with a completion count
        // of zero.
        return m_LevelData.ContainsKey(name);
    }

    public int GetCompleteCount(string name)
    {
        int count = 0;
        if (HasCompletedLevel(name))
        {
            count = m_LevelData[name].timeComplete;
        }
        return count;
    }

    public void MarkComplete(string name, float time, int score)
    {
        // A fresh entry starts with bestTime at positive infinity and bestScore at 0, so the first
        // Min and Max take the new run's values; with 30s stored, a 25s run makes the best 25s.
        LevelEntry ld = new LevelEntry();
        if (m_LevelData.ContainsKey(name))
        {
            ld = m_LevelData[name];
        }

        ld.timeComplete++;
        ld.bestScore = Mathf.Max(ld.bestScore, score);
        ld.bestTime = Mathf.Min(ld.bestTime, time);

        // LevelEntry is a class, so an existing entry was already changed in place; this store is
        // what adds new entries.
        m_LevelData[name] = ld;
    }

    public void MarkAllCollected(string levelName)
    {
        LevelEntry ld = new LevelEntry();
        if (m_LevelData.ContainsKey(levelName))
        {
            ld = m_LevelData[levelName];
        }

        ld.gotCollectibles = true;

        m_LevelData[levelName] = ld; 
    }

    /// <summary>
    /// With no entry, the outputs mirror LevelEntry's initial values, so callers get infinity for
    /// bestTime rather than zero.
    /// </summary>
    public void GetLevelData(string name, out int completeCount, out float bestTime, out int bestScore, out bool gotCollectibles)
    {
        completeCount = 0;
        bestTime = float.PositiveInfinity;
        bestScore = 0;
        gotCollectibles = false;

        if (m_LevelData.ContainsKey(name))
        {
            var ld = m_LevelData[name];
            completeCount = ld.timeComplete;
            bestTime = ld.bestTime;
            bestScore = ld.bestScore;
            gotCollectibles = ld.gotCollectibles;
        }
    }

    public void MarkLevelSetUnlocked(string name)
    {
        // Keeps the list free of duplicates.
        if (!m_UnlockedLevelSets.Contains(name))
        {
            m_UnlockedLevelSets.Add(name);   
        }
    }

    public bool IsLevelSetUnlocked(string name)
    {
        return m_UnlockedLevelSets.Contains(name);
    }

    public void Serialize()
    {
        Serialize(Filename);
    }

    public void Serialize(string filenameWithoutExtension)
    {
        // Creates the folder if needed so that WriteAllText has a directory to write into.
        _checkDir();

        string path = GeneratePath(filenameWithoutExtension);

        var saveData = new Dictionary<string, object>();
        saveData[sPlayerName] = PlayerName;

        Dictionary<string, object> levels = new Dictionary<string, object>();
        foreach (var kvp in m_LevelData)
        {
            var entry = new Dictionary<string, object>();
            entry[sEntryTimesComplete] = kvp.Value.timeComplete;
            entry[sEntryBestTime] = kvp.Value.bestTime;
            entry[sEntryBestScore] = kvp.Value.bestScore;
            entry[sEntryCollectedItems] = kvp.Value.gotCollectibles;

            levels[kvp.Key] = entry;
        }
        saveData[sLevelData] = levels;
        // The list is handed to the JSON writer directly and becomes an array of strings.
        saveData[sUnlockedSets] = m_UnlockedLevelSets;

        string json = Json.Serialize(saveData);

        Debug.Log("PlayerSave::Serialize() ->");
        Debug.Log(json);
        // Overwrites any existing file at that path.
        File.WriteAllText(path, json, System.Text.Encoding.UTF8);
    }

    static public PlayerSave Deserialize(string filenameWithoutExtension)
    {
        PlayerSave save = new PlayerSave();

        _checkDir();

        string path = GeneratePath(filenameWithoutExtension);
        // A missing file is logged as an error, and a blank save is returned with Filename left at
        // its default.
        if (!File.Exists(path))
        {
            Debug.LogError("player save file not found: " + path);
            return save;
        }

        save.Filename = filenameWithoutExtension;

        string json = File.ReadAllText(path);
        var saveData = Json.Deserialize(json) as Dictionary<string, object>;

        if (saveData.ContainsKey(sPlayerName))
        {
            save.PlayerName = saveData[sPlayerName] as string;
        }

         // level data:
        var levels = saveData[sLevelData] as Dictionary<string, object>;
        // The level data section is read with an unchecked indexer, so a file must contain that
        // key or the read throws before this log.
        Debug.Log("found " + levels.Count + " level entries...");
        foreach (var kvp in levels)
        {
            var entry = kvp.Value as Dictionary<string, object>;

            LevelEntry ld = new LevelEntry();
            // The third arguments match LevelEntry's initial values, except the completion count,
            // which is given 1.
            ld.timeComplete = LevelSerializer.DeserializeInt(entry, sEntryTimesComplete, 1);
            ld.bestTime = LevelSerializer.DeserializeFloat(entry, sEntryBestTime, float.PositiveInfinity);
            ld.bestScore = LevelSerializer.DeserializeInt(entry, sEntryBestScore, 0);
            if (entry.ContainsKey(sEntryCollectedItems)) 
            {
                // Cast directly, relying on JSON true and false being parsed to bool.
                ld.gotCollectibles = (bool)entry[sEntryCollectedItems];
            }

            save.m_LevelData[kvp.Key] = ld;
        }

        if (saveData.ContainsKey(sUnlockedSets))
        {
            // JSON arrays come back as List<object>; elements that are not strings are skipped.
            var jsonLevelSets = saveData[sUnlockedSets] as List<object>;

            save.m_UnlockedLevelSets.Clear();
            foreach (object levelSet in jsonLevelSets)
            {
                string setName = levelSet as string;
                if (setName != null)
                {
                    save.m_UnlockedLevelSets.Add(setName);   
                }
            }
        }

        return save;
    }

    static public void CheckDirExists()
    {
        _checkDir();
    }

    static public string GetSaveFolder()
    {
        // GeneratePath builds on this folder by appending the given name plus .sav.
        return Path.Combine(Application.persistentDataPath, "SaveData");
    }

    static public string GeneratePath(string saveFileWithoutExtension)
    {
        return Path.Combine(GetSaveFolder(), saveFileWithoutExtension + ".sav");
    }

    static public string[] GetSaveFileList()
    {
        _checkDir();
        // Returns full paths, and only of .sav files.
        return Directory.GetFiles(GetSaveFolder(), "*.sav");
    }

    static private void _checkDir()
    {
        string folder = GetSaveFolder();
        if (!Directory.Exists(folder))
        {
            Directory.CreateDirectory(folder);
        }
    }

    /// <summary>
    /// Keys shared by Serialize and Deserialize; changing one stops files written with the old key
    /// from supplying that field.
    /// </summary>
    static private string sPlayerName = "playerName";
    static private string sLevelData = "levelData";
    static private string sEntryTimesComplete = "timeComplete";
    static private string sEntryBestTime = "bestTime";
    static private string sEntryBestScore = "bestScore";
    static private string sEntryCollectedItems = "gotCollectibles";

    static private string sUnlockedSets = "unlockedSets";

    [System.Serializable] 
    public class LevelEntry
    {
        public int timeComplete;
        /// <summary>
        /// Infinity means no time recorded yet, so any real time wins in MarkComplete's Min.
        /// </summary>
        public float bestTime = float.PositiveInfinity;
        public int bestScore;
        public bool gotCollectibles;
    }

    static private PlayerSave m_current = null;
}
