/*
 * Runs the main summon panel: a list of ScrollEntry prefabs for the fixed ScrollKeys, the icon and
 * cost of the selected scroll, and the summon button. Populate rebuilds the list and queues
 * SummonScreenSelectScroll with the current key. OnSelectScroll stores that key and calls
 * PopulateSelectedScroll, which enables the button only when the player has an unused scroll of
 * that key and enough MANA. OnClickSummon picks an unused scroll record with the selected key and
 * queues OpenScroll with its id.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;


using Prilalio.Events;

// ---------------------------------------------------------------------------
public class SummonMain : MonoBehaviour
{
	public GameObject ScrollList;
	public GameObject ScrollEntryPrefab;
	public Image SelectedScrollIcon;
	public Button SummonButton;
	public Text SummonButtonText;

	/// <summary>
	/// Kept across rebuilds; empty means Populate picks the first key.
	/// </summary>
	private string _selectedScrollKey = string.Empty;
	private List<GameObject> _instances = new List<GameObject>();

	private struct ScrollEntryDef
	{
		public string Key;
		public int Amount;
	}

	private string[] ScrollKeys = { "SCROLL_UNKNOWN", "SCROLL_MYSTICAL" };


	// -----------------------------------------------------------------------
	private void Start()
	{
		QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.SummonScreenSelectScroll, OnSelectScroll);
		Populate();
	}

	// -----------------------------------------------------------------------
	public void OnDestroy()
	{
		QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.SummonScreenSelectScroll, OnSelectScroll);
	}

	// -----------------------------------------------------------------------
	private void Clear()
	{
		foreach(GameObject instance in _instances)
		{
			Destroy(instance);
		}
		_instances.Clear();

		// The button stays disabled until the select event reaches PopulateSelectedScroll.
		ClearSelectedScroll();
	}

	// -----------------------------------------------------------------------
	private void Populate()
	{
		Clear();

		Dictionary<string, ScrollEntryDef> scrollDefs = new Dictionary<string, ScrollEntryDef>();

		// Only add scrolls we have in our inventory, any others will be selectable from oracle
		Dictionary<string, PlayerData_Scroll> scrolls = GameData.Player.GetAllScrolls();
		// Groups the unused scroll records by their key into scrollDefs.
		foreach(KeyValuePair<string, PlayerData_Scroll> kvp in scrolls)
		{
			if (kvp.Value.Used == false)
			{
				if (scrollDefs.ContainsKey(kvp.Value.Key))
				{
					ScrollEntryDef entryDef = scrollDefs[kvp.Value.Key];
					entryDef.Amount++;
				}
				else
				{
					ScrollEntryDef instance = new ScrollEntryDef();
					instance.Key = kvp.Value.Key;
					instance.Amount = 1;
					scrollDefs.Add(instance.Key, instance);
				}
			}
		}

		// iterate through available scrolls and populate icons
		if(ScrollEntryPrefab != null && ScrollList != null)
		{
			for(int i = 0; i < ScrollKeys.Length; ++i)
			{
				// Only the first pass can fill an empty selection, so "SCROLL_UNKNOWN" is the
				// default.
				if(string.IsNullOrEmpty(_selectedScrollKey))
				{
					_selectedScrollKey = ScrollKeys[i];
				}

				// Don't allow mystical scroll to double post
				if(scrollDefs.ContainsKey(ScrollKeys[i]))
				{
					scrollDefs.Remove(ScrollKeys[i]);
				}

				GameObject instance = Instantiate(ScrollEntryPrefab, ScrollList.transform) as GameObject;
				if(instance != null)
				{
					_instances.Add(instance);

					// hookup entry
					ScrollEntry scrollEntry = instance.GetComponent<ScrollEntry>();
					if (scrollEntry != null)
					{
						// Each entry starts highlighted only if its key is the selected one.
						scrollEntry.SetScrollKey(ScrollKeys[i], _selectedScrollKey.Equals(ScrollKeys[i]));
					}
				}
			}
		}

		// Trigger select scroll event
		if (!string.IsNullOrEmpty(_selectedScrollKey))
		{
			// Clear has just reset the selected-scroll panel, so it is filled again only when this
			// event reaches OnSelectScroll.
			QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.SummonScreenSelectScroll, SummonScreenOld.ScrollKeyString, _selectedScrollKey);
		}
	}

	// -----------------------------------------------------------------------
	public void OnPlayerDataChanged(PlayerData.DataTypeFlag flags)
	{
		// When both bits are set, Populate runs (and queues a select event) and then
		// PopulateSelectedScroll runs as well.
		if ((flags & PlayerData.DataTypeFlag.Scroll) != 0)
		{
			Populate();
		}

		// Also if resources changed we need to update our cost and any summinability
		if ((flags & PlayerData.DataTypeFlag.Resource) != 0)
		{
			PopulateSelectedScroll();
		}
	}

	// -----------------------------------------------------------------------
	public void OnSelectScroll(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
	{
		_selectedScrollKey = (string)args[SummonScreenOld.ScrollKeyString];

		PopulateSelectedScroll();
	}

	// -----------------------------------------------------------------------
	private void PopulateSelectedScroll()
	{
		ClearSelectedScroll();

		// Find scroll
		// save some time?  Find what our count is
		int count = 0;
		Dictionary<string, PlayerData_Scroll> scrolls = GameData.Player.GetAllScrolls();
		foreach(KeyValuePair<string, PlayerData_Scroll> kvp in scrolls)
		{
			if (kvp.Value.Key.Equals(_selectedScrollKey) && kvp.Value.Used == false)
			{
				++count;
			}
		}

		int cost = 0;
		// get our summon cost
		ScrollData data = GameData.Content.GetData<ScrollData>(_selectedScrollKey);
		if(data != null)
		{
			// An unknown key leaves the cost at 0, so the button then needs only a scroll in stock
			// and a MANA record.
			cost = data.SummonCost;
		}

		// The icon sprite is looked up by the scroll key itself.
		Sprite icon = AssetLoader.Instance.GetAssetByKey<Sprite>(_selectedScrollKey);

		if(SelectedScrollIcon != null)
		{
			SelectedScrollIcon.sprite = icon;
		}
		// Set whether we could summon or not?
		if(SummonButton != null)
		{
			bool canSummon = true;

			// Check we have the scroll
			canSummon &= count > 0;

			// get mana
			PlayerData_Resource resource = GameData.Player.GetResourceData("MANA");
			// A missing MANA record means no summon, even when the cost is 0.
			canSummon &= resource != null && resource.Amount >= cost;

			SummonButton.interactable = canSummon;
		}

		// set cost
		if(SummonButtonText != null)
		{
			SummonButtonText.text = cost.ToString();
		}
	}

	// -----------------------------------------------------------------------
	private void ClearSelectedScroll()
	{
		if (SelectedScrollIcon != null)
		{
			SelectedScrollIcon.sprite = null;
		}

		if (SummonButton != null)
		{
			SummonButton.interactable = false;
		}

		if (SummonButtonText != null)
		{
			SummonButtonText.text = "0";
		}
	}

	// -----------------------------------------------------------------------
	public void OnClickSummon()
	{
		// Search through scrolls to find first scroll id we can use

		Dictionary<string, PlayerData_Scroll> scrolls = GameData.Player.GetAllScrolls();
		string scrollId = string.Empty;

		foreach(KeyValuePair<string, PlayerData_Scroll> kvp in scrolls)
		{
			// If several records match, the dictionary's enumeration order decides which one is
			// opened.
			if (kvp.Value.Key.Equals(_selectedScrollKey) && kvp.Value.Used == false)
			{
				scrollId = kvp.Value.Id;
				break;
			}
		}

		if(!string.IsNullOrEmpty(scrollId))
		{
			// Nothing is queued when the player holds no unused scroll of the selected key.
			QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.OpenScroll, "scrollId", scrollId);
		}
	}
}
