/*
 * Owns the popup layer and drives it entirely through queued events. There are three ways to open
 * a popup: a named prefab from PopupPrefabs, the localized standard popup, or the debug popup with
 * raw strings. ShowPopup, ShowStandardPopup and ShowDebugPopup each instantiate a popup under
 * PopupArea, push it on a stack and re-place one shared background just beneath the topmost popup.
 * ClosePopup destroys only the top of the stack. PopupOpened is queued after any show request
 * while at least one popup is open, and PopupClosed is queued once the stack empties. Start must
 * run before events arrive, because it builds the name lookup, the hidden background and the
 * listeners.
 */
using Prilalio;
using Prilalio.Events;
using System.Collections.Generic;
using UnityEngine;

public class PopupManager : MonoBehaviour
{
    [HideInInspector]
    public const string PopupNameString = "Popup";
    public const string PopupStandardShowHeaderString = "ShowHeader";
    public const string PopupStandardHeaderStringUid = "HeaderUid";
    public const string PopupStandardTextStringUid = "TextUid";
    public const string PopupStandardButtonsString = "Buttons";
    public const string PopupStandardShowCloseButtonString = "ShowCloseButton";
    public const string PopupStandardAllowManualClose = "AllowManualClose";
    public const string PopupDebugHeaderString = "HeaderString";
    public const string PopupDebugTextString = "TextString";
    public const string PopupSystemClose = "SystemClose";

    public GameObject PopupArea;
    public GameObject PopupBGPrefab;
    public PopupStandard PopupStandardPrefab;
    public PopupDebug PopupDebugPrefab;
    public GameObject[] PopupPrefabs;

    private GameObject _popupBackground;
    /// <summary>
    /// Maps each Popup component's PopupName to its prefab, and is filled once in Start from
    /// PopupPrefabs.
    /// </summary>
    private Dictionary<string, GameObject> _popups = new Dictionary<string, GameObject>();
    /// <summary>
    /// The stack top is the most recently opened popup, which is the only one a close request
    /// affects.
    /// </summary>
    private Prilalio.Stack<GameObject> _activePopups = new Prilalio.Stack<GameObject>();

    private void Start()
    {
        FillPopupDictionary();

        CreatePopupBackground();

        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.ShowPopup, OnShowPopup);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.ShowStandardPopup, OnShowStandardPopup);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.ShowDebugPopup, OnShowDebugPopup);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.ClosePopup, OnClosePopup);
    }

    private void OnDestroy()
    {
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.ShowPopup, OnShowPopup);
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.ShowStandardPopup, OnShowStandardPopup);
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.ShowDebugPopup, OnShowDebugPopup); 
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.ClosePopup, OnClosePopup);

        _popups.Clear();

        // Destroys every popup still open, from the top down, so no popup outlives the manager.
        while(!_activePopups.IsEmpty())
        {
            Destroy(_activePopups.Pop());
        }

        if (_popupBackground != null)
        {
            Destroy(_popupBackground);
        }
    }

    private void OnShowDebugPopup(QueuedEventManager.QueuedEventType eventType, Dictionary<string, object> args)
    {
        bool showHeader = false;
        bool showCloseButton = false;
        bool allowClose = true;
        List<PopupStandard.ButtonDesc> buttonDescs;
        // Unlike the standard popup, the debug popup starts with the close button hidden unless
        // the arguments ask for it.
        GetCommonArgs(args, ref showHeader, ref showCloseButton, ref allowClose, out buttonDescs);

        // Default to no text.
        string headerString = string.Empty;
        object headerStringArg;
        if (args.TryGetValue(PopupDebugHeaderString, out headerStringArg))
        {
            headerString = (string)headerStringArg;
        }

        // Default to no text.
        string textString = string.Empty;
        object textStringArg;
        if (args.TryGetValue(PopupDebugTextString, out textStringArg))
        {
            textString = (string)textStringArg;
        }

        if (PopupArea != null && PopupDebugPrefab != null)
        {
            PopupDebug popup = Instantiate(PopupDebugPrefab, PopupArea.transform);
            if (popup != null)
            {
                popup.Initialize(showCloseButton, showHeader, headerString, textString, buttonDescs, allowClose);
            }

            // The popup is pushed before the background is re-placed, because
            // RepositionPopupBackground uses the stack count to choose the background's sibling
            // index.
            _activePopups.Push(popup.gameObject);
            RepositionPopupBackground();
        }

        // This queues PopupOpened whenever the stack is non-empty, even if PopupArea or the prefab
        // was missing and nothing new was shown.
        NotifyPopupOpened();
    }

    /// <summary>
    /// Overwrites a ref flag only when its key is present, so each caller's initial values act as
    /// defaults. buttons becomes null when the Buttons key is absent. A value of the wrong type
    /// makes the cast throw InvalidCastException.
    /// </summary>
    private void GetCommonArgs(Dictionary<string, object> args, ref bool showHeader, ref bool showCloseButton, ref bool allowClose, out List<PopupStandard.ButtonDesc> buttons)
    {
        // Default to no header.
        object showHeaderArg;
        if (args.TryGetValue(PopupStandardShowHeaderString, out showHeaderArg))
        {
            showHeader = (bool)showHeaderArg;
        }

        buttons = null;
        object buttonDescsArg;
        if (args.TryGetValue(PopupStandardButtonsString, out buttonDescsArg))
        {
            buttons = (List<PopupStandard.ButtonDesc>)buttonDescsArg;
        }

        // Default to hiding close button (need to press an action button).
        object showCloseButtonArg;
        if (args.TryGetValue(PopupStandardShowCloseButtonString, out showCloseButtonArg))
        {
            showCloseButton = (bool)showCloseButtonArg;
        }

        // Default to allowing manual close.
        object allowCloseArg;
        if (args.TryGetValue(PopupStandardAllowManualClose, out allowCloseArg))
        {
            allowClose = (bool)allowCloseArg;
        }
    }

    private void OnShowStandardPopup(QueuedEventManager.QueuedEventType eventType, Dictionary<string, object> args)
    {
        // Assumption: this popup is used for displaying messages that the player needs to confirm. That said,
        // the close button is shown and manual closing of the popup is allowed by default.
        bool showHeader = false;
        // Defaults to true here, so the standard popup shows a close button unless the arguments
        // set ShowCloseButton to false.
        bool showCloseButton = true;
        bool allowClose = true;
        List<PopupStandard.ButtonDesc> buttonDescs = null;
        GetCommonArgs(args, ref showHeader, ref showCloseButton, ref allowClose, out buttonDescs);

        // Default to invalid localized text.
        int headerStringUid = -1;
        object headerLabelUidArg;
        if (args.TryGetValue(PopupStandardHeaderStringUid, out headerLabelUidArg))
        {
            // The value must be a boxed int, and -1 stays in place when the key is missing.
            headerStringUid = (int)headerLabelUidArg;
        }

        // Default to invalid localized text.
        int textStringUid = -1;
        object textLabelUidArg;
        if (args.TryGetValue(PopupStandardTextStringUid, out textLabelUidArg))
        {
            textStringUid = (int)textLabelUidArg;
        }

        if (PopupArea != null && PopupStandardPrefab != null)
        {
            PopupStandard popup = Instantiate(PopupStandardPrefab, PopupArea.transform);
            if (popup != null)
            {
                popup.Initialize(showHeader, headerStringUid, textStringUid, buttonDescs, showCloseButton, allowClose);
            }

            _activePopups.Push(popup.gameObject);
            RepositionPopupBackground();
        }

        NotifyPopupOpened();
    }

    private void OnShowPopup(QueuedEventManager.QueuedEventType eventType, Dictionary<string, object> args)
    {
        if (PopupArea != null)
        {
            // The indexer throws KeyNotFoundException if the arguments lack the Popup key.
            string popupName = (string)args[PopupNameString];
            
            GameObject prefab;
            // Names that were never registered are ignored, so nothing opens, but
            // NotifyPopupOpened still runs below.
            if (_popups.TryGetValue(popupName, out prefab))
            {
                PushPopup(prefab, args);
                RepositionPopupBackground();
            }
        }

        NotifyPopupOpened();
    }

    private void PushPopup(GameObject prefab, Dictionary<string, object> args)
    {
        GameObject popupGO = Instantiate(prefab, PopupArea.transform);
        if (popupGO != null)
        {
            Popup popup = popupGO.GetComponent<Popup>();
            if (popup != null)
            {
                // The full event arguments go to the popup so that it can read its own keys.
                popup.Populate(args);
            }
        }

        // The instance is pushed even when it has no Popup component, and OnClosePopup then needs
        // that component to check AllowsManualClose.
        _activePopups.Push(popupGO);
    }

    private void OnClosePopup(QueuedEventManager.QueuedEventType eventType, Dictionary<string, object> args)
    {
        bool systemClose = false;
        if (args != null && args.ContainsKey(PopupSystemClose))
        {
            // The value must be a boxed bool. A SystemClose request skips the top popup's
            // AllowsManualClose check, so code can dismiss popups the player cannot.
            systemClose = (bool) args[PopupSystemClose];
        }

        // Block manual popup closure
        if (systemClose || (!_activePopups.IsEmpty() && _activePopups.Peek().GetComponent<Popup>().AllowsManualClose()))
        {
            // Destroy is deferred to the end of the frame, but the popup is already off the stack,
            // so the count used by the background and the notification is correct.
            Destroy(_activePopups.Pop());

            RepositionPopupBackground();

            NotifyPopupClosed();
        }
    }

    private void FillPopupDictionary()
    {
        GameObject[] popupArray = PopupPrefabs;
        for (int i = 0; i < popupArray.Length; ++i)
        {
            GameObject prefab = popupArray[i];
            if (prefab != null)
            {
                Popup popup = prefab.GetComponent<Popup>();
                if (popup != null)
                {
                    // Dictionary.Add throws ArgumentException if two prefabs share the same
                    // PopupName.
                    _popups.Add(popup.PopupName, prefab);
                }
            }
        }
    }

    private void CreatePopupBackground()
    {
        if (_popupBackground != null)
        {
            Destroy(_popupBackground);
        }

        if (PopupBGPrefab != null)
        {
            // The background is a child of PopupArea, so popups instantiated later come after it
            // in sibling order and draw over it. It starts hidden until a popup is pushed.
            _popupBackground = Instantiate(PopupBGPrefab, PopupArea.transform);
            if (_popupBackground != null)
            {
                _popupBackground.SetActive(false);
            }
        }
    }

    private void RepositionPopupBackground()
    {
        if (_popupBackground == null)
        {
            return;
        }

        if (!_activePopups.IsEmpty())
        {
            // This places the background just under the top popup, assuming PopupArea holds only
            // the background and popups. For example, with children [bg, p1, p2] and Count 2,
            // index 1 gives [p1, bg, p2], so p1 is covered and p2 is in front.
            _popupBackground.transform.SetSiblingIndex(_activePopups.Count() - 1);
            _popupBackground.SetActive(true);
        }
        else
        {
            _popupBackground.SetActive(false);
        }
    }

    private void NotifyPopupOpened()
    {
        if (_activePopups.Count() > 0)
        {
            // Queued on every show request while popups are open, so opening a second popup sends
            // PopupOpened again.
            QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.PopupOpened);
        }
    }

    private void NotifyPopupClosed()
    {
        // If no popups left, notify.
        if (_activePopups.Count() == 0)
        {
            // Closing one of two stacked popups sends nothing, because the event is queued only
            // once the last popup is gone.
            QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.PopupClosed);
        }
    }
}
