/*
 * Drives the level editor's on-screen UI. It covers a ribbon of input hints, a pause menu, an
 * add-prop panel, a level data panel with a file-load list, an object settings panel assembled
 * from prefab widgets, and the multi-select prompts. Each panel is shown by activating its
 * GameObject and registering it with InputOwner.PushOwner, and hidden by deactivating it and
 * popping it. Update sends the cancel button to whichever showing panel owns input. Editor logic
 * elsewhere plugs in through callbacks (SetDataCallback, ShowAddPanel, ShowObjectSettingsPanel)
 * and gets back DataAction requests, prop names or a settings-changed flag, while level settings
 * edits are written straight into LevelData.Instance. OnDidShow must run first, since it fetches
 * the Rewired player that Update and the glyph lookup depend on.
 */
using System;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using Rewired;
using System.IO;
using Cinemachine;
using System.Collections.Generic;

public class EditMenu : BaseMenu {

	public TextMeshProUGUI FileStatusRef;
	public TextMeshProUGUI ConsoleRef;
	
	/// <summary>
	/// Unscaled time after which Update blanks the console. Log sets it 3 s ahead, and because it
	/// starts at 0, text set any other way is cleared on the first frame the menu is showing.
	/// </summary>
	float m_ConsoleHideTime;
	
	/// <summary>
	/// One ribbon hint entry. _setRibbonVisible matches entries by semantic, and
	/// _updateRibbonGlyphs uses InputAction as a Rewired action name to choose the icon.
	/// </summary>
	[Serializable] public class RibbonSection {
		public EditMenu.RibbonSectionSemantic semantic;
		public Image sprite;
		public TextMeshProUGUI description;
		public string InputAction;
	}
	/// <summary>
	/// UpdateRibbon toggles six of these values. No method here changes the visibility of a Menu
	/// section, so it keeps whatever state the scene gives it.
	/// </summary>
	public enum RibbonSectionSemantic {
		Move, Rotate, Select, Delete, Add, MultiSelect, Menu
	}
	public RibbonSection[] RibbonSections;

	void Start() {
		// The dropdown index is cast straight to LevelType, so option i (challenge, arena,
		// freeplay in ShowDataPanel) becomes enum value i. A Tutorial level never changes type
		// here, but the visible section is still refreshed.
		DataDropdownLevelType.onValueChanged.AddListener(
			delegate(int newVal) {
				if (LevelData.Instance.levelType != LevelData.LevelType.Tutorial) {
					LevelData.Instance.levelType = (LevelData.LevelType)newVal;
				}
				_refreshLevelTypeSection();
			}
		);
	}
	
	public override void OnDidShow() {
		base.OnDidShow();
		// Re-fetched on every show. Update checks m_InputPlayer for null, so no cancel handling
		// happens before the first show, and _updateRibbonGlyphs must come after this assignment.
		m_InputPlayer = ReInput.players.GetPlayer(PlayerId);
		m_inputCancel = ReInput.mapping.GetActionId("UICancel");
		_updateRibbonGlyphs();
		// clear console log
		ConsoleRef.text = "";

		MultiSelect_Selecting.SetActive(false);
		MultiSelect_Moving.SetActive(false);
	}
	
	public GameObject RibbonRoot;
	public void SetRibbonVisible(bool isVisible) {
		RibbonRoot.SetActive(isVisible);
	}
	
	public GameObject MenuPanel;
	public Button DeleteButton;
	
	public GameObject AddPanel;
	public RectTransform AddPanelContentRoot;
	

	
	public AddItemSection AddPropSectionPrefab;
	public AddItemItemButton AddPropItemPrefab;
	

	
	public GameObject DataPanel;
	public GameObject DataDefaultButton;
	public TMP_InputField LevelNameField;
	public TMP_Dropdown DataDropdownLevelType;
	public GameObject DataSectionChallenge;
	public TMP_Dropdown DataSectionChallengeMedalMinutes;
	public TMP_Dropdown DataSectionChallengeMedalSeconds;
	public TMP_InputField DataSectionChallengeMedalPoints;
	public GameObject DataSectionArena;
	public Slider DataSectionLengthSlider;
	public TextMeshProUGUI DatasectionLengthValueLabel;
	public TMP_InputField DataSectionArenaTopScore;
	public TMP_InputField DataSectionArenaBotScore;
	public GameObject DataSectionFreePlay;
	
	/// <summary>
	/// Arena lengths in seconds, indexed by the length slider's value. Both _setArenaLength and
	/// ArenaLengthChanged treat the slider value as an index into this array.
	/// </summary>
	public int[] DataLengthOptions = new int[] { 30, 60, 90 };
	
	public Button DataLoadLevelButton;
	
	public GameObject LoadPanel;
	public RectTransform LoadPanelContentRoot;
	public Button LoadButtonPrefab;
	public ScrollRect LoadPanelScrollRect;
	/// <summary>
	/// Spring settings for the load list's auto-scroll in Update. m_LoadScrollVel carries the
	/// spring's velocity from one frame to the next.
	/// </summary>
	public float LoadScrollSpringFrequency = 10f;
	public float LoadScrollSpringDamping = 0.7f;
	float m_LoadScrollVel;
	
	
	public GameObject ObjectSettingsPanel;
	public RectTransform ObjectSettingsContainerRoot;
	public Button ObjectSettingsPrefabButton;
	public UICurveSelect ObjectSettingsPrefabCurveSelect;
	public UISlider ObjectSettingsPrefabSlider;
	public UIDropdown ObjectSettingsPrefabDropdown;
	public UIToggle ObjectSettingsPrefabToggle;
	public UISignalConnection ObjectSettingsPrefabSignalConnection;
	
	/// <summary>
	/// Set by ShowObjectSettingsPanel and called once per hide with the static
	/// ObjectSettingsChanged flag. In this class that flag is only ever reset to false, when the
	/// panel opens.
	/// </summary>
	Action<bool> m_objectSettingsDismissedCallback;
	public static bool ObjectSettingsChanged = false;
	
	public GameObject MultiSelect_Selecting;
	public TextMeshProUGUI MultiSelect_SelectingPrompt;
	public GameObject MultiSelect_Moving;
	public TextMeshProUGUI MultiSelect_MovingPrompt;
	
	public ConfirmationPopup ConfirmationRef;
	
	
	public int PlayerId;
	
	Rewired.Player m_InputPlayer;
	int m_inputCancel;

	/// <summary>
	/// Select is always shown. A verb replaces a label only when it is non-null, so passing null
	/// keeps the previous text.
	/// </summary>
	public void UpdateRibbon(bool canMove, bool canRotate, string selectVerb, bool canDelete, bool canAdd, string addVerb, bool canMultiSelect) {
		_setRibbonVisible(RibbonSectionSemantic.Move, canMove);
		_setRibbonVisible(RibbonSectionSemantic.Rotate, canRotate);
		_setRibbonVisible(RibbonSectionSemantic.Select, true, selectVerb);
		_setRibbonVisible(RibbonSectionSemantic.Delete, canDelete);
		_setRibbonVisible(RibbonSectionSemantic.Add, canAdd, addVerb);
		_setRibbonVisible(RibbonSectionSemantic.MultiSelect, canMultiSelect);
	}

	/// <summary>
	/// Only the first section with the requested semantic is changed because of the break, so any
	/// later duplicate is left as it is. Sprite and label always switch on or off together.
	/// </summary>
	void _setRibbonVisible(RibbonSectionSemantic semantic, bool visible, string verb = null) {
		foreach(var ribbonSection in RibbonSections) {
			if(ribbonSection.semantic == semantic) {
				if(visible) {
					ribbonSection.sprite.gameObject.SetActive(true);
					ribbonSection.description.gameObject.SetActive(true);
					if(verb != null) {
						ribbonSection.description.text = LocManager.Instance.Translate(verb);
					}
				}
				else {
					ribbonSection.sprite.gameObject.SetActive(false);
					ribbonSection.description.gameObject.SetActive(false);
				}



				break;
			}
		}
	}
	
	/// <summary>
	/// Reused buffer filled by GetElementTargets, so repeated glyph refreshes do not allocate a new
	/// list.
	/// </summary>
	List<ControllerTemplateElementTarget> _tempTemplateElementTargets = new List<ControllerTemplateElementTarget>();
	/// <summary>
	/// Picks a controller: the last active one, otherwise the first joystick, otherwise the
	/// keyboard. For each section it then follows action → first element map on that controller →
	/// element target on the controller's first template → sprite. A failure at any step (unknown
	/// action, no binding, no template, no target or no glyph) leaves that section's current sprite
	/// unchanged.
	/// </summary>
	void _updateRibbonGlyphs() {
		var firstController = m_InputPlayer.controllers.GetLastActiveController();
		if(firstController == null) {
			if(m_InputPlayer.controllers.joystickCount > 0) {
				firstController = m_InputPlayer.controllers.Joysticks[0];
			}
			else {
				firstController = m_InputPlayer.controllers.Keyboard;
			}
		}
		foreach(var ribbonSection in RibbonSections) {
			var rewiredAction = ReInput.mapping.GetAction(ribbonSection.InputAction);
			if(rewiredAction != null) {
				var firstElementMap = m_InputPlayer.controllers.maps.GetFirstElementMapWithAction(firstController, rewiredAction.id, true);
				if(firstElementMap != null && firstController.templateCount > 0) {
					var template = firstController.Templates[0];
					int numTargets = template.GetElementTargets(firstElementMap, _tempTemplateElementTargets);
					if(numTargets > 0) {
						ControllerTemplateElementTarget templateTarget = _tempTemplateElementTargets[0];
						var glyph = controllerGlyphs.GetGlyph(template.typeGuid, templateTarget.element.id, templateTarget.axisRange);
						if(glyph != null) {
							ribbonSection.sprite.sprite = glyph;	
						}
					}
				}
			}
		}

	}

	public ControllerGlyphs controllerGlyphs;
	
	/// <summary>
	/// With a file, the localized format receives the level name, file name and either the
	/// translated unsaved marker or an empty string. Without a file, the other arguments are
	/// ignored.
	/// </summary>
	public void SetFileStatus(bool haveFile, string levelName = "", string fileName="", bool hasUnsavedChanges = false) {
		if(!haveFile) {
			FileStatusRef.text = LocManager.Instance.Translate("editor_file_status_no_file");
		}
		else {
			FileStatusRef.text = LocManager.Instance.FormatTranslation("editor_file_status_has_file", 
				levelName,
				fileName,
				hasUnsavedChanges ? LocManager.Instance.Translate("editor_file_status_unsaved") : ""
			);
		}
	}
	
	/// <summary>
	/// Replaces the console text rather than appending to it. The 3 s timeout uses unscaled time,
	/// so it still expires while timeScale is 0.
	/// </summary>
	public void Log(string content) {
		ConsoleRef.text = content;
		m_ConsoleHideTime = Time.unscaledTime + 3f;
	}
	
	/// <summary>
	/// Name of the last clicked or focused prop, used by _populateAddPanel to restore focus. It
	/// starts empty, so the first opening selects the first item.
	/// </summary>
	string m_LastSelectedProp = "";
	
	
	/// <summary>
	/// OnSelect is also invoked directly with null event data, so the start object's select handler
	/// must accept null.
	/// </summary>
	public void ShowMenu() {
		MenuPanel.SetActive(true);
		InputOwner.PushOwner(MenuPanel);
		
		EventSystem.current.SetSelectedGameObject(StartSelectedObj);
		ISelectHandler selectH = StartSelectedObj.GetComponent<ISelectHandler>();
		if(selectH != null) {
			selectH.OnSelect(null);
		}
	}
	
	/// <summary>
	/// Only the first matching branch handles a press, and setting CancelProcessed keeps other UI
	/// from also handling it this frame. Cancelling the data panel returns to the main menu, and
	/// cancelling the load panel returns to the data panel.
	/// </summary>
	void Update() {
		if(IsShowing) {
			if(m_InputPlayer != null && m_InputPlayer.GetButtonDown(m_inputCancel) && UIFrameCheck.Instance.CancelProcessed == false) {
				if(MenuIsShowing && InputOwner.IsOwner(MenuPanel)) {
					UIFrameCheck.Instance.CancelProcessed = true;
					HideMenu();
				}
				else if(AddMenuIsShowing && InputOwner.IsOwner(AddPanel)) {
					UIFrameCheck.Instance.CancelProcessed = true;
					HideAddPanel();
				}
				else if(DataMenuIsShowing && InputOwner.IsOwner(DataPanel)) {
					UIFrameCheck.Instance.CancelProcessed = true;
					HideDataPanel();
					ShowMenu();
				}
				else if(LoadPanel.activeSelf) {
					UIFrameCheck.Instance.CancelProcessed = true;
					// Releases the load panel's input ownership before returning to the data
					// panel.
					InputOwner.PopOwner(LoadPanel);
					_hideLoadPanel();
					ShowDataPanel();
				}
				else if(ObjectSettingsMenuIsShowing && InputOwner.IsOwner(ObjectSettingsPanel)) {
					UIFrameCheck.Instance.CancelProcessed = true;
					HideObjectSettingsPanel();
				}
			}
			
			// Runs every frame once the timeout has passed, so a new Log call is the only way to
			// keep text on screen.
			if(Time.unscaledTime > m_ConsoleHideTime) {
				ConsoleRef.text = "";
			}
			
			var currentSelected = EventSystem.current.currentSelectedGameObject;
			// Moves the list toward the focused entry. For example, with content height 1000,
			// entry height 100 and the entry at y = -450, topVal = 450 / 900 = 0.5 and the target
			// is 1 - 0.5 = 0.5. The top entry (y = 0) targets 1, the top of the scroll range. This
			// uses scaled Time.deltaTime, unlike the console timer.
			if(LoadPanel.activeSelf && currentSelected != null) {
				// slide to select element
				var focusedElement = currentSelected.GetComponentInParent<LoadLevel_Entry>();
				if(focusedElement != null) {
					var focusedRT = focusedElement.GetComponent<RectTransform>();
					float topVal = -focusedRT.anchoredPosition.y / (LoadPanelScrollRect.content.rect.height - focusedRT.rect.height);
					topVal = Mathf.Clamp01(topVal);
					
					float currentVal = LoadPanelScrollRect.verticalNormalizedPosition;
					
					WelleniaMath.calcDampedSimpleHarmonicMotion(ref currentVal, ref m_LoadScrollVel, 1f-topVal, Time.deltaTime, LoadScrollSpringFrequency, LoadScrollSpringDamping);
					
					LoadPanelScrollRect.verticalNormalizedPosition = currentVal;
				}
				
			}
		}
	}
	
	public void HideMenu() {
		MenuPanel.SetActive(false);
		InputOwner.PopOwner(MenuPanel);
	}
	public bool MenuIsShowing { get { return MenuPanel.activeSelf; } }
	
	public void ResumePressed() {
		HideMenu();
	}
	
	/// <summary>
	/// Both flags on SelectedLevel are set before the game state changes.
	/// </summary>
	public void PlayPressed() {
		SelectedLevel.isUserLevel = true;
		SelectedLevel.isEditingLevel = true;
		
		GameModeManager.Instance.SetState(GameState.Game);
	}
	
	public void SettingsPressed() {
		HideMenu();
		ShowDataPanel();
	}
	
	/// <summary>
	/// The keys and result handler must be assigned before Show. _newConfirmation runs for either
	/// answer.
	/// </summary>
	public void NewPressed() {
		ConfirmationRef.messageKey = "editor_confirmation_new";
		ConfirmationRef.cancelKey = "editor_confirmation_new_cancel";
		ConfirmationRef.okKey = "editor_confirmation_new_ok";
		
		ConfirmationRef.OnResult = _newConfirmation;
		ConfirmationRef.Show(null, null);
	}
	
	public void DeletePressed() {
		if(m_dataCallback != null) {
			m_dataCallback(DataAction.Delete, "");
		}
	}
	
	/// <summary>
	/// The New action is sent only on OK, but focus goes back to the menu's start object either
	/// way.
	/// </summary>
	void _newConfirmation(bool isOK) {
		if(isOK && m_dataCallback != null) {
			m_dataCallback(DataAction.New, "");
		}
		
		EventSystem.current.SetSelectedGameObject(StartSelectedObj);
		ISelectHandler selectH = StartSelectedObj.GetComponent<ISelectHandler>();
		if(selectH != null) {
			selectH.OnSelect(null);
		}
	}
	
	/// <summary>
	/// Restores timeScale to 1 and prepares the level-set-select menu before loading the "menus"
	/// scene.
	/// </summary>
	public void QuitPressed() {
		Time.timeScale = 1f;
		MenuManager.PrepMenu(MenuManager.MenuSemantic.LevelSetSelect, null);
		SceneManager.LoadScene("menus");
	}
	
	Action<string> m_addCallback;
	
	
	/// <summary>
	/// Replaces any earlier callback. The list is rebuilt on every opening, so props can change
	/// between openings.
	/// </summary>
	public void ShowAddPanel(Action<string> addCallback) {
		m_addCallback = addCallback;
		AddPanel.SetActive(true);
		InputOwner.PushOwner(AddPanel);
		
		_populateAddPanel();
	}
	/// <summary>
	/// Records the focused prop before the panel closes, so the next _populateAddPanel can focus it
	/// again.
	/// </summary>
	public void HideAddPanel() {
		// store which prop we last added (to be reselected if possible)
		var selectedObject = EventSystem.current.currentSelectedGameObject;
		if(selectedObject != null) {
			var selectableProp = selectedObject.GetComponentInParent<AddItemItemButton>();
			if(selectableProp != null) {
				m_LastSelectedProp = selectableProp.propName;
			}
		}
		
		AddPanel.SetActive(false);
		InputOwner.PopOwner(AddPanel);
	}
	public bool AddMenuIsShowing { get { return AddPanel.activeSelf; } }
	
	/// <summary>
	/// Each child is detached before Destroy because Unity destroys objects at the end of the
	/// frame. Without SetParent(null), childCount would not shrink and the loop would never end.
	/// </summary>
	void _populateAddPanel() {
		// remove existing ui
		while(AddPanelContentRoot.childCount > 0) {
			var child = AddPanelContentRoot.GetChild(0);
			child.SetParent(null);
			Destroy(child.gameObject);
		}
		
		// get array of all props that can be added by user
		
		var assetNames = PropFinder.Instance.GetAllPropAssetNames();
		var sortedProps = new List<PlaceableObject>();
		// Skips names without a prefab or without a PlaceableObject. Props with CanBeAdded false
		// are listed only when running inside the Unity editor.
		for(int i=0; i<assetNames.Length; ++i) {
			var prefabRef = PropFinder.Instance.GetPrefabRef(assetNames[i]);
			if(prefabRef == null) {
				continue;
			}
			var placeableRef = prefabRef.GetComponent<PlaceableObject>();
			if(placeableRef == null) {
				continue;
			}
			
			// can be added?
			if(!placeableRef.CanBeAdded && !Application.isEditor) {
				continue;
			}
			
			sortedProps.Add(placeableRef);
		}
		
		// sort by object type, then by sorting bias
		sortedProps.Sort((PlaceableObject A, PlaceableObject B) => {
			int indexA = PlaceableObjectTypes.GetIndexForType(A.ObjectType);
			int indexB = PlaceableObjectTypes.GetIndexForType(B.ObjectType);
			if(indexA != indexB) {
				return indexA.CompareTo(indexB);
			}
			
			return A.ObjectSortingBias.CompareTo(B.ObjectSortingBias);
		});
		
		AddItemSection curSection = null;
		string curSectionCat = "";
		AddItemItemButton lastSelectedProp = null;
		
		// A new section starts whenever ObjectType differs from the previous prop's type. This
		// relies on the sort keeping each type in one contiguous run.
		for(int i=0; i<sortedProps.Count; ++i) {
			var placeableRef = sortedProps[i];
			
			// need a new section?
			if(curSection == null || placeableRef.ObjectType != curSectionCat) {
				curSectionCat = placeableRef.ObjectType;
				curSection = Instantiate(AddPropSectionPrefab);
				curSection.HeaderLabelRef.text = LocManager.Instance.Translate("editor_add_section_" + curSectionCat);
				curSection.transform.SetParent(AddPanelContentRoot, false);
			}
			
			var addButton = Instantiate(AddPropItemPrefab);
			addButton.NameLabelRef.text = LocManager.Instance.Translate("prop_name_" + placeableRef.name);
			addButton.transform.SetParent(curSection.ListContainerRoot, false);
			
			
			addButton.propName = placeableRef.name;
			
			if(m_LastSelectedProp == placeableRef.name) {
				lastSelectedProp = addButton;
			}
			
			// addButton is declared inside the loop, so each listener captures its own button. A
			// click records the prop and calls the callback but does not close the panel.
			addButton.GetComponent<Button>().onClick.AddListener(delegate {
				m_LastSelectedProp = addButton.propName;
				if(m_addCallback != null) {
					m_addCallback(addButton.propName);
				}
			});
		}

		// Every section is created only for a prop, so each holds at least one button. When the
		// remembered prop is no longer listed, the first button of the first section gets focus.
		if(AddPanelContentRoot.childCount > 0) {
			
			if(lastSelectedProp == null) {
				// select the first one
				lastSelectedProp = AddPanelContentRoot.GetChild(0).gameObject.GetComponent<AddItemSection>().ListContainerRoot.GetChild(0).GetComponent<AddItemItemButton>();
			}
			
			var selectInst = lastSelectedProp.gameObject;
			EventSystem.current.SetSelectedGameObject(selectInst);
			ISelectHandler selectPH = selectInst.GetComponent<ISelectHandler>();
			if(selectPH != null) {
				selectPH.OnSelect(null);
			}
		}
	}
	
	
	/// <summary>
	/// The single receiver for Save, SaveAs, Load, Delete and New. While it is null, those buttons
	/// do nothing.
	/// </summary>
	Action<DataAction, string> m_dataCallback;
	public enum DataAction {
		Save,
		SaveAs,
		Load,
		Delete,
		New
	}
	public void SetDataCallback(Action<DataAction, string> callback) {
		m_dataCallback = callback;
	}
	
	/// <summary>
	/// The level-type options are rebuilt on each show. A Tutorial level is displayed as challenge
	/// (index 0) without changing its stored type, because the dropdown listener ignores changes
	/// while the type is Tutorial.
	/// </summary>
	public void ShowDataPanel() {
		DataPanel.SetActive(true);
		LoadPanel.SetActive(false);
		InputOwner.PushOwner(DataPanel);
		
		DataDropdownLevelType.ClearOptions();
		DataDropdownLevelType.AddOptions(new List<string>() { 
			LocManager.Instance.Translate("level_type_challenge"),
			LocManager.Instance.Translate("level_type_arena"),
			LocManager.Instance.Translate("level_type_freeplay")
		});
		int shownValue = (int)LevelData.Instance.levelType;
		if(LevelData.Instance.levelType == LevelData.LevelType.Tutorial) {
			// treat as challenge
			shownValue = 0;
		}
		DataDropdownLevelType.value = shownValue;
		
		_refreshLevelTypeSection();
		
		EventSystem.current.SetSelectedGameObject(DataDefaultButton);
		ISelectHandler selectH = DataDefaultButton.GetComponent<ISelectHandler>();
		if(selectH != null) {
			selectH.OnSelect(null);
		}
	}
	
	/// <summary>
	/// Shows only the section for the current type and rewires navigation between the dropdown and
	/// the load button around it. FreePlay keeps the defaults, so down from the dropdown goes
	/// straight to the load button.
	/// </summary>
	void _refreshLevelTypeSection() {
		// default nav below dropdown is load button
		Selectable dropdownDownTarget = DataLoadLevelButton;
		// default nav above load button is dropdown
		Selectable loadButtonUpTarget = DataDropdownLevelType;
		
		if(LevelData.Instance.levelType == LevelData.LevelType.Arena) {
			DataSectionChallenge.SetActive(false);
			DataSectionArena.SetActive(true);
			DataSectionFreePlay.SetActive(false);
			
			_setArenaLength();
			
			DataSectionArenaTopScore.text = LevelData.Instance.arenaTopScore.ToString();
			DataSectionArenaBotScore.text = LevelData.Instance.arenaBotScore.ToString();
			
			dropdownDownTarget = DataSectionLengthSlider;
			loadButtonUpTarget = DataSectionArenaTopScore;
		}
		else if(LevelData.Instance.levelType == LevelData.LevelType.FreePlay) {
			DataSectionFreePlay.SetActive(true);
			
			DataSectionChallenge.SetActive(false);
			DataSectionArena.SetActive(false);
		}
		else {
			// challenge or tutorial
			DataSectionChallenge.SetActive(true);
			DataSectionArena.SetActive(false);
			DataSectionFreePlay.SetActive(false);
			
			
			// challenge needs medal options
			int curTimeMedalMin = (int)(LevelData.Instance.timeMedal / 60f);
			int curTimeMedalSec = (int)(LevelData.Instance.timeMedal - (curTimeMedalMin * 60f));

			DataSectionChallengeMedalMinutes.ClearOptions();

			List<string> options = new List<string>();
			// Each option's index equals its number, so ChallengeTimeMedalChanged can use the
			// dropdown values directly as minutes and seconds.
			for(int i=0; i<10; ++i) {
				options.Add(i.ToString());
			}
			DataSectionChallengeMedalMinutes.AddOptions(options);
			DataSectionChallengeMedalMinutes.value = Mathf.Clamp(curTimeMedalMin, 0, 9);
			
            DataSectionChallengeMedalSeconds.ClearOptions();
            options.Clear();
            for (int i = 0; i < 60; ++i) {
                options.Add(i.ToString());
            }
			DataSectionChallengeMedalSeconds.AddOptions(options);
			DataSectionChallengeMedalSeconds.value = Mathf.Clamp(curTimeMedalSec, 0, 59);

			DataSectionChallengeMedalPoints.text = LevelData.Instance.scoreMedal.ToString();
			
			dropdownDownTarget = DataSectionChallengeMedalMinutes;
			loadButtonUpTarget = DataSectionChallengeMedalPoints;
		}
		
		{
			// re-assign nav targets
			var nav = DataDropdownLevelType.navigation;
			// Navigation is a struct, so it must be copied, changed and assigned back for the
			// change to take effect.
			nav.selectOnDown = dropdownDownTarget;
			DataDropdownLevelType.navigation = nav;
		}
		{
			var nav = DataLoadLevelButton.navigation;
			nav.selectOnUp = loadButtonUpTarget;
			DataLoadLevelButton.navigation = nav;
		}
	}
	
	/// <summary>
	/// Snaps arenaTime to the nearest option. With {30, 60, 90} and 75 s, the distances are 45, 15
	/// and 15; because the comparison is strict, the first tie wins and the result is index 1 (60).
	/// An empty array leaves the index at -1.
	/// </summary>
	void _setArenaLength() {
		// slider has discrete options, need to convert our time to which option
		
		// find closest
		float curTime = LevelData.Instance.arenaTime;
		int closestIdx = -1;
		float distToClosest = Mathf.Infinity;
		for(int i=0; i<DataLengthOptions.Length; ++i) {
			float delta = Mathf.Abs(DataLengthOptions[i] - curTime);
			
			if(delta < distToClosest) {
				distToClosest = delta;
				closestIdx = i;
			}
		}
		
		DataSectionLengthSlider.value = closestIdx;
	}
	
	/// <summary>
	/// For example, 90 gives "1:30" and 60 gives "1:00". The snapped option value, not the previous
	/// time, is written back to LevelData.
	/// </summary>
	public void ArenaLengthChanged(Slider slider) {
		int timeVal = DataLengthOptions[(int)slider.value];
		
		int min = timeVal / 60;
		int sec = timeVal - (min * 60);
		DatasectionLengthValueLabel.text = min.ToString() + ":" + sec.ToString("D2");
		
		LevelData.Instance.arenaTime = timeVal;
	}
	
	/// <summary>
	/// The argument is ignored, and both dropdowns are read, so either dropdown can call this.
	/// Minute 2 and second 5 store 125.
	/// </summary>
	public void ChallengeTimeMedalChanged(int val) {
		float newVal = (DataSectionChallengeMedalMinutes.value * 60f) + (DataSectionChallengeMedalSeconds.value * 1f);
		LevelData.Instance.timeMedal = newVal;
	}

	public void ChallengeScoreMedalChanged() {
		int newVal = 0;
		// TryParse sets newVal to 0 on failure, so non-numeric text stores 0 while the field keeps
		// its text.
		int.TryParse(DataSectionChallengeMedalPoints.text, out newVal);
		LevelData.Instance.scoreMedal = newVal;
	}
	
	public void ArenaTopScoreChanged(string textVal) {
		int newVal = 0;
		int.TryParse(textVal, out newVal);
		LevelData.Instance.arenaTopScore = newVal;
	}
	
	public void ArenaBotScoreChanged(string textVal) {
		int newVal = 0;
		int.TryParse(textVal, out newVal);
		LevelData.Instance.arenaBotScore = newVal;
	}
	
	/// <summary>
	/// Also hides the load panel but pops only the data panel's input ownership.
	/// </summary>
	public void HideDataPanel() {
		DataPanel.SetActive(false);
		LoadPanel.SetActive(false);
		InputOwner.PopOwner(DataPanel);
	}
	public bool DataMenuIsShowing { get { return DataPanel.activeSelf; } }
	
	/// <summary>
	/// The main menu is shown again before the callback runs, so the save handler runs with the
	/// menu visible and owning input.
	/// </summary>
	public void DataSavePressed() {
		HideDataPanel();
		ShowMenu();
		if(m_dataCallback != null) {
			m_dataCallback(DataAction.Save, "");
		}
	}
	
	/// <summary>
	/// SaveAs always passes the fixed name "new_file".
	/// </summary>
	public void DataSaveAsPressed() {
		HideDataPanel();
		ShowMenu();
		if(m_dataCallback != null) {
			m_dataCallback(DataAction.SaveAs, "new_file");
		}
	}
	
	public void DataLoadPressed() {
		// hide menu
		HideDataPanel();
		// show load panel
		_showLoadPanel();
		// on select, callback with selected file and hide load panel
	}
	
	public void LoadLevel(string filename) {
		if(m_dataCallback != null) {
			m_dataCallback(DataAction.Load, filename);
		}
	}
	
	/// <summary>
	/// Ensures the level folder exists before listing the top-level .lvl files, which appear in
	/// Directory.GetFiles order. Display names are made unique ignoring case: "Arena", "arena",
	/// "Arena" become "Arena", "arena (2)" and "Arena (3)".
	/// </summary>
	void _showLoadPanel() {
		LevelSerializer.CheckDirExists();
		
		LoadPanel.SetActive(true);
		
		// clean up
		while(LoadPanelContentRoot.childCount > 0) {
			var child = LoadPanelContentRoot.GetChild(0);
			child.SetParent(null);
			Destroy(child.gameObject);
		}
		
		// get all files
		string[] files = Directory.GetFiles(LevelSerializer.GetLevelFolder(), "*.lvl", SearchOption.TopDirectoryOnly);
		
		List<string> displayedNames = new List<string>();
		
		for(int i=0; i<files.Length; i++) {
			var button = Instantiate<Button>(LoadButtonPrefab);
			string displayName = LevelSerializer.GetLevelName(Path.GetFileNameWithoutExtension(files[i]));
			string baseName = displayName;
			int tryCounter = 1;
			while(displayedNames.Contains(displayName.ToUpperInvariant())) {
				// add (N) to make it unique
				displayName = baseName + " (" + (++tryCounter) + ")";
			}
			displayedNames.Add(displayName.ToUpperInvariant());
			
			button.GetComponentInChildren<LoadLevel_Entry>().LabelRef.text = displayName;
			button.transform.SetParent(LoadPanelContentRoot, false);
			
			// The for-loop counter is shared across iterations, so each listener needs its own
			// copy of the path instead of reading files[i] when clicked.
			string localFile = files[i];
			// set on click
			button.onClick.AddListener(delegate {
				InputOwner.PopOwner(LoadPanel);
				
				HideDataPanel();
				LoadLevel(localFile);
				
			});
		}
		
		// select topmost entry
		if(LoadPanelContentRoot.childCount > 0) {
			var selectInst = LoadPanelContentRoot.GetChild(0).gameObject;
			EventSystem.current.SetSelectedGameObject(selectInst);
			ISelectHandler selectPH = selectInst.GetComponent<ISelectHandler>();
			if(selectPH != null) {
				selectPH.OnSelect(null);
			}
		}
		
		// Input ownership is pushed only after the list is built and the first entry is focused.
		InputOwner.PushOwner(LoadPanel);
	}
	
	void _hideLoadPanel() {
		LoadPanel.SetActive(false);
		ShowDataPanel();
	}
	
	public void DataClosePressed() {
		HideDataPanel();
		ShowMenu();
	}
	
	
	
	
	/// <summary>
	/// Resets the changed flag and clears the old widgets. The caller then adds rows through the
	/// ObjectSettingsAdd* methods on this menu, and a Done button is always added last, so the
	/// container always has at least one child for GetChild(0) below.
	/// </summary>
	public void ShowObjectSettingsPanel(PlaceableObject obj, Action<EditMenu> addButtonsFunction, Action<bool> onDismissed) {
		ObjectSettingsChanged = false;
		ObjectSettingsPanel.SetActive(true);
		InputOwner.PushOwner(ObjectSettingsPanel);
		
		m_objectSettingsDismissedCallback = onDismissed;
		
		_cleanupObjectSettingsPanel();
		
		if(addButtonsFunction != null) {
			addButtonsFunction(this);
		}
		
		ObjectSettingsAddButton("edit_obj_settings_done", ObjectSettingsDonePressed);
		
		// target up and down to next/previous element on parent
		Transform lastParent = null;
		Transform nextParent = null;
		for(int i=0; i<ObjectSettingsContainerRoot.childCount; ++i) {
			var child = ObjectSettingsContainerRoot.GetChild(i);
			
			// lastParent = last known parent, already defined
			
			// get next parent
			if(i < ObjectSettingsContainerRoot.childCount-1) {
				nextParent = ObjectSettingsContainerRoot.GetChild(i+1);
			}
			else {
				nextParent = null;	
			}
			
			var selectables = child.GetComponentsInChildren<Selectable>();
			
			var nextSel = nextParent != null ? nextParent.GetComponentInChildren<Selectable>() : null;
			var lastSel = lastParent != null ? lastParent.GetComponentInChildren<Selectable>() : null;
			
			// assign nav
			foreach(var sel in selectables) {
				var nav = sel.navigation;
				
				// Automatic navigation is frozen into explicit links once, so existing explicit
				// left and right links are kept and only up and down are overridden.
				if(nav.mode != Navigation.Mode.Explicit) {
					// fill in explicit nav with default behavior
					nav.mode = Navigation.Mode.Explicit;
					nav.selectOnLeft = sel.FindSelectableOnLeft();
					nav.selectOnRight = sel.FindSelectableOnRight();
					nav.selectOnUp = sel.FindSelectableOnUp();
					nav.selectOnDown = sel.FindSelectableOnDown();
				}

				if(nextSel != null) {
					nav.selectOnDown = nextSel;
				}
				if(lastSel != null) {
					nav.selectOnUp = lastSel;
				}
				sel.navigation = nav;
			}

			lastParent = child;
		}
		
		// select topmost entry
		var selectParent = ObjectSettingsContainerRoot.GetChild(0);
		var selectThis = selectParent.GetComponent<ISelectHandler>();
		// select own child if needed
		if(selectThis == null && selectParent.childCount > 0) {
			selectParent = selectParent.GetChild(0);
			selectThis = selectParent.GetComponent<ISelectHandler>();
		}
		if(selectThis != null) {
			EventSystem.current.SetSelectedGameObject(selectParent.gameObject);
			selectThis.OnSelect(null);
		}
	}
	
	void _cleanupObjectSettingsPanel() {
		while(ObjectSettingsContainerRoot.childCount > 0) {
			var child = ObjectSettingsContainerRoot.GetChild(0);
			child.SetParent(null);
			Destroy(child.gameObject);
		}
	}
	
	public void HideObjectSettingsPanel() {
		ObjectSettingsPanel.SetActive(false);
		InputOwner.PopOwner(ObjectSettingsPanel);
		if(m_objectSettingsDismissedCallback != null) {
			m_objectSettingsDismissedCallback(ObjectSettingsChanged);
		}
	}
	public bool ObjectSettingsMenuIsShowing { get { return ObjectSettingsPanel.activeSelf; } }
	
	
	/// <summary>
	/// Rows appear in call order, and that order is the up/down navigation order. onPressed is
	/// invoked without a null check when clicked.
	/// </summary>
	public void ObjectSettingsAddButton(string buttonText, Action onPressed) {
		var instance = GameObject.Instantiate(ObjectSettingsPrefabButton);
		instance.GetComponentInChildren<TextMeshProUGUI>().text = LocManager.Instance.Translate(buttonText);
		instance.onClick.AddListener(delegate() {
			onPressed();
		});
		instance.transform.SetParent(ObjectSettingsContainerRoot, false);
	}
	
	public void ObjectSettingsAddCurveSelect(string curveName, CurveAsset[] options, string initialSelection, Action<string> selectionChanged) {
		var instance = GameObject.Instantiate<UICurveSelect>(ObjectSettingsPrefabCurveSelect);
		instance.transform.SetParent(ObjectSettingsContainerRoot, false);

		instance.SetCurves(curveName, options, initialSelection, selectionChanged);
	}
	
	public void ObjectSettingsAddSlider(string valueName, float min, float max, bool wholeNumbers, float startVal, Action<float> valueChanged, Func<float, string> displayValProvider) {
		var instance = GameObject.Instantiate<UISlider>(ObjectSettingsPrefabSlider);
		instance.SetupSlider(valueName, min, max, wholeNumbers, startVal, valueChanged, displayValProvider);
		instance.transform.SetParent(ObjectSettingsContainerRoot, false);
	}
	
	public void ObjectSettingsAddDropdown(string valueName, string[] options, int selectedOption, Action<int> valueChanged) {
		var instance = GameObject.Instantiate<UIDropdown>(ObjectSettingsPrefabDropdown);
		instance.SetupDropdown(valueName, options, selectedOption, valueChanged);
		instance.transform.SetParent(ObjectSettingsContainerRoot, false);
	}
	
	public void ObjectSettingsAddToggle(string valueName, bool startOn, Action<bool> valueChanged) {
		var instance = GameObject.Instantiate(ObjectSettingsPrefabToggle);
		instance.SetupToggle(valueName, startOn, valueChanged);
		instance.transform.SetParent(ObjectSettingsContainerRoot, false);
	}
	
	/// <summary>
	/// The destination label falls back to the untranslated "NONE" when there is no destination.
	/// srcRef is read without a check, so it must be non-null.
	/// </summary>
	public void ObjectSettingsAddSignalConnection(SignalSource srcRef, SignalProcessor destRef, Action onReconnect, Action onDisconnect) {
		var instance = GameObject.Instantiate(ObjectSettingsPrefabSignalConnection);
		// showing: from -> to
		string fromName = LocManager.Instance.Translate(srcRef.ConnectionLabel);
		string toName = "NONE";
		if(destRef != null) {
			toName = LocManager.Instance.Translate(destRef.ConnectionLabel);
		}
		
		string connectionDesc = LocManager.Instance.FormatTranslation("edit_obj_settings_signal_format", fromName, toName);
		
		instance.SetupUI(connectionDesc, onReconnect, onDisconnect);
		instance.transform.SetParent(ObjectSettingsContainerRoot, false);
	}
	
	public void ObjectSettingsDonePressed() {
		HideObjectSettingsPanel();
	}
	
	/// <summary>
	/// The ribbon is hidden while either mode is active. Each prompt is refreshed only for its
	/// active mode, using the current glyph strings for the "MultiSelect" and "Select" actions.
	/// Passing false for both restores the ribbon and hides both prompts.
	/// </summary>
	public void SetMultiSelect(bool selecting, bool movingRotating = false) {
		if(selecting || movingRotating) {
			SetRibbonVisible(false);
		}
		else {
			SetRibbonVisible(true);
		}

		MultiSelect_Selecting.SetActive(selecting);
		MultiSelect_Moving.SetActive(movingRotating);
		
		if(selecting) {
			MultiSelect_SelectingPrompt.text = LocManager.Instance.FormatTranslation("editor_multiselect_selecting", InputGlyphHelper.Instance.GetGlyphStringForUI("MultiSelect"));
		}
		if(movingRotating) {
			MultiSelect_MovingPrompt.text = LocManager.Instance.FormatTranslation("editor_multiselect_movingrotating", InputGlyphHelper.Instance.GetGlyphStringForUI("Select"));
		}
	}
}
