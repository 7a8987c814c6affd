/*
 * Fills a labelled dropdown with translated curve names and reports the chosen curve's asset name
 * when the selection changes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class UICurveSelect : MonoBehaviour
{
    public TextMeshProUGUI NameLabelRef;
    public TMP_Dropdown DropdownRef;

    public void SetCurves(string name, CurveAsset[] options, string initialSelection, Action<string> changed)
    {
        NameLabelRef.text = LocManager.Instance.Translate(name);
        List<string> names = new List<string>();
        int selected = 0;
        for (int i = 0; i < options.Length; i++)
        {
            names.Add(LocManager.Instance.Translate(options[i].displayNameKey));
            // Asset names are matched case-insensitively. With no match the first option is
            // selected, and if several match, the last one wins.
            if (options[i].name.ToLowerInvariant() == initialSelection.ToLowerInvariant())
            {
                selected = i;
            }
        }
        DropdownRef.ClearOptions();
        DropdownRef.AddOptions(names);
        DropdownRef.value = selected;
        // The listener is added after value is set, so the initial selection does not call
        // changed.
        DropdownRef.onValueChanged.AddListener(delegate(int idx)
        {
            changed(options[idx].name);
        });
    }
}
