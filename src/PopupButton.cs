/*
 * Click handlers that queue show or close popup events instead of acting directly; show passes
 * "Popup" and PopupName along.
 */
using Prilalio;
using Prilalio.Events;
using UnityEngine;

[RequireComponent(typeof(Button))]
public class PopupButton : MonoBehaviour
{
    public string PopupName;

    public void OnClickPushPopup()
    {
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.ShowPopup, "Popup", PopupName);
    }

    public void OnClickPopPopup()
    {
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.ClosePopup);
    }
}
