/*
 * Mirrors one Rewired player's gamepad on a 3D controller model each frame. Start looks up the
 * player by PlayerIndex, and Update needs that reference, so Start must run first. Update takes
 * the player's last active controller; if it supports the gamepad template, SetJoystickInputs
 * rotates the sticks, triggers and D-pad by scaled Euler vectors and moves the buttons. Each part
 * also swaps between the pressed and default materials.
 */
using UnityEngine;
using Rewired;
using UnityEngine.UI;

public class ControllerModel : MonoBehaviour
{
    [System.Serializable]
    public class VisualButton
    {
        public Transform transform;
        public Renderer renderer;
        /// <summary>
        /// Local position the button takes while pressed; when released it snaps back to the zero
        /// vector.
        /// </summary>
        public Vector3 moveAmount = new Vector3(0f,0f,1f);
    }

    // Inspector vars
    public int PlayerIndex;
    /// <summary>
    /// Stick tilt is x times StickRotateX plus y times StickRotateY; with these defaults, stick (1,
    /// -0.5) gives angles (45, -22.5, 0).
    /// </summary>
    public Vector3 StickRotateX = new Vector3(45f,0f,0f);
    public Vector3 StickRotateY = new Vector3(0f,45f,0f);
    /// <summary>
    /// Scaled by trigger value, so a half-pulled trigger (0.5) gives (0, 0, 17.5).
    /// </summary>
    public Vector3 TriggerRotMax = new Vector3(0f,0f,35f);
    public Vector3 DPadRotateX = new Vector3(15f,0f,0f);
    public Vector3 DPadRotateY = new Vector3(0f,45f,0f);
    public Material DefaultMaterial;
    public Material PressedMaterial;
    /// <summary>
    /// Arrays are read by fixed index: index 0 is the left or first element and index 1 the right
    /// or second, so each needs at least two entries.
    /// </summary>
    public VisualButton[] AnalogSticks;
    public VisualButton[] ActionTopRow;
    public VisualButton[] ActionBotRow;
    public VisualButton MenuButton;
    public VisualButton[] ShoulderButtons;
    public VisualButton[] TriggerButtons;
    public VisualButton DPad;

    // private vars
    Player m_Player;

    // Setup
    void Start()
    {
        m_Player = ReInput.players.GetPlayer(PlayerIndex);
    }
    
    // Update every frame
    void Update()
    {
        Controller controller = m_Player.controllers.GetLastActiveController();

        // exit early if no valid controller
        if(controller == null) return;

        // give inputs
        SetJoystickInputs(controller);
    }

    // Update joystick
    void SetJoystickInputs(Controller controller)
    {
        IGamepadTemplate gamepad = controller.GetTemplate<IGamepadTemplate>();
        // Controllers without this template leave the model in its last pose.
        if (gamepad == null) return; // not a Dual Analog controller

        // Sticks
        var lsRot = StickRotateX * gamepad.leftStick.value.x + StickRotateY * gamepad.leftStick.value.y;
        AnalogSticks[0].transform.localEulerAngles = lsRot;
        // A magnitude above 0.1 counts as pressed, acting as a small dead zone.
        AnalogSticks[0].renderer.sharedMaterial = (gamepad.leftStick.value.magnitude > 0.1f) ? PressedMaterial : DefaultMaterial;

        var rsRot = StickRotateX * gamepad.rightStick.value.x + StickRotateY * gamepad.rightStick.value.y;
        AnalogSticks[1].transform.localEulerAngles = rsRot;
        AnalogSticks[1].renderer.sharedMaterial = (gamepad.rightStick.value.magnitude > 0.1f) ? PressedMaterial : DefaultMaterial;

        // Buttons
        _updateButton(ActionTopRow[0], gamepad.actionTopRow1.value);
        _updateButton(ActionTopRow[1], gamepad.actionTopRow2.value);
        _updateButton(ActionBotRow[0], gamepad.actionBottomRow1.value);
        _updateButton(ActionBotRow[1], gamepad.actionBottomRow2.value);
        _updateButton(MenuButton, gamepad.center1.value);
        _updateButton(ShoulderButtons[0], gamepad.leftBumper.value);
        _updateButton(ShoulderButtons[1], gamepad.rightBumper.value);


        // Triggers
        TriggerButtons[0].transform.localEulerAngles = TriggerRotMax * gamepad.leftTrigger.value;
        TriggerButtons[0].renderer.sharedMaterial = (gamepad.leftTrigger.value > 0.1f) ? PressedMaterial : DefaultMaterial;

        TriggerButtons[1].transform.localEulerAngles = TriggerRotMax * gamepad.rightTrigger.value;
        TriggerButtons[1].renderer.sharedMaterial = (gamepad.rightTrigger.value > 0.1f) ? PressedMaterial : DefaultMaterial;

        // DPad
        var dpRot = DPadRotateX * ((gamepad.dPad.left.value) ? 1f : (gamepad.dPad.right.value) ? -1f : 0f) +
            DPadRotateY * ((gamepad.dPad.up.value) ? 1f : (gamepad.dPad.down.value) ? -1f : 0f);
        // Left wins over right and up over down, so each axis factor is only -1, 0 or 1.
        DPad.transform.localEulerAngles = dpRot;
        // With the default vectors, any D-pad press gives a magnitude of at least 15, which passes
        // the 1 threshold.
        DPad.renderer.sharedMaterial = (dpRot.magnitude > 1f) ? PressedMaterial : DefaultMaterial;
    }

    // Update a button visual
    void _updateButton(VisualButton button, bool pressed)
    {
        // Released buttons sit at local origin, so each button's rest pose must be at its parent's
        // origin.
        button.transform.localPosition = button.moveAmount * (pressed ? 1f : 0f);
        button.renderer.sharedMaterial = (pressed) ? PressedMaterial : DefaultMaterial;
    }
}
