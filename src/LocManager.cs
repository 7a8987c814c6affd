/*
 * Loads key=text lines from a text asset into a table at Awake, then serves lookups. A lookup of a
 * missing or null key gives back the key itself, so an absent string shows its key instead of
 * failing.
 */
using System.Collections.Generic;
using UnityEngine;

public class LocManager : MonoBehaviour
{
    static LocManager m_Instance;
    public static LocManager Instance { get { return m_Instance; } }

    // the shipped strings file: `key=text` lines, `#` comments
    public TextAsset Strings;

    private Dictionary<string, string> m_Strings = new Dictionary<string, string>();

    void Awake()
    {
        m_Instance = this;
        m_Strings = new Dictionary<string, string>();
        if (Strings == null)
        {
            return;
        }
        foreach (string rawLine in Strings.text.Split('\n'))
        {
            string line = rawLine.TrimEnd('\r');
            int eq = line.IndexOf('=');
            // Skips comment lines and lines with no key before '=' (eq of 0 or -1). A later
            // duplicate key overwrites an earlier one, and the text after '=' keeps its spaces.
            if (line.StartsWith("#") || eq <= 0)
            {
                continue;
            }
            m_Strings[line.Substring(0, eq).Trim()] = line.Substring(eq + 1);
        }
    }

    public bool KeyExists(string key)
    {
        return key != null && m_Strings.ContainsKey(key);
    }

    public string Translate(string key)
    {
        string text;
        if (key != null && m_Strings.TryGetValue(key, out text))
        {
            return text;
        }
        return key;
    }

    public string FormatTranslation(string key, params object[] args)
    {
        return string.Format(Translate(key), args);
    }
}
