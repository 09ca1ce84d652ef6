/*
 * Forwards player-data change notifications to handlers wired in the inspector, filtered by the
 * data categories this component cares about. Start subscribes OnPlayerDataChanged to the
 * PlayerDataChanged queued event and OnDestroy removes it, so the handler runs only while the
 * object lives. Each event carries a "dirtyFlags" bit set, and only its overlap with DataFlags
 * reaches Callback.
 */
using System;
using System.Collections.Generic;
using Prilalio.Events;
using UnityEngine;
using UnityEngine.Events;

public class PlayerDataListener : MonoBehaviour
{
	/// <summary>
	/// Marked Serializable so that handlers taking the matched flags can be assigned in the Unity
	/// inspector.
	/// </summary>
	[Serializable]
	public class DataTypeFlagEvent : UnityEvent<PlayerData.DataTypeFlag>
	{
	}

	[SerializeField]
	[HideInInspector]
	private PlayerData.DataTypeFlag _dataFlags;

	public DataTypeFlagEvent Callback;

	public PlayerData.DataTypeFlag DataFlags
	{
		get
		{
			return _dataFlags;
		}
		set
		{
			_dataFlags = value;
		}
	}

	private void Start()
	{
		QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.PlayerDataChanged, OnPlayerDataChanged);
	}

	private void OnDestroy()
	{
		QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.PlayerDataChanged, OnPlayerDataChanged);
	}

	/// <summary>
	/// Without a "dirtyFlags" entry nothing happens, and the stored object is unboxed straight to
	/// DataTypeFlag. Example: dirty Resource|Entity with DataFlags Entity invokes Callback with
	/// Entity, while dirty Scroll with DataFlags Entity gives zero and no invoke.
	/// </summary>
	public void OnPlayerDataChanged(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
	{
		object value = null;
		if (args.TryGetValue("dirtyFlags", out value))
		{
			PlayerData.DataTypeFlag dataTypeFlag = (PlayerData.DataTypeFlag)value;
			PlayerData.DataTypeFlag matchingFlags = dataTypeFlag & _dataFlags;
			if (matchingFlags != 0 && Callback != null)
			{
				Callback.Invoke(matchingFlags);
			}
		}
	}
}
