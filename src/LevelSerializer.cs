/*
 * Converts a level's placeable objects and level settings to and from a JSON string, and reads
 * summary settings from level files on disk. Saving gathers every PlaceableObject under the root
 * and writes its asset name, its array index as an id, its transform, a checkpoint flag, its own
 * properties and its signal links as indices into that same array. It then writes settings taken
 * from LevelData.Instance. Loading runs in two passes: the first spawns each object through
 * PropFinder and records it by id, and the second rewires signals once every id can be resolved.
 * Settings are applied last, with defaults for absent keys. Vectors and quaternions are stored as
 * comma-separated invariant-culture strings, and JSON numbers are expected back as long or double.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.IO;
using MiniJSON;
using System.Globalization;

/// <summary>
/// Stateless static class. The key strings below are shared by the write and read paths, so
/// renaming one stops existing level files from reading back.
/// </summary>
public static class LevelSerializer
{

    // because all of our object's inherit from intractable object let's call this the intractable object serialization
    private static string sObjects = "objects";
    // key strings:
    private static string sAssetName = "assetName";
    /// <summary>
    /// The id is the object's index in the GetComponentsInChildren array at save time. It is not
    /// kept between saves, and objects that are not serialized leave gaps in the numbering.
    /// </summary>
    private static string sAssetID = "assetID";
    private static string sPosition = "position";
    private static string sRotation = "rotation";
    /// <summary>
    /// Holds an int array of target ids, one per connected processor.
    /// </summary>
    private static string sSignals = "signals";
    /// <summary>
    /// Written only as 1 and only for true checkpoints, so a missing key reads back as false.
    /// </summary>
    private static string sIsCheckpoint = "isCheckpoint";
    
    
    private static string sSettings = "settings";
    private static string sLevelName = "levelName";
    private static string sWinTarget = "winTarget";
    private static string sArenaTime = "arenaTime";
    private static string sArenaTopScore = "arenaTopScore";
    private static string sArenaBotScore = "arenaBottomScore";
    /// <summary>
    /// Stored as the enum's integer value and cast back on load.
    /// </summary>
    private static string sLevelType = "levelType";
    private static string sMedalTime = "timeMedal";
    private static string sMedalScore = "scoreMedal";

    // special object key
    private static string sStartPos = "GymnastStartPos";

    #region Serialize

    /// <summary>
    /// Builds the JSON text only and writes no file; Serialize does the disk write. For each object
    /// the common data is written first, then the object's own properties, then its signals, all
    /// into one dictionary per object.
    /// </summary>
    public static string SerializeToJson(Transform levelRootNode)
    {
        PlaceableObject[] objects = levelRootNode.GetComponentsInChildren<PlaceableObject>();
        Dictionary<string, object> mainDic = new Dictionary<string, object>();
        List<Dictionary<string, object>> objList = new List<Dictionary<string, object>>();


        // The loop index doubles as the object id, so it matches what _findTarget returns for the
        // same array. That match is what lets signal and win-target indices resolve on load.
        for(int i = 0; i < objects.Length; i++)
        {
            PlaceableObject po = objects[i];
            // if for some reason you wanted something in the level 
            // to not be serialized you'd have to do something like:
            if (po.ToBeSerialized)
            {
                Dictionary<string, object> poDic = new Dictionary<string, object>();
                _serializeCommonObjectData(po, poDic, i);
                po.GetSerializeProperties(poDic);
                _serializeObjectSignalData(po, poDic, objects);
                objList.Add(poDic);
            }
        }

        Dictionary<string, object> settings = new Dictionary<string, object>();
        settings[sLevelName] = LevelData.Instance.levelName;
        // we don't have a trigger that is the powerup or your standard win, we'll just look for whatever exists.
        // if both exist, well the last one in the array would probably get selected... yup.
        if(LevelData.Instance.winTarget != null)
        {
            // The win target is saved as its array index. When it is not among the objects,
            // _findTarget returns -1 and the key is left out entirely.
            int id = _findTarget(LevelData.Instance.winTarget, objects);
            if(id >= 0)
            {
                settings[sWinTarget] = id;
            }
        }
        // Arena timing and scores are written only for Arena levels, and medals only for Challenge
        // levels. On load, missing values fall back to the defaults in Deserialize.
        if(LevelData.Instance.levelType == LevelData.LevelType.Arena)
        {
            settings[sArenaTime] = LevelData.Instance.arenaTime;
            settings[sArenaTopScore] = LevelData.Instance.arenaTopScore;
            settings[sArenaBotScore] = LevelData.Instance.arenaBotScore;
        }
        // levelType is written for every level, so the type-inference branches in Deserialize only
        // take effect for files that lack this key.
        settings[sLevelType] = (int)LevelData.Instance.levelType;
        if(LevelData.Instance.levelType == LevelData.LevelType.Challenge)
        {
            settings[sMedalTime] = LevelData.Instance.timeMedal;
            settings[sMedalScore] = LevelData.Instance.scoreMedal;
        }

        mainDic[sObjects] = objList;
        mainDic[sSettings] = settings;
        string json = Json.Serialize(mainDic);
        return json;
    }

    #region Serialize Helpers

    /// <summary>
    /// Fills the caller's dictionary in place. objectID must be the object's index in the same
    /// array that is later searched by _findTarget.
    /// </summary>
    private static void _serializeCommonObjectData(PlaceableObject obj, Dictionary<string, object> dict, int objectID)
    {
        dict[sAssetName] = obj.AssetName;
        dict[sAssetID] = objectID;
        // Uses world-space position and rotation, not local values.
        dict[sPosition] = SerializeVector(obj.transform.position);
        dict[sRotation] = SerializeQuaternion(obj.transform.rotation);
        // special case. checkpoints can appear anywhere in the scene :p
        ICheckpointTarget ct = obj.GetComponent<ICheckpointTarget>();
        if (ct != null && ct.IsCheckpoint())
        {
            dict[sIsCheckpoint] = 1;
        }
        // it's not necessary to put false values into the file, default to off.
    }

    private static void _serializeObjectSignalData(PlaceableObject obj, Dictionary<string, object> dict, PlaceableObject[] allObjects)
    {
        // GetComponentInChildren returns at most one SignalSource, so only that source's
        // connections are saved for the object.
        SignalSource ss = obj.GetComponentInChildren<SignalSource>();
        if(ss != null)
        {
            List<SignalProcessor> processorList = ss.GetConnectedProcessors();
            if(processorList.Count > 0)
            {
                int[] connections = new int[processorList.Count];
                for(int i = 0; i < processorList.Count; i++)
                {
                    // A processor maps to the index of the placeable whose GameObject is exactly
                    // the processor's GameObject. Otherwise -1 is written, which finds no match on
                    // load and is skipped.
                    int idx = _findTarget(processorList[i].gameObject, allObjects);
                    connections[i] = idx;
                }
                dict[sSignals] = connections;
            }
        }
    }
    #endregion

    #endregion Serialize

    #region Deserialize

    /// <summary>
    /// Creates the folder if needed, then writes the JSON as UTF-8, replacing any existing file.
    /// For example, "level1" goes to persistentDataPath/Levels/level1.lvl.
    /// </summary>
    public static void Serialize(Transform levelRootNode, string levelFileWithoutExtension)
    {
        _checkDir();
        string path = GeneratePath(levelFileWithoutExtension);
        string json = SerializeToJson(levelRootNode);
        Debug.Log("LevelSerializer::Serialize() ->");
        Debug.Log(json);
        File.WriteAllText(path, json, System.Text.Encoding.UTF8);
    }

    /// <summary>
    /// Adds objects to the scene without removing existing ones; CleanupScene does that separately.
    /// The JSON must have an "objects" list, and each entry needs assetName, assetID, position and
    /// rotation, or the dictionary indexers throw KeyNotFoundException.
    /// </summary>
    public static void Deserialize(Transform levelRootNode, Transform playerStart, string levelJsonData, GameState gameState)
    {
        #region Common Code
        _checkDir();
        var json = Json.Deserialize(levelJsonData) as Dictionary<string, object>;
        List<object> objList = json[sObjects] as List<object>;
        Debug.Log("found object data, count=" + objList.Count);

        // There are few objects that we'll have to find later after we've loaded everything. 
        // This is a database of other things. We're using an int (our objectID) because JSON deserialization
        // will always return longs, and longs won't hash :p
        Dictionary<int, PlaceableObject> objDatabase = new Dictionary<int, PlaceableObject>();
        #endregion

        // First pass: spawn every object, so that all ids exist before any signal link is
        // resolved.
        for (int i = 0; i < objList.Count; i++)
        {
            Dictionary<string, object> objData = objList[i] as Dictionary<string, object>;

            string assetName;
            int assetID;
            Vector3 pos;
            Quaternion rot;
            bool isCheckpoint;

            _deserializeCommonObjectData(objData, out assetName, out assetID, out pos, out rot, out isCheckpoint);

            // The start marker only moves playerStart. It is never added to objDatabase, so
            // signals that point at it are dropped on load.
            if(assetName == sStartPos)
            {
                playerStart.SetPositionAndRotation(pos, rot);
            }
            else
            {
                PlaceableObject po = PropFinder.Instance.LoadProp(assetName, levelRootNode, pos, rot, gameState);

                // Receives the whole entry, including the common keys read above.
                po.ApplySerializedProperties(objData);

                if (isCheckpoint)
                {
                    ICheckpointTarget ct = po.GetComponent<ICheckpointTarget>();
                    if(ct != null)
                    {
                        ct.SetAsCheckpoint(isCheckpoint);
                    }
                }

                // If two entries share an id, the later one replaces the earlier in the lookup.
                objDatabase[assetID] = po;
            }
        }

        // Second pass: by now every spawned object is in objDatabase, so target ids in the signal
        // lists can be resolved regardless of file order.
        for(int i = 0; i < objList.Count; i++)
        {
            // do it again now that all of our objects are stored in objDatabase so that we can look up
            // indices. 
            // Note that all of our calls to _deserializeObjectSignalData() happen in this loop.
            Dictionary<string, object> objData = objList[i] as Dictionary<string, object>;

            string assetName;
            int assetID;
            Vector3 pos;
            Quaternion rot;
            bool isCheckpoint;

            _deserializeCommonObjectData(objData, out assetName, out assetID, out pos, out rot, out isCheckpoint);

            // Entries without a database record, such as the start marker, have no object to wire
            // and are skipped.
            if(objDatabase.ContainsKey(assetID))
            {
                _deserializeObjectSignalData(objDatabase[assetID], objData, objDatabase);
            }

        }

        // The settings are all going to be optional because the version that doesn't have them is version 1.00
        Dictionary<string, object> settings = _getSettings(json);
        if(settings.ContainsKey(sLevelName))
        {
            LevelData.Instance.levelName = settings[sLevelName] as string;
        }
        if(settings.ContainsKey(sLevelType))
        {
            LevelData.Instance.levelType = (LevelData.LevelType)DeserializeInt(settings, sLevelType, 0);
        }
        // With no explicit levelType, the presence of a win target implies Challenge.
        if(settings.ContainsKey(sWinTarget))
        {
            // if we're using this value then it's most likely a challenge type unless
            // it was explicitly set to an arena, in which case the arena type takes priority.
            if(!settings.ContainsKey(sLevelType))
            {
                LevelData.Instance.levelType = LevelData.LevelType.Challenge;
            }
            // The casts go through long because the JSON reader yields integers as long. The
            // objDatabase indexer throws KeyNotFoundException for an id that has no loaded object,
            // for instance the start marker.
            int winTargetID = (int) (long) settings[sWinTarget];
            PlaceableObject winTargetObj = objDatabase[winTargetID];
            if(winTargetObj != null)
            {
                LevelData.Instance.winTarget = winTargetObj.gameObject;
            }
        }
        else
        {
            // if we're using this value then it's probably an arena unless
            // it's explicitly set to another type.
            if (!settings.ContainsKey(sLevelType))
            {
                // With no win target and no explicit type, the level is treated as Arena.
                // arenaTime is read only on this branch and defaults to 60 seconds.
                LevelData.Instance.levelType = LevelData.LevelType.Arena;
            }
            float arenaTime = DeserializeFloat(settings, sArenaTime, 60f);
            LevelData.Instance.arenaTime = arenaTime;
        }

        // These four values are read whatever the level type, so a Challenge level still gets
        // arena scores of 1000 and 10 when those keys are absent.
        LevelData.Instance.timeMedal = DeserializeFloat(settings, sMedalTime, 540f);
        LevelData.Instance.scoreMedal = DeserializeInt(settings, sMedalScore, 0);

        LevelData.Instance.arenaTopScore = DeserializeInt(settings, sArenaTopScore, 1000);
        LevelData.Instance.arenaBotScore = DeserializeInt(settings, sArenaBotScore, 10);
    }

    /// <summary>
    /// Returns "NO_FILE" when the file does not exist and "NO_NAME" when it has no name setting.
    /// Otherwise it returns the stored name.
    /// </summary>
    public static string GetLevelName(string levelFile)
    {
        _checkDir();
        string path = GeneratePath(levelFile);
        if(!File.Exists(path))
        {
            return "NO_FILE";
        }
        var data = File.ReadAllText(path);
        var json = Json.Deserialize(data) as Dictionary<string, object>;
        Dictionary<string, object> settings = _getSettings(json);

        if(settings.ContainsKey(sLevelName))
        {
            return settings[sLevelName] as string;
        }
        else
        {
            return "NO_NAME";
        }
    }

    /// <summary>
    /// The out values are set before the early return because C# requires every out parameter to be
    /// assigned. A missing file yields "NO_FILE" with Challenge, 0 and 0.
    /// </summary>
    public static void GetLevelDataFromFile(string levelFile, out string levelName, out LevelData.LevelType levelType, out float medalTime, out int medalScore)
    {
        levelName = "ERR";
        levelType = LevelData.LevelType.Challenge;
        medalTime = 0f;
        medalScore = 0;
        _checkDir();
        string path = GeneratePath(levelFile);
        if (!File.Exists(path))
        {
            levelName = "NO_FILE";
            return;
        }
        var data = File.ReadAllText(path);
        GetLevelData(data, out levelName, out levelType, out medalTime, out medalScore);
    }

    /// <summary>
    /// Parses level text that is already in memory. The defaults here are a 0 medal time and a 0
    /// score, unlike Deserialize, which uses 540 as the medal-time default.
    /// </summary>
    public static void GetLevelData(string levelData, out string levelName, out LevelData.LevelType levelType, out float medalTime, out int medalScore)
    {
        levelName = "ERR";
        levelType = LevelData.LevelType.Challenge;
        medalTime = 0f;
        medalScore = 0;
        var json = Json.Deserialize(levelData) as Dictionary<string, object>;
        Dictionary<string, object> settings = _getSettings(json);

        if (settings.ContainsKey(sLevelName))
        {
            levelName = settings[sLevelName] as string;
        }
        if(settings.ContainsKey(sLevelType))
        {
            levelType = (LevelData.LevelType)DeserializeInt(settings, sLevelType, 0);
        }
        // The initial out values serve as the defaults for keys that are absent.
        medalTime = DeserializeFloat(settings, sMedalTime, medalTime);
        medalScore = DeserializeInt(settings, sMedalScore, medalScore);
    }

    /// <summary>
    /// Arena counterpart of GetLevelDataFromFile. Its defaults of 1000 and 10 match those
    /// Deserialize applies.
    /// </summary>
    public static void GetArenaDataFromFile(string levelFile, out string levelName, out LevelData.LevelType levelType, out int topScore, out int botScore)
    {
        levelName = "ERR";
        levelType = LevelData.LevelType.Arena;
        topScore = 1000;
        botScore = 10;
        _checkDir();
        string path = GeneratePath(levelFile);
        if (!File.Exists(path))
        {
            levelName = "NO_FILE";
            return;
        }
        var data = File.ReadAllText(path);
        GetArenaData(data, out levelName, out levelType, out topScore, out botScore);
    }

    /// <summary>
    /// A missing levelType leaves Arena as the reported type.
    /// </summary>
    public static void GetArenaData(string levelData, out string levelName, out LevelData.LevelType levelType, out int topScore, out int botScore)
    {
        levelName = "ERR";
        levelType = LevelData.LevelType.Arena;
        topScore = 1000;
        botScore = 10;
        var json = Json.Deserialize(levelData) as Dictionary<string, object>;
        Dictionary<string, object> settings = _getSettings(json);

        if (settings.ContainsKey(sLevelName))
        {
            levelName = settings[sLevelName] as string;
        }

        if(settings.ContainsKey(sLevelType))
        {
            levelType = (LevelData.LevelType)DeserializeInt(settings, sLevelType, 0);
        }
        topScore = DeserializeInt(settings, sArenaTopScore, topScore);
        botScore = DeserializeInt(settings, sArenaBotScore, botScore);
    }

    #region Deserialize Helpers

    /// <summary>
    /// The starting values exist only to satisfy the out rules, since the required keys overwrite
    /// them all. Any missing required key throws.
    /// </summary>
    private static void _deserializeCommonObjectData(
        Dictionary<string, object> data, 
        out string assetName, out int assetID, out Vector3 pos, out Quaternion rot,
        out bool isCheckpoint)
    {
        assetName = "ERR";
        assetID = -1;
        pos = Vector3.zero;
        rot = Quaternion.identity;
        isCheckpoint = false;

        assetName = data[sAssetName] as string;
        // Unboxing needs the exact boxed type, so the value is unboxed as long before narrowing. A
        // value stored as a double would throw InvalidCastException here.
        assetID = (int) (long) data[sAssetID];
        pos = DeserializeVector3(data[sPosition] as string);
        rot = DeserializeQuaternion(data[sRotation] as string);
        if (data.ContainsKey(sIsCheckpoint))
        {
            // Only the exact value 1 marks a checkpoint; any other integer reads as false.
            isCheckpoint = (long)data[sIsCheckpoint] == 1;
        }
    }

    /// <summary>
    /// Each target id is looked up in the loaded objects, and ids that did not load, including -1,
    /// are skipped. FindInputProcessor picks the input on the target, and a null result adds no
    /// connection.
    /// </summary>
    private static void _deserializeObjectSignalData(PlaceableObject obj, Dictionary<string, object> dict, Dictionary<int, PlaceableObject> allObjects)
    {
        SignalSource ss = obj.GetComponentInChildren<SignalSource>();
        if (ss != null && dict.ContainsKey(sSignals))
        {
            List<object> connections = dict[sSignals] as List<object>;
            Debug.Log("object has " + connections.Count + " signal connections.");
            for(int i = 0; i < connections.Count; i++)
            {
                long xid = (long) connections[i];
                if(allObjects.ContainsKey((int) xid))
                {
                    SignalProcessor sp = SignalProcessor.FindInputProcessor(allObjects[(int)xid], ss);
                    if(sp != null)
                    {
                        ss.AddConnection(sp);                        
                    }
                }
            }
        }
    }
    #endregion // Deserialize Helpers

    #endregion // Deserialize


    #region Utility, Paths, etc

    /// <summary>
    /// Destroys every PlaceableObject under the root except the one whose transform is playerStart.
    /// Unity's Destroy is deferred until the end of the frame, so the old objects are still
    /// findable during the rest of the current frame.
    /// </summary>
    public static void CleanupScene(Transform levelRootNode, Transform playerStart)
    {
        PlaceableObject[] objects = levelRootNode.GetComponentsInChildren<PlaceableObject>();
        for(int i = 0; i < objects.Length; i++)
        {
            // don't destroy the player start, we will need that as it will be the thing to reset the player
            // position if we restart the level!
            if(objects[i].transform != playerStart)
            {
                GameObject.Destroy(objects[i].gameObject);
            }
        }
        LevelData.Instance.winTarget = null;
        LevelData.Instance.levelName = "NO_NAME";
        // Only these four fields are reset; arena and medal values keep whatever they held before.
        LevelData.Instance.winCondition = LevelData.WinCondition.None;
        LevelData.Instance.levelType = LevelData.LevelType.FreePlay;
    }

    public static void CheckDirExists()
    {
        _checkDir();
    }

    public static string GetLevelFolder()
    {
        return Path.Combine(Application.persistentDataPath, "Levels");
    }

    public static string GeneratePath(string levelFileWithoutExtension)
    {
        return Path.Combine(GetLevelFolder(), levelFileWithoutExtension + ".lvl");
    }

    #region Private Helpers
    /// <summary>
    /// Runs before each file operation, so a missing Levels folder is created on first use rather
    /// than making reads or writes fail.
    /// </summary>
    private static void _checkDir()
    {
        string dir = GetLevelFolder();
        if (!Directory.Exists(dir))
        {
            Directory.CreateDirectory(dir);
        }
    }
    #endregion // Private Helpers
    #endregion // Utility

    #region Helpers

    // a level file with no settings section reads as one with empty settings
    private static Dictionary<string, object> _getSettings(Dictionary<string, object> json)
    {
        // A settings value that is not a JSON object comes back null through the as cast.
        return json.ContainsKey(sSettings) ? json[sSettings] as Dictionary<string, object> : new Dictionary<string, object>();
    }

    /// <summary>
    /// Linear search returning the first matching index, or -1 when none matches. Each call is
    /// O(n), so saving signals costs O(n) per connection.
    /// </summary>
    private static int _findTarget(GameObject target, PlaceableObject[] objects)
    {
        for(int i = 0; i < objects.Length; i++)
        {
            if(objects[i].gameObject == target)
            {
                return i;
            }
        }
        return -1;
    }

    #region Vector Serialization
    public static string SerializeVector(Vector2 vector)
    {
        // Invariant culture keeps the decimal separator as a period, so commas only separate
        // fields. For example, (1.5, -2) becomes "1.5,-2".
        return string.Format(CultureInfo.InvariantCulture, "{0},{1}", vector.x, vector.y);
    }
    public static string SerializeVector(Vector3 vector)
    {
        return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", vector.x, vector.y, vector.z);
    }
    public static string SerializeVector(Vector4 vector)
    {
        return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", vector.x, vector.y, vector.z, vector.w);
    }

    public static Vector2 DeserializeVector2(string s)
    {
        Vector2 v = new Vector2();
        // Extra components are ignored and missing ones stay 0, so "1" gives (1, 0). An empty
        // string makes float.Parse throw FormatException.
        string[] coords = s.Split(new Char[] { ',' });
        for(int i = 0; i < Mathf.Min(coords.Length, 2); i++)
        {
            v[i] = float.Parse(coords[i], NumberStyles.Any, CultureInfo.InvariantCulture);
        }
        return v;
    }
    public static Vector3 DeserializeVector3(string s)
    {
        Vector3 v = new Vector3();
        string[] coords = s.Split(new Char[] { ','});
        for (int i = 0; i < Mathf.Min(coords.Length, 3); i++)
        {
            v[i] = float.Parse(coords[i], NumberStyles.Any, CultureInfo.InvariantCulture);
        }
        return v;
    }
    public static Vector4 DeserializeVector4(string s)
    {
        Vector4 v = new Vector4();
        string[] coords = s.Split(new Char[] { ',' });
        for (int i = 0; i < Mathf.Min(coords.Length, 4); i++)
        {
            v[i] = float.Parse(coords[i], NumberStyles.Any, CultureInfo.InvariantCulture);
        }
        return v;
    }
    #endregion

    #region Quaternion Serialization

    public static string SerializeQuaternion(Quaternion rot)
    {
        return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", rot.x, rot.y, rot.z, rot.w);
    }

    public static Quaternion DeserializeQuaternion(string s)
    {
        // A default Quaternion is all zeros rather than identity, so "0,0,0" parses to (0,0,0,0)
        // with w equal to 0.
        Quaternion rot = new Quaternion();
        string[] coords = s.Split(new Char[] {','});
        for(int i = 0; i < Mathf.Min(coords.Length, 4); i++)
        {
            rot[i] = float.Parse(coords[i], NumberStyles.Any, CultureInfo.InvariantCulture);
        }
        return rot;
    }

    #endregion

    #region Dictionary Helpers

    /// <summary>
    /// Returns the default for an absent key or a null value. A JSON number with a fraction arrives
    /// as a double and fails the unbox to long; 3.5, for instance, throws InvalidCastException.
    /// </summary>
    public static int DeserializeInt(Dictionary<string, object> dict, string key, int defaultVal)
    {
        int val = defaultVal;
        if(!dict.ContainsKey(key))
        {
            return val;
        }
        object objVal = dict[key];
        if(objVal != null)
        {
            val = (int)(long) objVal; // apparently we're using a readily available function that deserializes our json for us, it returns int64s for ints (probably so we can get larger values but whyyyyy)
        }
        return val;
    }

    /// <summary>
    /// Accepts both long and double, since a whole-number float such as 60 is written as 60 and
    /// read back as a long. Any other type leaves the default.
    /// </summary>
    public static float DeserializeFloat(Dictionary<string, object> dict, string key, float defaultVal)
    {
        float val = defaultVal;
        if(!dict.ContainsKey(key))
        {
            return val;
        }
        object objVal = dict[key];
        if(objVal != null)
        {
            // It seems like when you serialize a json object you get a structure that can only store long/double, which means that 
            // when you storeFloat().StoreFloat() you potentially get a long that needs to be cast to a float too, on deserialization.
            if(objVal is long)
            {
                val = (long)objVal; // implicit cast to float
            }
            else if(objVal is double)
            {
                val = (float) (double) objVal; // explicit cast from double-> float
            }
        }
        return val;
    }

    /// <summary>
    /// Accepts a JSON true or false, or an integer where any nonzero value means true. Other types
    /// leave the default.
    /// </summary>
    public static bool DeserializeBool(Dictionary<string, object> dict, string key, bool defaultVal)
    {
        bool val = defaultVal;
        if(!dict.ContainsKey(key))
        {
            return val;
        }
        object objVal = dict[key];
        if(objVal != null)
        {
            if(objVal is bool)
            {
                val = (bool) objVal;
            }
            // I recall reading somewhere that windows APIs tend to use 0 or 1 for bools, but whatever we have a bool type.
            else if (objVal is long)   
            {
                val = ((long)objVal != 0 ? true : false);
            }
        }
        return val;
    }
    #endregion // Dictionary Helpers
    #endregion // Helpers
}
