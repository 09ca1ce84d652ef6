/*
 * Start button for a level. It shows the level's start cost and tints the cost text and resource
 * icon by whether the player can afford it. The button is enabled only when the cost is
 * affordable. OnClickOverride writes the level and world ids into the player data before running
 * the base navigation click.
 */
using UnityEngine;
using UnityEngine.UI;

public class StartLevelButton : NavigationButton
{
    public UnityEngine.UI.Text Cost;
    public UnityEngine.UI.Image ResourceIcon;
    public UnityEngine.UI.Button Button;

    public UnityEngine.Color ResourceColorOverlay;

    private string _levelId;
    private string _worldId;

    public void SetLevelIdAndWorldId(string levelId, string worldId)
    {
        Clear();

        _levelId = levelId;
        _worldId = worldId;

        Populate();
    }

    public void Populate()
    {
        // Resets to the placeholder, unaffordable look before the cost check is applied.
        Clear();

        int cost;
        // Reports affordability and passes the cost back through the out value; the cost is shown
        // even when the player cannot afford it.
        bool affordable = CostHelpers.CanAffordLevelStart(_levelId, out cost);

        if (Cost != null)
        {
            Cost.text = cost.ToString();
            if (affordable)
            {
                Cost.color = UnityEngine.Color.black;
            }
            else
            {
                Cost.color = UnityEngine.Color.red;
            }
        }
        if (ResourceIcon != null)
        {
            if (!affordable)
            {
                ResourceIcon.color = ResourceColorOverlay;
            }
            else
            {
                ResourceIcon.color = UnityEngine.Color.white;
            }
        }
        if (Button != null)
        {
            Button.interactable = affordable;
        }
    }

    private void Clear()
    {
        if (Cost != null)
        {
            Cost.text = "???";
        }
        if (ResourceIcon != null)
        {
            ResourceIcon.color = ResourceColorOverlay;
        }
        if (Button != null)
        {
            Button.interactable = false;
        }
    }

    public void OnClickOverride()
    {
        // Both ids must be set, so a click before SetLevelIdAndWorldId does nothing.
        if (!string.IsNullOrEmpty(_levelId) && !string.IsNullOrEmpty(_worldId))
        {
            GameData.Player.CurrentLevel = _levelId;
            GameData.Player.CurrentWorld = _worldId;

            OnClick();
        }
    }
}
