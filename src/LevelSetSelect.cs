/*
 * Drives the level set map: on Show it finds every MapScreenEntry in the scene, totals earned and
 * possible medals per set and overall, then tells each entry whether it is available. Regular
 * levels are worth four medals each, levels in tutorialLevelSet one for completion, and an arena
 * level five. A set marked unlocked in PlayerSave is forced available whatever the current total,
 * and selecting an entry stores its set in SelectedLevel and switches to LevelSelect.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;

public class LevelSetSelect : BaseMenu
{
    public TextMeshProUGUI TotalMedalsLabel;
    public LevelSet tutorialLevelSet;

    public override void Show(Dictionary<string, object> payload, Action onComplete)
    {
        base.Show(payload, onComplete);

        int totalMedalsAcquired = 0;
        int totalMedalsPossible = 0;
        // Two parallel lists filled together in the first pass, so index i in one matches index i
        // in the other; the second pass searches them by entry.
        List<KeyValuePair<MapScreenEntry, int>> medalsPerSet = new List<KeyValuePair<MapScreenEntry, int>>();
        List<KeyValuePair<MapScreenEntry, int>> possiblePerSet = new List<KeyValuePair<MapScreenEntry, int>>();

        // collect all entries in the level and how many medals we've gotten
        MapScreenEntry[] allEntries = FindObjectsOfType<MapScreenEntry>();
        foreach (MapScreenEntry entry in allEntries)
        {
            int localMedalCount = 0;
            int localPossibleCount = 0;

            foreach (LevelSet.LevelEntry levelEntry in entry.LevelSetData.Levels)
            {
                // get data
                int completeCount;
                float time;
                int score;
                bool gotChalk;
                PlayerSave.Current.GetLevelData(levelEntry.level.name, out completeCount, out time, out score, out gotChalk);

                // get medal levels
                string levelName;
                LevelData.LevelType medalType;
                float medalTime;
                int medalScore;
                LevelSerializer.GetLevelData(levelEntry.level.text, out levelName, out medalType, out medalTime, out medalScore);

                // Tutorial levels earn one medal for completion out of one possible, ignoring
                // time, score and chalk.
                if (entry.LevelSetData == tutorialLevelSet)
                {
                    if (completeCount > 0)
                    {
                        localMedalCount += 1;
                    }
                    localPossibleCount += 1;
                }
                else
                {
                    // count medals
                    if (completeCount > 0)
                    {
                        ++localMedalCount;
                        if (time <= medalTime) { ++localMedalCount; }
                        if (score >= medalScore) { ++localMedalCount; }
                        if (gotChalk) { ++localMedalCount; }
                    }

                    // and the ceiling
                    localPossibleCount += 4;
                }
            }

            // count arena
            if(entry.LevelSetData.ArenaLevel.level != null)
            {
                // Raises the possible count by five; the earned arena medals below come from the
                // one-based place and are added whether or not the arena level has been completed.
                localPossibleCount += 5;

                // get data
                int completeCount;
                float time;
                int score;
                bool gotChalk;
                PlayerSave.Current.GetLevelData(entry.LevelSetData.ArenaLevel.level.name, out completeCount, out time, out score, out gotChalk);

                // get medal levels
                string levelName;
                LevelData.LevelType levelType;
                int topScore;
                int botScore;
                LevelSerializer.GetArenaData(entry.LevelSetData.ArenaLevel.level.text, out levelName, out levelType, out topScore, out botScore);

                // see what we get
                int medalCount = LevelData.CalculateMedalsForArena(LevelData.CalculatePlayerPlaceForArena(score, topScore, botScore, 8) + 1);
                localMedalCount += medalCount;
            }

            // show stuff
            totalMedalsAcquired += localMedalCount;
            totalMedalsPossible += localPossibleCount;
            medalsPerSet.Add(new KeyValuePair<MapScreenEntry, int>(entry, localMedalCount));
            possiblePerSet.Add(new KeyValuePair<MapScreenEntry, int>(entry, localPossibleCount));
        }

        // setup entries
        foreach (MapScreenEntry entry in allEntries)
        {
            int medalsForThis = 0;
            int medalsForThisSetTotal = 0;
            for (int i = 0; i < medalsPerSet.Count; ++i)
            {
                if (medalsPerSet[i].Key == entry)
                {
                    medalsForThis = medalsPerSet[i].Value;
                    medalsForThisSetTotal = possiblePerSet[i].Value;
                    break;
                }
            }

            // A set already marked unlocked is forced available. Otherwise, once the overall
            // earned total reaches this set's own possible total, e.g. 30 earned against 28
            // possible, it is marked unlocked and the save is written at once so the unlock
            // persists.
            bool force = PlayerSave.Current.IsLevelSetUnlocked(entry.nameKey);
            entry.SetupNow(this, totalMedalsAcquired, medalsForThis, medalsForThisSetTotal, force);
            if (!force && totalMedalsAcquired >= medalsForThisSetTotal)
            {
                PlayerSave.Current.MarkLevelSetUnlocked(entry.nameKey);
                PlayerSave.Current.Serialize();
            }
        }

        TotalMedalsLabel.text = LocManager.Instance.FormatTranslation("map_total_medals", totalMedalsAcquired, totalMedalsPossible);
    }

    public void EntrySelected(MapScreenEntry entry)
    {
        SelectedLevel.desiredGameState = GameState.Game;
        // Stores only the level set; LevelSelect's Show reads SelectedLevel.levelSet to build its
        // list.
        SelectedLevel.levelSet = entry.LevelSetData;
        MenuManager.Instance.ShowMenu(MenuManager.MenuSemantic.LevelSelect, MenuManager.HideRequest.HideCurrent);
    }

    public void OnEditPressed()
    {
        // Resets the static level selection to empty values and index 0 before loading the game
        // scene in editor state.
        SelectedLevel.desiredGameState = GameState.Editor;
        SelectedLevel.levelSet = null;
        SelectedLevel.isUserLevel = false;
        SelectedLevel.isEditingLevel = false;
        SelectedLevel.levelIdx = 0;
        SelectedLevel.levelData = "";
        SelectedLevel.levelName = "";
        SceneManager.LoadScene("game");
    }

    public override void OnBackPressed()
    {
        // Back goes to profile selection.
        MenuManager.Instance.ShowMenu(MenuManager.MenuSemantic.ProfileSelect, MenuManager.HideRequest.HideCurrent);
    }
}
