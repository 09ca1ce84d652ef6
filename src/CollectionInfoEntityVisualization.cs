/*
 * Shows one tank model in a slot that the user can spin by dragging horizontally. When AutoRotate
 * is on and no drag or press is active, the slot turns on its own. The turn keeps the direction of
 * the last drag, and its speed eases from the drag speed toward AutoRotationSpeed. Drag distance
 * is divided by the screen-to-reference width ratio so the same gesture turns the model about
 * equally on different resolutions.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CollectionInfoEntityVisualization : MonoBehaviour, IDragHandler, IEndDragHandler, IPointerDownHandler, IPointerUpHandler
{
	public GameObject EntitySlot;
	private GameObject _entityInstance;
	public float DragRotationSpeed = 1.0f;
	public float AutoRotationSpeed = 1.0f;
	public bool AutoRotate;
	/// <summary>
	/// Screen width over the canvas reference width, computed once in Start; OnDrag divides by it.
	/// </summary>
	private float _screenWidthRatio;
	/// <summary>
	/// Sign of the last drag's turn, kept for auto rotation; -1 before any drag.
	/// </summary>
	private int _autoRotationDirection = -1;
	private bool _dragging;
	/// <summary>
	/// Degrees per drag event, then reused by Update as the eased auto speed.
	/// </summary>
	private float _dragSpeed;

	private void Start()
	{
		_screenWidthRatio = CalcWidthRatio();
	}

	public void SetEntity(string entityId, Simulation.Element element)
	{
		Clear();
		if (EntitySlot != null)
		{
			GameObject prefab = EntityVisualization.GetTankPrefab(entityId);
			if (prefab != null)
			{
				// Created as a child of the slot, then its local position and rotation are reset
				// so it sits at the slot's origin.
				_entityInstance = Instantiate(prefab, EntitySlot.transform, true);
				if (_entityInstance != null)
				{
					Tank tank = _entityInstance.GetComponent<Tank>();
					if (tank != null)
					{
						tank.SetElement(element);
					}
					_entityInstance.transform.localPosition = Vector3.zero;
					_entityInstance.transform.localRotation = Quaternion.identity;
				}
			}
		}
	}

	private void Clear()
	{
		if (EntitySlot != null)
		{
			// Each new entity starts from the same 150 degree yaw.
			EntitySlot.transform.localRotation = Quaternion.Euler(0.0f, 150.0f, 0.0f);
		}
		if (_entityInstance != null)
		{
			Destroy(_entityInstance);
			_entityInstance = null;
		}
	}


	public void OnDrag(PointerEventData eventData)
	{
		_dragging = true;
		Vector2 drag = eventData.delta;
		if (drag.x != 0.0f)
		{
			// Example: screen 2160 wide over reference 1080 gives ratio 2, so a 10 px drag gives
			// 5; _dragSpeed becomes -5 times DragRotationSpeed degrees and the direction becomes
			// -1.
			float rotation = (eventData.delta.x / _screenWidthRatio);
			_autoRotationDirection = Math.Sign(rotation * -1.0f);
			_dragSpeed = (rotation * -1.0f) * DragRotationSpeed;

			EntitySlot.transform.Rotate(EntitySlot.transform.up, _dragSpeed);
		}
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		_dragging = false;
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		_dragging = true;
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		_dragging = false;
	}

	private void Update()
	{
		if (AutoRotate && !_dragging)
		{
			// Speed moves toward AutoRotationSpeed frame-rate independently: after one second the
			// remaining gap is 75% of what it was.
			_dragSpeed = Mathf.Lerp(Mathf.Abs(_dragSpeed), AutoRotationSpeed, 1.0f - Mathf.Pow(0.75f, Time.deltaTime));
			EntitySlot.transform.Rotate(EntitySlot.transform.up, Time.deltaTime * (_dragSpeed * _autoRotationDirection));
		}
	}

	private float CalcWidthRatio()
	{
		float widthRatio = 1.0f;
		// Uses the object named "Canvas"; the ratio stays 1 when it has no CanvasScaler, and the
		// call throws when no such object exists.
		CanvasScaler scaler = GameObject.Find("Canvas").gameObject.GetComponent<CanvasScaler>();
		if (scaler != null)
		{
			widthRatio = (float)Screen.width / scaler.referenceResolution.x;
		}
		return widthRatio;
	}
}
