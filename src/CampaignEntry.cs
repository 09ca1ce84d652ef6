/*
 * Shows one campaign as a selectable row. SetCampaignKey stores the key and fills the icon, name
 * and button lock state from the campaign content. SelectCampaign stores that key as the player's
 * current campaign, then runs the click of a NavigationButton on the same object if one is
 * attached.
 */
using UnityEngine;

public class CampaignEntry : MonoBehaviour
{
    public UnityEngine.UI.Image Image;
    public UnityEngine.UI.Text Header;
    public UnityEngine.UI.Button Button;

    private string _campaignKey;

    public void SetCampaignKey(string campaignKey)
    {
        _campaignKey = campaignKey;

        Populate();
    }

    public void Populate()
    {
        // Resets to the placeholder look first, so a key that resolves to nothing shows a '???'
        // header and a disabled button rather than the previous campaign's values.
        Clear();

        var campaign = GameData.Content.GetData<CampaignData>(_campaignKey);
        if (campaign != null)
        {
            if (Image != null)
            {
                Image.sprite = AssetLoader.Instance.GetAssetByKey<UnityEngine.Sprite>(campaign.IconKey);
            }
            if (Header != null)
            {
                Header.text = campaign.Name;
            }
            if (Button != null)
            {
                // Locked campaigns stay listed but their button cannot be clicked.
                Button.interactable = GameData.Player.HasUnlockedCampaign(campaign.Key);
            }
        }
    }

    private void Clear()
    {
        if (Image != null)
        {
            Image.sprite = null;
        }
        if (Header != null)
        {
            Header.text = "???";
        }
        if (Button != null)
        {
            Button.interactable = false;
        }
    }

    public void SelectCampaign()
    {
        GameData.Player.CurrentCampaign = _campaignKey;

        NavigationButton button = this.GetComponent<NavigationButton>();
        if (button != null)
        {
            button.OnClick();
        }
    }
}
