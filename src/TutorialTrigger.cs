/*
 * When triggered, queues a TutorialTrigger event carrying Id under the key "id".
 */
using Prilalio.Events;
using UnityEngine;

public class TutorialTrigger : TriggerBase
{
    public string Id;
    protected override void Trigger()
    {
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.TutorialTrigger, "id", Id);
    }
}
