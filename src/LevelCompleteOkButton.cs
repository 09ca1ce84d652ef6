/*
 * Button handler that queues a level reset when clicked.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Prilalio.Events;

public class LevelCompleteOkButton : MonoBehaviour
{
    public void OnClick()
    {
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.ResetLevel);
    }
}
