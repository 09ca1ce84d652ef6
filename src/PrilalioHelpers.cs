/*
 * Static helpers that turn an SDK result into a dictionary of event arguments and map Unity's
 * runtime platform to the SDK platform value.
 */
using System.Collections.Generic;
using UnityEngine;
using  Prilalio.Networking;

public class PrilalioHelpers {
    public static Dictionary<string, object> GetEventArgsFromPrilalioResult(PRILALIO.SDK.Result result)
    {
        // Both "success" and "message" keys are always added.
        Dictionary<string, object> eventArgs = new Dictionary<string, object>();

        eventArgs.Add("success", result.Success);
        // The failure branch needs an Error object; a failed result with a null Error falls to
        // else, giving success false and message "Ok".
        if (!result.Success && result.Error != null)
        {
            if (result.Error.Details != null)
            {
                eventArgs.Add("message", result.Error.Details);
            }
            else
            {
                // Used when Error exists but its Details are null.
                eventArgs.Add("message", "Unknown error");
            }

        }
        else
        {
            eventArgs.Add("message", "Ok");
        }
        return eventArgs;
    }

    public static PRILALIO.SDK.Platform GetCurrentPlatform()
    {
        // Windows is the fallback for any runtime platform not listed below, such as Linux.
        PRILALIO.SDK.Platform thisPlatform = PRILALIO.SDK.Platform.Windows;
        switch (Application.platform)
        {
            case RuntimePlatform.Android:
                thisPlatform = PRILALIO.SDK.Platform.Android_Handheld;
            break;
            case RuntimePlatform.IPhonePlayer:
                thisPlatform = PRILALIO.SDK.Platform.iPhoneOS_Handheld;
            break;
            // Editor and player runs map to the same SDK value for Windows and for macOS.
            case RuntimePlatform.WindowsEditor:
                thisPlatform = PRILALIO.SDK.Platform.Windows;
            break;
            case RuntimePlatform.WindowsPlayer:
                thisPlatform = PRILALIO.SDK.Platform.Windows;
            break;
            case RuntimePlatform.OSXEditor:
                thisPlatform = PRILALIO.SDK.Platform.MacOS;
            break;
            case RuntimePlatform.OSXPlayer:
                thisPlatform = PRILALIO.SDK.Platform.MacOS;
            break;
        }

        return thisPlatform;
    }
}
