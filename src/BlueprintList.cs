/*
 * Builds the list of scroll entries for the fixed ScrollKeys array by cloning a hidden template
 * entry, and tracks the selected key. Populate destroys the previous clones and creates one entry
 * per key. It picks the first key when nothing is selected yet, then queues
 * SummonScreenSelectScroll so the entries and other listeners agree on the selection.
 * OnSelectScroll stores the key each time that event arrives, so a rebuild after a scroll change
 * keeps the player's choice.
 */
using System.Collections.Generic;
using UnityEngine;
using Prilalio.Events;

// ---------------------------------------------------------------------------
public class BlueprintList : MonoBehaviour
{
	public BlueprintEntry EntryTemplate;
	public GameObject EntryList;

	// ------------------------------------------------------------------------
	private struct ScrollEntryDef
	{
		public string Key;
		public int Amount;
	}

	/// <summary>
	/// Clones created by Populate; Clear destroys them all before each rebuild.
	/// </summary>
	private List<BlueprintEntry> _instances = new List<BlueprintEntry>();
	/// <summary>
	/// Empty means no selection yet, and Populate then picks the first element of ScrollKeys.
	/// </summary>
	private string _selectedScrollKey = string.Empty;

	/// <summary>
	/// The array order sets both the display order and the default selection.
	/// </summary>
	private string[] ScrollKeys = { "SCROLL_UNKNOWN", "SCROLL_MYSTICAL" };

	// -----------------------------------------------------------------------
	private void Start ()
	{
		if (EntryTemplate != null)
		{
			// The template stays inactive so it never shows as an entry; each clone is activated
			// after it is instantiated.
			EntryTemplate.gameObject.SetActive(false);
		}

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
		foreach (BlueprintEntry instance in _instances)
		{
			Destroy(instance.gameObject);
		}
		_instances.Clear();
	}

	// -----------------------------------------------------------------------
	private void Populate()
	{
		Clear();

		Dictionary<string, ScrollEntryDef> scrollDefs = new Dictionary<string, ScrollEntryDef>();

		// Between the scrolls and blueprints
		Dictionary<string, PlayerData_Scroll> scrolls = GameData.Player.GetAllScrolls();
		// Groups the unused scroll records by their key into scrollDefs.
		foreach (KeyValuePair<string, PlayerData_Scroll> kvp in scrolls)
		{
			if (!kvp.Value.Used)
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

		// UnityEngine.Object's implicit bool test is false for both unassigned and destroyed
		// references.
		if (EntryTemplate && EntryList)
		{
			for (int i = 0; i < ScrollKeys.Length; ++i)
			{
				// Only the first pass can fill an empty selection, so with no prior choice
				// "SCROLL_UNKNOWN" becomes selected.
				if (string.IsNullOrEmpty(_selectedScrollKey))
				{
					_selectedScrollKey = ScrollKeys[i];
				}

				// Removes scroll from blueprint list so it is not double posted
				if (scrollDefs.ContainsKey(ScrollKeys[i]))
				{
					scrollDefs.Remove(ScrollKeys[i]);
				}

				BlueprintEntry instance = Instantiate(EntryTemplate, EntryList.transform) as BlueprintEntry;
				if (instance != null)
				{
					instance.gameObject.SetActive(true);
					_instances.Add(instance);
					instance.SetBlueprintKey(ScrollKeys[i], _selectedScrollKey.Equals(ScrollKeys[i]));
				}
			}
		}

		if (!string.IsNullOrEmpty(_selectedScrollKey))
		{
			// The broadcast updates every entry's highlight and also reaches this class's own
			// OnSelectScroll.
			QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.SummonScreenSelectScroll, SummonScreenOld.ScrollKeyString, _selectedScrollKey);
		}
	}

	// -----------------------------------------------------------------------
	public void OnPlayerDataChanged(PlayerData.DataTypeFlag flags)
	{
		// Rebuilds only when the Scroll bit is set among the changed flags.
		if ((flags & PlayerData.DataTypeFlag.Scroll) != 0)
		{
			Populate();
		}
	}

	// =======================================================================
	public void OnSelectScroll(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
	{
		_selectedScrollKey = (string)args[SummonScreenOld.ScrollKeyString];
	}
}
