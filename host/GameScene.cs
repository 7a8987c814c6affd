// Host: builds scene `game` as its inspector would: GameModeManager, the level root, ManagerGame with the game UI and
// its menus, ManagerEditor with the editor UI and cursor, replays, cameras, PropFinder with the prop prefabs, and the
// listeners the scene's buttons and fields hold.
using Cinemachine;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using static Host.Kit;

namespace Host
{
    /// <summary>
    /// Builds the scene that holds both play and editing, entirely in code. A hidden Prefabs holder
    /// keeps the templates, and the method also makes the replay and mode managers, the level root
    /// with the gymnast's start marker, three cameras and one 1920 by 1080 canvas for every menu.
    /// Build creates objects first and then hands references across: ManagerGame gets the gymnast,
    /// cameras, game UI, menus and replay manager, and ManagerEditor gets the editor UI,
    /// confirmation popup, editor camera, level root and cursor. The private helpers each build one
    /// block of UI and wire its buttons to the manager passed in. They leave the pause,
    /// level-complete and replay menus inactive. Creation order matters wherever a later object
    /// takes an earlier one and wherever Start order is relied on.
    /// </summary>
    public static class GameScene
    {
        public static void Build()
        {
            // Runs before anything else here. The glyph lookup further down reads an
            // InputGlyphHelper that this method never creates, so one has to be live by then.
            Common.Build();
            Transform prefabs = Wiring.Make("Prefabs").transform;
            // Deactivating the holder makes everything built under it inactive in the hierarchy,
            // such as the athlete result row below. HostApp's lookups and screen dump skip objects
            // that are not active in the hierarchy, so those templates stay out of both.
            prefabs.gameObject.SetActive(false);
            // The trajectory preview is built first because the gymnast template takes it as an
            // argument.
            TrajectoryPreview preview = GymnastPrefab.BuildPreview(prefabs);
            Gymnast gymnast = GymnastPrefab.Build(prefabs, preview);
            // PropPrefabs gets the hidden holder as parent, and the collection it returns becomes
            // the finder's props.
            Wiring.Make<PropFinder>("PropFinder").Props = PropPrefabs.Build(prefabs);

            // made first so its Start (which clears it) runs before GameModeManager's starts play and recording
            ReplayManager replay = Wiring.Make<ReplayManager>("ReplayManager");
            Wiring.Make<GameModeManager>("GameModeManager").startState = GameState.Editor;

            // the level: props are loaded under the root, beside the gymnast's start
            Transform levelRoot = Wiring.Make("LevelRoot").transform;
            GymnastStartPos start = Wiring.Make<GymnastStartPos>("GymnastStartPos", levelRoot);
            start.AssetName = "GymnastStartPos";
            // The start marker can't be added, removed or chosen as the level goal.
            start.CanBeAdded = start.CanBeRemoved = start.CanBeLevelGoal = false;
            start.EditorGymnastPreview = Wiring.Make("GymnastPreview", start.transform);
            // The editor collider is a 0.5 by 2.5 by 0.5 box on the start object itself, and its
            // preview object is a child of it.
            start.EditorCollider = Box(start.gameObject, 0.5f, 2.5f, 0.5f);

            // cameras
            Camera camera = Node("MainCamera", null, 0f, 0f, -10f).AddComponent<Camera>();
            CinemachineVirtualCamera gameCam = Node("GameplayCam", null, 0f, 0f, -10f).AddComponent<CinemachineVirtualCamera>();
            // Both virtual cameras are created at priority 0, so as built neither outranks the
            // other.
            gameCam.Priority = 0;
            ChaseTransform focus = Wiring.Make<ChaseTransform>("CameraFocus");
            CinemachineVirtualCamera editorCam = Node("EditorCam", null, 0f, 0f, -5f).AddComponent<CinemachineVirtualCamera>();
            editorCam.Priority = 0;
            // The editor camera gets a transposer with a follow offset of 5 along z, and no follow
            // target is given here.
            editorCam.gameObject.AddComponent<CinemachineTransposer>().m_FollowOffset = new Vector3(0f, 0f, 5f);

            Transform canvas = Ui("Canvas", null).transform;
            // The canvas uses a 1920 by 1080 size, the same as the level-end frame and the replay
            // render texture below.
            Rect(canvas).sizeDelta = new Vector2(1920f, 1080f);
            // Throws if no InputGlyphHelper is live, because the field is read straight off the
            // lookup result.
            ControllerGlyphs glyphs = Object.FindObjectOfType<InputGlyphHelper>().controllerGlyphs;

            // play: ManagerGame and its UI
            ManagerGame game = Wiring.Make<ManagerGame>("ManagerGame");
            // ManagerGame gets the lower initialization order of the two managers: -20 against
            // ManagerEditor's -10.
            game.InitializationOrder = -20;
            game.GymnastPrefabRef = gymnast;
            game.MainCameraRef = camera;
            game.GameplayCamRef = gameCam;
            game.GameplayFocusTarget = focus;
            // The game UI, pause menu and level-complete menu are built before the level-end
            // frame. The frame is therefore a later canvas child and draws over them.
            game.GameUIRef = BuildGameUI(canvas);
            BuildPauseMenu(game, canvas);
            game.LevelCompleteMenuRef = BuildLevelComplete(game, canvas, prefabs);
            RectTransform frame = Rect(Ui("LevelEndFrame", canvas));
            frame.sizeDelta = new Vector2(1920f, 1080f);
            game.LevelEndIndicatorFrame = frame;
            game.LevelEndIndicator = Rect(Ui("LevelEndIndicator", frame));
            // The indicator starts hidden, and the arrow built under it is hidden along with it.
            game.LevelEndIndicator.gameObject.SetActive(false);
            game.LevelEndIndicatorBouncer = Ui<SimpleBounce>("Arrow", game.LevelEndIndicator);
            // points per 45 degrees of rotation and per second of airtime grow as a trick goes on; combos multiply
            game.RotationPointsFactorCurve = Curve(0f, 0.025f, 8f, 0.1f, 16f, 0.25f);
            // The airtime factor rises from 0.02 at 0 to 0.1 at 5, so at 2.5 it is 0.06.
            game.AirtimePointsFactorCurve = Curve(0f, 0.02f, 5f, 0.1f);
            // The combo multiplier starts at 1 and passes through 1.5, 3 and 5. At 3 it is 1.5 + 2
            // × 1.5 / 4 = 2.25.
            game.ComboMultiplierCurve = Curve(0f, 1f, 1f, 1.5f, 5f, 3f, 10f, 5f);

            // replays
            game.ReplayRef = replay;
            Manager_ReplayPlayback playback = Wiring.Make<Manager_ReplayPlayback>("ReplayPlayback");
            // ManagerGame and the playback manager hold the same ReplayManager instance, the one
            // made near the top of Build.
            playback.ReplayRef = replay;
            playback.ReplayMenuRef = BuildReplayMenu(playback, canvas);
            // The export area is a UI child of the playback slider, so it must be made after the
            // replay menu that creates the slider.
            playback.ExportAreaRect = Rect(Ui("ExportArea", playback.ReplayMenuRef.PlaybackSlider.transform));
            // The watermark starts inactive, and its REPLAY text with it. HostApp's screen dump
            // only lists that text once the watermark is switched on.
            playback.ReplayWatermarkRef = Ui("ReplayWatermark", canvas, false);
            Label("Watermark", playback.ReplayWatermarkRef.transform, "REPLAY");

            // editing: ManagerEditor, the cursor and the editor UI
            ConfirmationPopup confirmation = EditorUI.BuildConfirmation(canvas);
            ManagerEditor editor = Wiring.Make<ManagerEditor>("ManagerEditor");
            editor.InitializationOrder = -10;
            editor.EditMenuRef = EditorUI.Build(canvas, prefabs, confirmation, glyphs);
            editor.ConfirmationRef = confirmation;
            editor.EditorCamRef = editorCam;
            editor.LevelRoot = levelRoot;
            editor.GymnastStartPosRef = start.transform;
            // The goal marker is a loose scene object rather than a child of the level root, and
            // it starts hidden.
            editor.LevelGoalObject = Wiring.Make("LevelGoalMarker");
            editor.LevelGoalObject.SetActive(false);
            EditorCursor cursor = Wiring.Make<EditorCursor>("EditorCursor");
            cursor.EditorCamRef = editorCam;
            cursor.CoreCursorRef = Wiring.Make("CoreCursor", cursor.transform);
            // Only the core cursor gets a renderer here; the rotation arms are a bare object.
            cursor.CoreCursorRef.AddComponent<MeshRenderer>();
            cursor.RotationArmsRef = Wiring.Make("RotationArms", cursor.transform);
            // HostApp's screen dump reads this cursor's position, angle and held or pending prop
            // whenever the cursor component is enabled.
            editor.MainCursorRef = cursor;
        }

        /// <summary>
        /// Returns the HUD active. The video player it also makes sits beside the HUD on the canvas
        /// rather than inside it.
        /// </summary>
        static GameUI BuildGameUI(Transform canvas)
        {
            GameUI ui = Ui<GameUI>("GameUI", canvas);
            GameObject timer = Ui("Timer", ui.transform);
            ui.TimerRootRef = timer;
            // Labels made with no text are left out of HostApp's screen dump until something
            // writes text into them.
            ui.TimerLabel = Label("Time", timer.transform);
            ui.TimerGroup = Ui<CanvasGroup>("Focus", timer.transform);
            // The focus group is transparent but still active, so its two images stay enabled.
            // HostApp's screen dump checks only the enabled state, so it still lists them.
            ui.TimerGroup.alpha = 0f;
            ui.TimerQueuedSegRef = Image("FocusQueued", ui.TimerGroup.transform);
            ui.TimerCurrentSegRef = Image("FocusCurrent", ui.TimerGroup.transform);
            ui.FocusLockAnimator = ui.TimerGroup.gameObject.AddComponent<Animator>();
            // Starts at 1.3 and falls in a straight line to 1 by time 1; the accumulator curve
            // below is identical.
            ui.FocusPunchCurve = Curve(0f, 1.3f, 1f, 1f);

            ui.ScoreRootRef = Ui("Score", ui.transform);
            ui.ScoreLabel = Label("Points", ui.ScoreRootRef.transform, "0");
            ui.LastTrickcalloutLabel = Label("LastTrick", ui.ScoreRootRef.transform);
            ui.ComboRootRef = Ui("Combo", ui.transform);
            ui.ComboCounterRef = Label("ComboCount", ui.ComboRootRef.transform);

            ui.TrickAccumulatorFrame = Rect(Ui("TrickFrame", ui.transform));
            ui.TrickAccumulator = Rect(Ui("Trick", ui.TrickAccumulatorFrame));
            ui.TrickAccumulatorCallout = Label("TrickCallout", ui.TrickAccumulator);
            ui.TrickAccumulatorTotal = Label("TrickTotal", ui.TrickAccumulator);
            ui.AccumulatorPunchCurve = Curve(0f, 1.3f, 1f, 1f);

            ui.RetryPromptRef = Ui("RetryPrompt", ui.transform);
            ui.RetryPromptLabelRef = Label("RetryHint", ui.RetryPromptRef.transform);

            VideoPlayerUI video = Ui<VideoPlayerUI>("VideoPlayer", canvas);
            video.VideoPlayerRef = video.gameObject.AddComponent<VideoPlayer>();
            // A single clip entry, and the video object is switched off right after.
            video.Clips = new[] { new VideoClip("BasicControls", 3) };
            video.gameObject.SetActive(false);
            ui.VideoPlayerRef = video;
            return ui;
        }

        /// <summary>
        /// Builds the pause menu with five buttons wired to ManagerGame. Reset and Retry are kept
        /// only through their listeners, while Resume, Edit and Quit are also stored as references.
        /// </summary>
        static void BuildPauseMenu(ManagerGame game, Transform canvas)
        {
            PauseMenu pause = Ui<PauseMenu>("PauseMenu", canvas);
            Label("Title", pause.transform, "Paused");
            game.PauseMenuResumeButton = Button("Resume", pause.transform, "Resume", game.ResumePressed).gameObject;
            // The Resume button is both the manager's reference and the object the menu selects
            // first.
            pause.StartSelectedObj = game.PauseMenuResumeButton;
            Button("Reset", pause.transform, "Reset to checkpoint", game.ResetPressed);
            // The pause and level-complete menus both have buttons named Retry, Edit and Quit.
            // When both are showing, HostApp prints them as Retry#1 and Retry#2 in hierarchy
            // order, and commands must use those forms.
            Button("Retry", pause.transform, "Retry", game.RetryPressed);
            pause.EditButton = Button("Edit", pause.transform, "Edit", game.EditPressed).gameObject;
            pause.QuitButton = Button("Quit", pause.transform, "Quit", game.QuitPressed).gameObject;
            pause.gameObject.SetActive(false);
            game.PauseMenuRef = pause;
        }

        static LevelCompleteMenu BuildLevelComplete(ManagerGame game, Transform canvas, Transform prefabs)
        {
            LevelCompleteMenu menu = Ui<LevelCompleteMenu>("LevelComplete", canvas);
            Label("Title", menu.transform, "Level complete!");
            menu.NextButton = Button("Next", menu.transform, "Next", game.LevelCompleteNextPressed).gameObject;
            // Retry, not Next, is the menu's first selected control.
            menu.StartSelectedObj = Button("Retry", menu.transform, "Retry", game.LevelCompleteRetryPressed).gameObject;
            Button("Replay", menu.transform, "Watch replay", game.LevelCompleteReplayPressed);
            menu.EditButton = Button("Edit", menu.transform, "Edit", game.LevelCompleteEditPressed).gameObject;
            menu.QuitButton = Button("Quit", menu.transform, "Quit", game.LevelCompleteQuitPressed).gameObject;

            // Two result sections share the menu. The challenge section has time and score lines
            // and three medal labels, and the arena section has a row container with a header.
            GameObject challenge = Ui("ChallengeResults", menu.transform);
            menu.ChallengeResultsRoot = challenge;
            menu.ChallengeResultsTimeRef = Label("Time", challenge.transform);
            menu.ChallengeResultsTimeRequirement = Label("TimeMedalNeeds", challenge.transform);
            menu.ChallengeResultsScoreRef = Label("Score", challenge.transform);
            menu.ChallengeResultsScoreRequirement = Label("ScoreMedalNeeds", challenge.transform);
            menu.ChallengeMedalTimeRef = Label("TimeMedal", challenge.transform, "Time medal won").gameObject;
            menu.ChallengeMedalScoreRef = Label("ScoreMedal", challenge.transform, "Score medal won").gameObject;
            menu.ChallengeMedalChalkRef = Label("ChalkMedal", challenge.transform, "Chalk medal won").gameObject;

            GameObject arena = Ui("ArenaResults", menu.transform);
            menu.ArenaResultsRoot = arena;
            menu.ResultsRowContainerRoot = Rect(Ui("Results", arena.transform));
            Label("Header", menu.ResultsRowContainerRoot, "Place  Athlete  Score");
            // The athlete row template goes under the hidden Prefabs holder, which keeps the
            // template itself out of view and out of HostApp's screen dump.
            ArenaResults_AthleteEntry entry = Ui<ArenaResults_AthleteEntry>("Athlete", prefabs);
            entry.RowBG = entry.gameObject.AddComponent<Image>();
            entry.PlaceLabel = Label("Place", entry.transform);
            entry.NameLabel = Label("Name", entry.transform);
            entry.ScoreLabel = Label("Points", entry.transform);
            menu.AthleteEntryPrefab = entry;
            // Odd and even rows get two shades of grey, and the player row a yellow-orange colour.
            menu.RowOddColor = new Color(0.2f, 0.2f, 0.2f);
            menu.RowEvenColor = new Color(0.3f, 0.3f, 0.3f);
            menu.RowPlayerColor = new Color(0.9f, 0.7f, 0.1f);
            menu.gameObject.SetActive(false);
            return menu;
        }

        static ReplayMenu BuildReplayMenu(Manager_ReplayPlayback playback, Transform canvas)
        {
            ReplayMenu menu = Ui<ReplayMenu>("ReplayMenu", canvas);
            // A 1920 by 1080 render texture with a 24-bit depth buffer, matching the canvas size.
            menu.GameRTT = new RenderTexture(1920, 1080, 24);
            menu.PlaybackSlider = Ui<Slider>("Playback", menu.transform);
            // Any change to the slider's value, including one made by HostApp's slide command,
            // calls the playback manager's slider handler.
            menu.PlaybackSlider.onValueChanged.AddListener(playback.PlaybackSliderMoved);
            Button("JumpToStart", menu.transform, "|<", playback.OnJumpToStartPressed);
            Button("Rewind", menu.transform, "<<", playback.OnRewindPressed);
            // Play is the first selected control. The transport buttons carry symbol captions,
            // which the screen dump prints in quotes inside each button's line.
            menu.StartSelectedObj = Button("Play", menu.transform, ">", playback.OnPlayPressed).gameObject;
            Button("Pause", menu.transform, "||", playback.OnPausePressed);
            Button("FastForward", menu.transform, ">>", playback.OnFastForwardPressed);
            Button("JumpToEnd", menu.transform, ">|", playback.OnJumpToEndPressed);
            Button("MarkStart", menu.transform, "Mark start", playback.MarkStartPressed);
            Button("MarkEnd", menu.transform, "Mark end", playback.MarkEndPressed);
            Button("Export", menu.transform, "Export video", playback.OnExportPressed);
            Button("Exit", menu.transform, "Exit replay", playback.OnExitPressed);
            // The exporting panel and its note start inactive, and the whole menu is hidden at the
            // end.
            menu.ExportingPanel = Ui("Exporting", menu.transform, false);
            Label("ExportingNote", menu.ExportingPanel.transform, "Exporting video...");
            menu.gameObject.SetActive(false);
            return menu;
        }
    }
}
