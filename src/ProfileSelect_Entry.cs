/*
 * Holds the name label and select, rename and delete buttons for one profile row.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ProfileSelect_Entry : MonoBehaviour
{
    public TextMeshProUGUI NameLabelRef;
    public Button ButtonSelect;
    public Button ButtonRename;
    public Button ButtonDelete;
}
