/*
 * Receives drag and pointer events from the EventSystem on its own object and passes each one to
 * TankInfo, which forwards it to the entity visualization. When no TankInfo is assigned, the
 * events are dropped.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class SummonViewEntityDrag : MonoBehaviour, IDragHandler, IEndDragHandler, IPointerDownHandler, IPointerUpHandler
{
    public SummonScreenTankInfo TankInfo;
    
    public void OnDrag(PointerEventData eventData)
    {
        if (TankInfo != null)
        {
            TankInfo.DragEntityView(eventData);
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (TankInfo != null)
        {
            TankInfo.EndDragEntityView(eventData);
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (TankInfo != null)
        {
            TankInfo.PointerDownEntityView(eventData);
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (TankInfo != null)
        {
            TankInfo.PointerUpEntityView(eventData);
        }
    }
}
