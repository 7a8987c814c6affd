using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// In Play, builds colliders from the path's child nodes: a capsule at each node and a box along
/// each segment. They are removed again in Editor.
/// </summary>
public class TrackWall : IGameStateReactor
{

    public float Thickness = 0.5f;
    public float Depth = 2f;
    public bool DoBoxes = true;
    public bool DoEndCapsules = true;
    public PhysicMaterial targetMaterial;

    private List<GameObject> m_Cols = new List<GameObject>();

    /// <summary>
    /// React to the game mode changing
    /// </summary>
    /// <param name="state">New mode</param>
    public override void OnStateChange(GameState state)
    {
        // Tweak to editor mode
        if (state == GameState.Editor)
        {
            _clearColliders();
        }
        else if (state == GameState.Play)
        {
            // Clearing first keeps repeated Play transitions from stacking duplicate colliders.
            _clearColliders();
            _createColliders();
        }
    }

    private void _clearColliders()
    {
        // Destroy all created colliders
        foreach (var go in m_Cols)
        {
            Destroy(go);
        }
        m_Cols.Clear();
    }

    private void _createColliders()
    {
        // find track data
        Track t = GetComponent<Track>();
        if (t == null)
        {
            return;
        }

        var path = t.Path;

        // create box at each segment
        for (int i = 0; i < path.transform.childCount; ++i)
        {
            var child = path.transform.GetChild(i);

            if (DoEndCapsules)
            {
                // capsule objects (bouncey ends)
                var colgo = new GameObject("TrackWall_Cap_" + i);
                colgo.layer = gameObject.layer;
                // Parented to the node so the collider follows it; the false keeps local values
                // rather than world ones.
                colgo.transform.SetParent(child, false);
                colgo.transform.localPosition = Vector3.zero;
                colgo.transform.localRotation = Quaternion.identity;
                var col = colgo.AddComponent<CapsuleCollider>();
                // Along z, matching the box depth, so caps round off the box ends.
                col.direction = 2; // z
                col.radius = Thickness * 0.5f;
                col.height = Depth;
                if (targetMaterial != null)
                {
                    col.sharedMaterial = targetMaterial;
                }
                m_Cols.Add(colgo);
            }

            if (DoBoxes)
            {
                // don't add box if we're an open chain, with the last one being un-linked
                if (i == path.transform.childCount - 1 && !path.Cyclical)
                {
                    // The last node of an open chain has no successor. Its capsule was already
                    // added above, so breaking here loses nothing.
                    break;
                }

                // if last itm in list & cyclical, loop point is item 0, otherwise i+1
                int nextIdx = i + 1;
                if (i == path.transform.childCount - 1)
                {
                    nextIdx = 0; // because it must be cyclical if we got here
                }


                // Box objects (bouncey walls)
                var colgo = new GameObject("TrackWall_Box_" + i);
                colgo.layer = gameObject.layer;
                colgo.transform.SetParent(child, false);

                // offset to mid point of track segment
                var nextChild = path.transform.GetChild(nextIdx);
                var diff = nextChild.position - child.position;
                // Angle between current item & this in radians
                float angle = Mathf.Atan2(diff.y, diff.x);

                colgo.transform.position = child.position + diff * 0.5f;                
                colgo.transform.eulerAngles = new Vector3(0f, 0f, angle * Mathf.Rad2Deg);
                var col = colgo.AddComponent<BoxCollider>();
                // Centred on the segment midpoint with length equal to the segment. Nodes (0,0)
                // and (3,4) give a box of length 5 at (1.5,2), rotated about 53.13°.
                col.size = new Vector3(diff.magnitude, Thickness, Depth);
                if (targetMaterial != null)
                {
                    col.sharedMaterial = targetMaterial;
                }
                m_Cols.Add(colgo);
            }
        }
        
    }


}
