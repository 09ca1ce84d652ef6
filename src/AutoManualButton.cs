/*
 * Switches its icon between the auto and manual sprites to match StateObjectInGame.IsAutoMode. The
 * icon refreshes in Start and on each UpdateAutoManualMode event. A click only queues a toggle
 * request, so the icon changes once the mode-update event arrives.
 */
using System.Collections.Generic;
using Prilalio.Events;
using UnityEngine;
using UnityEngine.UI;

public class AutoManualButton : MonoBehaviour
{
	public Image IconImage;

	public Sprite ManualSprite;
	public Sprite AutoSprite;

	public void Start()
	{
		UpdateButtonText();
		QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.UpdateAutoManualMode, UpdateAutoManualMode);
	}

	public void OnDestroy()
	{
		QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.UpdateAutoManualMode, UpdateAutoManualMode);
	}

	public void UpdateAutoManualMode(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
	{
		UpdateButtonText();
	}

	private void UpdateButtonText()
	{
		if (IconImage != null)
		{
			if(StateObjectInGame.IsAutoMode)
			{
                IconImage.sprite = AutoSprite;
            }
            else
            {
                IconImage.sprite = ManualSprite;
            }
		}
	}

	public void OnClick()
	{
		QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.ToggleAutoManualMode);
	}
}
