/*
 * Acts as the draggable corner handle of a parent WinRegion. Each move is clamped to at least 0.5
 * units right of and above the parent, and the region is then told to rebuild.
 */
using UnityEngine;

public class WinRegionExtents : PlaceableObject
{
    WinRegion m_Region;

    // Use this for initialization
    void Start()
    {
        m_Region = GetComponentInParent<WinRegion>();
    }

    public override Vector3 ValidateMove(Vector3 prevPos, Vector3 newPos)
    {
        Vector3 result = newPos;
        result.x = Mathf.Max(result.x, transform.parent.position.x + 0.5f);
        result.y = Mathf.Max(result.y, transform.parent.position.y + 0.5f);
        return result;
    }
    public override void OnMoved(Vector3 prevPos, Vector3 newPos)
    {
        base.OnMoved(prevPos, newPos);
        m_Region.ExtentsMoved();
    }
}
