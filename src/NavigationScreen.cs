/*
 * Holds a screen's name, title flag, show and hide events and top-bar option settings, and turns
 * the screen's GameObject on or off. SetVisible acts only on a real change, pairing activation
 * with the virtual hook and the matching UnityEvent.
 */
using Prilalio.Events;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Why does this class even exist??  Anything you can do with this class you can do on the root game object of the screen prefab.
/// </summary>
public class NavigationScreen : MonoBehaviour
{
    public string ScreenName;
    public bool ShowTitle;
    public UnityEvent OnShowEvent;
    public UnityEvent OnHideEvent;

    public TopBar.TopLeftCornerOption TopLeftCornerOption = TopBar.TopLeftCornerOption.BackButton;
    public TopBar.TopRightAreaOption[] TopRightAreaOptions = new TopBar.TopRightAreaOption[0];
    public TopBar.TopRightCornerOption TopRightCornerOption = TopBar.TopRightCornerOption.HomeButton;

    /// <summary>
    /// Starts true, so the first SetVisible(false), which new screens get right after creation,
    /// really deactivates the object and runs the hide hooks.
    /// </summary>
    bool _visible = true;

    public virtual string GetTitle()
    {
        return ScreenName;
    }

    public virtual void OnCreated()
    {
        
    }

    public virtual void OnShow()
    {

    }

    public virtual void OnHide()
    {

    }

    public void SetVisible(bool visible)
    {
        // Calls that repeat the current state do nothing, so hooks fire once per change.
        if (_visible != visible)
        {
            gameObject.SetActive(visible);

            if(visible == false)
            {
                // On hide OnHide runs before OnHideEvent; on show the order is reversed, with
                // OnShowEvent before OnShow.
                OnHide();
                
                if(OnHideEvent != null)
                {
                    OnHideEvent.Invoke();
                }
            }
            else
            {
                if(OnShowEvent != null)
                {
                    OnShowEvent.Invoke();
                }

                OnShow();
            }


            _visible = visible;
        }
    }
}
