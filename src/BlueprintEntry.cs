/*
 * Shows one scroll type as a list entry: its sprite, how many unused scrolls of that key the
 * player holds, and a highlight for selection. SetBlueprintKey fills the entry and names its
 * TutorialTarget. Clicking queues a SummonScreenSelectScroll event that carries the key. Every
 * entry listens for that event and turns its highlight on only when the broadcast key equals its
 * own, so one click updates the whole list.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using Prilalio.Events;

// ---------------------------------------------------------------------------
public class BlueprintEntry : MonoBehaviour
{
	public Image BlueprintImage;
	public Text AmountText;
	public GameObject Highlight;

	/// <summary>
	/// Set by SetBlueprintKey; used both for the content lookup and for matching selection events.
	/// </summary>
	private string _blueprintKey = null;

	private const string BlueprintTutorialTargetPrefix = "Blueprint";

	public void SetBlueprintKey(string blueprintKey, bool selected)
	{
		_blueprintKey = blueprintKey;
		// Populate calls Clear, which switches the highlight off, so the selection has to be
		// applied after it.
		Populate();

		if (Highlight != null)
		{
			Highlight.SetActive(selected);
		}

		TutorialTarget tutTarget = gameObject.GetComponent<TutorialTarget>();
		if (tutTarget != null)
		{
			// For key "SCROLL_MYSTICAL" the target is named "Blueprint_SCROLL_MYSTICAL".
			tutTarget.Name = string.Format("{0}_{1}", BlueprintTutorialTargetPrefix, blueprintKey);
		}
	}

	// -----------------------------------------------------------------------
	public void Start()
	{
		QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.SummonScreenSelectScroll, OnSelectScroll);
	}

	// -----------------------------------------------------------------------
	public void OnDestroy()
	{
		QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.SummonScreenSelectScroll, OnSelectScroll);
	}

	// -----------------------------------------------------------------------
	private void Clear()
	{
		if (BlueprintImage != null)
		{
			BlueprintImage.sprite = null;
		}
		if (AmountText != null)
		{
			AmountText.text = "0";
		}

		if (Highlight != null)
		{
			Highlight.SetActive(false);
		}
	}

	// -----------------------------------------------------------------------
	private void Populate()
	{
		Clear();

		ScrollData data = GameData.Content.GetData<ScrollData>(_blueprintKey);
		if (data != null)
		{
			// save some time?  Find what our count is
			int count = 0;
			Dictionary<string, PlayerData_Scroll> scrolls = GameData.Player.GetAllScrolls();
			foreach (KeyValuePair<string, PlayerData_Scroll> kvp in scrolls)
			{
				// Counts matching records not yet used; three records with this key, one of them
				// used, shows "2".
				if (kvp.Value.Key.Equals(_blueprintKey) && !kvp.Value.Used)
				{
					++count;
				}
			}

			if (BlueprintImage != null)
			{
				BlueprintImage.sprite = AssetLoader.Instance.GetAssetByKey<Sprite>(data.Key);
			}
			if (AmountText != null)
			{
				AmountText.text = count.ToString();
			}
		}
	}

	// =======================================================================
	public void OnClick()
	{
		// Let our parent know set this scroll to the active scroll
		QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.SummonScreenSelectScroll, SummonScreenOld.ScrollKeyString, _blueprintKey);
	}

	// =======================================================================
	public void OnSelectScroll(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
	{
		// The cast throws if the arguments hold no entry under this key or hold a non-string
		// there.
		string scrollKey = (string)args[SummonScreenOld.ScrollKeyString];
		if (Highlight != null)
		{
			Highlight.SetActive(scrollKey.Equals(_blueprintKey));
		}
	}

	// =======================================================================
	public void OnPlayerDataChanged(PlayerData.DataTypeFlag flags)
	{
		// Populate clears the highlight, so the current selection is read first and restored
		// afterwards.
		bool selected = Highlight != null && Highlight.activeSelf;
		Populate();
		if (Highlight != null)
		{
			Highlight.SetActive(selected);
		}
	}
}
