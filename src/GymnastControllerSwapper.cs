/*
 * Enables each GymnastController whose entry matches the chosen control type and disables every
 * other. At start it picks Simplified when the game setting is single stick, otherwise Full.
 * Several entries with the same type are all enabled together.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GymnastControllerSwapper : MonoBehaviour
{
    public enum ControlType
    {
        TriggersOnly,
        Simplified,
        Full
    }
    [Serializable]
    public class ControlEntry
    {
        public ControlType      controlType;
        public GymnastController controller;
    }

    public List<ControlEntry>   Controllers = new List<ControlEntry>();
    public ControlType          defaultController = ControlType.Full;

    private ControlType m_ActiveControl = ControlType.Full;

    // Start is called before the first frame update
    void Start()
    {
        SetControl(GameSettings.controlSetting == GameSettings.ControlSetting.SingleStick ? 
            ControlType.Simplified : 
            ControlType.Full);
    }

    public void SetControl(ControlType ctlType)
    {
        m_ActiveControl = ctlType;

        foreach (var entry in Controllers)
        {
            entry.controller.enabled = (entry.controlType == m_ActiveControl);
        }
    }
}
