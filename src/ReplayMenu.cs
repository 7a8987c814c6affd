/*
 * Replay menu that, while exporting, shows a panel and disables every child Selectable, then sets
 * all of them interactable again when the export ends.
 */
using UnityEngine;
using UnityEngine.UI;

public class ReplayMenu : BaseMenu
{
	public Slider PlaybackSlider;
	public RenderTexture GameRTT;
	public GameObject ExportingPanel;

	public void ExportStarted()
	{
		_setExporting(true);
	}

	public void ExportEnded()
	{
		_setExporting(false);
	}

	void _setExporting(bool exporting)
	{
		ExportingPanel.SetActive(exporting);
		foreach (Selectable sel in GetComponentsInChildren<Selectable>())
		{
			sel.interactable = !exporting;
		}
	}
}
