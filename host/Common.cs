// Host: the objects both scenes hold: EventSystem, LocManager, UIFrameCheck, InputGlyphHelper with its ControllerGlyphs.
using System;
using System.IO;
using Rewired;
using Rewired.Data.Mapping;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Host
{
    /// <summary>
    /// Builds the shared objects both scenes need: an EventSystem, a LocManager fed the text of
    /// Strings.txt from the application's base directory, a UIFrameCheck, and an InputGlyphHelper
    /// whose ControllerGlyphs asset is assembled in code. Each row of the glyph table becomes one
    /// GlyphEntry for the Gamepad template, with a full axis range and a blank sprite named from
    /// the row, so (4, "button_a") yields element 4 with a sprite named "glyph_button_a".
    /// </summary>
    public static class Common
    {
        // The glyph sheet for the Gamepad template: one sprite per element the actions are bound to.
        static readonly (int id, string sprite)[] Glyphs =
        {
            (0, "left_stick_x"), (1, "left_stick_y"), (2, "right_stick_x"), (3, "right_stick_y"), (4, "button_a"), (5, "button_b"),
            (7, "button_x"), (8, "button_y"), (10, "left_bumper"), (11, "right_bumper"), (12, "left_trigger"), (13, "right_trigger"),
            (14, "start"), (18, "right_stick_press"), (19, "dpad_up"), (20, "dpad_right"), (21, "dpad_down"), (22, "dpad_left"),
        };

        public static void Build()
        {
            Wiring.Make<EventSystem>("EventSystem");

            // File.ReadAllText throws if Strings.txt is absent, so Build stops there and the
            // UIFrameCheck and glyph objects below are never made.
            string strings = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Strings.txt"));
            Wiring.Make<LocManager>("LocManager").Strings = new TextAsset(strings) { name = "Strings" };

            Wiring.Make<UIFrameCheck>("UIFrameCheck");

            ControllerGlyphs glyphs = ScriptableObject.CreateInstance<ControllerGlyphs>();
            glyphs.name = "controller_glyphs";
            glyphs.templateMap = ScriptableObject.CreateInstance<HardwareControllerTemplateMap>();
            glyphs.templateMap.Guid = GamepadTemplate.TypeGuid;
            glyphs.Glyphs = Array.ConvertAll(Glyphs, g => new ControllerGlyphs.GlyphEntry
            {
                elementID = g.id,
                axisRange = AxisRange.Full,
                sprite = new Sprite { name = "glyph_" + g.sprite },
            });
            InputGlyphHelper helper = Wiring.Make<InputGlyphHelper>("InputGlyphHelper");
            helper.controllerGlyphs = glyphs;
            helper.ActionNotFoundSprite = new Sprite { name = "glyph_missing" };
        }
    }
}
