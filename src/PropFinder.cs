/*
 * Finds prop prefabs by name in an inspector-set array and instantiates them, bringing each new
 * copy into the given game state.
 */
using UnityEngine;

public class PropFinder : MonoBehaviour
{
    static PropFinder m_Instance;
    public static PropFinder Instance { get { return m_Instance; } }

    // the prop prefabs; a prop's asset name is its prefab's name
    public PlaceableObject[] Props;

    void Awake()
    {
        m_Instance = this;
    }

    public string[] GetAllPropAssetNames()
    {
        string[] names = new string[Props.Length];
        for (int i = 0; i < Props.Length; i++)
        {
            names[i] = Props[i].name;
        }
        return names;
    }

    public GameObject GetPrefabRef(string assetName)
    {
        // Linear search in which the first prefab with the name wins if two share it.
        foreach (PlaceableObject prop in Props)
        {
            if (prop.name == assetName)
            {
                return prop.gameObject;
            }
        }
        return null;
    }

    public PlaceableObject LoadProp(string assetName, Transform parent, Vector3 pos, Quaternion rot, GameState state)
    {
        GameObject prefab = GetPrefabRef(assetName);
        if (prefab == null)
        {
            Debug.LogError("PropFinder: no prop named " + assetName);
            // An unknown name logs an error and gives null, so callers must check the result.
            return null;
        }
        GameObject obj = Instantiate(prefab, pos, rot, parent);
        obj.name = assetName;
        PlaceableObject po = obj.GetComponent<PlaceableObject>();
        // No null check: the prefab came from a PlaceableObject, so the copy's root carries one.
        po.AssetName = assetName;

        // bring the new prop into the current state, as GameModeManager does for the scene
        IGameStateReactor[] reactors = obj.GetComponentsInChildren<IGameStateReactor>();
        // Reactors run in ascending InitializationOrder, and every OnStateChange finishes before
        // any OnStateInitLate, so late setup sees all reactors already switched.
        System.Array.Sort(reactors, delegate (IGameStateReactor x, IGameStateReactor y) {
            return x.InitializationOrder.CompareTo(y.InitializationOrder);
        });
        for (int i = 0; i < reactors.Length; i++)
        {
            reactors[i].OnStateChange(state);
        }
        for (int i = 0; i < reactors.Length; i++)
        {
            reactors[i].OnStateInitLate(state);
        }
        return po;
    }
}
