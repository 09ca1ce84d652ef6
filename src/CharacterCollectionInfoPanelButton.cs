/*
 * Tab header button for the info panel. A click queues a tab-change event carrying this button's
 * tab. Each button also listens for that same event and recolors itself: highlighted when the
 * event names its tab, normal otherwise. The panel and the buttons never reference each other;
 * they are linked only through the event type and the shared tab key.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Prilalio.Events;

public class CharacterCollectionInfoPanelButton : MonoBehaviour
{
    public CharacterCollectionInfoPanel.Tab AssociatedTab;
    public UnityEngine.Color NormalColor;
    public UnityEngine.Color HighlightedColor;
    public UnityEngine.UI.Image BackgroundImage;


    // Use this for initialization
    void Start()
    {
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.ShowCharacterCollectionInfoPanelTab, OnShowCharacterCollectionInfoPanelTab);
    }

    public void OnDestroy()
    {
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.ShowCharacterCollectionInfoPanelTab, OnShowCharacterCollectionInfoPanelTab);
    }

    public void OnClick()
    {
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.ShowCharacterCollectionInfoPanelTab, CharacterCollectionInfoPanel.TabNameString, AssociatedTab);
    }

    public void OnShowCharacterCollectionInfoPanelTab(QueuedEventManager.QueuedEventType type, Dictionary<string, System.Object> args)
    {
        // The tab entry must be present; the dictionary indexer throws on a missing key.
        CharacterCollectionInfoPanel.Tab tab = (CharacterCollectionInfoPanel.Tab)args[CharacterCollectionInfoPanel.TabNameString];

        SetHighlighted(tab == AssociatedTab);
    }

    private void SetHighlighted(bool highlight)
    {
        // Without a background image, the highlight state is not shown at all.
        if(BackgroundImage != null)
        {
            if(highlight)
            {
                BackgroundImage.color = HighlightedColor;
            }
            else
            {
                BackgroundImage.color = NormalColor;
            }
        }
    }
}
