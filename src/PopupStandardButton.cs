/*
 * One action button of a standard popup. It labels itself from a descriptor and, when clicked,
 * runs the descriptor's callback and then queues a request to close the top popup.
 */
using Prilalio.Localization;
using Prilalio.Events;
using UnityEngine;
using UnityEngine.UI;

public class PopupStandardButton : MonoBehaviour
{
    public LocalizedText Text;
    public Text UnlocalizedText;

    private PopupStandard.ButtonCallback _callback;

    public void Initialize(PopupStandard.ButtonDesc desc)
    {
        // A non-empty raw label takes priority over the localized id, and it hides the localized
        // component.
        if (!string.IsNullOrEmpty(desc.UnLocalizedButtonLabel))
        {

            if (Text != null)
            {
                Text.enabled = false;
            }

            if (UnlocalizedText != null)
            {
                UnlocalizedText.text = desc.UnLocalizedButtonLabel;
            }
        }
        else if (Text != null)
        {
            Text.enabled = true;
            Text.UniqueId = desc.ButtonLabelStringUid;
        }

        _callback = desc.Callback;
    }

    public void OnClick()
    {
        if (_callback != null)
        {
            // The callback runs before the close is queued. Because the close request carries no
            // SystemClose, a popup that disallows manual close stays open after this click.
            _callback();
        }

        // Automatically close (this) popup on any button action.
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.ClosePopup);
    }
}
