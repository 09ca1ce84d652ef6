/*
 * Reports a click on a team slot by queuing an event with this area's slot index. Its animator
 * serves as the locator for the tank drop animation.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Prilalio.Events;

public class TeamSetupScreenTankVisualizationClickableArea : MonoBehaviour, IPointerClickHandler
{
    public int slotIdx;

    public Animator DropAnimationLocator;

    public void OnPointerClick(PointerEventData eventData)
    {
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.TeamSetupScreenClickSelectedUnit, "Slot", slotIdx);
    }
}
