/*
 * Sets up a labelled toggle with its starting state and forwards each later change.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIToggle : MonoBehaviour
{
    public TextMeshProUGUI NameLabelRef;
    public Toggle ToggleRef;

    public void SetupToggle(string name, bool startOn, Action<bool> changed)
    {
        NameLabelRef.text = LocManager.Instance.Translate(name);
        // Set before the listener exists, so the start state is not reported.
        ToggleRef.isOn = startOn;
        ToggleRef.onValueChanged.AddListener(delegate(bool on)
        {
            changed(on);
        });
    }
}
