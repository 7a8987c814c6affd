/*
 * Builds the level list for the chosen level set, one entry per level, tallies earned and possible
 * medals, and fills in the optional arena panel. Show clears the previous entries and reads each
 * level's saved progress from PlayerSave and its medal targets from LevelSerializer. It wires each
 * entry's click to fill the static SelectedLevel fields and load the game scene, then chains the
 * entries and the arena button into an explicit up/down navigation order. Each frame, Update
 * springs the scroll view toward whichever entry is selected, keeping the spring's velocity in
 * m_Vel between frames.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using TMPro;

public class LevelSelect : BaseMenu
{
    /// <summary>
    /// When false, the list stays empty until something else calls Show.
    /// </summary>
    public bool ShowOnStart = true;

    /// <summary>
    /// Used only when SelectedLevel.levelSet is null at Show, so the list has a set to draw from.
    /// </summary>
    public LevelSet FallbackSelectedSet;
    public LevelSelect_Entry EntryPrefab;
    public RectTransform ListRoot;
    public TextMeshProUGUI TotalMedalCountRef;

    /// <summary>
    /// Spring settings passed to WelleniaMath.calcDampedSimpleHarmonicMotion in Update; m_Vel
    /// carries the scroll velocity from one frame to the next so the motion stays continuous.
    /// </summary>
    public float ScrollSpringFrequency = 50.0f;
    public float ScrollSpringDamping = 1.0f;
    private float m_Vel = 0.0f;

    public ScrollRect ScrollRectRef;
    private RectTransform m_ScrollRectRT;

    [Header("Arena Section")]
    public GameObject[] ArenaRoots;
    public TextMeshProUGUI ArenaLevelNameLabel;
    public TextMeshProUGUI ArenaBestScoreLabel;
    public TextMeshProUGUI ArenaPlaceLabel;
    public Graphic ArenaMedalImg;
    public TextMeshProUGUI ArenaMedalCount;
    public Button ArenaButton;

    [Header("Tutorial Support")]
    public GameObject[] HideIfTutorial;

    private void Awake()
    {
        m_ScrollRectRT = ScrollRectRef.transform as RectTransform;
    }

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

        // clear out old elements
        while (ListRoot.childCount > 0)
        {
            // Detaching before Destroy matters: Destroy only takes effect at the end of the frame,
            // so without SetParent(null) childCount would never fall and this loop would not end.
            Transform child = ListRoot.GetChild(0);
            child.SetParent(null);
            Destroy(child.gameObject);
        }

        // backup plan
        if (SelectedLevel.levelSet == null)
        {
            SelectedLevel.levelSet = FallbackSelectedSet;
        }

        // fill out the list
        int totalMedalsAcquired = 0;
        int totalMedalsPossible = 0;
        bool isAvailable = true;
        List<Selectable> selectables = new List<Selectable>();
        for (int idx = 0; idx < SelectedLevel.levelSet.Levels.Length; ++idx)
        {
            LevelSelect_Entry entry = Instantiate<LevelSelect_Entry>(EntryPrefab);

            // get data
            int completeCount;
            float time;
            int score;
            bool gotChalk;
            PlayerSave.Current.GetLevelData(SelectedLevel.levelSet.Levels[idx].level.name, out completeCount, out time, out score, out gotChalk);

            // get medal levels
            string levelName;
            LevelData.LevelType medalType;
            float medalTime;
            int medalScore;
            LevelSerializer.GetLevelData(SelectedLevel.levelSet.Levels[idx].level.text, out levelName, out medalType, out medalTime, out medalScore);

            // show it
            entry.SetupEntry(SelectedLevel.levelSet.Levels[idx].level.name, completeCount, time, score, medalTime, medalScore, gotChalk);
            entry.SetAvailable(isAvailable);
            if(SelectedLevel.levelSet.isTutorial)
            {
                entry.SetIsTutorial();
            }
            // Collected in list order so the navigation pass below can link each button to its
            // neighbours.
            selectables.Add(entry.ButtonRef);

            // track toatl
            if (completeCount > 0)
            {
                // Each level offers four medals: completion, time at or under the target, score at
                // or above the target, and chalk, and the last three only count once the level is
                // completed. For example, a completed run of 42 s against a 45 s target, 900
                // points against 1000, with chalk, earns 3 of 4.
                ++totalMedalsAcquired;
                if (time <= medalTime) { ++totalMedalsAcquired; }
                if (score >= medalScore) { ++totalMedalsAcquired; }
                if (gotChalk) { ++totalMedalsAcquired; }
            }
            totalMedalsPossible += 4;

            entry.transform.SetParent(ListRoot, false);
            TextAsset localLevel = SelectedLevel.levelSet.Levels[idx].level;
            // Copies taken inside the loop body so each click handler captures its own level and
            // index; capturing idx directly would give every handler the loop's final value.
            int lvlIdx = idx;
            entry.SetCallback(delegate () {
                SelectedLevel.desiredGameState = GameState.Game;
                SelectedLevel.levelName = localLevel.name;
                SelectedLevel.levelData = localLevel.text;
                SelectedLevel.isUserLevel = false;
                SelectedLevel.isEditingLevel = false;
                SelectedLevel.levelIdx = lvlIdx;
                SelectedLevel.isArena = false;
                SceneManager.LoadScene("game");
            });
        }

        // select an entry
        if (ListRoot.childCount > 0)
        {
            GameObject entry = ListRoot.GetChild(0).gameObject;
            // The first entry gets focus, and its ISelectHandler is also called directly with a
            // null event so its own selection logic runs.
            EventSystem.current.SetSelectedGameObject(entry);

            ISelectHandler handler = entry.GetComponent<ISelectHandler>();
            if (handler != null)
            {
                handler.OnSelect(null);
            }
        }

        // setup nav
        for (int idx = 0; idx < selectables.Count; ++idx)
        {
            Selectable entry = selectables[idx];
            Navigation nav = entry.navigation;
            // Entries form a vertical chain with left and right cleared; the bottom entry points
            // down to ArenaButton instead of nothing.
            nav.mode = Navigation.Mode.Explicit;
            nav.selectOnUp = idx > 0 ? selectables[idx - 1] : null;
            nav.selectOnDown = idx < selectables.Count - 1 ? selectables[idx + 1] : ArenaButton;
            nav.selectOnLeft = null;
            nav.selectOnRight = null;
            entry.navigation = nav;
        }
        Navigation nav2 = ArenaButton.navigation;
        nav2.mode = Navigation.Mode.Explicit;
        // Closes the chain so pressing up on the arena button returns to the bottom entry.
        nav2.selectOnUp = selectables[selectables.Count - 1];
        ArenaButton.navigation = nav2;

        // see if we have an arena level
        if (SelectedLevel.levelSet.ArenaLevel.level == null)
        {
            // Sets without an arena level hide every arena root and add nothing to either medal
            // total.
            foreach (GameObject oneRoot in ArenaRoots)
            {
                oneRoot.SetActive(false);
            }
        }
        else
        {
            // An arena adds five to the possible total; how many of those are earned comes from
            // CalculateMedalsForArena using the one-based place.
            totalMedalsPossible += 5;

            // enable the arena section
            foreach (GameObject oneRoot in ArenaRoots)
            {
                oneRoot.SetActive(true);
            }

            // get data
            int completeCount;
            float time;
            int score;
            bool gotChalk;
            PlayerSave.Current.GetLevelData(SelectedLevel.levelSet.ArenaLevel.level.name, out completeCount, out time, out score, out gotChalk);

            // get medal levels
            string levelName;
            LevelData.LevelType levelType;
            int topScore;
            int botScore;
            LevelSerializer.GetArenaData(SelectedLevel.levelSet.ArenaLevel.level.text, out levelName, out levelType, out topScore, out botScore);

            // get our place
            int place = LevelData.CalculatePlayerPlaceForArena(score, topScore, botScore, 8);

            // write it
            ArenaLevelNameLabel.text = LocManager.Instance.Translate("level_" + SelectedLevel.levelSet.ArenaLevel.level.name);
            ArenaBestScoreLabel.text = score.ToString("N0");
            if (completeCount > 0)
            {
                place += 1; // because it's zero'd, but is being displayed as not
                string suffix = "";
                // A per-place suffix key is used when the localisation table has one, e.g. place 1
                // looks up number_suffix_1; any place without its own key falls back to the
                // generic number_suffix.
                if (LocManager.Instance.KeyExists("number_suffix_" + place.ToString()))
                {
                    suffix = "number_suffix_" + place.ToString();
                }
                else
                {
                    suffix = "number_suffix";
                }

                ArenaPlaceLabel.text = LocManager.Instance.FormatTranslation("level_arena_best_place_format", place, LocManager.Instance.Translate(suffix));

                // Arena medals are counted here only after at least one completion; a count of
                // zero hides the medal image and number.
                int medalCount = LevelData.CalculateMedalsForArena(place);
                if (medalCount > 0)
                {
                    ArenaMedalImg.enabled = true;
                    ArenaMedalCount.enabled = true;
                    ArenaMedalCount.text = medalCount.ToString();
                    totalMedalsAcquired += medalCount;
                }
                else
                {
                    ArenaMedalImg.enabled = false;
                    ArenaMedalCount.enabled = false;
                }
            }
            else
            {
                // Never completed: both labels show dashes, overriding the score written just
                // above, and no arena medals are added.
                ArenaPlaceLabel.text = "--";
                ArenaBestScoreLabel.text = "--";
                ArenaMedalImg.enabled = false;
                ArenaMedalCount.enabled = false;
            }
        }

        TotalMedalCountRef.text = LocManager.Instance.FormatTranslation("level_select_total_medals", totalMedalsAcquired, totalMedalsPossible);

        // see if we need to hide things (tutorial level)
        foreach(GameObject oneRoot in HideIfTutorial)
        {
            // Set on every Show, so roots hidden for a tutorial set come back when a normal set is
            // shown.
            oneRoot.SetActive(!SelectedLevel.levelSet.isTutorial);
        }
    }

    public void PlayArenaLevel()
    {
        SelectedLevel.desiredGameState = GameState.Game;
        SelectedLevel.levelName = SelectedLevel.levelSet.ArenaLevel.level.name;
        SelectedLevel.levelData = SelectedLevel.levelSet.ArenaLevel.level.text;
        SelectedLevel.isUserLevel = false;
        SelectedLevel.isEditingLevel = false;
        // Arena runs use levelIdx -1 with isArena true, unlike list entries, which store their
        // position in the set.
        SelectedLevel.levelIdx = -1;
        SelectedLevel.isArena = true;
        SceneManager.LoadScene("game");
    }

    public override void OnBackPressed()
    {
        // Back returns to the level set map, hiding this menu first.
        MenuManager.Instance.ShowMenu(MenuManager.MenuSemantic.LevelSetSelect, MenuManager.HideRequest.HideCurrent);
    }

    void Update()
    {
        GameObject currentSelectedGameObject = EventSystem.current.currentSelectedGameObject;
        if (currentSelectedGameObject == null)
        {
            // With no selection the scroll view is left where it is and m_Vel keeps its last
            // value.
            return;
        }

        // GetComponentInParent lets a selected child of an entry count as that entry; selecting
        // the arena button or anything outside the list does not scroll.
        LevelSelect_Entry entry = currentSelectedGameObject.GetComponentInParent<LevelSelect_Entry>();
        if(entry != null)
        {
            RectTransform rt = entry.GetComponent<RectTransform>();

            // Maps the entry's offset onto 0..1 over the scrollable height: an entry at anchored y
            // -300 in a 1100-high list with 100-high entries gives 300 / 1000 = 0.3. ScrollRect's
            // vertical position is 1 at the top, so the spring targets 1 - 0.3 = 0.7.
            float desiredPos = (-rt.anchoredPosition.y) / ((ListRoot.rect.height) - rt.rect.height);

            float pos = ScrollRectRef.verticalNormalizedPosition;
            WelleniaMath.calcDampedSimpleHarmonicMotion(ref pos, ref m_Vel, (1.0f - desiredPos), Time.deltaTime, ScrollSpringFrequency, ScrollSpringDamping);
            ScrollRectRef.verticalNormalizedPosition = pos;
        }
    }
}
