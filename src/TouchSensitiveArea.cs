/*
 * Turns any pointer click on this object into a queued Touch event.
 */
using Prilalio.Events;
using UnityEngine;
using UnityEngine.EventSystems;

public class TouchSensitiveArea: MonoBehaviour, IPointerClickHandler
{
    public void OnPointerClick(PointerEventData eventData)
    {
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.Touch);
    }
}
