/*
 * Inspector references for one list section: its header label and the container for its items.
 */
using UnityEngine;
using TMPro;

public class AddItemSection : MonoBehaviour
{
    public TextMeshProUGUI HeaderLabelRef;
    public RectTransform ListContainerRoot;
}
