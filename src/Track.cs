/*
 * Keeps a path of child transforms under a SimpleNodePath, draws it with pooled section and
 * endpoint prefabs, and lets an editor mode move, add and remove its nodes. Start builds the
 * visuals once and then subscribes PathChanged to the path's change event. PathChanged reuses or
 * instantiates visuals per node, hides the extras and notifies OnPathChanged listeners.
 * OnStateChange switches modes: in edit it adds colliders and PlaceableTrackNode components to
 * nodes and appends a trailing placeholder node that the user drags to extend the path. The Track*
 * handlers react to moves, drops and removals, and the serialization methods write the node
 * children out and rebuild them.
 */
using Dispatch;
using System;
using System.Collections.Generic;
using UnityEngine;

public class Track : IGameStateReactor, IPropSerializer,
    IObjectSettingsTarget
{
    public SimpleNodePath Path { get { return m_Path; } }

    public delegate void PathChangeEvent(Track track);
    public PathChangeEvent OnPathChanged = null;

    public GameObject VisualManipulator = null;
    public Collider ManipulatorCollider = null;
    public bool ManipulateFirstPoint = false;

    public Transform VisualPrefabSection = null;
    public Transform VisualPrefabEndpoint = null;
    public Transform VisualPrefabSectionPending = null;
    private List<Transform> m_VisualSections = new List<Transform>();
    private List<Transform> m_VisualEndpoints = new List<Transform>();
    public Transform VisualsRoot = null;

    public int VisualEndpointCount
    {
        get
        {
            return m_VisualEndpoints.Count;
        }
    }

    public Transform GetVisualEndpointAt(int i)
    {
        return m_VisualEndpoints[i];
    }

    public int VisualSectionCount
    {
        get
        {
            return m_VisualSections.Count;
        }
    }

    public Transform GetVisualSectionAt(int i)
    {
        return m_VisualSections[i];
    }


    /// <summary>
    /// Set in Awake; every other member dereferences it, so they all rely on Awake having run
    /// first.
    /// </summary>
    private SimpleNodePath m_Path = null;
    /// <summary>
    /// The placeholder node, kept as the path's last child while in edit mode; dropping it turns it
    /// into a real node.
    /// </summary>
    private Transform m_PendingNewTransform = null;
    private bool isEdit = false;
    /// <summary>
    /// Number of real nodes, not counting the placeholder; OnStateChange compares childCount with
    /// it to tell whether a placeholder is present.
    /// </summary>
    private int m_AuthoredNodeCount = 0;

    private static float sEditorColRadius = 0.2f;
    private static float sNewNodeOffset = 0.5f;

    private Transform m_VisualPendingSection = null;

    // Object settings UI constants
    private static string sNodeCount = "nodeCount";
    /// <summary>
    /// Format string for per-node keys, so node 3 is stored under "node3".
    /// </summary>
    private static string sNodeBase = "node{0}";
    private static string sCyclical = "isCyclical";

    // MonoBehaviours
    private void Awake()
    {
        m_Path = GetComponentInChildren<SimpleNodePath>();
        // Counted here, before any placeholder can have been appended.
        m_AuthoredNodeCount = m_Path.transform.childCount;
    }

    void Start()
    {
        // Created once and kept hidden until PathChanged runs in edit mode.
        m_VisualPendingSection = GameObject.Instantiate(VisualPrefabSectionPending);
        m_VisualPendingSection.SetParent(VisualsRoot, false);
        m_VisualPendingSection.gameObject.SetActive(false);

        // Rebuilds and draws once before subscribing, so the visuals match the initial nodes;
        // later edits redraw through the listener.
        m_Path.Rebuild();
        PathChanged(m_Path);
        m_Path.OnChange.AddListener(PathChanged);
    }

    // Public methods
    public Vector3 Interpolate(float i)
    {
        if (isEdit)
        {
            // In edit mode the last child is the placeholder, so only the first childCount - 1
            // nodes are passed for interpolation.
            return m_Path.InterpolateOnly(i, m_Path.transform.childCount - 1);
        }
        else
        {
            return m_Path.Interpolate(i);
        }
    }

    public void PathChanged(SimpleNodePath path)
    {
        // The placeholder is not drawn as a node. With 5 children in edit mode, totalCount is 4,
        // giving 4 endpoints and 3 sections.
        int totalCount = (isEdit ? path.transform.childCount - 1 : path.transform.childCount);
        for (int i = 0; i < totalCount; i++)
        {
            // A section joins node i to node i + 1, so the last drawn node gets an endpoint but no
            // section.
            if (i < totalCount - 1)
            {
                // Sections
                Transform section = null;
                // The pool grows only when it has fewer instances than needed; existing ones are
                // reused.
                if (m_VisualSections.Count <= i)
                {
                    section = Transform.Instantiate(VisualPrefabSection);
                    section.SetParent(VisualsRoot, false);
                    m_VisualSections.Add(section);
                }
                else
                {
                    section = m_VisualSections[i];
                }

                section.gameObject.SetActive(true);

                Vector3 p0 = path.transform.GetChild(i).position;
                Vector3 p1 = path.transform.GetChild(i + 1).position;
                Vector3 middle = Vector3.Lerp(p0, p1, 0.5f);

                section.position = middle;
                // Aims the section's forward axis along the segment, with an up vector
                // perpendicular to both the segment and world forward.
                section.LookAt(p1, Vector3.Cross((p1 - p0).normalized, Vector3.forward).normalized);

                // The z scale becomes the segment length. Nodes at (0,0,0) and (3,4,0) give a
                // section centred at (1.5,2,0) with z scale 5.
                section.localScale = new Vector3(section.localScale.x, section.localScale.y,
                    (p1 - p0).magnitude);
            }

            // Endpoints
            Transform endpoint = null;
            if (m_VisualEndpoints.Count <= i)
            {
                endpoint = Transform.Instantiate(VisualPrefabEndpoint);
                endpoint.SetParent(VisualsRoot, false);
                m_VisualEndpoints.Add(endpoint);
            }
            else
            {
                endpoint = m_VisualEndpoints[i];
            }

            endpoint.gameObject.SetActive(true);
            endpoint.position = path.transform.GetChild(i).position;
        }

        // Clean up unused resources
        for (int i = totalCount - 1; i < m_VisualSections.Count; i++)
        {
            // Sections from index totalCount - 1 and endpoints from totalCount on are unused this
            // pass; they stay pooled but hidden.
            m_VisualSections[i].gameObject.SetActive(false);
        }
        for (int i = totalCount; i < m_VisualEndpoints.Count; i++)
        {
            m_VisualEndpoints[i].gameObject.SetActive(false);
        }

        // If this path is cyclical, we need to connect the visuals in a loop
        if (m_Path.Cyclical)
        {
            // If the last pooled section is still active, every pooled section is in use and the
            // closing section needs a new instance; otherwise the last, hidden one is reused.
            bool makeNewSections = m_VisualSections[m_VisualSections.Count - 1].gameObject.activeSelf;
            Transform section = null;
            if (makeNewSections)
            {
                section = Transform.Instantiate(VisualPrefabSection);
                section.SetParent(VisualsRoot, false);
                m_VisualSections.Add(section);
            }
            else
            {
                section = m_VisualSections[m_VisualSections.Count - 1];
            }

            section.gameObject.SetActive(true);

            // The closing section runs from the last drawn node back to node 0.
            Vector3 p0 = path.transform.GetChild(totalCount - 1).position;
            Vector3 p1 = path.transform.GetChild(0).position;
            Vector3 middle = Vector3.Lerp(p0, p1, 0.5f);

            section.position = middle;
            section.LookAt(p1, Vector3.Cross((p1 - p0).normalized, Vector3.forward).normalized);

            section.localScale = new Vector3(section.localScale.x, section.localScale.y,
                (p1 - p0).magnitude);
        }

        // Make sure our pending section visual looks right
        if (m_VisualPendingSection != null)
        {
            if (isEdit)
            {
                int pathTotalCount = path.transform.childCount;
                m_VisualPendingSection.gameObject.SetActive(true);

                // Spans from the last real node (childCount - 2) to the placeholder (childCount -
                // 1).
                Vector3 p0 = path.transform.GetChild(pathTotalCount - 2).position;
                Vector3 p1 = path.transform.GetChild(pathTotalCount - 1).position;
                Vector3 middle = Vector3.Lerp(p0, p1, 0.5f);

                m_VisualPendingSection.position = middle;
                m_VisualPendingSection.LookAt(p1, Vector3.Cross((p1 - p0).normalized, Vector3.forward).normalized);

                m_VisualPendingSection.localScale = new Vector3(m_VisualPendingSection.localScale.x, 
                    m_VisualPendingSection.localScale.y,
                    (p1 - p0).magnitude);
            }
            else
            {
                m_VisualPendingSection.gameObject.SetActive(false);
            }
        }

        // Notify listeners
        if (OnPathChanged != null)
        {
            OnPathChanged(this);
        }
    }

    public override void OnStateChange(GameState state)
    {
        isEdit = (state == GameState.Editor);
        if (state == GameState.Editor)
        {
            // Everything before this node should be ignored
            // First node is our transform
            if (m_Path.transform.childCount > 0)
            {
                // Node 0 is pinned to the path origin. When it is dragged, TrackNodeMoved moves
                // the whole track object instead of this node.
                m_Path.transform.GetChild(0).localPosition = Vector3.zero;
                m_Path.transform.GetChild(0).localRotation = Quaternion.identity;
            }
            // Node 0 gets editor components only when ManipulateFirstPoint is set.
            for (int i = (ManipulateFirstPoint ? 0 : 1); i < m_Path.transform.childCount; i++)
            {
                _addEditorCollider(m_Path.transform.GetChild(i), true);
            }
            // Add the extra placeholder node at the end
            if (m_Path.transform.childCount <= m_AuthoredNodeCount)
            {
                _addPendingNewNode();
            }
            VisualManipulator.SetActive(true);
            ManipulatorCollider.enabled = true;
        }
        else
        {
            // Remove the placeholder node if we added one
            if (m_Path.transform.childCount > m_AuthoredNodeCount)
            {
                _removePendingNewNode();
            }
            for (int i = (ManipulateFirstPoint ? 0 : 1); i < m_Path.transform.childCount; i++)
            {
                _removeEditorCollider(m_Path.transform.GetChild(i));
            }
            VisualManipulator.SetActive(false);
            ManipulatorCollider.enabled = false;
        }

        // Rebuilt after the children changed, so the path and visuals reflect the added or removed
        // placeholder.
        m_Path.Rebuild();
        PathChanged(m_Path);
    }

    public override void ResetState(GameState state)
    {
        OnStateChange(state);
    }

    // Private methods
    private void _addEditorCollider(Transform t, bool removeOK)
    {
        // Existing components are reused, so repeated edit-mode entries don't stack colliders or
        // node components.
        SphereCollider collider = t.gameObject.
            GetComponent<SphereCollider>();
        if (collider == null)
        {
            collider = t.gameObject.
                AddComponent<SphereCollider>();
        }
        collider.radius = sEditorColRadius;

        PlaceableTrackNode node = t.gameObject.GetComponent<PlaceableTrackNode>();
        if (node == null)
        {
            node = t.gameObject.AddComponent<PlaceableTrackNode>();
        }
        node.CanBeMoved = true;
        node.CanBeRotated = false;
        node.CanBeRemoved = removeOK;
        node.DeleteOnRemove = false;
        node.ToBeSerialized = false;
        node.MyTrack = this;
    }
    private void _removeEditorCollider(Transform t)
    {
        // Removes every SphereCollider and PlaceableTrackNode on the node, including any not added
        // by _addEditorCollider.
        foreach (SphereCollider c in t.GetComponents<SphereCollider>())
        {
            GameObject.Destroy(c);
        }
        foreach (PlaceableTrackNode n in t.GetComponents<PlaceableTrackNode>())
        {
            GameObject.Destroy(n);
        }
    }

    public void TrackNodeSelected(Transform t)
    {
    }

    public void TrackNodeMoved(Transform t, Vector3 prevPos, Vector3 newPos)
    {
        // Moving the placeholder doesn't reshape the path; its position is set only by
        // _placePendingNewNode and the drag itself.
        if (t != m_PendingNewTransform)
        {
            // The modifiers widen the range of nodes that shift by the same delta. Left extends it
            // down to node 0 and right up to the last child. Dragging node 2 of 5 with left held
            // shifts nodes 0 and 1 along with it, since node 2 has already moved.
            bool allowScale = ManagerEditor.ModifierHeld(ManagerEditor.ModifierSide.Right);
            bool allowTranslate = ManagerEditor.ModifierHeld(ManagerEditor.ModifierSide.Left);
            // Modifier means move all points with us
            int childIdx = t.GetSiblingIndex();
            int childIdxEnd = childIdx;
            if (allowTranslate) childIdx = 0;
            if (allowScale) childIdxEnd = m_Path.transform.childCount - 1;
            // All target positions are computed first. Writing node 0 moves the track transform
            // and with it every child, so the other children are then given their stored world
            // positions in a second pass.
            Vector3[] allPositions = new Vector3[m_Path.transform.childCount];
            for (int i = 0; i < m_Path.transform.childCount; i++)
            {
                Transform child = m_Path.transform.GetChild(i);
                Vector3 newChildPos = child.position;
                if (i >= childIdx && i <= childIdxEnd && child != t)
                {
                    newChildPos += (newPos - prevPos);
                }
                allPositions[i] = newChildPos;
            }
            for (int i = 0; i < m_Path.transform.childCount; i++)
            {
                Transform child = m_Path.transform.GetChild(i);
                // The track's own transform takes node 0's target position, and the path and node
                // 0 are reset to local zero so node 0 stays at the track origin.
                if (i == 0)
                {
                    // When we're manipulating the first point in our path, we don't actually move -
                    // everything else does
                    transform.position = allPositions[i];
                    m_Path.transform.localPosition = Vector3.zero;
                    child.localPosition = Vector3.zero;
                }
                else
                {
                    child.position = allPositions[i];
                }
            }
            PathChanged(m_Path);

            // The placeholder is re-placed after the last real node, whose position may just have
            // changed.
            _placePendingNewNode();
        }
    }

    public void TrackNodeDropped(Transform t)
    {
        if (t == m_PendingNewTransform)
        {
            // The dropped placeholder stays as a real node; the count grows by one and a fresh
            // placeholder is appended.
            m_AuthoredNodeCount++;
            _addPendingNewNode();
        }
        else
        {
            _placePendingNewNode();
        }
    }

    public void TrackNodeRemoved(Transform t)
    {
        if (t == m_PendingNewTransform)
        {
            _placePendingNewNode();
        }
        else
        {
            for (int i = 0; i < m_Path.transform.childCount; i++)
            {
                Transform child = m_Path.transform.GetChild(i);
                // With the placeholder counted, requiring more than 3 children leaves at least two
                // real nodes after a removal.
                if (child == t && m_Path.transform.childCount > 3)
                {
                    // Destroy is deferred to the end of the frame, so the node is unparented
                    // first; otherwise PathChanged would still count and read it.
                    child.SetParent(null);
                    GameObject.Destroy(child.gameObject);

                    PathChanged(m_Path);

                    // Update our pending node count and move the pending node to the end
                    m_AuthoredNodeCount = m_Path.transform.childCount - 1;
                    _placePendingNewNode();
                }
            }
        }
    }

    private void _addPendingNewNode()
    {
        GameObject obj = new GameObject();
        // Parented last, so the new object becomes the placeholder at the end of the children.
        obj.transform.SetParent(m_Path.transform);

        // Add in our editor collider and stuff
        _addEditorCollider(obj.transform, true);

        m_PendingNewTransform = obj.transform;

        _placePendingNewNode();
    }

    private void _placePendingNewNode()
    {
        // Fallback direction, used when there are too few nodes to take a direction from.
        Vector3 direction = Vector3.right; // Just for something, although this won't happen

        // Extends the line through the last two real nodes; the placeholder is at childCount - 1.
        // Real nodes at (0,0,0) and (2,0,0) put it at (2.5,0,0).
        if (m_Path.transform.childCount > 2)
        {
            direction = (m_Path.transform.GetChild(m_Path.transform.childCount - 2).position -
                m_Path.transform.GetChild(m_Path.transform.childCount - 3).position).
                normalized;
        }

        m_PendingNewTransform.transform.position = m_Path.transform.GetChild(m_Path.transform.childCount - 2).position +
            direction * sNewNodeOffset;
    }
        
    private void _removePendingNewNode()
    {
        if (m_PendingNewTransform != null)
        {
            m_PendingNewTransform.SetParent(null);
            GameObject.Destroy(m_PendingNewTransform.gameObject);
            m_PendingNewTransform = null;

            Path.Rebuild();
            PathChanged(m_Path);
        }
    }

    public void SerializeProperties(Dictionary<string, object> props)
    {
        props[Track.sCyclical] = m_Path.Cyclical;
        // Writes childCount - 1 entries, skipping the last child, with keys node0 up to
        // node{count-1} holding local positions.
        props[Track.sNodeCount] = (m_Path.transform.childCount - 1);
        for (int i = 0; i < m_Path.transform.childCount - 1; i++)
        {
            props[String.Format(Track.sNodeBase, i)] =
                LevelSerializer.SerializeVector(m_Path.transform.GetChild(i).localPosition);
        }
    }

    public void ApplySerializedProperties(Dictionary<string, object> props)
    {
        // First, destroy all of our children since we manage them
        while (m_Path.transform.childCount > 0)
        {
            // Unparenting is required because Destroy is deferred; without it childCount would
            // never drop and the loop would not end.
            Transform c = m_Path.transform.GetChild(0);
            c.SetParent(null);
            GameObject.Destroy(c.gameObject);
        }

        // Next, create all those children as specified by our write-in properties
        int nodeCount = (int)((long)props[Track.sNodeCount]);
        for (int i = 0; i < nodeCount; i++)
        {
            string nodeName = String.Format(Track.sNodeBase, i);
            Vector3 nodePos = LevelSerializer.DeserializeVector3(props[nodeName] as string);

            GameObject obj = new GameObject(nodeName);
            obj.transform.SetParent(m_Path.transform, false);
            obj.transform.localPosition = nodePos;
            // Same rule as OnStateChange: node 0 gets editor components only when
            // ManipulateFirstPoint is set.
            if (isEdit && (ManipulateFirstPoint || i > 0))
            {
                _addEditorCollider(obj.transform, true);
            }
        }

        // Finally, mark our path as cyclical (or not) as desired
        m_Path.Cyclical = LevelSerializer.DeserializeBool(props, Track.sCyclical, false);

        // Set before the placeholder is added, so the placeholder is not counted as authored.
        m_AuthoredNodeCount = m_Path.transform.childCount;
        if (isEdit)
        {
            _addPendingNewNode();
        }
    }

    // Object Settings UI - handled by the track, since we're the interpolator

    public void AddObjectSettingsUI(EditMenu menu)
    {
        // Track cyclical or not toggle
        menu.ObjectSettingsAddToggle("track_toggle_cyclical", m_Path.Cyclical, (v) => 
        {
            m_Path.Cyclical = v;
            // Marks the settings as changed after the toggle writes the new cyclical value.
            EditMenu.ObjectSettingsChanged = true;
        });
    }
}
