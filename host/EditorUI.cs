// Host: the editor's UI in scene `game`: EditMenu with its ribbon, menu, add, data, load and object-settings panels,
// the prefabs those panels fill themselves with, and the ConfirmationPopup; the listeners its buttons and fields hold.
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Host.Kit;

namespace Host
{
    /// <summary>
    /// Assembles the editor's interface in code the way an inspector would: BuildConfirmation makes
    /// the ConfirmationPopup, and Build takes that popup, a canvas, a prefab parent and the glyph
    /// asset to create the EditMenu with its ribbon and its menu, add, data, load and
    /// object-settings panels. Panels and the popup start inactive, the templates the panels clone
    /// go under the prefab parent rather than the menu, and each button or field gets its EditMenu
    /// handler as it is created. BuildData and BuildWidgets are split out of Build and write
    /// straight into the EditMenu's fields, so they need the menu to exist first.
    /// </summary>
    static class EditorUI
    {
        /// <summary>
        /// Built apart from Build so its result can be handed in as the menu's ConfirmationRef; it
        /// starts inactive, with its OK and Cancel labels stored on the popup so their text is
        /// reachable from it.
        /// </summary>
        public static ConfirmationPopup BuildConfirmation(Transform canvas)
        {
            ConfirmationPopup popup = Ui<ConfirmationPopup>("Confirmation", canvas);
            popup.MessageLabelRef = Label("Message", popup.transform);
            Button ok = Button("OK", popup.transform, "", popup.OKPressed);
            popup.OKLabelRef = ok.GetComponentInChildren<TextMeshProUGUI>();
            popup.CancelLabelRef = Button("Cancel", popup.transform, "", popup.CancelPressed).GetComponentInChildren<TextMeshProUGUI>();
            popup.StartSelectedObj = ok.gameObject;
            popup.gameObject.SetActive(false);
            return popup;
        }

        public static EditMenu Build(Transform canvas, Transform prefabs, ConfirmationPopup confirmation, ControllerGlyphs glyphs)
        {
            // Everything below hangs off the menu's transform or the prefab parent; the menu
            // itself is deactivated only at the end, once every reference is set.
            EditMenu menu = Ui<EditMenu>("EditMenu", canvas);
            menu.ConfirmationRef = confirmation;
            menu.controllerGlyphs = glyphs;
            menu.FileStatusRef = Label("FileStatus", menu.transform);
            menu.ConsoleRef = Label("Console", menu.transform);

            // the ribbon: what each input does now
            GameObject ribbon = Ui("Ribbon", menu.transform);
            menu.RibbonRoot = ribbon;
            (EditMenu.RibbonSectionSemantic semantic, string action, string text)[] sections =
            {
                (EditMenu.RibbonSectionSemantic.Move, "CursorX", "Move"),
                (EditMenu.RibbonSectionSemantic.Rotate, "Rotate", "Rotate"),
                (EditMenu.RibbonSectionSemantic.Select, "Select", "Select"),
                (EditMenu.RibbonSectionSemantic.Delete, "Delete", "Delete"),
                (EditMenu.RibbonSectionSemantic.Add, "Add", "Add"),
                (EditMenu.RibbonSectionSemantic.MultiSelect, "MultiSelect", "Multi-select"),
                (EditMenu.RibbonSectionSemantic.Menu, "EditorMenu", "Menu"),
            };
            // Each section pairs a ribbon semantic with an input action name and a hint, and its
            // glyph image and hint label are named from the semantic, so Move gives MoveGlyph and
            // MoveHint under the ribbon. Move uses the CursorX action and Menu uses EditorMenu;
            // the other sections use their own semantic name.
            menu.RibbonSections = System.Array.ConvertAll(sections, s => new EditMenu.RibbonSection
            {
                semantic = s.semantic,
                InputAction = s.action,
                sprite = Image(s.semantic + "Glyph", ribbon.transform),
                description = Label(s.semantic + "Hint", ribbon.transform, s.text)
            });

            // The two multi-select overlays start hidden, each with its own prompt label as a
            // child.
            menu.MultiSelect_Selecting = Ui("MultiSelecting", menu.transform, false);
            menu.MultiSelect_SelectingPrompt = Label("Prompt", menu.MultiSelect_Selecting.transform);
            menu.MultiSelect_Moving = Ui("MultiMoving", menu.transform, false);
            menu.MultiSelect_MovingPrompt = Label("Prompt", menu.MultiSelect_Moving.transform);

            // the editor's menu
            GameObject panel = Ui("EditorMenu", menu.transform, false);
            menu.MenuPanel = panel;
            // Resume is the menu's first selection; of the menu's buttons only Delete is kept in a
            // field, the rest are reached through their listeners.
            menu.StartSelectedObj = Button("Resume", panel.transform, "Resume", menu.ResumePressed).gameObject;
            Button("Play", panel.transform, "Play", menu.PlayPressed);
            Button("Data", panel.transform, "Level data", menu.SettingsPressed);
            Button("New", panel.transform, "New", menu.NewPressed);
            menu.DeleteButton = Button("Delete", panel.transform, "Delete", menu.DeletePressed);
            Button("Quit", panel.transform, "Quit", menu.QuitPressed);

            // the add panel: a section per object type, a button per prop
            GameObject add = Ui("AddPanel", menu.transform, false);
            menu.AddPanel = add;
            ScrollRect addScroll = Ui<ScrollRect>("AddScroll", add.transform);
            // The same content rect is given to the ScrollRect and to the auto-scroller, so both
            // work on one rect.
            menu.AddPanelContentRoot = Rect(Ui("AddContent", addScroll.transform));
            addScroll.content = menu.AddPanelContentRoot;
            AddPanelAutoScroll autoScroll = add.AddComponent<AddPanelAutoScroll>();
            autoScroll.ScrollRectRef = addScroll;
            autoScroll.ContentRef = menu.AddPanelContentRoot;
            // The section and item templates live under the prefab parent, not the add panel, so
            // they are not part of the visible menu; the panel fills itself with copies.
            AddItemSection section = Ui<AddItemSection>("AddSection", prefabs);
            section.HeaderLabelRef = Label("Header", section.transform);
            section.ListContainerRoot = Rect(Ui("List", section.transform));
            menu.AddPropSectionPrefab = section;
            AddItemItemButton item = Ui<AddItemItemButton>("AddItem", prefabs);
            // The Button goes on the item object itself, so the whole item is the selectable and
            // its name label and preview image are children.
            item.gameObject.AddComponent<Button>();
            item.NameLabelRef = Label("Label", item.transform);
            item.PreviewImageRef = Image("Preview", item.transform);
            menu.AddPropItemPrefab = item;

            // BuildData writes the data panel's references straight into the menu.
            BuildData(menu);

            // the load panel: a button per level file
            GameObject load = Ui("LoadPanel", menu.transform, false);
            menu.LoadPanel = load;
            menu.LoadPanelScrollRect = Ui<ScrollRect>("LoadScroll", load.transform);
            menu.LoadPanelContentRoot = Rect(Ui("LoadContent", menu.LoadPanelScrollRect.transform));
            menu.LoadPanelScrollRect.content = menu.LoadPanelContentRoot;
            // Each level-file entry is a Button carrying a LoadLevel_Entry whose label is the
            // button's child.
            Button entry = Ui<Button>("LevelFile", prefabs);
            entry.gameObject.AddComponent<LoadLevel_Entry>().LabelRef = Label("Label", entry.transform);
            menu.LoadButtonPrefab = entry;

            // the object-settings panel and the widgets it is filled with
            GameObject settings = Ui("ObjectSettings", menu.transform, false);
            menu.ObjectSettingsPanel = settings;
            menu.ObjectSettingsContainerRoot = Rect(Ui("SettingsContent", settings.transform));
            BuildWidgets(menu, prefabs);

            // Deactivating last keeps the whole editor UI hidden until something shows it, with
            // every reference already in place.
            menu.gameObject.SetActive(false);
            return menu;
        }

        /// <summary>
        /// Fills the level-data panel: a name field, a level-type dropdown, one section each for
        /// challenge, arena and free play, then the Load, Save, Save as and Close buttons, with
        /// Save as the panel's default button.
        /// </summary>
        static void BuildData(EditMenu menu)
        {
            GameObject data = Ui("DataPanel", menu.transform, false);
            menu.DataPanel = data;
            menu.LevelNameField = Field("LevelName", data.transform);
            menu.DataDropdownLevelType = Dropdown("LevelType", data.transform);

            menu.DataSectionChallenge = Ui("ChallengeSection", data.transform);
            menu.DataSectionChallengeMedalMinutes = Dropdown("MedalMinutes", menu.DataSectionChallenge.transform);
            // Minutes and seconds share one handler, so a change to either dropdown goes through
            // ChallengeTimeMedalChanged with that dropdown's new index.
            menu.DataSectionChallengeMedalMinutes.onValueChanged.AddListener(menu.ChallengeTimeMedalChanged);
            menu.DataSectionChallengeMedalSeconds = Dropdown("MedalSeconds", menu.DataSectionChallenge.transform);
            menu.DataSectionChallengeMedalSeconds.onValueChanged.AddListener(menu.ChallengeTimeMedalChanged);
            menu.DataSectionChallengeMedalPoints = Field("MedalPoints", menu.DataSectionChallenge.transform);
            // onEndEdit passes the typed text, which this handler does not take, so the lambda
            // drops it.
            menu.DataSectionChallengeMedalPoints.onEndEdit.AddListener(s => menu.ChallengeScoreMedalChanged());

            menu.DataSectionArena = Ui("ArenaSection", data.transform);
            Slider length = Ui<Slider>("ArenaLength", menu.DataSectionArena.transform);
            length.wholeNumbers = true;
            // The slider steps through indices of DataLengthOptions: with five options it runs 0
            // to 4 in whole steps. The length is read once here, so the menu must already hold its
            // options when Build runs.
            length.maxValue = menu.DataLengthOptions.Length - 1;
            // The handler is given the slider itself rather than the float value, so it reads the
            // current value from the slider.
            length.onValueChanged.AddListener(v => menu.ArenaLengthChanged(length));
            menu.DataSectionLengthSlider = length;
            menu.DatasectionLengthValueLabel = Label("ArenaLengthValue", menu.DataSectionArena.transform);
            menu.DataSectionArenaTopScore = Field("ArenaTopScore", menu.DataSectionArena.transform);
            menu.DataSectionArenaTopScore.onEndEdit.AddListener(menu.ArenaTopScoreChanged);
            menu.DataSectionArenaBotScore = Field("ArenaBotScore", menu.DataSectionArena.transform);
            menu.DataSectionArenaBotScore.onEndEdit.AddListener(menu.ArenaBotScoreChanged);

            menu.DataSectionFreePlay = Ui("FreePlaySection", data.transform);
            // Free play has no controls, only a fixed note.
            Label("FreePlayNote", menu.DataSectionFreePlay.transform, "No goal: play freely");

            menu.DataLoadLevelButton = Button("Load", data.transform, "Load", menu.DataLoadPressed);
            menu.DataDefaultButton = Button("Save", data.transform, "Save", menu.DataSavePressed).gameObject;
            Button("SaveAs", data.transform, "Save as", menu.DataSaveAsPressed);
            Button("Close", data.transform, "Close", menu.DataClosePressed);
        }

        // Each widget's control comes first: the panel selects a row's first child.
        static void BuildWidgets(EditMenu menu, Transform prefabs)
        {
            // The generic setting button gets no caption and no listener here.
            Button button = Button("SettingButton", prefabs, "");
            menu.ObjectSettingsPrefabButton = button;

            UISlider slider = Ui<UISlider>("SettingSlider", prefabs);
            slider.SliderRef = Ui<Slider>("Slider", slider.transform);
            slider.NameLabelRef = Label("Name", slider.transform);
            slider.ValueLabelRef = Label("Value", slider.transform);
            menu.ObjectSettingsPrefabSlider = slider;

            UIDropdown dropdown = Ui<UIDropdown>("SettingDropdown", prefabs);
            dropdown.DropdownRef = Dropdown("Dropdown", dropdown.transform);
            dropdown.NameLabelRef = Label("Name", dropdown.transform);
            menu.ObjectSettingsPrefabDropdown = dropdown;

            UIToggle toggle = Ui<UIToggle>("SettingToggle", prefabs);
            toggle.ToggleRef = Ui<Toggle>("Toggle", toggle.transform);
            toggle.NameLabelRef = Label("Name", toggle.transform);
            menu.ObjectSettingsPrefabToggle = toggle;

            UICurveSelect curve = Ui<UICurveSelect>("SettingCurve", prefabs);
            curve.DropdownRef = Dropdown("Curve", curve.transform);
            curve.NameLabelRef = Label("Name", curve.transform);
            menu.ObjectSettingsPrefabCurveSelect = curve;

            // The signal-connection widget has two captioned buttons, Change and Remove, and a
            // label describing the connection.
            UISignalConnection signal = Ui<UISignalConnection>("SettingSignal", prefabs);
            signal.ReconnectButtonRef = Button("Reconnect", signal.transform, "Change");
            signal.DisconnectButtonRef = Button("Disconnect", signal.transform, "Remove");
            signal.DescriptionLabelRef = Label("Connection", signal.transform);
            menu.ObjectSettingsPrefabSignalConnection = signal;
        }
    }
}
