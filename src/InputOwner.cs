/*
 * Keeps a static stack of objects that claim input, where only the top entry owns it. The time of
 * the last change of owner lets callers ignore input for a while after a handover.
 */
using System.Collections.Generic;
using UnityEngine;

public static class InputOwner
{
    private static List<GameObject> s_Owners = new List<GameObject>();
    // unscaled time at which the current top of the stack became the owner
    private static float s_OwnerSince;

    public static void PushOwner(GameObject owner)
    {
        s_Owners.Add(owner);
        s_OwnerSince = Time.unscaledTime;
    }

    public static void PopOwner(GameObject owner)
    {
        // Removes the most recent entry, so an object pushed twice stays on the stack once;
        // popping an object that is not on the stack does nothing.
        int idx = s_Owners.LastIndexOf(owner);
        if (idx < 0)
        {
            return;
        }
        s_Owners.RemoveAt(idx);
        // The timer restarts only when the removed entry was the top, because only then does a new
        // object become owner.
        if (idx == s_Owners.Count)
        {
            s_OwnerSince = Time.unscaledTime;
        }
    }

    public static bool IsOwner(GameObject obj)
    {
        return s_Owners.Count > 0 && s_Owners[s_Owners.Count - 1] == obj;
    }

    public static bool IsOwnerAndTimeHasElapsed(GameObject obj, float seconds)
    {
        return IsOwner(obj) && Time.unscaledTime - s_OwnerSince >= seconds;
    }

    public static void ClearAll()
    {
        s_Owners.Clear();
        s_OwnerSince = Time.unscaledTime;
    }
}
