using UnityEngine;
using Cinemachine;

/// <summary>
/// Holds the gymnast's torso to a ConfigurableJoint and switches a Cinemachine camera with it. The
/// camera's on state, position and FOV are saved with the level.
/// </summary>
public class PlayerHolder : BasicProp, IObjectSettingsTarget
{
    public ConfigurableJoint HolderJointRef;
    public CinemachineVirtualCamera CameraRef;
    
    //Serialized properties
    bool m_CamOn = true; //Cam On State
    /// <summary>
    /// These defaults are replaced in Awake when a camera is assigned.
    /// </summary>
    Vector3 m_CamPos = new Vector3(0, 0, -5); //Cam Local Position
    float m_CamFOV = 50; //Cam Lens FOV

    //the serialize properties
    static string sPropCamOn = "camOn";
    static string sPropCamPos = "camPos";
    static string sPropCamFOV = "camFOV";

    //signaler components
    public  enum SignalBehaviour
    {
        GrabWithSignal,
        DropWithSignal
    }

    public SignalBehaviour signalBehaviour;
    public SignalProcessor MySignalProcessor;
    public bool GrabOnStart = true;

    void Awake() {
        //find all the rigidbodies in the dummy
        m_RBs = GetComponentsInChildren<Rigidbody>();

        //cache them so we can reset them later
        _cacheResetPositions();

        //cache the camera spot properties
        if (CameraRef != null) {
            // Takes the camera's placement in the prefab as the starting values, so they match the
            // scene until a level overrides them.
            m_CamPos = CameraRef.transform.localPosition;
            m_CamFOV = CameraRef.m_Lens.FieldOfView;
        }
    }

    /// <summary>
    /// Any state other than Game releases the player and turns the camera off.
    /// </summary>
    public override void OnStateInitLate(GameState state) {
        //called after we transition to each state
        if (state == GameState.Game) {
            if (GrabOnStart) {
                GrabNow();
            }
        }
        else {
            ReleaseNow();
        }
    }

    private void Update() {
        // Without a processor, or a processor with no inputs, only OnStateInitLate sets the grab
        // state.
        if (MySignalProcessor != null) {
            //only do this every frame if we have a signal processor
            if (MySignalProcessor.HasInputs) {
                bool signal = MySignalProcessor.HasSignal();

                // GrabWithSignal holds while the signal is on; DropWithSignal holds while it is
                // off. The HoldingPlayer checks make it act only when the state changes, not every
                // frame.
                if (signalBehaviour == SignalBehaviour.GrabWithSignal ? signal : !signal) {
                    if (!HoldingPlayer) {
                        GrabNow();
                    }
                }
                else {
                    if (HoldingPlayer) {
                        ReleaseNow();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Get Hold of the gymnast with the player holder
    /// </summary>
    public void GrabNow() {
        //do the grab
        var player = FindObjectOfType<Gymnast>();
        if (player != null) {
            // With no Gymnast in the scene the joint keeps its current connection, but the camera
            // below still follows the setting.
            HolderJointRef.connectedBody = player.GetBodyPart(GymnastBodyPart.PartType.Torso).GetComponent<Rigidbody>();
        }

        //turn on the CM camera
        if (m_CamOn == true) {
            // With the setting off the camera is left as it is, which ApplySerializedProperties
            // has already disabled.
            CameraRef.enabled = true;
        }
    }

    /// <summary>
    /// Release the player holder
    /// </summary>
    public void ReleaseNow() {
        // Releasing always turns the camera off, whatever the setting.
        HolderJointRef.connectedBody = null;

        //release the cammera
        CameraRef.enabled = false;
    }

    /// <summary>
    /// whether or not the player holder is released or holding onto the player
    /// </summary>
    public bool HoldingPlayer {
        get {
            // Holding is read straight from the joint, so there is no separate flag to keep in
            // sync.
            return HolderJointRef.connectedBody != null;
        }
    }

    public override void GetSerializeProperties(System.Collections.Generic.Dictionary<string, object> props) {
        base.GetSerializeProperties(props);

        //save the cam properties
        props[sPropCamOn] = (m_CamOn ? 1 : 0);
        // The vector is stored as a string, which is why loading casts it with "as string".
        props[sPropCamPos] = LevelSerializer.SerializeVector(m_CamPos);
        props[sPropCamFOV] = m_CamFOV;
    }

    public override void ApplySerializedProperties(System.Collections.Generic.Dictionary<string, object> props) {
        base.ApplySerializedProperties(props);

        //apply the cam settings
        m_CamOn = LevelSerializer.DeserializeBool(props, sPropCamOn, false);

        // Missing position or FOV keys keep the values cached in Awake, but a missing camOn key
        // gives false.
        if (props.ContainsKey(sPropCamPos))
            m_CamPos = LevelSerializer.DeserializeVector3(props[sPropCamPos] as string);

        if (props.ContainsKey(sPropCamFOV))
            m_CamFOV = LevelSerializer.DeserializeFloat(props, sPropCamFOV, m_CamFOV);

        //special handling, we want to know right away if the cam is off
        CameraRef.enabled = m_CamOn;

        //lets apply these right away
        if (m_CamOn) {
            // When the camera is off, the loaded values are kept but only pushed to the camera
            // later, by the sliders.
            CameraRef.transform.localPosition = m_CamPos;
            CameraRef.m_Lens.FieldOfView = m_CamFOV;
        }
    }

    public void AddObjectSettingsUI(EditMenu menu) {
        menu.ObjectSettingsAddToggle("CAM ON", m_CamOn, (bool val) => {
            m_CamOn = val;
            CameraRef.enabled = m_CamOn;
        });

        // Position sliders work in tenths of a unit: -200..200 is -20..20 units, and Z -300..-50
        // is -30..-5. The default z of -5 starts at -50, the top of its range.
        menu.ObjectSettingsAddSlider("CAM X", -200, 200, true, m_CamPos.x * 10, (float val) => _setCamPos(val, 0), _camPosValueProvider);
        menu.ObjectSettingsAddSlider("CAM Y", -200, 200, true, m_CamPos.y * 10, (float val) => _setCamPos(val, 1), _camPosValueProvider);
        menu.ObjectSettingsAddSlider("CAM Z", -300, -50, true, m_CamPos.z * 10, (float val) => _setCamPos(val, 2), _camPosValueProvider);

        // The FOV slider works in half degrees: 20..120 is 10..60 degrees, and the default 50
        // shows as 100.
        menu.ObjectSettingsAddSlider("CAM FOV", 20, 120, true, m_CamFOV * 2, (float val) => _setCamFOV(val), _camFOVValueProvider);
    }

    void _setCamPos(float v, int idx) {
        // idx 0, 1, 2 selects x, y, z. A slider value of 37 gives 3.7 units.
        m_CamPos[idx] = v / 10;

        //apply it right away
        if (CameraRef != null)
            CameraRef.transform.localPosition = m_CamPos;
    }

    string _camPosValueProvider(float d) {
        // Labels show whole units, so 37 reads as "4".
        return (d / 10.0f).ToString("N0");
    }

    void _setCamFOV(float v) {
        // A slider value of 90 gives 45 degrees.
        m_CamFOV = v / 2;

        //apply it right away
        if (CameraRef != null)
            CameraRef.m_Lens.FieldOfView = m_CamFOV;
    }

    string _camFOVValueProvider(float d) {
        return (d / 2).ToString("N0");
    }
}
