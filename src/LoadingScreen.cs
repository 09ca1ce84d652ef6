/*
 * Keeps a loading overlay fully visible until a RemoveLoadingScreen event arrives, then fades its
 * CanvasGroup alpha to zero and destroys its own GameObject.
 */
using UnityEngine;
using System.Collections.Generic;
using Prilalio.Events;

[RequireComponent(typeof(CanvasGroup))]
public class LoadingScreen : MonoBehaviour
{
	private enum State
	{
		Active = 0,
		Fadeout,
		Done
	}
	private State _state;

	private CanvasGroup _canvasGroup;
	private const float FadeoutTime = 0.5f;
	private float _alpha = 1f;

	void Start()
	{
		_canvasGroup = this.gameObject.GetComponent<CanvasGroup>();

		QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.RemoveLoadingScreen, new QueuedEventManager.OnEvent(OnRemoveLoadingScreen));
	}

	public void OnDestroy()
	{
		QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.RemoveLoadingScreen, new QueuedEventManager.OnEvent(OnRemoveLoadingScreen));
	}

	void Update()
	{
		if (_state == State.Fadeout)
		{
			// Alpha falls by deltaTime / 0.5 each frame, so at 60 frames per second it drops about
			// 0.033 per frame and reaches zero after roughly 30 frames.
			_alpha = Mathf.Clamp01(_alpha - Time.deltaTime / FadeoutTime);
			if (_canvasGroup != null)
			{
				_canvasGroup.alpha = _alpha;
			}

			if (_alpha <= 0f)
			{
				_state = State.Done;
				DestroyImmediate(this.gameObject);
			}
		}
	}

	public void OnRemoveLoadingScreen(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
	{
		// Only the first request starts the fade; later ones are ignored.
		if (_state == State.Active)
		{
			_alpha = 1f;
			_state = State.Fadeout;
		}
	}
}
