/*
 * Drives the level editor: each frame it reads Rewired actions for the main cursor to move,
 * rotate, select, add and remove placeable objects, and it runs a multi-select mode in which a
 * group of objects follows the cursor. Edits are bracketed by full-level JSON snapshots:
 * _markPotentialUndo captures the level before a change, _stackPendingUndo pushes it, and undo and
 * redo swap snapshots between two stacks and rebuild the level through LoadLevelData. Save, load,
 * new and delete requests arrive from the edit menu through DataAction and go through
 * LevelSerializer. The object settings panel built here lets a selected object become the level
 * goal or a checkpoint, and lets its signal connections to other objects be added, changed or
 * removed. OnStateChange switches the editor on and off by enabling this component, and Unity
 * calls Update only while it is enabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Cinemachine;
using Rewired;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
///
/// ManagerEditor handles interactions from the player that are specific to building or
/// modifying gameplay.
///
/// 
/// Protocol:
/// 
/// A) JSON Save Data Format 
/// ManagerEditor will both save data out (via user action) and load in data (from a json file).
/// This conversion is handled through LevelSerializer.
/// 
/// </summary>
public class ManagerEditor : IGameStateReactor {

    public EditMenu EditMenuRef;

    public EditorCursor MainCursorRef;
    public CinemachineVirtualCamera EditorCamRef;

    /// <summary>
    /// Parent of the level's placeable objects; it is the root that every snapshot serializes and
    /// every load rebuilds into.
    /// </summary>
    public Transform LevelRoot;
    /// <summary>
    /// Passed with LevelRoot to the serializer whenever the scene is cleaned up or deserialized.
    /// </summary>
    public Transform GymnastStartPosRef;

    /// <summary>
    /// Marker that _refreshLevelGoal shows just in front of the current win target and hides when
    /// there is none.
    /// </summary>
    public GameObject LevelGoalObject;

    /// <summary>
    /// Shared popup reused for object removal and file deletion; each use overwrites its keys and
    /// OnResult callback before calling Show.
    /// </summary>
    public ConfirmationPopup ConfirmationRef;

    /// <summary>
    /// Chooses which modifier action ModifierHeld reads.
    /// </summary>
    public enum ModifierSide {
        Left = 0, 
        Right = 1
    }

    /// <summary>
    /// One entry of a multi-selection: startPos and startRot hold the object's offset from the
    /// cursor in position and z angle, and the list is handed with these offsets to the cursor's
    /// multi-edit movement and rotation calls.
    /// </summary>
    public class MultiSelectObject {
        public PlaceableObject obj;
        public Vector3 startPos;
        public float startRot;
    }

    /// <summary>
    /// Rewired player index, read in Start to find the input player.
    /// </summary>
    [NonSerialized] public int PlayerId;

    private Player m_InputPlayer;
    /// <summary>
    /// Rewired action ids, looked up by name once in Start and used for every later button and axis
    /// query.
    /// </summary>
    private int m_inputHorizontal;
    private int m_inputVertical;
    private int m_inputRotate;
    private int m_inputSelect;
    private int m_inputRemove;
    private int m_inputAdd;
    private int m_inputMenu;
    private int m_inputToggleRotSnap;
    private int m_inputTogglePosSnap;
    private int m_inputZoomIn;
    private int m_inputZoomOut;
    private int m_inputModifierLeft;
    private int m_inputModifierRight;
    private int m_inputUndo;
    private int m_inputRedo;
    private int m_inputCancel;
    private int m_inputMultiSelect;

    /// <summary>
    /// A level snapshot: levelData is the whole level serialized to JSON, and actionDescription is
    /// the localization key logged when the step is pushed, undone or redone.
    /// </summary>
    protected class UndoStep {
        public string actionDescription;
        public string levelData;
    }
    /// <summary>
    /// Undo holds states to return to; redo holds states that were current when an undo ran.
    /// Pushing a step with invalidateRedo empties redo.
    /// </summary>
    [NonSerialized] private Stack<UndoStep> m_UndoStack = new Stack<UndoStep>();
    /// <summary>
    /// Snapshot taken before a possible edit; it becomes null after _stackPendingUndo, so a second
    /// push without a new mark does nothing.
    /// </summary>
    [NonSerialized] private UndoStep m_PendingUndoStep = new UndoStep();
    [NonSerialized] private Stack<UndoStep> m_RedoStack = new Stack<UndoStep>();

    /// <summary>
    /// Bare file name without directory or extension; null means the level has no file yet, so the
    /// next save generates a name and Delete is ignored.
    /// </summary>
    private string m_SaveFilename = null;
    private bool m_HaveUnsavedChanges;

    /// <summary>
    /// Set when movement or rotation input passes the dead zone; decides whether dropping a
    /// selection or finishing a group edit pushes the pending snapshot.
    /// </summary>
    private bool m_didMoveOrRotate;
    /// <summary>
    /// None is single-object editing; Selecting means the multi-select button is held and select
    /// toggles objects in the list; MovingAndRotating means the listed objects follow the cursor
    /// until select is pressed.
    /// </summary>
    private enum MultiSelectStatus {
        None,
        Selecting,
        MovingAndRotating,
    }
    private MultiSelectStatus m_MultiState = MultiSelectStatus.None;
    [NonSerialized] private List<MultiSelectObject> m_MultiSelectionList = new List<MultiSelectObject>();

    /// <summary>
    /// Set in Start so the static ModifierHeld can reach the input player; if several instances
    /// start, the last one wins.
    /// </summary>
    [NonSerialized] private static ManagerEditor m_ActiveInstance;

    /// <summary>
    /// Caches the input player and action ids; ModifierHeld reads them through m_ActiveInstance, so
    /// it reports false until some instance has run Start.
    /// </summary>
    private void Start() {
        m_ActiveInstance = this;

        // get player + action ids
        m_InputPlayer = ReInput.players.GetPlayer(PlayerId);

        m_inputHorizontal = ReInput.mapping.GetActionId("CursorX");
        m_inputVertical = ReInput.mapping.GetActionId("CursorY");
        m_inputRotate = ReInput.mapping.GetActionId("Rotate");
        m_inputSelect = ReInput.mapping.GetActionId("Select");
        m_inputRemove = ReInput.mapping.GetActionId("Delete");
        m_inputAdd = ReInput.mapping.GetActionId("Add");
        m_inputMenu = ReInput.mapping.GetActionId("EditorMenu");
        m_inputToggleRotSnap = ReInput.mapping.GetActionId("EditorToggleRotSnap");
        m_inputTogglePosSnap = ReInput.mapping.GetActionId("EditorTogglePosSnap");
        m_inputZoomIn = ReInput.mapping.GetActionId("EditorZoomIn");
        m_inputZoomOut = ReInput.mapping.GetActionId("EditorZoomOut");
        m_inputModifierLeft = ReInput.mapping.GetActionId("EditorModifierLeft");
        m_inputModifierRight = ReInput.mapping.GetActionId("EditorModifierRight");
        m_inputUndo = ReInput.mapping.GetActionId("EditorUndo");
        m_inputRedo = ReInput.mapping.GetActionId("EditorRedo");
        m_inputCancel = ReInput.mapping.GetActionId("UICancel");
        m_inputMultiSelect = ReInput.mapping.GetActionId("MultiSelect");
    }

    /// <summary>
    /// Lets other code query a modifier button without a reference to the editor.
    /// </summary>
    public static bool ModifierHeld(ModifierSide side) {
        if (m_ActiveInstance == null) {
            return false;
        }

        var actionId = side == ModifierSide.Left ? m_ActiveInstance.m_inputModifierLeft : m_ActiveInstance.m_inputModifierRight;
        return m_ActiveInstance.m_InputPlayer.GetButton(actionId);
    }

    /// <summary>
    /// Entering the editor resets the time scale to normal speed, gives every EditorCursor a
    /// back-reference, shows the edit menu with only its ribbon, enables player 0's Editor map and
    /// raises the camera priority to 50 so Cinemachine switches to the editor camera. Any other
    /// state hides the menu, disables the map, lowers the priority to 0, hides the goal marker and
    /// disables this component.
    /// </summary>
    public override void OnStateChange(GameState state) {
        if (state == GameState.Editor) {
            Time.timeScale = 1.0f;

            EditorCursor inputOwner = null;
            foreach (EditorCursor cursor in FindObjectsOfType<EditorCursor>()) {
                cursor.ManagerRef = this;

                // The first cursor returned by FindObjectsOfType becomes the input owner.
                if (inputOwner == null) {
                    inputOwner = cursor;
                }
            }


            EditMenuRef.Show();
            EditMenuRef.HideMenu();
            EditMenuRef.HideAddPanel();
            EditMenuRef.HideDataPanel();
            EditMenuRef.HideObjectSettingsPanel();
            EditMenuRef.SetDataCallback(DataAction);
            EditMenuRef.SetRibbonVisible(true);
            EditMenuRef.DeleteButton.interactable = false;

            ReInput.players.GetPlayer(0).controllers.maps.SetMapsEnabled(true, "Editor");

            EditorCamRef.Priority = 50;

            _refreshLevelGoal();

            StartCoroutine(_setInputOwner(inputOwner));
            enabled = true;
        }
        else {
            EditMenuRef.Hide();

            ReInput.players.GetPlayer(0).controllers.maps.SetMapsEnabled(false, "Editor");

            EditorCamRef.Priority = 0;

            LevelGoalObject.SetActive(false);

            enabled = false;
        }
    }

    /// <summary>
    /// Handles input in a fixed order each frame: multi-select state, movement, rotation, zoom,
    /// select, cancel, add, remove, snap toggles, menu, then undo and redo. Almost every block
    /// first checks that the main cursor owns input, so while a panel or popup holds ownership
    /// these actions are ignored; only the menu button is read regardless.
    /// </summary>
    private void Update() {

        // check for multi selection
        if (InputOwner.IsOwner(MainCursorRef.gameObject)) {
            bool wasHoldingMulti = m_InputPlayer.GetButton(m_inputMultiSelect);
            bool isHoldingMulti = m_InputPlayer.GetButton(m_inputMultiSelect);

            // check if holding maps_multi_select and nothing selected to then start multi 
            // select
            if (isHoldingMulti && m_MultiState == MultiSelectStatus.None && MainCursorRef.ActiveObject == null) {
                // Selecting starts only when no object is held, and it begins with an empty list.
                m_MultiState = MultiSelectStatus.Selecting;
                EditMenuRef.SetMultiSelect(true);
                m_MultiSelectionList.Clear();
            }

            // check if stopped holding 
            if (!wasHoldingMulti && m_MultiState == MultiSelectStatus.Selecting) {
                // Releasing the button with at least one object listed takes an undo snapshot and
                // switches to moving the group; releasing with none returns to None.
                if (m_MultiSelectionList.Count > 0) {
                    // start multi move
                    m_MultiState = MultiSelectStatus.MovingAndRotating;
                    EditMenuRef.SetMultiSelect(false, true);
                    _markPotentialUndo("editor_undo_action_multi_manipulate");

                    // start the cursor movement state
                    MainCursorRef.StartMultiEdit();

                    // for each selected object, store the start position as the offset from the cursor
                    foreach (MultiSelectObject obj in m_MultiSelectionList) {
                        // Offsets are recomputed from the cursor's current pose, replacing those
                        // stored when each object was added. Example: object at (3,2,0) with z
                        // angle 90 and cursor at (1,1,0) with z angle 30 give startPos (2,1,0) and
                        // startRot 60.
                        obj.startPos = obj.obj.transform.position - MainCursorRef.transform.position;
                        obj.startRot = obj.obj.transform.localEulerAngles.z - MainCursorRef.transform.localEulerAngles.z;
                    }
                }
                else {
                    // cancel
                    m_MultiState = MultiSelectStatus.None;
                    EditMenuRef.SetMultiSelect(false, false);
                }
            }
        }

        // inputs (not when the menu is up)
        if (InputOwner.IsOwner(MainCursorRef.gameObject)) {
            // directions
            Vector2 deltaVec = m_InputPlayer.GetAxis2D(m_inputHorizontal, m_inputVertical);
            // Input below 0.05 in magnitude is ignored as a dead zone.
            if (deltaVec.magnitude > 0.05f) {
                // Outside group moves the cursor moves alone or carries its held object, and the
                // goal marker is refreshed only when the held object is the win target; a group
                // move always refreshes it, since the group may contain the target.
                if (m_MultiState == MultiSelectStatus.None || m_MultiState == MultiSelectStatus.Selecting) {
                    MainCursorRef.ProcessMovement(deltaVec);
                    if (MainCursorRef.ActiveObject != null && MainCursorRef.ActiveObject.gameObject == LevelData.Instance.winTarget) {
                        _refreshLevelGoal();
                    }
                }
                else if (m_MultiState == MultiSelectStatus.MovingAndRotating) {
                    MainCursorRef.ProcessMovementMulti(deltaVec, m_MultiSelectionList);
                    _refreshLevelGoal();
                }
                
                // Movement in any state sets the flag, so the next drop or group finish knows to
                // push its snapshot.
                m_didMoveOrRotate = true;
            }
        }

        if (InputOwner.IsOwner(MainCursorRef.gameObject)) {
            // rotation
            float rotation = -m_InputPlayer.GetAxis(m_inputRotate);
            if (Mathf.Abs(rotation) > 0.05f) {
                if (m_MultiState == MultiSelectStatus.None || m_MultiState == MultiSelectStatus.Selecting) {
                    MainCursorRef.ProcessRotation(rotation);
                    if (MainCursorRef.ActiveObject != null && MainCursorRef.ActiveObject.gameObject == LevelData.Instance.winTarget) {
                        _refreshLevelGoal();
                    }
                }
                else if (m_MultiState == MultiSelectStatus.MovingAndRotating) {
                    MainCursorRef.ProcessRotationMulti(rotation, m_MultiSelectionList);
                    _refreshLevelGoal();
                }
                m_didMoveOrRotate = true;
            }
        }

        if (InputOwner.IsOwner(MainCursorRef.gameObject)) {
            // zoom
            float zoom = m_InputPlayer.GetAxis(m_inputZoomIn) - m_InputPlayer.GetAxis(m_inputZoomOut);
            if (Mathf.Abs(zoom) > 0.05f) {
                MainCursorRef.ProcessZoom(zoom);
            }
        }

        if (InputOwner.IsOwner(MainCursorRef.gameObject)) {
            // only update the cursor pending object here, after all movement processing is done this frame
            MainCursorRef.UpdatePendingObject();

            // accept the selection
            bool selectPressed = m_InputPlayer.GetButtonDown(m_inputSelect);

            // multi selection logic
            if (m_MultiState == MultiSelectStatus.Selecting) {
                // In Selecting, select toggles the object under the cursor: it is added with a
                // highlight, or removed and unhighlighted if it is already listed.
                if (selectPressed) {
                    if (MainCursorRef.PendingObject != null) {
                        // see if in the current list of selected objects
                        var exists = false;
                        foreach (var obj in m_MultiSelectionList) {
                            if (obj.obj == MainCursorRef.PendingObject) {
                                exists = true;
                                break;
                            }
                        }

                        if (!exists) {
                            MainCursorRef.AddHighlight(MainCursorRef.PendingObject);

                            var addObj = new MultiSelectObject();
                            addObj.obj = MainCursorRef.PendingObject;
                            addObj.startPos = addObj.obj.transform.position - MainCursorRef.transform.position;
                            // This rotation is replaced by a cursor-relative one when the group
                            // starts moving.
                            addObj.startRot = addObj.obj.transform.localEulerAngles.z;

                            m_MultiSelectionList.Add(addObj);
                        }
                        else {
                            MainCursorRef.RemoveHighlight(MainCursorRef.PendingObject);

                            // if it was already in the list, remove from the list (toggle)
                            foreach (var obj in m_MultiSelectionList) {
                                if (obj.obj == MainCursorRef.PendingObject) {
                                    // The loop breaks right after Remove, so the enumerator is
                                    // never advanced over the changed list.
                                    m_MultiSelectionList.Remove(obj);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            else if (m_MultiState == MultiSelectStatus.MovingAndRotating) {
                // user clicked again to finish editing all the multiselected objects
                if (selectPressed) {
                    // Finishing a group edit clears the highlights and the list, and pushes the
                    // snapshot taken at the start only if the group moved or rotated; otherwise
                    // the next mark overwrites it.
                    m_MultiState = MultiSelectStatus.None;

                    foreach (var obj in m_MultiSelectionList) {
                        MainCursorRef.RemoveHighlight(obj.obj);
                    }
                    m_MultiSelectionList.Clear();
                    EditMenuRef.SetMultiSelect(false);

                    if (m_didMoveOrRotate) {
                        _stackPendingUndo(true);
                        m_didMoveOrRotate = false;
                    }
                }
            }
            else {
                // Single-object editing: select drops the held object or picks up the pending one,
                // and in both cases it also requires InputOwner's 0.1 second elapsed check on the
                // cursor to pass.
                if (MainCursorRef.ActiveObject != null) {
                    if (selectPressed && InputOwner.IsOwnerAndTimeHasElapsed(MainCursorRef.gameObject, 0.1f)) {
                        MainCursorRef.DropSelection();

                        if (m_didMoveOrRotate) {
                            _stackPendingUndo(true);
                            m_didMoveOrRotate = false;
                        }
                    }
                }
                else {
                    if (MainCursorRef.PendingObject != null) {
                        if (selectPressed && InputOwner.IsOwnerAndTimeHasElapsed(MainCursorRef.gameObject, 0.1f)) {
                            // Picking up takes a snapshot at once and clears the move flag; the
                            // snapshot is pushed only if the object is moved or rotated before it
                            // is dropped.
                            MainCursorRef.SelectPending();

                            // mark a potential undo step in case they move/rotate it
                            _markPotentialUndo("editor_undo_action_move_rotate");
                            m_didMoveOrRotate = false;
                        }
                    }
                }
            }
        }

        if (InputOwner.IsOwner(MainCursorRef.gameObject)) {
            // Setting CancelProcessed marks this press as handled, so other code checking the flag
            // leaves it alone.
            if (m_InputPlayer.GetButtonDown(m_inputCancel) && !UIFrameCheck.Instance.CancelProcessed) {
                UIFrameCheck.Instance.CancelProcessed = true;
                MainCursorRef.ProcessCancel();
            }
        }

        if (InputOwner.IsOwner(MainCursorRef.gameObject)) {
            if (MainCursorRef.ActiveObject == null) {
                // With nothing held, Add opens the add panel; with an object held, it commits any
                // pending move, takes a new snapshot for settings changes and opens that object's
                // settings panel.
                if (m_InputPlayer.GetButtonDown(m_inputAdd)) {
                    AddPressed();
                }
            }
            else {
                if (m_InputPlayer.GetButtonDown(m_inputAdd)) {
                    if (m_didMoveOrRotate) {
                        _stackPendingUndo(true);
                        m_didMoveOrRotate = false;
                    }

                    _markPotentialUndo("editor_undo_action_changed_settings");
                    EditMenuRef.ShowObjectSettingsPanel(MainCursorRef.ActiveObject, _addObjectSettings, _objectSettingsDismissed);
                }
            }
        }

        // Removal needs a held object that allows removal, and goes through a confirmation popup
        // whose answer reaches _removeConfirmation.
        if (InputOwner.IsOwner(MainCursorRef.gameObject) && MainCursorRef.ActiveObject != null && MainCursorRef.ActiveObject.CanBeRemoved) {
            if (m_InputPlayer.GetButtonDown(m_inputRemove)) {
                ConfirmationRef.messageKey = "editor_confirmation_delete_obj";
                ConfirmationRef.okKey = "editor_confirmation_delete_obj_ok";
                ConfirmationRef.cancelKey = "editor_confirmation_delete_obj_cancel";
                ConfirmationRef.OnResult = _removeConfirmation;
                ConfirmationRef.Show();
            }
        }

        if (InputOwner.IsOwner(MainCursorRef.gameObject)) {
            if (m_InputPlayer.GetButtonDown(m_inputTogglePosSnap)) {
                MainCursorRef.ToggleSnapPosition();
            }

            if (m_InputPlayer.GetButtonDown(m_inputToggleRotSnap)) {
                MainCursorRef.ToggleSnapRotation();
            }
        }

        // process button presses (not owned by a single cursor)
        if (m_InputPlayer.GetButtonDown(m_inputMenu)) {
            MenuPressed();
        }

        if (InputOwner.IsOwner(MainCursorRef.gameObject)) {
            // Undo pops a snapshot, pushes the current level onto redo under the same description,
            // then rebuilds the level from the popped data. Example: after adding A and then B,
            // the top of the undo stack is the level with only A; one undo pushes the level with A
            // and B onto redo and loads the level with only A.
            if (m_InputPlayer.GetButtonDown(m_inputUndo)) {
                if (m_UndoStack.Count > 0) {
                    UndoStep step = m_UndoStack.Pop();
                    var redoStep = new UndoStep();
                    redoStep.actionDescription = step.actionDescription;
                    redoStep.levelData = LevelSerializer.SerializeToJson(LevelRoot);
                    m_RedoStack.Push(redoStep);

                    LoadLevelData(step.levelData);

                    Debug.Log("UNDO: " + step.actionDescription);
                    EditMenuRef.Log(LocManager.Instance.FormatTranslation("editor_undo_log", LocManager.Instance.Translate(step.actionDescription)));
                }
            }

            if (m_InputPlayer.GetButtonDown(m_inputRedo)) {
                // Redo snapshots the current level onto undo without clearing redo, so further
                // redo steps stay available, and then loads the redo state.
                if (m_RedoStack.Count > 0) {
                    UndoStep step = m_RedoStack.Pop();
                    _markPotentialUndo(step.actionDescription);
                    _stackPendingUndo(false, false);

                    LoadLevelData(step.levelData);

                    Debug.Log("REDO: " + step.actionDescription);
                    EditMenuRef.Log(LocManager.Instance.FormatTranslation("editor_redo_log", LocManager.Instance.Translate(step.actionDescription)));
                }
            }
        }

        // Ribbon visibility follows input ownership only outside multi-select, leaving the menu as
        // SetMultiSelect left it during group work.
        if (m_MultiState == MultiSelectStatus.None) {
            EditMenuRef.SetRibbonVisible(InputOwner.IsOwner(MainCursorRef.gameObject));
        }
    }
    /// <summary>
    /// The snapshot is taken and pushed before the removal, so undo rebuilds the level as it was
    /// before the object was removed.
    /// </summary>
    private void _removeConfirmation(bool isOK) {
        if (isOK) {
            _markPotentialUndo("editor_undo_action_removed");
            _stackPendingUndo(true);
            RemovePlaceable(MainCursorRef.ActiveObject);
            MainCursorRef.DropSelection();
        }
    }

    /// <summary>
    /// Clears every owner, waits two frames, then makes the given cursor the owner, so cursor input
    /// resumes only after that delay.
    /// </summary>
    private IEnumerator _setInputOwner(EditorCursor cursor) {
        InputOwner.ClearAll();
        yield return null;
        yield return null;
        InputOwner.PushOwner(cursor.gameObject);
    }

    /// <summary>
    /// The menu button closes the main menu if it is open, otherwise closes the add panel if that
    /// is open, and otherwise opens the main menu.
    /// </summary>
    public void MenuPressed() {
        if (EditMenuRef.MenuIsShowing) {
            EditMenuRef.HideMenu();
        }
        else if (EditMenuRef.AddMenuIsShowing) {
            EditMenuRef.HideAddPanel();
        }
        else {
            EditMenuRef.ShowMenu();
        }
    }

    public void AddPressed() {
        EditMenuRef.ShowAddPanel(OnAddPressed);
    }

    /// <summary>
    /// OnRemoved is called for every object, but only objects with DeleteOnRemove lose their signal
    /// links, give up the win target and are destroyed; the rest stay in the scene.
    /// </summary>
    public void RemovePlaceable(PlaceableObject obj) {
        
        obj.OnRemoved();
        if (obj.DeleteOnRemove) {
            _removeAllSignalsConnectedTo(obj);
            if (LevelData.Instance.winTarget == obj.gameObject) {
                LevelData.Instance.winTarget = null;
                _refreshLevelGoal();
            }
            Destroy(obj.gameObject);
        }
    }

    /// <summary>
    /// The snapshot is pushed before the prop is loaded, so undo returns to the level without it;
    /// the new object spawns at the cursor with no rotation and is selected at once.
    /// </summary>
    public void OnAddPressed(string propAssetName) {
        EditMenuRef.HideAddPanel();

        _markPotentialUndo("editor_undo_action_add");
        _stackPendingUndo(true);

        PlaceableObject obj = PropFinder.Instance.LoadProp(propAssetName, LevelRoot, MainCursorRef.transform.position, Quaternion.identity, GameState.Editor);
        MainCursorRef.Select(obj);
    }

    public void CleanupScene() {
        LevelSerializer.CleanupScene(LevelRoot, GymnastStartPosRef);
        MainCursorRef.DropSelection();
    }

    /// <summary>
    /// SaveAs forgets the filename so _save generates a new one, while Save reuses it. Save and
    /// Load enable the delete button, and Delete opens its confirmation only when a filename is
    /// known.
    /// </summary>
    public void DataAction(EditMenu.DataAction action, string param) {
        if (action == EditMenu.DataAction.Save || action == EditMenu.DataAction.SaveAs) {
            if (action == EditMenu.DataAction.SaveAs) {
                m_SaveFilename = null;
            }
            _save();
            EditMenuRef.DeleteButton.interactable = true;
        }
        else if (action == EditMenu.DataAction.Load) {
            LoadLevelFile(param);
            GameModeManager.Instance.ResetState();
            EditMenuRef.DeleteButton.interactable = true;
        }
        else if (action == EditMenu.DataAction.New) {
            _newScene("editor_log_new_scene");
        }
        else if (action == EditMenu.DataAction.Delete) {
            if (m_SaveFilename != null) {
                // preLocalized marks these strings as already translated, unlike the bare keys
                // used for object removal.
                ConfirmationRef.preLocalized = true;
                ConfirmationRef.messageKey = LocManager.Instance.FormatTranslation("editor_confirmation_delete", LevelData.Instance.levelName);
                ConfirmationRef.okKey = LocManager.Instance.Translate("editor_confirmation_delete_ok");
                ConfirmationRef.cancelKey = LocManager.Instance.Translate("editor_confirmation_delete_cancel");
                ConfirmationRef.OnResult = _deleteConfirmation;
                ConfirmationRef.Show();
            }
        }
    }

    /// <summary>
    /// Deletes the file if it exists, then resets to a new empty scene, which also clears both undo
    /// stacks.
    /// </summary>
    private void _deleteConfirmation(bool confirmed) {
        if (confirmed) {
            var fullPath = LevelSerializer.GeneratePath(m_SaveFilename);
            if (File.Exists(fullPath)) {
                File.Delete(fullPath);
            }

            _newScene("editor_log_deleted_scene");

            EditMenuRef.HideMenu();
        }
    }

    /// <summary>
    /// Resets the scene and editor state: no filename, no unsaved changes, empty undo and redo
    /// stacks, and no win target.
    /// </summary>
    private void _newScene(string logMsg) {
        CleanupScene();
        m_SaveFilename = null;

        EditMenuRef.LevelNameField.text = LevelData.Instance.levelName;
        EditMenuRef.DeleteButton.interactable = false;
        m_HaveUnsavedChanges = false;

        EditMenuRef.Log(LocManager.Instance.Translate(logMsg));
        EditMenuRef.SetFileStatus(false, "", "", m_HaveUnsavedChanges);

        m_UndoStack.Clear();
        m_RedoStack.Clear();

        LevelData.Instance.winTarget = null;
        _refreshLevelGoal();
    }

    /// <summary>
    /// Only the bare file name is kept, and the full path is rebuilt from it by GeneratePath. Undo
    /// history is cleared because the earlier snapshots belong to the previous level.
    /// </summary>
    public void LoadLevelFile(string levelFile) {
        m_SaveFilename = Path.GetFileNameWithoutExtension(levelFile);
        string fileContents = File.ReadAllText(LevelSerializer.GeneratePath(m_SaveFilename));
        LoadLevelData(fileContents);

        m_HaveUnsavedChanges = false;
        EditMenuRef.Log(LocManager.Instance.FormatTranslation("editor_log_loaded_level", LevelData.Instance.levelName));
        EditMenuRef.SetFileStatus(true, LevelData.Instance.levelName, m_SaveFilename, m_HaveUnsavedChanges);
        
        m_UndoStack.Clear();
        m_RedoStack.Clear();
    }

    /// <summary>
    /// Clears the current level and rebuilds it from JSON; undo and redo call it as well, so it
    /// leaves the stacks and the filename alone.
    /// </summary>
    public void LoadLevelData(string jsonData) {
        LevelSerializer.CleanupScene(LevelRoot, GymnastStartPosRef);
        LevelSerializer.Deserialize(LevelRoot, GymnastStartPosRef, jsonData, GameState.Editor);

        EditMenuRef.LevelNameField.text = LevelData.Instance.levelName;

        _refreshLevelGoal();
    }

    /// <summary>
    /// The name field is copied into the level before a filename is generated, since the generated
    /// name uses it.
    /// </summary>
    private void _save() {
        LevelData.Instance.levelName = EditMenuRef.LevelNameField.text;

        if (m_SaveFilename == null) {
            m_SaveFilename = _generateFilename();
        }

        LevelSerializer.Serialize(LevelRoot, m_SaveFilename);
        m_HaveUnsavedChanges = false;
        EditMenuRef.Log(LocManager.Instance.FormatTranslation("editor_log_saved_level", LevelData.Instance.levelName));
        EditMenuRef.SetFileStatus(true, LevelData.Instance.levelName, m_SaveFilename, m_HaveUnsavedChanges);
    }

    /// <summary>
    /// Builds a name from the current time and the level name, then appends the first version
    /// number with no existing file. Example: 42 ms, 7 s and 3 min give a prefix starting
    /// 000420703, followed by day, month and a four-digit year; the name "My Level. 2!" becomes
    /// "My-Level-2", so the first try ends in "My-Level-20" and, if that file exists, the next try
    /// ends in "My-Level-21".
    /// </summary>
    private string _generateFilename() {
        var now = System.DateTime.Now;
        string prefix = now.Millisecond.ToString("D5") +
                        now.Second.ToString("D2") +
                        now.Minute.ToString("D2") +
                        now.Day.ToString("D2") +
                        now.Month.ToString("D2") +
                        now.Year.ToString("D4");

        // Spaces become hyphens, and the other listed characters are dropped.
        string levelNameSafe = LevelData.Instance.levelName.Replace(" ", "-")
                                                     .Replace(".", "")
                                                     .Replace(",", "")
                                                     .Replace("\\", "")
                                                     .Replace("/", "")
                                                     .Replace("?", "")
                                                     .Replace("!", "")
                                                     .Replace(":", "")
                                                     .Replace("*", "")
                                                     .Replace("\"", "")
                                                     .Replace("<", "")
                                                     .Replace(">", "")
                                                     .Replace("|", "");
        var filename = prefix + "_" + levelNameSafe;

        var version = 0;
        // Versions are tried from 0 upward, and the loop stops at the first one with no file.
        while (true) {
            if (!File.Exists(LevelSerializer.GeneratePath(filename + version.ToString()))) {
                break;
            }
            ++version;
        }

        return filename + version.ToString();
    }

    // --------- object settings handlers

    private void _addObjectSettings(EditMenu menu) {
        // add a dropdown for whether this is the level goal
        var typeOptions = new List<string>();
        // Option 0 is always "no goal or checkpoint"; the goal and checkpoint entries are appended
        // only when the object supports them, and their indices are recorded, with -1 meaning
        // absent. Example: an object that can be the goal and has a checkpoint target gets goal 1
        // and checkpoint 2; one with only a checkpoint target gets checkpoint 1 and goal -1.
        typeOptions.Add(LocManager.Instance.Translate("edit_obj_settings_no_goal_or_checkpoint"));

        var levelGoalOption = -1;
        var checkpointOption = -1;

        // add level goal
        if (MainCursorRef.ActiveObject.CanBeLevelGoal) {
            typeOptions.Add(LocManager.Instance.Translate("edit_obj_settings_mark_as_goal"));
            levelGoalOption = typeOptions.Count - 1;
        }

        // add checkpoint
        var checkpointTarget = MainCursorRef.ActiveObject.GetComponent<ICheckpointTarget>();
        if (checkpointTarget != null) {
            typeOptions.Add(LocManager.Instance.Translate("edit_obj_settings_is_checkpoint"));
            checkpointOption = typeOptions.Count - 1;
        }

        // The dropdown opens on the object's current role: 1 when it is the win target, the
        // checkpoint index when it is a checkpoint, otherwise 0.
        var curSelection = 0;
        if (LevelData.Instance.winTarget == MainCursorRef.ActiveObject.gameObject) {
            curSelection = 1;
        }
        else if (checkpointTarget != null && checkpointTarget.IsCheckpoint()) {
            curSelection = checkpointOption;
        }

        // The callback compares the new value against the opening selection to flag a change, then
        // applies the chosen role. Each branch clears the other role first; choosing the goal
        // makes the level a Challenge, and clearing the goal through option 0 makes it FreePlay.
        menu.ObjectSettingsAddDropdown("edit_obj_settings_checkpoint_type", typeOptions.ToArray(), curSelection, (newVal) => {
            UnityEngine.Debug.Log("checkpoint status changed to " + newVal);

            if (newVal != curSelection) {
                EditMenu.ObjectSettingsChanged = true;
            }

            if (newVal == 0) {
                if (LevelData.Instance.winTarget == MainCursorRef.ActiveObject.gameObject) {
                    _removeWinTarget(MainCursorRef.ActiveObject.gameObject);
                    LevelData.Instance.winTarget = null;
                    _refreshLevelGoal();

                    LevelData.Instance.levelType = LevelData.LevelType.FreePlay;
                }
                if (checkpointTarget != null) {
                    checkpointTarget.SetAsCheckpoint(false);
                }
            }
            else if (newVal == levelGoalOption) {
                if (checkpointTarget != null) {
                    checkpointTarget.SetAsCheckpoint(false);
                }
                LevelData.Instance.winTarget = MainCursorRef.ActiveObject.gameObject;
                _markWinTarget(MainCursorRef.ActiveObject.gameObject);
                _refreshLevelGoal();

                LevelData.Instance.levelType = LevelData.LevelType.Challenge;
            }
            else if (newVal == checkpointOption) {
                if (LevelData.Instance.winTarget == MainCursorRef.ActiveObject.gameObject) {
                    _removeWinTarget(MainCursorRef.ActiveObject.gameObject);
                    LevelData.Instance.winTarget = null;
                    _refreshLevelGoal();
                }

                if (checkpointTarget != null) {
                    checkpointTarget.SetAsCheckpoint(true);
                }
            }
        });

        // add any other object-specific settings
        var targets = MainCursorRef.ActiveObject.GetComponentsInChildren<IObjectSettingsTarget>();
        // Every settings component in the object's children adds its own controls after the
        // dropdown.
        foreach (var target in targets) {
            target.AddObjectSettingsUI(menu);
        }

        // add custom signals if needed
        var signalSource = MainCursorRef.ActiveObject.GetComponentInChildren<SignalSource>();
        if (signalSource != null) {
            // add any existing connections
            var connections = signalSource.GetConnectedProcessors();
            for (int i=0; i<connections.Count; ++i) {
                // add a button for this connection
                int conIdx = i;
                // conIdx is a per-iteration copy, so each button's lambdas keep their own index;
                // capturing i would give every button the final loop count.
                menu.ObjectSettingsAddSignalConnection(signalSource, connections[i], () => { _changeSignalConnection(MainCursorRef.ActiveObject, conIdx); }, () => { _removeSignalConnection(MainCursorRef.ActiveObject, conIdx); });
            }

            // add the + button to add a new one if we haven't reacher the max
            if (connections.Count < signalSource.MaxOutputs) {
                // The add button appears only while the source has fewer connections than
                // MaxOutputs.
                menu.ObjectSettingsAddButton("edit_obj_settings_add_connection", () => { _addSignalConnection(MainCursorRef.ActiveObject); });
            }
        }
    }

    /// <summary>
    /// Pushes the snapshot taken when the panel opened only if something changed, then releases the
    /// object.
    /// </summary>
    private void _objectSettingsDismissed(bool changed) {
        if (changed) {
            _stackPendingUndo(true);
        }
        MainCursorRef.DropSelection();
    }

    private void _refreshLevelGoal() {
        if (LevelData.Instance.winTarget != null) {
            LevelGoalObject.SetActive(true);
            // The marker sits 0.5 units toward negative z from the win target; for example, a
            // target at (4,2,0) puts it at (4,2,-0.5).
            LevelGoalObject.transform.position = LevelData.Instance.winTarget.transform.position + new Vector3(0,0,-0.5f);
        }
        else {
            LevelGoalObject.SetActive(false);
        }
    }

    /// <summary>
    /// Replaces any earlier unpushed snapshot; the JSON is taken now, before the edit it guards.
    /// </summary>
    private void _markPotentialUndo(string action) {
        m_PendingUndoStep = new UndoStep();
        m_PendingUndoStep.actionDescription = action;
        m_PendingUndoStep.levelData = LevelSerializer.SerializeToJson(LevelRoot);
    }

    /// <summary>
    /// Pushes the pending snapshot once and then clears it. Redo passes invalidateRedo as false to
    /// keep its remaining steps; every other caller empties redo.
    /// </summary>
    private void _stackPendingUndo(bool doLog, bool invalidateRedo = true) {
        if (m_PendingUndoStep != null) {
            m_UndoStack.Push(m_PendingUndoStep);

            if (doLog) {
                EditMenuRef.Log(LocManager.Instance.Translate(m_PendingUndoStep.actionDescription));
            }

            // any new action resets the redo stack
            if (invalidateRedo) {
                m_RedoStack.Clear();
            }
        }

        m_PendingUndoStep = null;
    }

    // --- Signal Processor Connecting

    private void _addSignalConnection(PlaceableObject obj) {
        // Hides the settings panel and lets the cursor pick a signal processor input; cancelling
        // reselects the source and reopens its settings, and picking a target adds a connection
        // through index -1.
        EditMenuRef.HideObjectSettingsPanel();
        MainCursorRef.StartSpecialSelection(EditorCursor.SpecialSelectionTarget.SignalProcessorInput, true, true, () => { _cancelConnectionSelect(obj); }, (PlaceableObject target) => { _setConnection(obj, -1, target); });
    }

    private void _cancelConnectionSelect(PlaceableObject obj) {
        MainCursorRef.Select(obj);
        EditMenuRef.ShowObjectSettingsPanel(MainCursorRef.ActiveObject, _addObjectSettings, _objectSettingsDismissed);
    }

    /// <summary>
    /// Works like adding a connection, but picking a target replaces connection connectionID.
    /// </summary>
    private void _changeSignalConnection(PlaceableObject obj, int connectionID) {
        EditMenuRef.HideObjectSettingsPanel();
        MainCursorRef.StartSpecialSelection(EditorCursor.SpecialSelectionTarget.SignalProcessorInput, true, true, () => { _cancelConnectionSelect(obj); }, (PlaceableObject target) => { _setConnection(obj, connectionID, target); });
    }

    /// <summary>
    /// The snapshot brackets only the RemoveConnection call; the object is then reselected and its
    /// settings reopened so the panel shows the remaining connections.
    /// </summary>
    private void _removeSignalConnection(PlaceableObject obj, int connectionID) {
        _markPotentialUndo("editor_undo_removed_signal");
        EditMenuRef.HideObjectSettingsPanel();
        obj.GetComponentInChildren<SignalSource>().RemoveConnection(connectionID);
        _stackPendingUndo(true);
        MainCursorRef.Select(obj);
        EditMenuRef.ShowObjectSettingsPanel(MainCursorRef.ActiveObject, _addObjectSettings, _objectSettingsDismissed);
    }

    /// <summary>
    /// A negative index adds a connection and any other index replaces that one. If the object has
    /// no signal source or the target has no matching input processor, nothing changes and the
    /// panel is not reopened.
    /// </summary>
    private void _setConnection(PlaceableObject obj, int connectionIdx, PlaceableObject target) {
        var sigSrc = obj.GetComponentInChildren<SignalSource>();
        var sigProc = SignalProcessor.FindInputProcessor(target, sigSrc);
        if (sigSrc != null && sigProc != null) {
            if (connectionIdx < 0) {
                _markPotentialUndo("editor_undo_added_signal");
                sigSrc.AddConnection(sigProc);
                _stackPendingUndo(true);
            }
            else {
                _markPotentialUndo("editor_undo_changed_signal");
                sigSrc.SetConnection(connectionIdx, sigProc);
                _stackPendingUndo(true);
            }
            MainCursorRef.Select(obj);
            EditMenuRef.ShowObjectSettingsPanel(MainCursorRef.ActiveObject, _addObjectSettings, _objectSettingsDismissed);
        }
    }

    /// <summary>
    /// Clears the object's own outgoing connections by removing index 0 until none remain. Then,
    /// for every placeable with a signal source, it removes the first connection that points at
    /// this object's matching input processor.
    /// </summary>
    private void _removeAllSignalsConnectedTo(PlaceableObject obj) {
        // remove all our own
        var sigSrc = obj.GetComponentInChildren<SignalSource>();
        while(sigSrc != null && sigSrc.ConnectionCount > 0) {
            sigSrc.RemoveConnection(0);
        }

        // and remove any connections to us
        var allPlaceables = FindObjectsOfType<PlaceableObject>();
        foreach (var target in allPlaceables) {
            var signalSource = target.GetComponentInChildren<SignalSource>();
            if (signalSource == null) { continue; }

            var sigProc = SignalProcessor.FindInputProcessor(obj, signalSource);

            if (sigProc != null) {
                var connections = signalSource.GetConnectedProcessors();
                for (int i=0; i<connections.Count; ++i) {
                    if (connections[i] == sigProc) {
                        signalSource.RemoveConnection(i);
                        break;
                    }
                }

            }
        }
    }

    // --------

    private void _markWinTarget(GameObject obj) {
        // Only the first ILevelWinTarget found in the children is notified; the caller sets
        // LevelData's win target separately.
        var target = obj.GetComponentInChildren<ILevelWinTarget>();
        if (target != null) {
            target.SetAsWinTarget();
        }
    }

    /// <summary>
    /// Counterpart of _markWinTarget: it tells the same component that it has lost the role.
    /// </summary>
    private void _removeWinTarget(GameObject obj) {
        var target = obj.GetComponentInChildren<ILevelWinTarget>();
        if (target != null) {
            target.NoLongerWinTarget();
        }
    }

}
