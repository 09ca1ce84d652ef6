/*
 * A navigation button that shows its highlight object only while the ScreenManager's current root
 * screen equals ScreenName. It checks once in Start and again on every RootScreenChanged queued
 * event, and it unsubscribes in OnDestroy.
 */
using Prilalio.Events;
using System.Collections.Generic;
using UnityEngine;

public class MainNavigationButton : NavigationButton
{
    public GameObject HighlightGameObject;

    public void Start()
    {
        string currentRoot = ScreenManager.Instance.GetCurrentRoot();
        SetHighlight(currentRoot.Equals(ScreenName));
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.RootScreenChanged, OnRootScreenChanged);
    }

    public void OnDestroy()
    {
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.RootScreenChanged, OnRootScreenChanged);
    }

    public void OnRootScreenChanged(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
    {
        string currentRoot = ScreenManager.Instance.GetCurrentRoot();
        SetHighlight(currentRoot.Equals(ScreenName));
    }

    /// <summary>
    /// With no HighlightGameObject assigned, the button still navigates but shows no highlight
    /// state.
    /// </summary>
    private void SetHighlight(bool highlighted)
    {
        if(HighlightGameObject != null)
        {
            HighlightGameObject.SetActive(highlighted);
        }
    }
}
