/*
 * Speed button. Its label shows the current speed scale, and it is refreshed on each
 * UpdateGameSpeed event. A click only queues ToggleGameSpeed; the label updates when
 * UpdateGameSpeed is handled.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using Prilalio.Events;


public class SpeedToggleButton : MonoBehaviour
{
    public Text SpeedText;


    private void Start()
    {
        if (SpeedText != null)
        {
            // The label is the scale prefixed with x; for example, a scale of 2 reads "x2".
            SpeedText.text = string.Format("x{0}", StateObjectInGame.SpeedScale);
        }

        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.UpdateGameSpeed, OnUpdateGameSpeed);
    }


    public void OnDestroy()
    {
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.UpdateGameSpeed, OnUpdateGameSpeed);
    }


    public void OnUpdateGameSpeed(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
    {
        if (SpeedText != null)
        {
            SpeedText.text = string.Format("x{0}", StateObjectInGame.SpeedScale);
        }
    }


    // Button click event.
    public void OnClick()
    {
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.ToggleGameSpeed);
    }
}
