// Stand-in for Rewired (input): one player with one gamepad; the host sets each action's state (Press/Hold/Release/SetAxis).
// Press: the button is down (value 1) for exactly the next frame. Hold: down on the next frame, then held until Release.
// SetAxis: the value the action reads; going above 0 gives GetButtonDown, going below 0 gives GetNegativeButtonDown, on the next frame.
// Release sets the value back to 0. Frames are counted by Time.frameCount. An action whose map category is disabled reads released / 0:
// "UI" is always enabled; "Default" (play) starts enabled (as the game's Rewired maps start) and "Editor" disabled; SetMapsEnabled switches them.
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public class InputAction
    {
        public int id { get; }
        public string name { get; }
        internal readonly string category;
        internal float axis;
        internal bool held;
        internal int pressed = -1, down = -1, negDown = -1;

        internal InputAction(int id, string name, string category)
        {
            this.id = id;
            this.name = name;
            this.category = category;
        }

        internal bool Enabled => ReInput.enabledCategories.Contains(category);
        internal float Value => !Enabled ? 0f : axis != 0f ? axis : held || pressed == Time.frameCount ? 1f : 0f;
        internal bool Down => Enabled && down == Time.frameCount;
        internal bool NegDown => Enabled && negDown == Time.frameCount;
    }

    public static class ReInput
    {
        static readonly string[][] table =
        {
            new[] { "Default", "LegsHorizontal", "LegsVertical", "ArmsHorizontal", "ArmsVertical", "Action", "Reset", "Focus",
                "Menu", "Twist", "PullArms", "PullLegs" },
            new[] { "Editor", "CursorX", "CursorY", "Rotate", "Select", "Delete", "Add", "EditorMenu", "EditorToggleRotSnap",
                "EditorTogglePosSnap", "EditorZoomIn", "EditorZoomOut", "EditorModifierLeft", "EditorModifierRight", "EditorUndo",
                "EditorRedo", "MultiSelect" },
            new[] { "UI", "UICancel", "UISubmit", "UIHorizontal", "UIVertical" },
        };
        internal static readonly List<InputAction> actions = new List<InputAction>();
        internal static readonly HashSet<string> enabledCategories = new HashSet<string>();
        static readonly Player player = new Player();

        public static PlayerHelper players { get; } = new PlayerHelper();
        public static MappingHelper mapping { get; } = new MappingHelper();

        static ReInput()
        {
            ResetInput();
        }

        // Host API: releases every action and puts the map categories back to their start state.
        public static void ResetInput()
        {
            actions.Clear();
            foreach (var row in table)
            {
                for (int i = 1; i < row.Length; i++)
                {
                    actions.Add(new InputAction(actions.Count, row[i], row[0]));
                }
            }
            enabledCategories.Clear();
            enabledCategories.Add("UI");
            enabledCategories.Add("Default");
        }

        static int NextFrame => Time.frameCount + 1;

        static InputAction Find(string name)
        {
            return mapping.GetAction(name) ?? throw new System.ArgumentException("no input action named " + name);
        }

        public static void Press(string action)
        {
            var a = Find(action);
            a.pressed = a.down = NextFrame;
        }

        public static void Hold(string action)
        {
            var a = Find(action);
            if (!a.held)
            {
                a.down = NextFrame;
            }
            a.held = true;
        }

        public static void Release(string action)
        {
            var a = Find(action);
            a.held = false;
            a.axis = 0f;
        }

        public static void SetAxis(string action, float value)
        {
            var a = Find(action);
            if (value > 0f && a.axis <= 0f)
            {
                a.down = NextFrame;
            }
            if (value < 0f && a.axis >= 0f)
            {
                a.negDown = NextFrame;
            }
            a.axis = value;
        }

        public class PlayerHelper
        {
            public Player GetPlayer(int playerId) => player;
        }

        public class MappingHelper
        {
            public int GetActionId(string actionName) => GetAction(actionName)?.id ?? -1;
            public InputAction GetAction(string actionName) => actions.Find(a => a.name == actionName);
            public InputAction GetAction(int actionId) => actionId >= 0 && actionId < actions.Count ? actions[actionId] : null;
        }
    }
}
