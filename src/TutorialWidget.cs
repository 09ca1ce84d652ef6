/*
 * Queues a TutorialClicked event on each frame in which the first touch begins or mouse button 0
 * goes down, so each active widget instance ends the running tutorial steps.
 */
using Prilalio.Events;
using UnityEngine;
public class TutorialWidget : MonoBehaviour
{
	private void Update()
	{
		bool advanceStep = false;
		if (Input.touchCount > 0)
		{
			var t = Input.touches[0];
			advanceStep |= t.phase == TouchPhase.Began;
		}
		var mouseClick = Input.GetMouseButtonDown(0);
		if (mouseClick)
		{
			advanceStep |= mouseClick;
		}
		if (advanceStep)
		{
			QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.TutorialClicked);
		}

	}
}
