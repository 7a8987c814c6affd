// Stand-in for Rewired's controllers and controller templates: the one device is a gamepad (a Joystick with Rewired's Gamepad
// template); the keyboard has no maps and no template. Bindings (the game's Rewired input configuration): each action is bound to
// one Gamepad template element (Rewired's element ids), on its full axis range:
//   0 left stick X: LegsHorizontal, CursorX, UIHorizontal   1 left stick Y: LegsVertical, CursorY, UIVertical
//   2 right stick X: ArmsHorizontal, Rotate   3 right stick Y: ArmsVertical
//   4 action bottom row 1 (A): Action, Select, UISubmit   5 action bottom row 2 (B): UICancel
//   7 action top row 1 (X): Delete   8 action top row 2 (Y): Reset, Add
//   10 left bumper: Focus, EditorModifierLeft   11 right bumper: Twist, EditorModifierRight
//   12 left trigger: PullLegs, EditorZoomOut   13 right trigger: PullArms, EditorZoomIn   14 center 1: Menu, EditorMenu
//   18 right stick button: MultiSelect   19-22 d-pad up/right/down/left: EditorToggleRotSnap, EditorRedo, EditorTogglePosSnap, EditorUndo
// An element reads the value of the first action bound to it whose value is not 0 (actions of disabled categories read 0).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public enum AxisRange { Full, Positive, Negative }

    public abstract class Controller
    {
        public IList<IControllerTemplate> Templates { get; } = new List<IControllerTemplate>();
        public int templateCount => Templates.Count;

        public T GetTemplate<T>() where T : class, IControllerTemplate
        {
            foreach (var t in Templates)
            {
                if (t is T match)
                {
                    return match;
                }
            }
            return null;
        }
    }

    public class Keyboard : Controller
    {
    }

    public class Joystick : Controller
    {
        public Joystick()
        {
            Templates.Add(new GamepadTemplate());
        }
    }

    public class GamepadTemplate : IGamepadTemplate
    {
        public static readonly Guid TypeGuid = new Guid("83b427e4-086f-47f3-bb06-be266abd1ca5");

        internal static readonly Dictionary<string, int> Bindings = new Dictionary<string, int>
        {
            ["LegsHorizontal"] = 0, ["LegsVertical"] = 1, ["ArmsHorizontal"] = 2, ["ArmsVertical"] = 3, ["Action"] = 4, ["Reset"] = 8,
            ["Focus"] = 10, ["Menu"] = 14, ["Twist"] = 11, ["PullArms"] = 13, ["PullLegs"] = 12,
            ["CursorX"] = 0, ["CursorY"] = 1, ["Rotate"] = 2, ["Select"] = 4, ["Delete"] = 7, ["Add"] = 8, ["EditorMenu"] = 14,
            ["EditorToggleRotSnap"] = 19, ["EditorTogglePosSnap"] = 21, ["EditorZoomIn"] = 13, ["EditorZoomOut"] = 12,
            ["EditorModifierLeft"] = 10, ["EditorModifierRight"] = 11, ["EditorUndo"] = 22, ["EditorRedo"] = 20, ["MultiSelect"] = 18,
            ["UICancel"] = 5, ["UISubmit"] = 4, ["UIHorizontal"] = 0, ["UIVertical"] = 1,
        };

        readonly Dictionary<int, Element> elements = new Dictionary<int, Element>();

        Element E(int id)
        {
            if (!elements.TryGetValue(id, out var e))
            {
                elements[id] = e = new Element(id);
            }
            return e;
        }

        static float Read(int id)
        {
            foreach (var a in ReInput.actions)
            {
                if (Bindings[a.name] == id && a.Value != 0f)
                {
                    return a.Value;
                }
            }
            return 0f;
        }

        public Guid typeGuid => TypeGuid;
        public IControllerTemplateStick leftStick => new Stick(23, 0, 1);
        public IControllerTemplateStick rightStick => new Stick(24, 2, 3);
        public IControllerTemplateButton actionTopRow1 => E(7);
        public IControllerTemplateButton actionTopRow2 => E(8);
        public IControllerTemplateButton actionBottomRow1 => E(4);
        public IControllerTemplateButton actionBottomRow2 => E(5);
        public IControllerTemplateButton center1 => E(14);
        public IControllerTemplateButton leftBumper => E(10);
        public IControllerTemplateButton rightBumper => E(11);
        public IControllerTemplateAxis leftTrigger => E(12);
        public IControllerTemplateAxis rightTrigger => E(13);
        public IControllerTemplateDPad dPad => new DPad(E(19), E(20), E(21), E(22));

        public int GetElementTargets(ActionElementMap elementMap, IList<ControllerTemplateElementTarget> results)
        {
            results.Clear();
            results.Add(new ControllerTemplateElementTarget { element = E(elementMap.elementIdentifierId), axisRange = AxisRange.Full });
            return 1;
        }

        class Element : IControllerTemplateButton, IControllerTemplateAxis
        {
            public int id { get; }
            public Element(int id) => this.id = id;
            bool IControllerTemplateButton.value => Read(id) > 0f;
            float IControllerTemplateAxis.value => Read(id);
        }

        class Stick : IControllerTemplateStick
        {
            readonly int x, y;
            public int id { get; }
            public Stick(int id, int x, int y) => (this.id, this.x, this.y) = (id, x, y);
            public Vector2 value => new Vector2(Read(x), Read(y));
        }

        class DPad : IControllerTemplateDPad
        {
            public int id => 25;
            public IControllerTemplateButton up { get; }
            public IControllerTemplateButton right { get; }
            public IControllerTemplateButton down { get; }
            public IControllerTemplateButton left { get; }
            public DPad(Element up, Element right, Element down, Element left) => (this.up, this.right, this.down, this.left) = (up, right, down, left);
        }
    }

    public interface IControllerTemplate
    {
        Guid typeGuid { get; }
        int GetElementTargets(ActionElementMap elementMap, IList<ControllerTemplateElementTarget> results);
    }

    public interface IControllerTemplateElement { int id { get; } }
    public interface IControllerTemplateButton : IControllerTemplateElement { bool value { get; } }
    public interface IControllerTemplateAxis : IControllerTemplateElement { float value { get; } }
    public interface IControllerTemplateStick : IControllerTemplateElement { Vector2 value { get; } }

    public interface IControllerTemplateDPad : IControllerTemplateElement
    {
        IControllerTemplateButton up { get; }
        IControllerTemplateButton down { get; }
        IControllerTemplateButton left { get; }
        IControllerTemplateButton right { get; }
    }

    public interface IGamepadTemplate : IControllerTemplate
    {
        IControllerTemplateStick leftStick { get; }
        IControllerTemplateStick rightStick { get; }
        IControllerTemplateButton actionTopRow1 { get; }
        IControllerTemplateButton actionTopRow2 { get; }
        IControllerTemplateButton actionBottomRow1 { get; }
        IControllerTemplateButton actionBottomRow2 { get; }
        IControllerTemplateButton center1 { get; }
        IControllerTemplateButton leftBumper { get; }
        IControllerTemplateButton rightBumper { get; }
        IControllerTemplateAxis leftTrigger { get; }
        IControllerTemplateAxis rightTrigger { get; }
        IControllerTemplateDPad dPad { get; }
    }

    public struct ControllerTemplateElementTarget
    {
        public IControllerTemplateElement element;
        public AxisRange axisRange;
    }
}

namespace Rewired.Data.Mapping
{
    // Stand-in for Rewired's controller template map asset: just its template type's Guid.
    public class HardwareControllerTemplateMap : ScriptableObject
    {
        public Guid Guid;
    }
}
