/*
 * Merges mouse and first-finger touch input into one press, drag and release stream, sending at
 * most one immediate TouchDown, TouchMove or TouchUp event per frame. A two-value state machine
 * ignores presses that begin over UI. Each event carries the current and previous screen positions
 * and their projections onto the plane y = 0, stored under the four key constants.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using Prilalio.Events;

public class InputHandler : MonoBehaviour
{
	private enum State
	{
		Up = 0,
		Down,

		Count
	}
	private State _state = State.Up;

	/// <summary>
	/// Dictionary keys for event arguments; StateObjectInGame reads the world and last-world
	/// entries.
	/// </summary>
	public const string WorldPositionString = "world";
	public const string ScreenPositionString = "screen";
	public const string LastWorldPositionString = "last_world";
	public const string LastScreenPositionString = "last_screen";

	private Vector3 _lastScreenPosition = new Vector3();
	private Vector3 _lastWorldPosition = new Vector3();
	private Vector3 _screenPosition = new Vector3();
	private Vector3 _worldPosition = new Vector3();

	void Update()
	{
		bool selectionIsNotNull = EventSystem.current != null;

		bool overMouseUI = false;
		bool overTouchUI = false;
		// In editor mode, pointer over UI check does not work for touch input
		// Touch input works in editor, if emulators are set in the settings
		// https://answers.unity.com/questions/959561/ispointerovergameobject-doesnt-work-on-touch-devic.html
		if (selectionIsNotNull)
		{
			overMouseUI = EventSystem.current.IsPointerOverGameObject();
			if (Input.touchCount > 0)
			{
				Touch t = Input.touches[0];
				if (t.phase != TouchPhase.Canceled)
				{
					overTouchUI = EventSystem.current.IsPointerOverGameObject(t.fingerId);
				}
			}
		}

		bool overUI = overMouseUI ? true : overTouchUI;

		bool touched = false;
		bool dragged = false;
		bool released = false;
		Vector3 position = Vector3.zero;

		if (Input.touchCount > 0)
		{
			Touch t = Input.touches[0];
			touched |= t.phase == TouchPhase.Began;
			dragged |= t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled;
			released |= t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled;
			position = t.position;
		}

		bool mouseDown = Input.GetMouseButtonDown(0);
		bool mouseHeld = Input.GetMouseButton(0);
		bool mouseUp = Input.GetMouseButtonUp(0);

		// When the mouse button is active, its flags are merged in and its position replaces any
		// touch position.
		if (mouseDown || mouseHeld || mouseUp)
		{
			touched |= mouseDown;
			dragged |= mouseHeld;
			released |= mouseUp;
			position = Input.mousePosition;
		}

		bool sendDown = false;
		bool sendMove = false;
		bool sendUp = false;
		// A press only counts when it starts outside UI; once Down, drags and releases are tracked
		// wherever the pointer goes. The Up check runs first, so a press enters Down within the
		// same frame.
		if (_state == State.Up)
        {
			if(touched && !overUI)
            {
				_state = State.Down;
				sendDown = true;
            }
        }
		
		if (_state == State.Down)
        {
			if(dragged)
            {
				sendMove = true;
            }
				
			if(released)
            {
				_state = State.Up;
				sendUp = true;
            }
        }
		
		_lastScreenPosition = _screenPosition;

		Ray ray = Camera.main.ScreenPointToRay(_lastScreenPosition);
		// Intersects the camera ray with the plane y = 0. For origin y 10 and direction y -0.5 the
		// factor is -20, so origin + 20 * direction lands at y 0. The last world position is
		// projected again from the stored screen position with the current camera.
		_lastWorldPosition = ray.origin - ray.direction * (ray.origin.y / ray.direction.y);

		_screenPosition = position;
		ray = Camera.main.ScreenPointToRay(position);
		_worldPosition = ray.origin - ray.direction * (ray.origin.y / ray.direction.y);

		// Moves are dropped when the screen position has not changed since the last frame.
		sendMove &= _lastScreenPosition != _screenPosition;

		Dictionary<string, object> args = null;

		if (sendDown || sendMove || sendUp)
		{
			args = new Dictionary<string, object>();
			args.Add(WorldPositionString, _worldPosition);
			args.Add(ScreenPositionString, _screenPosition);
			args.Add(LastWorldPositionString, _lastWorldPosition);
			args.Add(LastScreenPositionString, _lastScreenPosition);
		}
		// Down takes priority over move, and move over up.
		if(sendDown)
        {
			ImmediateEventManager.SendEvent(ImmediateEventManager.ImmediateEventType.TouchDown, args);
        }
		else if(sendMove)
        {
			ImmediateEventManager.SendEvent(ImmediateEventManager.ImmediateEventType.TouchMove, args);
        }
		else if(sendUp)
        {
			ImmediateEventManager.SendEvent(ImmediateEventManager.ImmediateEventType.TouchUp, args);
        }

	}
}
