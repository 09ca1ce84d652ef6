/*
 * Button that fires onLongPress after the pointer stays down for holdTime seconds, and fires
 * onEndLongPress once when the pointer is then released or leaves. Pointer down schedules
 * OnLongPress, and up or exit cancels it. After a long press, the held flag suppresses the normal
 * click unless InvokeOnClickAfterLongPress is set.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class ButtonLongPress : Prilalio.Button
{
	[SerializeField]
	[Tooltip("How long must pointer be down on this object to trigger a long press")]
	public float holdTime;
	public bool InvokeOnClickAfterLongPress = false;

	private bool held = false;
	private bool _hasInvokedLongPressEnd = false;

	public UnityEvent onLongPress = new UnityEvent();
	public UnityEvent onEndLongPress = new UnityEvent();

	public override void OnPointerClick(PointerEventData eventData)
	{
		if (!held || InvokeOnClickAfterLongPress)
		{
			base.OnPointerClick(eventData);
		}
	}

	public override void OnPointerDown(PointerEventData eventData)
	{
		base.OnPointerDown(eventData);
		held = false;
		_hasInvokedLongPressEnd = false;
		// Invoke finds the method by its string name, so renaming OnLongPress breaks the long
		// press without any compile error.
		Invoke("OnLongPress", holdTime);
	}

	public override void OnPointerUp(PointerEventData eventData)
	{
		CancelInvoke("OnLongPress");
		if (_hasInvokedLongPressEnd == false && held == true)
		{
			onEndLongPress.Invoke();
			_hasInvokedLongPressEnd = true;
		}
		base.OnPointerUp(eventData);
	}

	public override void OnPointerExit(PointerEventData eventData)
	{
		CancelInvoke("OnLongPress");
		if (_hasInvokedLongPressEnd == false && held == true)
		{
			onEndLongPress.Invoke();
			_hasInvokedLongPressEnd = true;
		}
		base.OnPointerExit(eventData);
	}

	void OnLongPress()
	{
		held = true;
		onLongPress.Invoke();
	}
}
