using Prilalio.Events;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Applies a UI change once if any of its flags is set on the player.
/// </summary>
public abstract class ABTest : MonoBehaviour
{
	public string[] Flags;

	public bool TestChangesApplied = false;

	/// <summary>
	/// The listener is added in Awake, so flags loaded before Start are handled there.
	/// </summary>
	public void Awake()
	{
		QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.UITestFlagsLoaded, OnUITestFlagsLoaded);
	}

	public void OnDestroy()
	{
		QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.UITestFlagsLoaded, OnUITestFlagsLoaded);
	}

	private void OnUITestFlagsLoaded(QueuedEventManager.QueuedEventType eventType, Dictionary<string, object> args)
	{
		if (TestChangesApplied == false)
		{
			if (checkFlagsSet())
			{
				ApplyUITestChanges();
				TestChangesApplied = true;
			}
		}
	}

	private void Start()
	{
		// Covers flags that finished loading before this object existed. TestChangesApplied stops
		// a second apply.
		if ((GameData.Player.UItestFlagsLoaded == true) && checkFlagsSet() && (TestChangesApplied == false))
		{
			ApplyUITestChanges();
			TestChangesApplied = true;
		}
	}

	/// <summary>
	/// When the flags are loaded for UI tests, any matched UI test flags will trigger this method.
	/// </summary>
	public abstract void ApplyUITestChanges();

	private bool checkFlagsSet()
	{
		bool flagSet = false;
		// Null or empty Flags never match.
		if (Flags != null && Flags.Length > 0 )
		{
			// check the list of flags for a match
			foreach (var flag in Flags)
			{
				if (GameData.Player.IsUITestFlagSet(flag) == true)
				{
					flagSet = true;
					break;
				}
			}
		}
		return flagSet;
	}
}
