using System.Collections.Generic;
using UnityEngine;
using Rewired;

/// <summary>
/// Turns a Rewired action name into a controller glyph sprite for the player's current device.
/// ActionNotFoundSprite marks every lookup failure.
/// </summary>
public class InputGlyphHelper : MonoBehaviour
{
    // singleton instance
    static InputGlyphHelper m_Instance;

    // inspector vars
    public int PlayerID;
    Player m_InputPlayer;
    public ControllerGlyphs controllerGlyphs;

    // sprite to use when the action is not recognized
    public Sprite ActionNotFoundSprite;

    // setup
    void Awake()
    {
        m_Instance = this;
    }

    // setup
    void Start()
    {
        // get player ref
        m_InputPlayer = ReInput.players.GetPlayer(PlayerID);
    }

    // public getter: singleton instance
    public static InputGlyphHelper Instance { get { return m_Instance; } }

    // temp list for getting element targets
    List<ControllerTemplateElementTarget> _tempTemplateElementTargets = new List<ControllerTemplateElementTarget>();

    // get glyph for action
    public Sprite GetInputGlyph(string actionName)
    {
        // safety - re-assign player separately, for safety
        if(m_InputPlayer == null) m_InputPlayer = ReInput.players.GetPlayer(PlayerID);

        // get last active controller
        Controller joystick = m_InputPlayer.controllers.GetLastActiveController();

        // if null, try either first hard joystick, or keyboard
        if(joystick == null)
        {
            // When nothing has been used yet, the first joystick is preferred, then the keyboard.
            if(m_InputPlayer.controllers.joystickCount > 0)
            {
                joystick = m_InputPlayer.controllers.Joysticks[0];
            }
            else
            {
                joystick = m_InputPlayer.controllers.Keyboard;
            }
        }

        // get the input action itself
        InputAction action = ReInput.mapping.GetAction(actionName);
        if (action != null)
        {
            // get element map
            ActionElementMap elementMap = m_InputPlayer.controllers.maps.GetFirstElementMapWithAction(joystick, action.id, true);
            if (elementMap == null) return ActionNotFoundSprite;

            // get a template reference (needed for the sheet lookup)
            if (joystick.templateCount == 0)
            {
                return ActionNotFoundSprite;
            }
            // Only the first template is consulted, and only its first element target below.
            IControllerTemplate template = joystick.Templates[0];

            // get element target
            int res = template.GetElementTargets(elementMap, _tempTemplateElementTargets);
            if (res == 0)
            {
                return ActionNotFoundSprite;
            }
            // The list is a shared buffer reused across calls, and only the first target is used.
            ControllerTemplateElementTarget target = _tempTemplateElementTargets[0];

            // lookup sprite from CGS
            Sprite sprite = controllerGlyphs.GetGlyph(template.typeGuid, target.element.id, target.axisRange);
            if(sprite == null)
            {
                return ActionNotFoundSprite;
            }

            // return the result
            return sprite;
        }

        // action itself wasn't found, return the not found thing
        return ActionNotFoundSprite;
    }

    // get string for sprite name
    public string GetGlyphStringForUI(string actionName)
    {
        Sprite sprite = GetInputGlyph(actionName);
        // A reference comparison, which still catches every failure when ActionNotFoundSprite is
        // unassigned, since all of them then return null.
        if(sprite == ActionNotFoundSprite)
        {
            return "[IMG MISSING]";
        }
        // A TMP sprite tag. The name must exist in the sprite asset used by the receiving label.
        return "<sprite name=\"" + sprite.name + "\">";
    }
}
