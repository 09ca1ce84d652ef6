/*
 * Maps the Escape key, which is also the Android back button, to the first context that matches.
 * An open popup is closed; otherwise an active tutorial is advanced, the menu goes back a screen,
 * or the in-game exit button is clicked. Popup state is a counter fed by queued PopupOpened and
 * PopupClosed events, while the other checks search the scene on each press. The object survives
 * scene loads, subscribes in Start and unsubscribes in OnDestroy.
 */
using Prilalio.Events;
using System.Collections.Generic;
using UnityEngine;

public class HardwareButtonHandler : MonoBehaviour
{
    private int _openPopups = 0;

    void Start()
    {
        DontDestroyOnLoad(this);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.PopupOpened, OnPopup);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.PopupClosed, OnPopup);
    }

    public void OnDestroy()
    {
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.PopupOpened, OnPopup);
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.PopupClosed, OnPopup);
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            HandleBackButtonPress();
        }
    }

    private void HandleBackButtonPress()
    {
        // The order matters: a popup over a tutorial or a menu takes the press first, so only the
        // topmost context reacts.
        if(IsPopupShowing())
        {
            QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.ClosePopup, "SystemClose", false);
        }
        else if (IsTutorialShowing())
        {
            QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.TutorialClicked);
        }
        else if (IsMenuSystemActive())
        {
            ScreenManager.RequestScreen(string.Empty, ScreenManager.Traversal.Back);
        }
        else if (IsIngame())
        {
            ExitBattleButton exitBattleButton = GameObject.FindObjectOfType<ExitBattleButton>();
            if (exitBattleButton != null)
            {
                exitBattleButton.OnClick();
            }
        }
        else
        {
            // Android OS will handle the event by bringing the app to the background with no player consent
        }
    }

    private bool IsPopupShowing()
    {
        return _openPopups > 0;
    }

    private bool IsMenuSystemActive()
    {
        // The menu counts as active whenever a NavigationData object exists anywhere in the loaded
        // scenes.
        NavigationData navigationData = GameObject.FindObjectOfType<NavigationData>();
        return navigationData != null;
    }

    private bool IsIngame()
    {
        ExitBattleButton exitBattleButton = GameObject.FindObjectOfType<ExitBattleButton>();
        return exitBattleButton != null;
    }

    private bool IsTutorialShowing()
    {
        TutorialManager tutorialManager = GameObject.FindObjectOfType<TutorialManager>();

        return tutorialManager != null && tutorialManager.IsTutorialActive();
    }

    /// <summary>
    /// Both events share this handler, and each open adds one while each close subtracts one. For
    /// example, with two popups open, one close leaves 1, so Escape still closes a popup.
    /// </summary>
    public void OnPopup(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
    {
        switch (type)
        {
            case QueuedEventManager.QueuedEventType.PopupOpened:
                _openPopups++;
                break;
            case QueuedEventManager.QueuedEventType.PopupClosed:
                _openPopups--;
                break;
        }
    }
}
