/*
 * Turns every renderer in Renderers on or off together.
 */
using UnityEngine;

public class GymnastDebugVisuals : MonoBehaviour
{
    public MeshRenderer[] Renderers;

    public void SetVisible(bool visible)
    {
        foreach (var r in Renderers)
        {
            r.enabled = visible;
        }
    }
}
