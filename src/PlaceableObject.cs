/*
 * Lists the object type names an inspector attribute offers for ObjectType, with an index lookup.
 * Also provides the base placeable object: editor permission flags plus empty hooks for add,
 * select, drop, move, rotate, remove and serialization. The base move check accepts every move.
 */
using System.Collections.Generic;
using UnityEngine;

public static class PlaceableObjectTypes {
    public static string[] GetObjectTypes() {
        // A new array is built on each call, and its order defines each type's index.
        string[] objStrings = { "NormalBar", "SwingyBar", "SpinnyBar", "Rope", "MovingTrack", "SlidingTrack", "Wall", "LandingMat", "SpringyBar", "Trampoline", "Trigger", "Collectible", "Undefined" };
        return objStrings;
    }
    public static int GetIndexForType(string t) {
        string[] types = GetObjectTypes();
        for (int i = 0; i < types.Length; i++) {
            if (t == types[i]) {
                return i;
            }
        }
        // Any name not in the list, including null, gives −1.
        return -1;
    }
}


public class PlaceableObject : IGameStateReactor {
    public string AssetName = "";
    [StringInList(typeof(PlaceableObjectTypes), "GetObjectTypes")]
    public string ObjectType = "Undefined";
    public bool CanBeAdded = true;
    public bool CanBeMoved = true;
    public bool CanBeRotated = true;
    public bool CanBeRemoved = true;
    public bool DeleteOnRemove = true;
    public bool CanBeManipulatedInEditor = true;
    public bool ToBeSerialized = true;
    public bool CanBeLevelGoal = true;
    public int ObjectSortingBias;

    public virtual void OnAdded() {

    }

    public virtual void OnSelected() {

    }

    public virtual void OnDropped() {

    }

    public virtual Vector3 ValidateMove(Vector3 prevPos, Vector3 newPos) {
        return newPos;
    }

    public virtual void OnMoved(Vector3 prevPos, Vector3 newPos) {

    }

    public virtual void OnRotated() {

    }

    public virtual void OnRemoved() {

    }

    public virtual void GetSerializeProperties(Dictionary<string, object> props) {

    }

    public virtual void ApplySerializedProperties(Dictionary<string, object> props) {

    }
}
