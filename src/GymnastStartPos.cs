/*
 * Shows the editor preview model and enables its collider only while the game is in the Editor
 * state.
 */
using UnityEngine;

public class GymnastStartPos : PlaceableObject 
{
    public GameObject EditorGymnastPreview;
    public Collider EditorCollider;

    public override void OnStateChange(GameState state)
    {
        EditorGymnastPreview.SetActive(state == GameState.Editor);
        EditorCollider.enabled = (state == GameState.Editor);
    }
}
