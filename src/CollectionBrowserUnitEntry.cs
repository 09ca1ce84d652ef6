/*
 * A grid entry in the collection browser that shows a unit icon and, when clicked, makes its unit
 * the current one before navigating.
 */
using UnityEngine;
using Prilalio.Events;

public class CollectionBrowserUnitEntry : NavigationButton
{
	public UnitIconEntry UnitIconPrefab;
	public GameObject UnitSlot;
	private UnitIconEntry UnitIcon;
	private string _id = string.Empty;

	public void SetId(string id)
	{
		// The icon is made once and reused, so later SetId calls only change its id.
		if (UnitIcon == null && UnitIconPrefab != null && UnitSlot != null)
		{
			UnitIcon = Instantiate(UnitIconPrefab, UnitSlot.transform);
		}
		_id = id;
		if (UnitIcon != null)
		{
			UnitIcon.SetEntityId(_id);
		}
	}

	public void OnClickOverride()
	{
		// Set before queueing so listeners of the update event read the new current unit, then the
		// base navigation runs.
		GameData.Player.CurrentUnit = _id;
		QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.CollectionScreenUpdateEntityId);
		OnClick();
	}
}
