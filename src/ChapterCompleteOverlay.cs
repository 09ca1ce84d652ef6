/*
 * Fires a configured Animator trigger when the overlay is clicked. Clicks arrive through Unity's
 * IPointerClickHandler, and nothing happens unless both the Animator and a non-empty trigger name
 * are set.
 */
using UnityEngine;
using UnityEngine.EventSystems;

//=============================================================
// This class controlls the 'Chapter Complete' overlay
//=============================================================
public class ChapterCompleteOverlay : MonoBehaviour, IPointerClickHandler
{
    //=============================================================
    // Public Variables
    //=============================================================
    public Animator Animator;
    /// <summary>
    /// Name of the Animator trigger; it must match a trigger parameter on Animator.
    /// </summary>
    public string TriggerName;
    
    //=============================================================
    // Public Functions
    //=============================================================
    public void OnPointerClick(PointerEventData eventData)
    {
        if (Animator != null && string.IsNullOrEmpty(TriggerName) == false)
        {
            Animator.SetTrigger(TriggerName);
        }
    }
}
