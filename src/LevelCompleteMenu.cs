using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// Level complete menu for the game.
/// </summary>
public class LevelCompleteMenu : BaseMenu
{
    // inspector vars
    public GameObject EditButton;
    public GameObject NextButton;
    public GameObject QuitButton;

    // vars
    int m_PlayerScore;
    float m_PlayerTime;
    bool m_PlayerGotChalk;

    // input
    public void SetScoreAndTime(float time, int score, bool gotChalk)
    {
        // Show reads these values, so this must be called before Show.
        m_PlayerTime = time;
        m_PlayerScore = score;
        m_PlayerGotChalk = gotChalk;
    }

    // override
    public override void Show(Dictionary<string, object> payload, System.Action onComplete)
    {
        // base
        base.Show(payload, onComplete);

        // toggle buttons
        // edit button is seen when the user has edited the board
        EditButton.SetActive(SelectedLevel.isUserLevel);
     
        // next button shows only when:
        // * level is not a user level
        // * level is stock
        // * has a valid level set
        // * level index is NOT the last one in the set
        bool nextAvailable = false;
        // Example: in a set of 5 levels, index 3 shows Next and index 4 (the last) hides it.
        if(!SelectedLevel.isUserLevel && (!SelectedLevel.isArena && SelectedLevel.levelSet != null && SelectedLevel.levelIdx < SelectedLevel.levelSet.Levels.Length - 1))
        {
            nextAvailable = true;
        }
        NextButton.SetActive(nextAvailable);

        // quit button shows only when NOT selected user level
        QuitButton.SetActive(!SelectedLevel.isUserLevel);

        // which type of results do we show?
        if(LevelData.Instance.levelType == LevelData.LevelType.Arena)
        {
            // Arena rows are generated, not real. With a top of 1000, bottom of 200 and 8 rows,
            // the step is 800/8 + 1 = 101, row 1 falls in 897..1000, and row 2's ceiling is 899.
            _showArenaResults();
        }
        else
        {
            _showChallengeResults();
        }
    }

    // visualize arena results
    void _showArenaResults()
    {
        // turn right side on/off
        ArenaResultsRoot.SetActive(true);
        ChallengeResultsRoot.SetActive(false);

        // delete all the children for rows that were previously generated
        while(ResultsRowContainerRoot.childCount > 1) // skip the header
        {
            // Detaching before Destroy drops childCount immediately. Destroy only takes effect at
            // frame end, so without it this loop would never end.
            Transform child = ResultsRowContainerRoot.GetChild(1);
            child.parent = null;
            Destroy(child.gameObject);
        }

        // number of entries to make
        int NumResultsEntries = 8;

        // low score
        int lowScore = LevelData.Instance.arenaBotScore;

        // high score
        int highScore = LevelData.Instance.arenaTopScore;

        // score step
        int scoreStep = (highScore - lowScore) / NumResultsEntries + 1;

        // track last entry score
        int lastEntryScore = highScore;

        // which place did the player get?
        int playerEntryIndex = LevelData.CalculatePlayerPlaceForArena(m_PlayerScore, highScore, lowScore, NumResultsEntries); // 0-7

        // for each entry
        for(int i = 0; i < NumResultsEntries; i++)
        {
            // is the player here
            bool isPlayer = (i == playerEntryIndex);

            // lowest score for this entry, a little below the last entry's score
            int minScore = lastEntryScore - (scoreStep + 2);

            // if we're the one above the player, stay ahead of the player
            if(i == playerEntryIndex - 1)
            {
                // Keeps the row above the player at least one point ahead, so the order reads
                // correctly.
                minScore = m_PlayerScore + 1;
            }

            // get the score
            int entryScore = _generateScore(minScore, lastEntryScore);

            // if it's the player assigned, assign their score
            if(isPlayer)
            {
                // The player's row still takes a random draw, and the ceiling still steps by
                // scoreStep. Rows below follow the stepped ceiling, not the player's score.
                entryScore = m_PlayerScore;
            }

            // create a row
            ArenaResults_AthleteEntry entry = Instantiate(AthleteEntryPrefab);
            entry.PlaceLabel.text = (i+1).ToString();
            // The fixed placeholder name is not localized.
            entry.NameLabel.text = (isPlayer) ? PlayerSave.Current.PlayerName : "SOMEONE ELSE";
            entry.ScoreLabel.text = entryScore.ToString("N0");

            // player color
            bool even = (i%2) == 0;
            // Index is 0-based, so places 1, 3, 5 and 7 use RowEvenColor.
            entry.RowBG.color = (isPlayer) ? RowPlayerColor : (even) ? RowEvenColor : RowOddColor;

            // assign parent
            entry.transform.SetParent(ResultsRowContainerRoot, false);

            // track last entry score
            lastEntryScore -= scoreStep;
        }
    }

    // helper: generate score between [x,x)
    int _generateScore(int minScore, int maxScore)
    {
        // Random.value is 0..1 inclusive and the cast truncates, so maxScore comes out only when
        // the draw is exactly 1.
        return (int)Mathf.Lerp(minScore, maxScore, Random.value);
    }

    // visualize challenge results
    void _showChallengeResults()
    {
        // turn right side on/off
        ArenaResultsRoot.SetActive(false);
        ChallengeResultsRoot.SetActive(true);

        // find time requirement
        ChallengeResultsTimeRequirement.text = LocManager.Instance.FormatTranslation("game_time_medal_requirement", TimeFormatter.FormatSeconds(LevelData.Instance.timeMedal));

        // actual time
        ChallengeResultsTimeRef.text = TimeFormatter.FormatSeconds(m_PlayerTime);

        // score requirement
        ChallengeResultsScoreRequirement.text = LocManager.Instance.FormatTranslation("game_score_medal_requirement", LevelData.Instance.scoreMedal.ToString("N0"));

        // actual score
        ChallengeResultsScoreRef.text = m_PlayerScore.ToString("N0");

        // check medals
        ChallengeMedalTimeRef.SetActive((m_PlayerTime <= LevelData.Instance.timeMedal));
        // Ties earn medals: a time at or under the requirement, a score at or over it.
        ChallengeMedalScoreRef.SetActive((m_PlayerScore >= LevelData.Instance.scoreMedal));
        ChallengeMedalChalkRef.SetActive(m_PlayerGotChalk);
    }


    // category
    [Header("Challenge Results")]
    public GameObject ChallengeResultsRoot;
    public TextMeshProUGUI ChallengeResultsTimeRequirement;
    public TextMeshProUGUI ChallengeResultsTimeRef;
    public TextMeshProUGUI ChallengeResultsScoreRequirement;
    public TextMeshProUGUI ChallengeResultsScoreRef;
    public GameObject ChallengeMedalTimeRef;
    public GameObject ChallengeMedalScoreRef;
    public GameObject ChallengeMedalChalkRef;

    // category
    [Header("Arena Results")]
    public GameObject ArenaResultsRoot;
    public RectTransform ResultsRowContainerRoot;
    public ArenaResults_AthleteEntry AthleteEntryPrefab;
    public Color RowOddColor;
    public Color RowEvenColor;
    public Color RowPlayerColor;
}
