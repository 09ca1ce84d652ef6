/*
 * A single clickable unit in the collection list: it shows a portrait icon for its entity id,
 * reports clicks through the queued event system with that id under UnitIdText, and turns a
 * selection marker on or off when the screen asks.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Prilalio.Events;

public class CharacterCollectionScreenCollectionUnitEntry : MonoBehaviour, IPointerClickHandler
{
	public GameObject UnitIconPrefab;
	public GameObject PortraitSlot;
	private int _slotIndex;
	public GameObject SelectedIcon;
	/// <summary>
	/// Event argument key; CharacterCollectionScreen reads the clicked id back with the same key.
	/// </summary>
	public const string UnitIdText = "Id";
	private string _entityId = string.Empty;

	public int SlotIndex
	{
		get
		{
			return _slotIndex;
		}
		set
		{
			_slotIndex = value;
		}
	}

	public string EntityId
	{
		get
		{
			return _entityId;
		}
	}

	private void Start()
	{
	}

	private void OnDestroy()
	{
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		// Sends the stored id, which is empty until SetEntityId is called.
		QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.CharacterCollectionScreenClickCollectionUnit, UnitIdText, _entityId);
	}

	/// <summary>
	/// Each call instantiates a new icon under PortraitSlot and leaves any existing one in place.
	/// </summary>
	public void SetEntityId(string entityId)
	{
		_entityId = entityId;
		if (UnitIconPrefab != null)
		{
			GameObject instance = Instantiate(UnitIconPrefab, PortraitSlot.transform);
			if (instance != null)
			{
				UnitIconEntry portraitPrefab = instance.GetComponent<UnitIconEntry>();
				if (portraitPrefab != null)
				{
					portraitPrefab.SetEntityId(_entityId);
				}
			}
		}
	}

	public void SetSelected(bool selected)
	{
		if (SelectedIcon != null)
		{
			SelectedIcon.SetActive(selected);
		}
	}
}
