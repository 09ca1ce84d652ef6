/*
 * When triggered, sends PlaySFX with AudioBundle as requestId through ImmediateEventManager.
 */
using Prilalio.Events;
using UnityEngine;

public class SFXTrigger : TriggerBase
{
    public string AudioBundle;

	protected override void Trigger()
	{
		ImmediateEventManager.SendEvent(ImmediateEventManager.ImmediateEventType.PlaySFX, "requestId", AudioBundle);
	}
}
