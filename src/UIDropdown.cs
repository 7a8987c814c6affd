/*
 * Sets up a labelled dropdown from plain option strings, which, unlike the label, are not
 * translated, and passes the chosen index to a callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class UIDropdown : MonoBehaviour
{
    public TextMeshProUGUI NameLabelRef;
    public TMP_Dropdown DropdownRef;

    public void SetupDropdown(string name, string[] options, int selected, Action<int> changed)
    {
        NameLabelRef.text = LocManager.Instance.Translate(name);
        DropdownRef.ClearOptions();
        DropdownRef.AddOptions(new List<string>(options));
        DropdownRef.value = selected;
        // Added after value is set, so the starting index is not reported.
        DropdownRef.onValueChanged.AddListener(delegate(int idx)
        {
            changed(idx);
        });
    }
}
