/*
 * Switches between the menus in MenuList, indexing the array by MenuSemantic, so the array order
 * must match the enum order. Static fields survive scene loads: PrepMenu records which menu and
 * parameters the next MenuManager opens in Start, falling back to StartingMenu when nothing was
 * prepared. ShowMenu either hides every menu, or waits for the current menu's hide to finish
 * before showing the next, and each frame the Rewired UICancel action calls OnBackPressed on the
 * active menu.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Rewired;

public class MenuManager : MonoBehaviour
{
    public enum MenuSemantic
    {
        TitleScreen,
        MainMenu,
        ProfileSelect,
        ProfileCreate,
        LevelSelect,
        LevelSetSelect,
        Settings,
        /// <summary>
        /// COUNT is not a menu; it only marks the number of entries.
        /// </summary>
        COUNT
    }

    public enum HideRequest
    {
        DontHide,
        HideAll,
        HideCurrent
    }

    public class MenuPayload
    {
        public MenuSemantic DesiredMenu;
        public Dictionary<string, object> Parameters = new Dictionary<string, object>();
    }

    public BaseMenu[] MenuList;
    public MenuSemantic StartingMenu = MenuSemantic.ProfileSelect;

    public int InputPlayer;

    private Rewired.Player m_InputPlayer;
    private int m_inputCancel;

    private BaseMenu m_ActiveMenu;

    private static MenuPayload CurrentPayload = null;
    private static MenuSemantic LastMenu = MenuSemantic.MainMenu;

    private static MenuManager m_Instance;

    private void Awake()
    {
        // Set in Awake, so other objects can use Instance from their own Start; a later
        // MenuManager replaces it.
        m_Instance = this;
    }

    public static MenuManager Instance
    {
        get { return m_Instance; }
    }

    void Start()
    {
        m_InputPlayer = ReInput.players.GetPlayer(InputPlayer);
        m_inputCancel = ReInput.mapping.GetActionId("UICancel");

        if (CurrentPayload == null)
        {
            CurrentPayload = new MenuPayload();
            CurrentPayload.DesiredMenu = StartingMenu;
        }

        if (CurrentPayload != null)
        {
            ShowMenu(CurrentPayload.DesiredMenu, MenuManager.HideRequest.HideAll, CurrentPayload.Parameters);
        }
    }

    private void Update()
    {
        if (m_ActiveMenu != null)
        {
            if(m_InputPlayer.GetButtonDown(m_inputCancel))
            {
                m_ActiveMenu.OnBackPressed();
            }
        }
    }

    public static void PrepMenu(MenuSemantic menu, Dictionary<string, object> payload)
    {
        CurrentPayload = new MenuPayload();
        CurrentPayload.DesiredMenu = menu;
        CurrentPayload.Parameters = payload;
    }

    public static MenuSemantic GetLastMenu()
    {
        return LastMenu;
    }

    public static void PrepBackToLast(Dictionary<string, object> payload)
    {
        PrepMenu(LastMenu, payload);
    }

    public void ShowMenu(MenuSemantic menu, HideRequest hide, Dictionary<string, object> payload = null, Action onShow = null)
    {
        int idx = (int)menu;
        bool hiding = false;

        // Recorded before any hiding, so GetLastMenu and PrepBackToLast return the requested menu
        // even while a hide is still finishing.
        LastMenu = menu;

        if (hide == HideRequest.HideAll)
        {
            foreach (BaseMenu eachMenu in MenuList)
            {
                if(eachMenu == null)
                {
                    continue;
                }

                if (eachMenu.IsShowing)
                {
                    eachMenu.Hide(null, false);
                }
            }
        }
        else if (hide == HideRequest.HideCurrent)
        {
            if (m_ActiveMenu != null && m_ActiveMenu.IsShowing)
            {
                hiding = true;
                // The new menu is shown and made active only in the hide callback; until then
                // m_ActiveMenu still points at the old menu.
                m_ActiveMenu.Hide(delegate () {
                    MenuList[idx].Show(payload, onShow);
                    m_ActiveMenu = MenuList[idx];
                }, false);
            }
        }

        // Reached for DontHide, HideAll, or HideCurrent with no visible active menu; the range
        // check applies only to this immediate path.
        if (!hiding && idx >= 0 && idx < MenuList.Length)
        {
            MenuList[idx].Show(payload, onShow);
            m_ActiveMenu = MenuList[idx];
        }
    }
}
