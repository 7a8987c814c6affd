/*
 * Before showing the pause menu, shows Edit only for user or edited levels and hides Quit while
 * editing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PauseMenu : BaseMenu
{
    public GameObject EditButton;
    public GameObject QuitButton;

    public override void Show(Dictionary<string, object> payload, Action onComplete)
    {
        EditButton.SetActive(SelectedLevel.isUserLevel || SelectedLevel.isEditingLevel);
        QuitButton.SetActive(!SelectedLevel.isEditingLevel);
        base.Show(payload, onComplete);
    }
}
