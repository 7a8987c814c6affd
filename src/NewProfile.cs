/*
 * Creates a new player profile or renames the current one, depending on the isRename payload flag.
 * Show sets the prompt, button label and starting name from that flag and shows the cancel button
 * only when showCancel is true; OKPressed writes the save and returns to profile selection. A new
 * profile goes to a fresh file named by _generateFilename, while a rename writes
 * PlayerSave.Current through its own Serialize.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class NewProfile : BaseMenu
{
    public static string sPayloadIsRename = "isRename";
    public static string sPayloadShowCancel = "showCancel";

    public TextMeshProUGUI PromptRef;
    public TMP_InputField NameInputRef;
    public TextMeshProUGUI OKButtonLabelRef;
    public ProfileSelect ProfileSelectMenu;
    public GameObject CancelButtonRef;

    private bool m_IsRename = false;

    public override void Show(Dictionary<string, object> payload, Action onComplete)
    {
        base.Show(payload, onComplete);

        m_IsRename = false;
        if (payload != null)
        {
            // Payload values are cast straight to bool, so a non-bool value under either key
            // throws InvalidCastException.
            m_IsRename = payload.ContainsKey(sPayloadIsRename) ? (bool)payload[sPayloadIsRename] : false;
        }

        bool showCancel = false;
        if(payload != null)
        {
            if(payload.ContainsKey(sPayloadShowCancel))
            {
                showCancel = (bool)payload[sPayloadShowCancel];
            }
        }

        CancelButtonRef.SetActive(showCancel);
        PromptRef.text = LocManager.Instance.Translate(m_IsRename ? "rename_profile_prompt" : "new_profile_prompt");
        if (!m_IsRename)
        {
            NameInputRef.text = LocManager.Instance.Translate("new_profile_default_name");
            OKButtonLabelRef.text = LocManager.Instance.Translate("new_profile_button_create");
        }
        else
        {
            NameInputRef.text = PlayerSave.Current.PlayerName;
            OKButtonLabelRef.text = LocManager.Instance.Translate("new_profile_button_rename");
        }
    }

    public void OKPressed()
    {
        // An empty name does nothing and keeps the menu open.
        if(NameInputRef.text.Length > 0)
        {
            PlayerSave save = PlayerSave.Current;
            if (!m_IsRename)
            {
                save = new PlayerSave();
            }

            save.PlayerName = NameInputRef.text;

            if(m_IsRename)
            {
                save.Serialize();
            }
            else
            {
                string filename = _generateFilename();
                save.Serialize(filename);
            }

            MenuManager.Instance.ShowMenu(MenuManager.MenuSemantic.ProfileSelect, MenuManager.HideRequest.HideCurrent);
        }
    }

    public void CancelPressed()
    {
        MenuManager.Instance.ShowMenu(MenuManager.MenuSemantic.ProfileSelect, MenuManager.HideRequest.HideCurrent);
    }

    string _generateFilename()
    {
        DateTime time = DateTime.Now;
        // Concatenates the milliseconds padded to five digits, then two-digit second, minute, day
        // and month, and a four-digit year.
        string filename = time.Millisecond.ToString("D5") + time.Second.ToString("D2") + time.Minute.ToString("D2") + time.Day.ToString("D2") + time.Month.ToString("D2") + time.Year.ToString("D4");

        int idx = 0;
        // A counter starting at 0 is appended and raised until GeneratePath gives a path with no
        // file, so two profiles made in the same millisecond still get separate files.
        while(File.Exists(PlayerSave.GeneratePath(filename + idx.ToString())))
        {
            ++idx;
        }

        return filename + idx.ToString();
    }

    public override void OnBackPressed()
    {
        // Cancel input only leaves during a rename; creating a new profile cannot be backed out of
        // this way.
        if (m_IsRename)
        {
            CancelPressed();
        }
    }
}
