/*
 * Inspector references for one results row: a background graphic plus place, name and score
 * labels.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ArenaResults_AthleteEntry : MonoBehaviour
{
    public Graphic RowBG;
    public TextMeshProUGUI PlaceLabel;
    public TextMeshProUGUI NameLabel;
    public TextMeshProUGUI ScoreLabel;
}
