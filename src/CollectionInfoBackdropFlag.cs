/*
 * Swaps a background flag image to match a faction announced by a queued event, keeping its
 * listener only while the object exists.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Simulation;
using Prilalio.Events;

public class CollectionInfoBackdropFlag : MonoBehaviour
{
	public const string SetBackgroundFlagString = "faction";
	public Image BackgroundFlag;

	private void Start()
	{
		QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.CollectionScreenSetBackgroundFlag, SetBackgroundFlag);
	}

	private void OnDestroy()
	{
		QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.CollectionScreenSetBackgroundFlag, SetBackgroundFlag);
	}

	private void SetBackgroundFlag(QueuedEventManager.QueuedEventType eventType, Dictionary<string, object> args)
	{
		// The event must carry a Faction under "faction"; another type or a missing key throws.
		Faction faction = (Faction)args[SetBackgroundFlagString];
		if (BackgroundFlag != null)
		{
			// The faction maps to an asset key, and the sprite loaded by that key becomes the
			// flag.
			BackgroundFlag.sprite = AssetLoader.Instance.GetAssetByKey<Sprite>(EnumHelpers.GetBgFlagKeyFromFaction(faction));
		}
	}
}
