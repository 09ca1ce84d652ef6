/*
 * Drives a confirm button from queued ChangeConfirmButton events. Clicking disables the button and
 * queues EndTurn, so it stays unclickable until an event sets "enabled" again.
 */
using System.Collections.Generic;
using Prilalio.Events;
using UnityEngine;
using UnityEngine.UI;

public class ConfirmButton : MonoBehaviour
{
    public Button Button;
    public Text Text;

    void Start()
    {
        // This disables the Button component on this object, while OnClick and the handler use the
        // Button field.
        Button button = gameObject.GetComponent<Button>();
        if (button != null)
        {
            button.interactable = false;
        }

        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.ChangeConfirmButton, OnChangeEndTurnButton);
    }

    void OnDestroy()
    {
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.ChangeConfirmButton, OnChangeEndTurnButton);
    }

    public void OnClick()
    {
        Button.interactable = false;
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.EndTurn);
    }

    public void OnChangeEndTurnButton(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
    {
        // The object is activated first, so an event without a "visible" key shows the button.
        // Each key is optional, but a present value must have the cast type or the cast throws.
        gameObject.SetActive(true);

        object enabledObj = null;
        if (args.TryGetValue("enabled", out enabledObj))
        {
            Button.interactable = (bool)enabledObj;
        }

        object visibleObj = null;
        if (args.TryGetValue("visible", out visibleObj))
        {
            gameObject.SetActive((bool)visibleObj);
        }

        object textObj = null;
        if (args.TryGetValue("text", out textObj))
        {
            Text.text = (string)textObj;
        }
    }
}
