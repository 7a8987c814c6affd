// Host: builds scene `menus` as its inspector would: MenuManager and its menus, their entry prefabs and button listeners.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static Host.Wiring;

namespace Host
{
    /// <summary>
    /// Builds the menus scene in code: the shared objects from Common first, then an inactive
    /// prefab container and a canvas, a MenuManager with seven menus, and each menu's buttons,
    /// labels and entry templates. Every menu starts hidden, and ProfileSelect is set as the
    /// starting menu. Buttons that switch menus go through one show delegate, while the profile,
    /// new-profile, level-set and level-select menus get their own handlers and references to each
    /// other. Level-set data comes from LevelSets, and the settings menu's dropdowns write straight
    /// into GameSettings.
    /// </summary>
    public static class MenusScene
    {
        public static void Build()
        {
            // Common.Build runs first, so the event system, localisation and glyph objects exist
            // before any menu is made.
            Common.Build();
            Transform prefabs = Make("Prefabs").transform;
            // With the container deactivated, every entry template under it stays inactive in the
            // hierarchy.
            prefabs.gameObject.SetActive(false);
            Transform canvas = Kit.Ui("Canvas", null).transform;

            MenuManager manager = Make<MenuManager>("MenuManager");
            manager.StartingMenu = MenuManager.MenuSemantic.ProfileSelect;
            BaseMenu title = Menu<BaseMenu>("TitleScreen", canvas);
            BaseMenu main = Menu<BaseMenu>("MainMenu", canvas);
            ProfileSelect profiles = Menu<ProfileSelect>("ProfileSelect", canvas);
            NewProfile newProfile = Menu<NewProfile>("NewProfile", canvas);
            LevelSelect levels = Menu<LevelSelect>("LevelSelect", canvas);
            LevelSetSelect sets = Menu<LevelSetSelect>("LevelSetSelect", canvas);
            BaseMenu settings = Menu<BaseMenu>("Settings", canvas);
            // MenuList holds all seven menus built above, in this order.
            manager.MenuList = new BaseMenu[] { title, main, profiles, newProfile, levels, sets, settings };
            // The delegate looks up MenuManager.Instance when a button is pressed, not at build
            // time, and always passes HideCurrent.
            Action<MenuManager.MenuSemantic> show = m => MenuManager.Instance.ShowMenu(m, MenuManager.HideRequest.HideCurrent);

            // title, main menu, settings: plain menus whose buttons open the others
            title.StartSelectedObj = Kit.Button("Start", title.transform, "", () => show(MenuManager.MenuSemantic.ProfileSelect)).gameObject;
            Kit.Button("Settings", title.transform, "", () => show(MenuManager.MenuSemantic.Settings));
            main.StartSelectedObj = Kit.Button("Play", main.transform, "", () => show(MenuManager.MenuSemantic.LevelSetSelect)).gameObject;
            Kit.Button("Profiles", main.transform, "", () => show(MenuManager.MenuSemantic.ProfileSelect));
            // The settings menu's Back returns to the title screen.
            BuildSettings(settings, () => show(MenuManager.MenuSemantic.TitleScreen));

            // profile select and its entry prefab
            profiles.ShowOnStart = false;
            profiles.ContainerRoot = Kit.Rect(Kit.Ui("List", profiles.transform));
            profiles.StartSelectedObj = Kit.Button("New", profiles.transform, "", profiles.NewPressed).gameObject;
            Kit.Button("Back", profiles.transform, "", profiles.BackPressed);
            profiles.LevelSelectMenu = levels;
            profiles.NewProfileMenu = newProfile;
            // Each profile entry template has a name label and select, rename and delete buttons,
            // with no listeners attached here.
            ProfileSelect_Entry profileEntry = Kit.Ui<ProfileSelect_Entry>("ProfileSelect_Entry", prefabs);
            profileEntry.NameLabelRef = Kit.Label("Name", profileEntry.transform);
            profileEntry.ButtonSelect = Kit.Button("Select", profileEntry.transform, "");
            profileEntry.ButtonRename = Kit.Button("Rename", profileEntry.transform, "");
            profileEntry.ButtonDelete = Kit.Button("Delete", profileEntry.transform, "");
            profiles.EntryPrefab = profileEntry;

            // new profile / rename
            newProfile.PromptRef = Kit.Label("Prompt", newProfile.transform);
            newProfile.NameInputRef = Kit.Field("NameInput", newProfile.transform);
            newProfile.StartSelectedObj = newProfile.NameInputRef.gameObject;
            // The OK label is taken from the button's first child rather than the Button being
            // kept.
            newProfile.OKButtonLabelRef = Kit.Button("OK", newProfile.transform, "", newProfile.OKPressed).transform.GetChild(0).GetComponent<TextMeshProUGUI>();
            newProfile.CancelButtonRef = Kit.Button("Cancel", newProfile.transform, "", newProfile.CancelPressed).gameObject;
            newProfile.ProfileSelectMenu = profiles;

            // level-set map: one entry per set
            sets.TotalMedalsLabel = Kit.Label("TotalMedals", sets.transform);
            // The tutorial entry needs 0 medals and the challenge entry 1, and the tutorial entry
            // is the map's first selection.
            sets.tutorialLevelSet = LevelSets.Tutorial;
            MapScreenEntry first = MapEntry("Tutorial", sets.transform, LevelSets.Tutorial, 0);
            MapEntry("Challenge", sets.transform, LevelSets.Challenge, 1);
            sets.StartSelectedObj = first.gameObject;
            Kit.Button("Edit", sets.transform, "", sets.OnEditPressed);
            Kit.Button("Back", sets.transform, "", sets.OnBackPressed);

            // level select, its list, arena section and entry prefab
            levels.ShowOnStart = false;
            // Level select falls back to the tutorial set, and only its header row is listed to
            // hide for tutorial sets.
            levels.FallbackSelectedSet = LevelSets.Tutorial;
            GameObject headers = Kit.Ui("Headers", levels.transform);
            levels.TotalMedalCountRef = Kit.Label("TotalMedals", headers.transform);
            Kit.Label("TimeHeader", headers.transform).text = "Time";
            Kit.Label("ScoreHeader", headers.transform).text = "Score";
            levels.HideIfTutorial = new[] { headers };
            levels.ScrollRectRef = Kit.Ui<ScrollRect>("Scroll", levels.transform);
            levels.ListRoot = Kit.Rect(Kit.Ui("List", levels.ScrollRectRef.transform));
            levels.ScrollRectRef.content = levels.ListRoot;
            // The arena section's labels, medal image and button are all children of one root,
            // which is the single item in ArenaRoots.
            Transform arena = Kit.Ui("ArenaSection", levels.transform).transform;
            levels.ArenaRoots = new[] { arena.gameObject };
            levels.ArenaLevelNameLabel = Kit.Label("ArenaName", arena);
            levels.ArenaBestScoreLabel = Kit.Label("ArenaBestScore", arena);
            levels.ArenaPlaceLabel = Kit.Label("ArenaPlace", arena);
            levels.ArenaMedalImg = Kit.Image("ArenaMedal", arena);
            levels.ArenaMedalCount = Kit.Label("ArenaMedalCount", arena);
            levels.ArenaButton = Kit.Button("Arena", arena, "", levels.PlayArenaLevel);
            Kit.Button("Back", levels.transform, "", levels.OnBackPressed);
            // The level entry is itself a Button; its name, time and score labels and its four
            // medal images are children.
            LevelSelect_Entry levelEntry = Kit.Ui<LevelSelect_Entry>("LevelSelect_Entry", prefabs);
            levelEntry.ButtonRef = levelEntry.gameObject.AddComponent<Button>();
            levelEntry.NameRef = Kit.Label("Name", levelEntry.transform);
            levelEntry.TimeRef = Kit.Label("Time", levelEntry.transform);
            levelEntry.ScoreRef = Kit.Label("Score", levelEntry.transform);
            levelEntry.MedalComplete = Kit.Image("MedalComplete", levelEntry.transform);
            levelEntry.MedalTime = Kit.Image("MedalTime", levelEntry.transform);
            levelEntry.MedalScore = Kit.Image("MedalScore", levelEntry.transform);
            levelEntry.MedalChalk = Kit.Image("MedalChalk", levelEntry.transform);
            levels.EntryPrefab = levelEntry;
        }

        // GameSettings' values as dropdowns (the settings screen's own controls), and the controller picture.
        static void BuildSettings(BaseMenu settings, UnityAction back)
        {
            Transform root = settings.transform;
            // Each dropdown lists the enum's names in declaration order and uses the chosen index
            // as the enum value, so this holds only while each enum's members are numbered 0, 1, 2
            // and so on in that order; the current GameSettings value picks the initial entry, and
            // the control-setting dropdown is the first selection.
            settings.StartSelectedObj = Dropdown(root, "ControlSetting", (int)GameSettings.controlSetting, typeof(GameSettings.ControlSetting),
                v => GameSettings.controlSetting = (GameSettings.ControlSetting)v).gameObject;
            Dropdown(root, "GameSpeed", (int)GameSettings.gameSpeed, typeof(GameSettings.GameSpeed), v => GameSettings.gameSpeed = (GameSettings.GameSpeed)v);
            Dropdown(root, "FocusFactor", (int)GameSettings.focusFactor, typeof(GameSettings.FocusFactor), v => GameSettings.focusFactor = (GameSettings.FocusFactor)v);
            Dropdown(root, "GrabAssist", (int)GameSettings.grabAssist, typeof(GameSettings.GrabAssist), v => GameSettings.grabAssist = (GameSettings.GrabAssist)v);
            // The controller picture's parts are blank objects with mesh renderers under the
            // model, grouped as sticks, button rows, shoulder and trigger pairs, start and d-pad.
            ControllerModel model = Make<ControllerModel>("ControllerModel", root);
            model.DefaultMaterial = new Material { name = "Default" };
            model.PressedMaterial = new Material { name = "Pressed" };
            Func<string, ControllerModel.VisualButton> part = name =>
            {
                MeshRenderer r = Make<MeshRenderer>(name, model.transform);
                return new ControllerModel.VisualButton { transform = r.transform, renderer = r };
            };
            model.AnalogSticks = new[] { part("LeftStick"), part("RightStick") };
            model.ActionTopRow = new[] { part("ButtonX"), part("ButtonY") };
            model.ActionBotRow = new[] { part("ButtonA"), part("ButtonB") };
            model.MenuButton = part("Start");
            model.ShoulderButtons = new[] { part("LeftBumper"), part("RightBumper") };
            model.TriggerButtons = new[] { part("LeftTrigger"), part("RightTrigger") };
            model.DPad = part("DPad");
            Kit.Button("Back", root, "", back);
        }

        /// <summary>
        /// value is set before the listener is added, so showing the current setting does not write
        /// it back to GameSettings.
        /// </summary>
        static TMP_Dropdown Dropdown(Transform parent, string name, int value, Type options, UnityAction<int> changed)
        {
            TMP_Dropdown dropdown = Kit.Dropdown(name, parent);
            dropdown.AddOptions(new List<string>(Enum.GetNames(options)));
            dropdown.value = value;
            dropdown.onValueChanged.AddListener(changed);
            return dropdown;
        }

        /// <summary>
        /// Each entry takes its name key from the set's asset name, such as levelset_challenge, is
        /// its own Button, and starts with its highlight hidden.
        /// </summary>
        static MapScreenEntry MapEntry(string name, Transform parent, LevelSet set, int requiredMedals)
        {
            MapScreenEntry entry = Kit.Ui<MapScreenEntry>(name, parent);
            entry.nameKey = set.name;
            entry.LevelSetData = set;
            entry.RequiredMedals = requiredMedals;
            entry.SelectableRef = entry.gameObject.AddComponent<Button>();
            entry.NameLabel = Kit.Label("Name", entry.transform);
            entry.ThisMedalCountLabel = Kit.Label("Medals", entry.transform);
            entry.OnActiveRoot = Kit.Ui("Highlight", entry.transform);
            entry.OnActiveRoot.SetActive(false);
            entry.UnavailableShadeRef = Kit.Ui("Unavailable", entry.transform);
            entry.UnavailableRequiredText = Kit.Label("Required", entry.UnavailableShadeRef.transform);
            return entry;
        }

        // A menu starts hidden: MenuManager shows the starting one.
        static T Menu<T>(string name, Transform parent) where T : BaseMenu
        {
            T menu = Kit.Ui<T>(name, parent);
            menu.gameObject.SetActive(false);
            return menu;
        }
    }
}
