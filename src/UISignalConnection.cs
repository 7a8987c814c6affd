/*
 * Shows a connection's description exactly as given, untranslated, and wires the reconnect and
 * disconnect buttons to the supplied actions.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UISignalConnection : MonoBehaviour
{
    public TextMeshProUGUI DescriptionLabelRef;
    public Button ReconnectButtonRef;
    public Button DisconnectButtonRef;

    public void SetupUI(string description, Action onReconnect, Action onDisconnect)
    {
        DescriptionLabelRef.text = description;
        // A null action fails only when its button is clicked.
        ReconnectButtonRef.onClick.AddListener(delegate() { onReconnect(); });
        DisconnectButtonRef.onClick.AddListener(delegate() { onDisconnect(); });
    }
}
