/*
 * Queues a StartBattle event whenever the button's OnClick is invoked.
 */
using UnityEngine;
using Prilalio.Events;

public class FightButton : MonoBehaviour
{
    public void OnClick()
    {
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.StartBattle);
    }
}
