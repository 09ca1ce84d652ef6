/*
 * Asks for confirmation before leaving a battle. OnClick queues a ShowStandardPopup event with a
 * text id and two buttons. Accept queues BattleForfeit and cancel queues ClosePopup.
 */
using System.Collections.Generic;
using Prilalio.Events;
using UnityEngine;

public class ExitBattleButton : MonoBehaviour
{
    public void OnClick()
    {
        bool ShowHeader = false;
        bool ShowCloseButton = false;
        int HeaderUid = -1;
        int TextUid = 85;

        List<PopupStandard.ButtonDesc> buttons = new List<PopupStandard.ButtonDesc>();

        // Each entry pairs a label string id with one of this component's handlers, added in
        // order: accept first, cancel second.
        buttons.Add(new PopupStandard.ButtonDesc
        {
            Callback = OnClickAccept,
            ButtonLabelStringUid = 83
        });

        buttons.Add(new PopupStandard.ButtonDesc
        {
            Callback = OnClickCancel,
            ButtonLabelStringUid = 84
        });

        Dictionary<string, object> args = new Dictionary<string, object>();
        args.Add("ShowHeader", ShowHeader);
        args.Add("HeaderUid", HeaderUid);
        args.Add("TextUid", TextUid);
        args.Add("Buttons", buttons);
        args.Add("ShowCloseButton", ShowCloseButton);

        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.ShowStandardPopup, args);
    }

    public void OnClickAccept()
    {
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.BattleForfeit);
    }

    public void OnClickCancel()
    {
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.ClosePopup);
    }
}
