/*
 * When triggered, queues a PlayMusic event with Track as requestId and FadeDuration as
 * fadeDuration; nothing is queued if Track is null or empty.
 */
using System.Collections.Generic;
using UnityEngine;
using Prilalio.Events;

public class MusicTrigger : TriggerBase
{
    public string Track;

	public float FadeDuration;

	protected override void Trigger()
	{
	    if (!string.IsNullOrEmpty(Track))
	    {
	        var args = new Dictionary<string, object>(2);
	        args["requestId"] = Track;
	        args["fadeDuration"] = FadeDuration;

	        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.PlayMusic, args);
	    }
	}
}
