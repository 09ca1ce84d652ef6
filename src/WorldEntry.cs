/*
 * Shows one world in a list: its name from content data, or "???" if none is found, and a button
 * enabled only when the player has unlocked that world. Selecting it stores the world as current,
 * then triggers a NavigationButton on the same object if there is one.
 */
using UnityEngine;
using UnityEngine.UI;

public class WorldEntry : MonoBehaviour
{
    public Text WorldNameText;
    public Button Button;

    string _worldId = string.Empty;

    public void SetWorldId(string worldId)
    {
        _worldId = worldId;

        // Every call refreshes the display, so a reused entry shows the new world.
        Populate();
    }

    #region Population
    void Clear()
    {
        if (WorldNameText != null)
        {
            WorldNameText.text = "???";
        }
    }

    void Populate()
    {
        Clear();

        if (WorldNameText != null)
        {
            WorldData worldData = GameData.Content.GetData<WorldData>(_worldId);
            if (worldData != null)
            {
                WorldNameText.text = worldData.Name;
            }
        }

        if (Button != null)
        {
            Button.interactable = GameData.Player.HasUnlockedWorld(_worldId);
        }
    }

    public void SelectWorld()
    {
        GameData.Player.CurrentWorld = _worldId;

        NavigationButton navigationButton = GetComponent<NavigationButton>();
        if (navigationButton != null)
        {
            navigationButton.OnClick();
        }
    }
    #endregion
}
