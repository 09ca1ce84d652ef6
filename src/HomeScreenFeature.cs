/*
 * Drives one home-screen feature tile from content data looked up by a feature key. SetFeatureKey
 * stores the key, calls Populate and names any TutorialTarget on the object
 * "HomeScreenFeature_<key>". Populate first resets the header, description and image, then fills
 * them from the HomeScreenFeatureData, points the inherited ScreenName at its target and registers
 * each listed function through AddDelegate.
 */
using Prilalio.Localization;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HomeScreenFeature : NavigationButton
{
    public Image Image;
    public LocalizedText Header;
    public LocalizedText Description;

    const string HomeScreenFeatureTutorialTargetPrefix = "HomeScreenFeature";

    private string _featureKey;

    public const string campaignIdString = "campaignId";

    public void SetFeatureKey(string homeScreenFeatureKey)
    {
        _featureKey = homeScreenFeatureKey;
        Populate();

        TutorialTarget targetComp = gameObject.GetComponent<TutorialTarget>();

        if (targetComp != null)
        {
            targetComp.Name = string.Format("{0}_{1}", HomeScreenFeatureTutorialTargetPrefix, homeScreenFeatureKey);
        }
    }

    public void Populate()
    {
        // Resetting first means an unknown key leaves the tile blank: both text ids at -1 and no
        // sprite.
        Clear();

        HomeScreenFeatureData homeScreenFeatureData = GameData.Content.GetData<HomeScreenFeatureData>(_featureKey);
        if (homeScreenFeatureData != null)
        {
            if (Header != null)
            {
                Header.UniqueId = homeScreenFeatureData.HeaderTextUID;
            }

            if (Description != null)
            {
                Description.UniqueId = homeScreenFeatureData.DescriptionTextUID;
            }

            if (Image != null)
            {
                // The sprite is looked up under the data record's own key; if none is found, the
                // image stays empty from Clear.
                Sprite sprite = AssetLoader.Instance.GetAssetByKey<Sprite>(homeScreenFeatureData.Key);
                if (sprite != null)
                {
                    Image.sprite = sprite;
                }
            }

            ScreenName = homeScreenFeatureData.Target;

            // Each entry passes a function name and its arguments to the inherited AddDelegate.
            foreach (HomeScreenFeatureFunctionDesc desc in homeScreenFeatureData.Functions)
            {
                AddDelegate(desc.FunctionName, desc.Arguments);
            }
        }
    }

    private void Clear()
    {
        ClearBase();

        if (Header != null)
        {
            Header.UniqueId = -1;
        }

        if (Description != null)
        {
            Description.UniqueId = -1;
        }

        if (Image != null)
        {
            Image.sprite = null;
        }
    }

    private void SetCampaignId(Dictionary<string, object> args)
    {
        if (args.ContainsKey(campaignIdString))
        {
            string campaignId = (string)args[campaignIdString];
            GameData.Player.CurrentCampaign = campaignId;
        }
    }
}
