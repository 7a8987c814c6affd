/*
 * Defines a placeable rectangular goal area that spans from the object's own position to a
 * separate extents transform. Whenever either corner moves or saved settings are applied, it
 * rebuilds a tiled quad mesh and resizes a box trigger to match. Physics trigger callbacks collect
 * gymnast body parts that pass the detection-mode filter. FixedUpdate drives the signal source
 * while any part is present, and when the region is the win target it reports the win once
 * continuous presence reaches WinDuration. Size, detection mode and look index are saved as
 * properties.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// Region used as a WinTarget. Once a player has reached the tagged area we win!
public class WinRegion : PlaceableObject, ILevelWinTarget, IObjectSettingsTarget
{
    // MEMBERS

    public float BaseUVScale = 1f; // Factor to scale the tiled mesh by
    /// <summary>
    /// Chooses which body parts count in _findBodyPart, and is stored as an int.
    /// </summary>
    public DetectionMode detectionMode;
    /// <summary>
    /// Set only by SetAsWinTarget with a non-null argument, and read in FixedUpdate to report the
    /// win.
    /// </summary>
    private ManagerGame m_GameRef;
    private bool m_IsWinTarget;

    public Transform ExtentsRef; // Reference to extents transform
    /// <summary>
    /// Index into LookStyles, and it becomes 0 whenever the region is made the win target.
    /// </summary>
    private int m_LookIdx = 1; // Index of visual style look

    [SerializeField]
    private MeshFilter m_VisualsMesh;

    /// <summary>
    /// Holds each part at most once, because _addToTrigger checks Contains before adding.
    /// </summary>
    private List<GymnastBodyPart> m_BodyPartsInTrigger = new List<GymnastBodyPart>(); // List of body parts that are in the trigger

    /// <summary>
    /// Order is top-left, top-right, bottom-left, bottom-right, and the array is refilled on every
    /// rebuild.
    /// </summary>
    private Vector3[] m_MeshPoints = {Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero}; // Vertices of the visible area
    private Vector2[] m_MeshUVs = {Vector2.zero, Vector2.zero, Vector2.zero, Vector2.zero}; // UVs for the visible area
    /// <summary>
    /// Two triangles, 0-1-2 and 1-3-2, cover the quad.
    /// </summary>
    private int[] m_MeshTris = { 0, 1, 2, 1, 3, 2 }; // Plane triangle order

    [Serializable]
    public class LookStyle
    {
        public string styleName;
        public Material mat;
    };
    public LookStyle[] LookStyles;

    [SerializeField]
    private BoxCollider m_Trigger; // The actual area for detection
    public float WinDuration = 0.5f; // Time that must be spent in the area to count as a win
    [SerializeField]
    private GameObject[] EditorHandles; // The visual handles used for editing, such as the extents handle

    private ProgrammaticSignalSource m_SigSrc;
    /// <summary>
    /// Seconds of continuous presence, reset to zero on any physics step with no tracked parts.
    /// </summary>
    private float m_TimeInTrigger;

    Mesh m_AreaMesh;

    // FUNCTIONS

    void Awake()
    {
        // Needs a ProgrammaticSignalSource on the same object, and the signal starts off.
        m_SigSrc = GetComponent<ProgrammaticSignalSource>();
        m_SigSrc.SignalOn = false;

        // The region builds its own mesh instance so that _updateExtents can rewrite its geometry.
        m_AreaMesh = new Mesh();
        m_AreaMesh.name = "WinRegion mesh";
        m_VisualsMesh.mesh = m_AreaMesh;

        _setLook(m_LookIdx);
    }

    public bool IsWinTarget { get { return m_IsWinTarget; } }

    public Vector3 GetSpecificWinPoint()
    {
        // For example, a corner at (0,0,0) with extents at (4,2,0) gives (2,1,0).
        return Vector3.Lerp(transform.position, ExtentsRef.position, 0.5f); // Return middle of region
    }
    public LevelData.WinCondition GetWinCondition() { return LevelData.WinCondition.ArriveInRegion; }

    public void SetAsWinTarget(ManagerGame gameRef)
    {
        if (gameRef != null)
            m_GameRef = gameRef;

        // A win target always uses look 0, and AddObjectSettingsUI then hides the look dropdown.
        m_IsWinTarget = true;
        m_LookIdx = 0;
        _setLook(m_LookIdx);
    }
    public void NoLongerWinTarget(ManagerGame gameRef)
    {
        m_IsWinTarget = false;
    }

    /// <summary>
    /// True while FixedUpdate sees at least one qualifying part in the trigger.
    /// </summary>
    public bool HasGymnast { get { return m_SigSrc.SignalOn; } }

    private static string sExtents = "size";
    private static string sDetectionMode = "mode";
    private static string sVisualStyle = "look";

    void FixedUpdate()
    {
        bool bodyInTrigger = (m_BodyPartsInTrigger.Count > 0);
        if (bodyInTrigger)
        {
            float prevTime = m_TimeInTrigger;
            m_TimeInTrigger += Time.fixedDeltaTime;

            // The win fires only on the step where the time crosses the threshold, about 25 steps
            // with a 0.02 fixed step and WinDuration 0.5. Disabling the component stops
            // FixedUpdate, so LevelWon is not called again.
            if (m_IsWinTarget && (prevTime < WinDuration) && (m_TimeInTrigger >= WinDuration))
            {
                m_GameRef.LevelWon();
                enabled = false;
            }
            m_SigSrc.SignalOn = true;
        }
        else
        {
            // Leaving the area restarts the count, so the required time must be spent without a
            // break.
            m_TimeInTrigger = 0f;
            m_SigSrc.SignalOn = false;
        }
    }

    public override void OnStateChange(GameState state)
    {
        // Drops parts tracked in the previous state, and OnTriggerStay re-adds any part still
        // inside on the next physics step.
        m_BodyPartsInTrigger.Clear();
        m_SigSrc.SignalOn = false;
        _setEditorHandlesVisible(state == GameState.Editor);
        // FixedUpdate, and with it the win check, runs only in the Game state.
        enabled = (state == GameState.Game);
        _updateExtents();

        _setLook(m_LookIdx);
    }
    public override void ResetState(GameState state)
    {
        base.ResetState(state);

        m_BodyPartsInTrigger.Clear();
        m_SigSrc.SignalOn = false;
        enabled = (state == GameState.Game);
    }

    public override void GetSerializeProperties(Dictionary<string, object> props)
    {
        base.GetSerializeProperties(props);

        Vector3 thisPos = transform.position;
        Vector3 extentsPos = ExtentsRef.position;
        // Stored as absolute distances, and ApplySerializedProperties adds them back as a positive
        // offset, so the extents always return above and to the right of the origin.
        float width = Mathf.Abs(extentsPos.x - thisPos.x);
        float height = Mathf.Abs(extentsPos.y - thisPos.y);

        Vector2 extents = new Vector2(width, height);
        
        props[sExtents] = LevelSerializer.SerializeVector(extents);
        props[sDetectionMode] = (int)detectionMode;
        props[sVisualStyle] = m_LookIdx;
    }
    public override void ApplySerializedProperties(Dictionary<string, object> props)
    {
        base.ApplySerializedProperties(props);

        if (props.ContainsKey(sExtents))
        {
            Vector2 extents = LevelSerializer.DeserializeVector2(props[sExtents] as string);
            ExtentsRef.position = transform.position + new Vector3(extents.x, extents.y, 0f);
        }
        // A missing mode falls back to GymnastBody, and a missing look keeps the current index.
        detectionMode = (DetectionMode)LevelSerializer.DeserializeInt(props, sDetectionMode, (int)DetectionMode.GymnastBody);
        m_LookIdx = LevelSerializer.DeserializeInt(props, sVisualStyle, m_LookIdx);

        _updateExtents();
        _setLook(m_LookIdx);
    }

    public override void OnMoved(Vector3 prevPos, Vector3 newPos)
    {
        base.OnMoved(prevPos, newPos);
        _updateExtents();
    }
    public void ExtentsMoved()
    {
        _updateExtents();
    }

    private void _updateExtents()
    {
        Vector3 thisPos = transform.position;
        Vector3 extentsPos = ExtentsRef.position;
        float width = Mathf.Abs(extentsPos.x - thisPos.x);
        float height = Mathf.Abs(extentsPos.y - thisPos.y);

        Vector3 extentsCenteredPos = Vector3.Lerp(thisPos, extentsPos, 0.5f);
        // Keeps the mesh's own depth, so only x and y follow the midpoint.
        extentsCenteredPos.z = m_VisualsMesh.transform.position.z;
        m_VisualsMesh.transform.position = extentsCenteredPos;
        m_VisualsMesh.transform.localScale = new Vector3(1f, 1f, 1f);

        // Vertices are centred on the mesh transform, so width 4 and height 2 give corners at (±2,
        // ±1).
        m_MeshPoints[0] = new Vector3(-width * 0.5f, height * 0.5f, 0f);
        m_MeshPoints[1] = new Vector3(width * 0.5f, height * 0.5f, 0f);
        m_MeshPoints[2] = new Vector3(-width * 0.5f, -height * 0.5f, 0f);
        m_MeshPoints[3] = new Vector3(width * 0.5f, -height * 0.5f, 0f);

        // Tile counts are rounded to whole numbers, so width 4.6 with BaseUVScale 1 gives 5
        // repeats and the texture ends on a tile edge.
        float uvWidth = Mathf.Round(width / BaseUVScale);
        float uvHeight = Mathf.Round(height / BaseUVScale);
        m_MeshUVs[0] = new Vector2(0f, uvHeight);
        m_MeshUVs[1] = new Vector2(uvWidth, uvHeight);
        m_MeshUVs[2] = new Vector2(0f, 0f);
        m_MeshUVs[3] = new Vector2(uvWidth, 0f);

        m_AreaMesh.vertices = m_MeshPoints;
        m_AreaMesh.uv = m_MeshUVs;
        m_AreaMesh.triangles = m_MeshTris;
        m_AreaMesh.RecalculateNormals();
        m_AreaMesh.RecalculateBounds();

        // The trigger is centred on the same midpoint, and its depth is left unchanged.
        m_Trigger.transform.position = Vector3.Lerp(thisPos, extentsPos, 0.5f);
        m_Trigger.size = new Vector3(width, height, m_Trigger.size.z);
    }

    private void _setEditorHandlesVisible(bool show)
    {
        foreach(GameObject handle in EditorHandles)
        {
            handle.SetActive(show);
        }
    }

    void OnTriggerEnter(Collider other)
    {
        _addToTrigger(other);
    }
    /// <summary>
    /// Re-adding on every stay event lets parts that were cleared by a state change be tracked
    /// again.
    /// </summary>
    void OnTriggerStay(Collider other)
    {
        _addToTrigger(other);
    }
    void OnTriggerExit(Collider other)
    {
        _removeFromTrigger(other);
    }

    private void _addToTrigger(Collider c)
    {
        GymnastBodyPart bodyPart = _findBodyPart(c);
        if (bodyPart != null && !m_BodyPartsInTrigger.Contains(bodyPart))
            m_BodyPartsInTrigger.Add(bodyPart);
    }
    private void _removeFromTrigger(Collider c)
    {
        GymnastBodyPart bodyPart = _findBodyPart(c);
        if (bodyPart != null)
            m_BodyPartsInTrigger.Remove(bodyPart);
    }

    private GymnastBodyPart _findBodyPart(Collider c)
    {
        // Check if relevant player
        GymnastBodyPart bodypart = c.GetComponentInParent<GymnastBodyPart>();

        if (bodypart == null)
            return null;

        if (detectionMode == DetectionMode.GymnastAllParts)
        {
            return bodypart;
        }
        else if (detectionMode == DetectionMode.GymnastBody)
        {
            // Accept only torso/pelvis
            if (bodypart.partType == GymnastBodyPart.PartType.Pelvis || bodypart.partType == GymnastBodyPart.PartType.Torso)
                return bodypart;
        }

        return null;
    }

    public enum DetectionMode
    {
        /// <summary>
        /// Dropdown indices match these values: 0 is torso, 1 is all parts.
        /// </summary>
        GymnastBody = 0, GymnastAllParts
    }

    public void AddObjectSettingsUI(EditMenu menu)
    {
        menu.ObjectSettingsAddDropdown("win_region_sensitivity", new string[] { LocManager.Instance.Translate("win_region_sensitivity_torso"), LocManager.Instance.Translate("win_region_sensitivity_all") }, (int)detectionMode, (newVal) => { detectionMode = (WinRegion.DetectionMode)newVal; });

        bool canChooseVisualStyle = !m_IsWinTarget;

        string[] lookStyles = new string[LookStyles.Length];
        for (int i = 0; i < LookStyles.Length; i++)
            if (i > 0)
                lookStyles[i] = LocManager.Instance.Translate(LookStyles[i].styleName);

        if (canChooseVisualStyle)
        {
            menu.ObjectSettingsAddDropdown("win_region_look", lookStyles, m_LookIdx, (newVal) => { m_LookIdx = newVal; _setLook(m_LookIdx); });
        }
    }

    void _setLook(int idx)
    {
        // idx is used directly as the LookStyles index.
        m_VisualsMesh.gameObject.GetComponent<Renderer>().material = LookStyles[idx].mat;
    }
}
