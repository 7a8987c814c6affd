/*
 * Fills one row of the level list with a level's localised name, best time and score, and four
 * medal icons, and attaches the play callback supplied by LevelSelect. A level with completeCount
 * zero shows dashes and no medals, since every medal flag also requires completion.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LevelSelect_Entry : MonoBehaviour
{
    public Button ButtonRef;
    public TextMeshProUGUI NameRef;
    public TextMeshProUGUI TimeRef;
    public TextMeshProUGUI ScoreRef;

    public Graphic MedalComplete;
    public Graphic MedalTime;
    public Graphic MedalScore;
    public Graphic MedalChalk;

    public void SetupEntry(string name, int completeCount, float time, int score, float timeMedal, int scoreMedal, bool gotChalk)
    {
        // set name
        NameRef.text = LocManager.Instance.Translate("level_" + name);

        // set data
        bool complete = completeCount > 0;
        if (complete)
        {
            TimeRef.text = TimeFormatter.FormatSeconds(time);
            ScoreRef.text = score.ToString("N0");
        }
        else
        {
            TimeRef.text = "--";
            ScoreRef.text = "--";
        }

        // turn on flags
        MedalComplete.enabled = complete;
        // Time and score medals compare against the targets passed in; e.g. a best time of 50
        // against a 45 target leaves MedalTime off.
        MedalTime.enabled = (time <= timeMedal) && complete;
        MedalScore.enabled = (score >= scoreMedal) && complete;
        MedalChalk.enabled = gotChalk && complete;
    }

    public void SetIsTutorial()
    {
        // Tutorial rows keep only the name and the completion medal.
        TimeRef.gameObject.SetActive(false);
        ScoreRef.gameObject.SetActive(false);
        MedalTime.gameObject.SetActive(false);
        MedalScore.gameObject.SetActive(false);
        MedalChalk.gameObject.SetActive(false);
    }

    public void SetAvailable(bool available)
    {
        // Looks up the Button on the entry's own GameObject rather than ButtonRef; if there is
        // none, nothing changes.
        Button btn = GetComponent<Button>();
        if (btn != null)
        {
            btn.interactable = available;
        }
    }

    public void SetCallback(Action callback)
    {
        Button btn = GetComponent<Button>();
        if(btn != null)
        {
            // Listeners accumulate: calling this twice makes one click run both callbacks.
            btn.onClick.AddListener(delegate() { callback(); });
        }
    }
}
