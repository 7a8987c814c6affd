/*
 * Holds a single text label reference for a list entry.
 */
using UnityEngine;
using TMPro;

public class LoadLevel_Entry : MonoBehaviour
{
    public TextMeshProUGUI LabelRef;
}
