/*
 * Base for popups: Populate does nothing by default, and manual closing is allowed unless
 * overridden.
 */
using System.Collections.Generic;
using UnityEngine;

public class Popup : MonoBehaviour
{
    public string PopupName;

    public virtual void Populate(Dictionary<string, object> args = null) { }

    public virtual bool AllowsManualClose()
    {
        return true;
    }
}
