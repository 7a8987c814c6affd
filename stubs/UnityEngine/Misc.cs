// Stand-in for the Unity engine: Debug (to stdout/stderr), Gizmos (draw nothing), Application, PlayerPrefs (a file in the data folder), attributes.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        /// <summary>
        /// Draws nothing here; Unity draws the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0, bool depthTest = true) { }
    }

    public static class Gizmos
    {
        public static Color color = Color.white;
        public static Matrix4x4 matrix = Matrix4x4.identity;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
    }

    public static class Application
    {
        /// <summary>
        /// These are fixed values. In Unity, isEditor is true inside the Editor, and isPlaying is
        /// false there outside play mode.
        /// </summary>
        public static bool isEditor => false;
        public static bool isPlaying => true;

        // The folder named by GAME_DATA_DIR, else ~/.gymnast-game; made if missing.
        public static string persistentDataPath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".gymnast-game");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
    }

    // Kept as "key<TAB>value" lines in PlayerPrefs.txt in the data folder, written on each change.
    public static class PlayerPrefs
    {
        static Dictionary<string, int> ints;
        static string loadedFrom;

        static string File => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

        static Dictionary<string, int> Ints()
        {
            string file = File;
            if (ints != null && loadedFrom == file) return ints;
            ints = new Dictionary<string, int>();
            loadedFrom = file;
            if (System.IO.File.Exists(file))
                foreach (string line in System.IO.File.ReadAllLines(file))
                {
                    string[] kv = line.Split('\t');
                    if (kv.Length == 2 && int.TryParse(kv[1], out int v))
                        ints[kv[0]] = v;
                }
            return ints;
        }

        public static int GetInt(string key, int defaultValue = 0) => Ints().TryGetValue(key, out int v) ? v : defaultValue;

        public static void SetInt(string key, int value)
        {
            Ints()[key] = value;
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, int> kv in ints)
                lines.Add(kv.Key + "\t" + kv.Value);
            // Unity keeps changes in memory until PlayerPrefs.Save or quit, rather than writing
            // the file at each SetInt.
            System.IO.File.WriteAllLines(File, lines);
        }

        internal static void Unload() => ints = null;
    }

    public class PropertyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : PropertyAttribute
    {
        public readonly string header;
        public HeaderAttribute(string header) { this.header = header; }
    }

    public class RangeAttribute : PropertyAttribute
    {
        public readonly float min, max;
        public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public class CreateAssetMenuAttribute : Attribute
    {
        public string fileName, menuName;
        public int order;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        /// <summary>
        /// Takes one type only; Unity also has two- and three-type constructors that fill the other
        /// fields.
        /// </summary>
        public RequireComponent(Type type) { m_Type0 = type; }
    }
}
