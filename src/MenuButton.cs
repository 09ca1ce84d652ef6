/*
 * Toggles the old top bar when clicked.
 */
using UnityEngine;

public class MenuButton : MonoBehaviour
{
    public void OnClick()
    {
        TopBar_Old.ToggleTopBar();
    }
}
