/*
 * Inspector-set data for one add-item entry: a prop name, a label and a preview image.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class AddItemItemButton : MonoBehaviour
{
    public string propName = "";
    public TextMeshProUGUI NameLabelRef;
    public Image PreviewImageRef;
}
