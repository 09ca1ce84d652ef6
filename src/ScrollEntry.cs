/*
 * Displays one scroll type with an icon, a name with its grade range, the unused count and a
 * selection highlight. SetScrollKey stores the key, fills the fields and sets the initial
 * highlight. Later selection changes arrive as SummonScreenSelectScroll events, which this entry
 * sends from OnClick and also listens to. It lights the highlight only when the broadcast key
 * matches its own. OnPlayerDataChanged refreshes the fields without touching the highlight.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using Prilalio.Events;

// ---------------------------------------------------------------------------
public class ScrollEntry : MonoBehaviour
{
	public Image IconImage;
	public Text NameText;
	public Text AmountText;
	public GameObject Highlight;

	/// <summary>
	/// Empty until SetScrollKey runs; used for the content lookup, the count and event matching.
	/// </summary>
	private string _scrollKey = string.Empty;

	/// <summary>
	/// Filled with the name, then the minimum and maximum grade; a name "X" with grades 1 and 3
	/// gives "X (★1~3)".
	/// </summary>
	private const string NameString = "{0} (★{1}~{2})";

	// -----------------------------------------------------------------------
	public void SetScrollKey(string scrollKey, bool selected)
	{
		_scrollKey = scrollKey;
		Populate();

		if (Highlight != null)
		{
			Highlight.SetActive(selected);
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
		// Clear leaves the highlight as it is, so a data refresh keeps the current selection
		// visible.
		if (IconImage != null)
		{
			IconImage.sprite = null;
		}
		if (NameText != null)
		{
			NameText.text = "???";
		}
		if (AmountText != null)
		{
			AmountText.text = "0";
		}
	}

	// -----------------------------------------------------------------------
	private void Populate()
	{
		Clear();

		ScrollData data = GameData.Content.GetData<ScrollData>(_scrollKey);
		if (data != null)
		{
			// save some time?  Find what our count is
			int count = 0;
			Dictionary<string, PlayerData_Scroll> scrolls = GameData.Player.GetAllScrolls();
			foreach (KeyValuePair<string, PlayerData_Scroll> kvp in scrolls)
			{
				// Records already used are left out of the count.
				if (kvp.Value.Key.Equals(_scrollKey) && !kvp.Value.Used)
				{
					++count;
				}
			}

			if (IconImage != null)
			{
				IconImage.sprite = AssetLoader.Instance.GetAssetByKey<Sprite>(data.Key);
			}
			if (NameText != null)
			{
				NameText.text = string.Format(NameString, data.Name, data.MinGrade, data.MaxGrade);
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
		QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.SummonScreenSelectScroll, SummonScreenOld.ScrollKeyString, _scrollKey);
	}

	// =======================================================================
	public void OnSelectScroll(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
	{
		string scrollKey = (string)args[SummonScreenOld.ScrollKeyString];
		if (Highlight != null)
		{
			// Exactly one entry lights up when the keys are distinct, because each compares the
			// same broadcast key with its own.
			Highlight.SetActive(scrollKey.Equals(_scrollKey));
		}
	}

	// =======================================================================
	public void OnPlayerDataChanged(PlayerData.DataTypeFlag flags)
	{
		Populate();
	}
}
