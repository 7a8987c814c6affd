/*
 * Represents one level set on the map: SetupNow, called by LevelSetSelect, shows its name and
 * medal count and decides availability from the overall medal total, and a click on an available
 * entry is passed back to LevelSetSelect. Update shows OnActiveRoot only while this entry's button
 * is the EventSystem's current selection.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class MapScreenEntry : MonoBehaviour
{
    public string nameKey;
    public LevelSet LevelSetData;
    public int RequiredMedals;

    public GameObject OnActiveRoot;
    public Button SelectableRef;

    public TextMeshProUGUI NameLabel;
    public TextMeshProUGUI ThisMedalCountLabel;

    public GameObject UnavailableShadeRef;
    public TextMeshProUGUI UnavailableRequiredText;

    private bool m_Available = false;

    private void Start()
    {
        // Clears any listeners set in the Inspector so a click only runs _buttonClicked.
        SelectableRef.onClick.RemoveAllListeners();
        SelectableRef.onClick.AddListener(delegate () { _buttonClicked(); });
    }

    public void SetupNow(LevelSetSelect screenRef, int totalMedals, int medalsForThisSet, int totalMedalsForThisSet, bool forceAvailable)
    {
        // name is easy
        NameLabel.text = LocManager.Instance.Translate(nameKey);

        // count the medals
        ThisMedalCountLabel.text = LocManager.Instance.FormatTranslation("map_entry_medal_count", medalsForThisSet, totalMedalsForThisSet);

        // and availability
        m_Available = totalMedals >= RequiredMedals || forceAvailable;
        UnavailableShadeRef.SetActive(!m_Available);
        if (!m_Available)
        {
            UnavailableRequiredText.text = LocManager.Instance.FormatTranslation("map_need_medals", RequiredMedals, RequiredMedals - totalMedals);
            ThisMedalCountLabel.text = "";
        }
    }

    void _buttonClicked()
    {
        if (m_Available)
        {
            LevelSetSelect setMenu = FindObjectOfType<LevelSetSelect>();
            if(setMenu != null)
            {
                setMenu.EntrySelected(this);
            }
        }
    }

    void Update()
    {
        GameObject selected = EventSystem.current.currentSelectedGameObject;
        if (selected != null && selected.GetComponent<Selectable>() == SelectableRef)
        {
            // The activeSelf checks avoid calling SetActive every frame when nothing has changed.
            if(!OnActiveRoot.activeSelf)
            {
                _show();
            }
        }
        else
        {
            if (OnActiveRoot.activeSelf)
            {
                _hide();
            }
        }        
    }

    void _show()
    {
        OnActiveRoot.SetActive(true);
    }

    void _hide()
    {
        OnActiveRoot.SetActive(false);
    }
}
