/*
 * Asset that maps a controller's element IDs and axis ranges to glyph sprites for one hardware
 * template.
 */
using System;
using UnityEngine;
using Rewired.Data.Mapping;
using Rewired;

[CreateAssetMenu(fileName = "controller_glyphs", menuName = "Gymnast2/ControllerGlyphs", order = 99)]
public class ControllerGlyphs : ScriptableObject
{
    
    public HardwareControllerTemplateMap templateMap;
    [Serializable]
    public class GlyphEntry
    {
        public int elementID;
        public AxisRange axisRange;
        public Sprite sprite;
    }
    public GlyphEntry[] Glyphs;

    public Sprite GetGlyph(Guid guid, int elementID, AxisRange range)
    {
        // A GUID mismatch only logs a warning; the lookup still runs.
        if (guid != templateMap.Guid)
        {
            Debug.LogWarning("template GUID does not match ControllerGlyphs guid, given " + guid + " but this object expects " + templateMap.Guid);
        }
        // Linear scan that returns the first matching entry's sprite, or null when none matches.
        foreach(GlyphEntry ge in Glyphs)
        {
            if(ge.elementID == elementID && ge.axisRange == range)
            {
                return ge.sprite;
            }
        }
        return null;
    }
}
