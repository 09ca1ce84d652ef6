/*
 * Stores the preset campaign as the player's current one, then clicks a sibling NavigationButton
 * if one exists.
 */
using UnityEngine;

public class CampaignButton : MonoBehaviour
{
    public string DefaultCampaign;
    public void SelectDefaultCampaign()
    {
        GameData.Player.CurrentCampaign = DefaultCampaign;
        NavigationButton nav = GetComponent<NavigationButton>();
        if (nav != null)
        {
            nav.OnClick();
        }
    }
}
