// Stand-in for Rewired's Player: reads the actions' states kept by ReInput; its one device is the gamepad (see Controller.cs for the bindings).
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public class Player
    {
        public ControllerHelper controllers { get; } = new ControllerHelper();

        static InputAction Get(int id) => ReInput.mapping.GetAction(id);
        static InputAction Get(string name) => ReInput.mapping.GetAction(name);

        public bool GetButton(int actionId) => (Get(actionId)?.Value ?? 0f) > 0f;
        public bool GetButtonDown(int actionId) => Get(actionId)?.Down ?? false;
        public bool GetButtonDown(string actionName) => Get(actionName)?.Down ?? false;
        public bool GetNegativeButtonDown(string actionName) => Get(actionName)?.NegDown ?? false;
        public float GetAxis(int actionId) => Get(actionId)?.Value ?? 0f;
        public Vector2 GetAxis2D(int xAxisActionId, int yAxisActionId) => new Vector2(GetAxis(xAxisActionId), GetAxis(yAxisActionId));

        public class ControllerHelper
        {
            public Keyboard Keyboard { get; } = new Keyboard();
            public IList<Joystick> Joysticks { get; } = new List<Joystick> { new Joystick() };
            public int joystickCount => Joysticks.Count;
            public MapHelper maps { get; } = new MapHelper();

            /// <summary>
            /// Always returns the one joystick. Rewired returns whichever controller gave input
            /// last, which can be the keyboard or no controller at all.
            /// </summary>
            public Controller GetLastActiveController() => Joysticks[0];

            public class MapHelper
            {
                /// <summary>
                /// Adds or removes the category in one global set shared by every action read.
                /// Rewired instead enables the maps of that category for this player only.
                /// </summary>
                public void SetMapsEnabled(bool state, string categoryName)
                {
                    if (state)
                    {
                        ReInput.enabledCategories.Add(categoryName);
                    }
                    else
                    {
                        ReInput.enabledCategories.Remove(categoryName);
                    }
                }

                // Every action is bound on the gamepad only (GamepadTemplate.Bindings).
                public ActionElementMap GetFirstElementMapWithAction(Controller controller, int actionId, bool skipDisabledMaps)
                {
                    var a = ReInput.mapping.GetAction(actionId);
                    if (a == null || !(controller is Joystick) || (skipDisabledMaps && !a.Enabled))
                    {
                        return null;
                    }
                    return new ActionElementMap(GamepadTemplate.Bindings[a.name]);
                }
            }
        }
    }

    public class ActionElementMap
    {
        public int elementIdentifierId { get; }

        public ActionElementMap(int elementIdentifierId)
        {
            this.elementIdentifierId = elementIdentifierId;
        }
    }
}
