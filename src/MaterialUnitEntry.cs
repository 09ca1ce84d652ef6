/*
 * A list entry that represents one unit by its id. SetId stores the id and spawns an icon under
 * the portrait slot. SetEnabled drives the button's interactivity, a disabled marker and the
 * group's transparency together. OnClick queues a click event carrying the id, but only while the
 * entry is enabled. SetSelected shows or hides a selection marker independently of the enabled
 * state.
 */
using UnityEngine;
using UnityEngine.UI;
using Simulation;
using Prilalio;
using Prilalio.Events;

public class MaterialUnitEntry : MonoBehaviour
{
	public GameObject UnitIconPrefab;
	public GameObject PortraitSlot;
	public GameObject SelectedIcon;
	public GameObject DisabledIcon;
	public Prilalio.Button Button;
	public CanvasGroup CanvasGroup;
	public const string UnitIdText = "Id";

    [Range(0f, 1f)]
    public float DisabledAlpha = 1f;

	private int _slotIndex;
	private string _id = string.Empty;
	private bool _enabled = true;

	public int SlotIndex
	{
		get { return _slotIndex; }
		set { _slotIndex = value; }
	}

	public string EntityId
	{
		get { return _id; }
	}

	public bool Enabled
	{
		get { return _enabled; }
	}

	// Use this for initialization
	void Start()
	{
	}

	private void OnDestroy()
	{
	}

	public void OnClick()
	{
		if (_enabled)
		{
			// Listeners read the clicked unit's id from the event arguments under the key
			// UnitIdText.
			QueuedEventManager.QueueEvent(
				QueuedEventManager.QueuedEventType.PowerUpScreenClickMaterialUnit, UnitIdText, _id);
		}
	}

	public void SetId(string id)
	{
		_id = id;
        
        if(UnitIconPrefab != null)
        {
            // Each call adds a new icon as a child of PortraitSlot, and this method does not
            // remove icons from earlier calls.
            GameObject GO = Instantiate(UnitIconPrefab, PortraitSlot.transform);
            if (GO != null)
            {
                UnitIconEntry icon = GO.GetComponent<UnitIconEntry>();
                if(icon != null)
                {
                    icon.SetEntityId(_id);
                }
            }
        }
	}

	public void SetSelected(bool selected)
	{
		if(SelectedIcon != null)
		{
			SelectedIcon.SetActive(selected);
		}
	}

	public void SetEnabled(bool enabled)
	{
		_enabled = enabled;
	
		if(Button != null)
		{
			Button.interactable = enabled;
		}

		if(DisabledIcon != null)
		{
			DisabledIcon.SetActive(!_enabled);
		}

        if(CanvasGroup != null)
        {
            // DisabledAlpha defaults to 1, so a disabled entry only looks faded if the value is
            // lowered in the inspector.
            CanvasGroup.alpha = enabled ? 1.0f : DisabledAlpha;
        }
	}
}
