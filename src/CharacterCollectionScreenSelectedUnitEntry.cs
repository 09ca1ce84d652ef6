/*
 * A portrait slot that shows a unit icon for a chosen id, or an empty or evolution placeholder
 * when there is no id. SetSelectedId swaps the slot's content only when needed. A click queues an
 * event carrying this slot's index.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Prilalio.Events;

public class CharacterCollectionScreenSelectedUnitEntry : MonoBehaviour, IPointerClickHandler
{
	public GameObject EmptyPrefab;
	/// <summary>
	/// Indexed by evolution grade minus one, so grades 1 to 5 map to entries 0 to 4.
	/// </summary>
	public GameObject[] EvolutionPrefab = new GameObject[5];
	public GameObject UnitIconPrefab;
	public GameObject PortraitSlot;
	private GameObject CurrentEntry;
	private int _slotIndex;
	private string _selectedId = "<fnord>";
	public const string SlotText = "Slot";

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

	/// <summary>
	/// Rebuilds only when the id differs from the current one; a null or empty id always rebuilds.
	/// With showEvolution true, evolutionGrade must be 1 to 5, since the default of 0 gives index
	/// -1 and throws.
	/// </summary>
	public void SetSelectedId(string id, bool showEvolution=false, int evolutionGrade=0)
	{
		if (string.IsNullOrEmpty(id) || !id.Equals(_selectedId))
		{
			if (CurrentEntry != null)
			{
				// Only one child is kept in the slot at a time.
				Destroy(CurrentEntry);
			}

			_selectedId = id;

			// Show empty entry
			if (string.IsNullOrEmpty(_selectedId))
			{
				//if showing evolution prefab
				if(showEvolution)
				{
					if(EvolutionPrefab[evolutionGrade - 1] != null)
					{
						CurrentEntry = Instantiate(EvolutionPrefab[evolutionGrade - 1], PortraitSlot.transform);
					}
				}
				else if (EmptyPrefab != null)
				{
					CurrentEntry = Instantiate(EmptyPrefab, PortraitSlot.transform);
				}
			}
			else if (UnitIconPrefab != null)
			{
				CurrentEntry = Instantiate(UnitIconPrefab, PortraitSlot.transform);
				if (CurrentEntry != null)
				{
					UnitIconEntry portraitEntry = CurrentEntry.GetComponent<UnitIconEntry>();
					if (portraitEntry != null)
					{
						portraitEntry.SetEntityId(_selectedId);
					}
				}
			}
		}
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		// Sends the slot index rather than the unit id.
		QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.CharacterCollectionScreenClickSelectedMaterialUnit, SlotText, _slotIndex);
	}
}
