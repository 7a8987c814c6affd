/*
 * Lists every save file as a profile entry and routes each entry's buttons: Select loads that save
 * into PlayerSave.Current and opens the level set map, and Rename loads it and opens the profile
 * menu in rename mode. Delete removes the file and rebuilds the list by hiding and showing this
 * menu again. Show starts from an empty container and focuses the first entry's select button.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ProfileSelect : BaseMenu
{
    public bool ShowOnStart = true;

    public ProfileSelect_Entry EntryPrefab;
    public RectTransform ContainerRoot;

    public LevelSelect LevelSelectMenu;
    public NewProfile NewProfileMenu;

    void Start()
    {
        if(ShowOnStart)
        {
            Show(null, null);
        }
    }

    public override void Show(Dictionary<string, object> payload, Action onComplete)
    {
        base.Show(payload, onComplete);

        // clear existing data
        while (ContainerRoot.childCount > 0)
        {
            // Detached before Destroy because Destroy is deferred to the end of the frame;
            // otherwise childCount would not drop and the loop would not end.
            Transform child = ContainerRoot.GetChild(0);
            child.SetParent(null);
            Destroy(child.gameObject);
        }

        // get the list of files
        string[] allFiles = PlayerSave.GetSaveFileList();
        // With no file list the container stays empty and nothing is selected.
        if(allFiles == null)
        {
            return;
        }

        // and go over all of them
        for (int idx = 0; idx < allFiles.Length; ++idx)
        {
            ProfileSelect_Entry entry = Instantiate<ProfileSelect_Entry>(EntryPrefab);

            // load the save
            PlayerSave save = PlayerSave.Deserialize(Path.GetFileNameWithoutExtension(allFiles[idx]));

            // set it up
            entry.NameLabelRef.text = save.PlayerName;
            entry.transform.SetParent(ContainerRoot, false);

            // callbacks
            string playerFile = Path.GetFileNameWithoutExtension(allFiles[idx]);
            entry.ButtonSelect.onClick.AddListener(delegate () {
                PlayerSave.Current = PlayerSave.Deserialize(playerFile);
                Debug.Log("loaded player file " + playerFile);
                MenuManager.Instance.ShowMenu(MenuManager.MenuSemantic.LevelSetSelect, MenuManager.HideRequest.HideCurrent);
            });

            entry.ButtonRename.onClick.AddListener(delegate () {
                // NewProfile renames PlayerSave.Current, so the chosen save is loaded into it
                // first.
                PlayerSave.Current = PlayerSave.Deserialize(playerFile);

                Dictionary<string, object> args = new Dictionary<string, object>();
                args[NewProfile.sPayloadIsRename] = true;
                args[NewProfile.sPayloadShowCancel] = true;
                MenuManager.Instance.ShowMenu(MenuManager.MenuSemantic.ProfileCreate, MenuManager.HideRequest.HideCurrent, args);
            });

            entry.ButtonDelete.onClick.AddListener(delegate () {
                string path = PlayerSave.GeneratePath(playerFile);
                if (File.Exists(path))
                {
                    File.Delete(path);
                }

                // Hiding and then showing again from the hide callback rebuilds the list without
                // the deleted profile.
                Hide(delegate () { Show(null, null); }, false);
            });
        }

        // select an entry
        if (ContainerRoot.childCount > 0)
        {
            GameObject entry = ContainerRoot.GetChild(0).gameObject;

            ProfileSelect_Entry typedEntry = entry.GetComponent<ProfileSelect_Entry>();
            // Focus goes to the select button rather than the entry root, and the root's
            // ISelectHandler, if any, is also called with a null event.
            EventSystem.current.SetSelectedGameObject(typedEntry.ButtonSelect.gameObject);

            ISelectHandler handler = entry.GetComponent<ISelectHandler>();
            if (handler != null)
            {
                handler.OnSelect(null);
            }
        }
    }

    public void NewPressed()
    {
        MenuManager.Instance.ShowMenu(MenuManager.MenuSemantic.ProfileCreate, MenuManager.HideRequest.HideCurrent);
    }

    public override void OnBackPressed()
    {
        MenuManager.Instance.ShowMenu(MenuManager.MenuSemantic.TitleScreen, MenuManager.HideRequest.HideAll);
    }

    public void BackPressed()
    {
        // Parameterless wrapper so a UI button can run the same back action as cancel input.
        OnBackPressed();
    }
}
