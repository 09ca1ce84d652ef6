/*
 * Shows tutorial step actions on screen in response to queued events. Each RequestTutorialAction
 * creates a textbox or an arrow under WidgetGroup and records it in _tutorialActionInstances under
 * its tutorial key and step. DestroyTutorialActions destroys and forgets the objects of one step.
 * After either event, OverlayGroup is shown exactly when any instance is still recorded.
 */
using System.Collections.Generic;
using Prilalio.Events;
using UnityEngine;

public class TutorialVisualization : MonoBehaviour
{
	public GameObject OverlayGroup;
	public GameObject WidgetGroup;
	public TutorialTextbox TextboxPrefab;
	public GameObject ArrowPrefab;

	/// <summary>
	/// Indexed by left/right times 2 plus bottom/top: 0 is bottom-left, 1 is top-left, 2 is
	/// bottom-right, 3 is top-right.
	/// </summary>
	private static readonly Quaternion[] Rotations =
	{
		Quaternion.Euler(0f, 0f, -45f),
		Quaternion.Euler(0f, 0f, -135f),
		Quaternion.Euler(0f, 0f, 45f),
		Quaternion.Euler(0f, 0f, 135f)
	};

	/// <summary>
	/// Tutorial key, then step, then the objects created for it. Empty inner maps are removed so
	/// that Count reflects only live instances.
	/// </summary>
	private Dictionary<string, Dictionary<int, List<GameObject>>> _tutorialActionInstances = new Dictionary<string, Dictionary<int, List<GameObject>>>();

	void Start ()
	{
		if (OverlayGroup != null)
			OverlayGroup.SetActive(false);

		QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.RequestTutorialAction, OnRequestTutorialAction);
		QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.DestroyTutorialActions, OnDestroyTutorialActions);
	}

	void OnDestroy()
	{
		QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.RequestTutorialAction, OnRequestTutorialAction);
		QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.DestroyTutorialActions, OnDestroyTutorialActions);
	}

	public void OnRequestTutorialAction(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
	{
		// The keys match TutorialManager's constants. The casts throw if an entry is missing or
		// has another type.
		var key = (string)args["key"];
		var step = (int)args["step"];
		var actionData = (TutorialDataAction)args["action"];

		DoTutorialAction(key, step, actionData);
		CheckOverlayVisibility();
	}

	private void DoTutorialAction(string key, int step, TutorialDataAction actionData)
	{
		// A null result records nothing, when a prefab, group or target is missing or the action
		// type is unknown. The overlay check still runs.
		var obj = GetTutorialActionObject(actionData);
		if (obj != null)
		{
			Dictionary<int, List<GameObject>> dict = null;
			if (!_tutorialActionInstances.TryGetValue(key, out dict))
			{
				dict = new Dictionary<int, List<GameObject>>();
				_tutorialActionInstances.Add(key, dict);
			}
			List<GameObject> list = null;
			if (dict != null)
			{
				if (!dict.TryGetValue(step, out list))
				{
					list = new List<GameObject>();
					dict.Add(step, list);
				}
			}

			if (list != null)
			{
				list.Add(obj);
			}
		}
	}

	private GameObject GetTutorialActionObject(TutorialDataAction actionData)
	{
		GameObject obj = null;
		// Both groups must be assigned, even though only WidgetGroup parents the new objects.
		if (actionData != null && WidgetGroup != null && OverlayGroup != null)
		{
			switch (actionData.Type)
			{
				case TutorialData.ActionType.ShowText:
					if (TextboxPrefab != null)
					{
						var textbox = Instantiate<TutorialTextbox>(TextboxPrefab, WidgetGroup.transform);
						if (textbox != null)
						{
							// The anchor also becomes the pivot, so an anchor of (1,0) places the
							// box flush in the bottom-right corner of WidgetGroup.
							textbox.SetAnchor(actionData.Anchor);
							textbox.SetTextUid(actionData.TextId);
							obj = textbox.gameObject;
						}
					}
					break;

				case TutorialData.ActionType.ShowArrow:
					if (ArrowPrefab != null)
					{
						var target = FindTarget(actionData.ObjectId);
						Vector2 position;
						if (target != null && GetScreenPositionFromTarget(target, actionData.Anchor, out position))
						{
							// Example: anchor (0.2, 0.8) gives isLeft true and isBottom false, so
							// rotIndex is 1 and the rotation is -135 degrees.
							var isLeft = actionData.Anchor.x <= 0.5f;
							var isBottom = actionData.Anchor.y <= 0.5f;
							var rotIndex = (isLeft ? 0 : 2) + (isBottom ? 0 : 1);
							var arrowRotation = Rotations[rotIndex];
							// The position is in world space, taken from GetWorldCorners, so it is
							// passed as a world position with z set to 0.
							var posWS = new Vector3(position.x, position.y, 0);
							var gameObject = Instantiate<GameObject>(ArrowPrefab, posWS, arrowRotation, WidgetGroup.transform);
							if (gameObject != null)
							{
								if (rotIndex < 2)
								{
									//ArrowPrefab has flipped BL and BR sprites, and TL (rotIndex 0) is currently BL. 
									var trans = gameObject.GetComponent<RectTransform>();
									if (trans != null)
									{
										trans.localScale = new Vector3(-1, 1, 1);
									}
								}
								// The local gameObject variable hides the component's own
								// gameObject; this is the new arrow instance.
								obj = gameObject.gameObject;
							}
						}
					}
					break;
			}
		}
		return obj;
	}

	/// <summary>
	/// Returns the first active TutorialTarget whose Name equals id. Inactive targets are skipped.
	/// Every call scans the scene.
	/// </summary>
	private GameObject FindTarget(string id)
	{
		var all = FindObjectsOfType<TutorialTarget>();
		if (all != null)
		{
			for (int i = 0; i < all.Length; i++)
			{
				var target = all[i];
				if (target.gameObject.activeInHierarchy)
				{
					if (target.Name.CompareTo(id) == 0)
					{
						return target.gameObject;
					}
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Builds the bounding box from the min and max of the four world corners, then offsets from
	/// its bottom-left by the anchor fraction. Example: bl (100,50), tr (300,150) and anchor
	/// (0.5,1) give delta (200,100), scaled to (100,100), so the position is (200,150).
	/// </summary>
	private bool GetScreenPositionFromTarget(GameObject target, Vector2 anchor, out Vector2 position)
	{
		position = Vector2.zero;
		if (target != null)
		{
			var transform = target.GetComponent<RectTransform>();
			if (transform != null)
			{
				Vector3[] corners = new Vector3[4];
				transform.GetWorldCorners(corners);
				Vector2 bl = new Vector2(float.MaxValue, float.MaxValue);
				Vector2 tr = new Vector2(float.MinValue, float.MinValue);
				// bl tl tr br
				for (int i = 0; i < 4; i++)
				{
					if (corners[i].x < bl.x)
						bl.x = corners[i].x;
					if (corners[i].x > tr.x)
						tr.x = corners[i].x;
					if (corners[i].y < bl.y)
						bl.y = corners[i].y;
					if (corners[i].y > tr.y)
						tr.y = corners[i].y;
				}

				var delta = tr - bl;
				delta.Scale(anchor);
				position = bl + delta;
				return true;
			}
		}
		return false;
	}

	public void OnDestroyTutorialActions(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
	{
		var key = (string)args["key"];
		var step = (int)args["step"];
		DestroyTutorialActions(key, step);
		CheckOverlayVisibility();
	}

	/// <summary>
	/// Only the given step's objects are destroyed; other steps of the same tutorial stay. A key is
	/// dropped once it has no steps left, which the overlay check relies on.
	/// </summary>
	private void DestroyTutorialActions(string key, int step)
	{
		Dictionary<int, List<GameObject>> dict = null;
		if (_tutorialActionInstances.TryGetValue(key, out dict))
		{
			List<GameObject> list = null;
			if (dict.TryGetValue(step, out list))
			{
				foreach (var obj in list)
				{
					Object.Destroy(obj);
				}
				list.Clear();
				dict.Remove(step);
				if (dict.Count == 0)
				{
					_tutorialActionInstances.Remove(key);
				}
			}
		}
	}

	private void CheckOverlayVisibility()
	{
		if (OverlayGroup != null)
		{
			// Hidden again once the last recorded step is destroyed.
			OverlayGroup.SetActive(_tutorialActionInstances.Count > 0);
		}
	}
}
