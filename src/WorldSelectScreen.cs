/*
 * Lists the worlds of the player's current campaign. Each time the screen is shown, it destroys
 * the previous entries, sets the campaign name, and instantiates one WorldEntry prefab per world
 * in the campaign's list, handing each its world key. The title is the campaign name, or empty
 * when the campaign has no content data.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WorldSelectScreen : NavigationScreen
{
    public Text       CampaignNameText;
    public GameObject WorldEntryPrefab;
    public GameObject WorldList;

    /// <summary>
    /// Entries spawned by Populate, kept so Clear can destroy them before the list is rebuilt.
    /// </summary>
    List<GameObject> _instances = new List<GameObject>();

    public override string GetTitle()
    {
        string headline = string.Empty;

        string campaign     = GameData.Player.CurrentCampaign;
        CampaignData campaignData = GameData.Content.GetData<CampaignData>(campaign);
        if (campaignData != null)
        {
            headline = string.Format("{0}", campaignData.Name);
        }

        return headline;
    }

    public override void OnShow()
    {
        Populate();
    }

    public void Clear()
    {
        if (CampaignNameText != null)
        {
            CampaignNameText.text = "???";
        }

        foreach (GameObject instance in _instances)
        {
            Destroy(instance);
        }

        _instances.Clear();
    }

    public void Populate()
    {
        Clear();

        string campaign     = GameData.Player.CurrentCampaign;
        CampaignData campaignData = GameData.Content.GetData<CampaignData>(campaign);
        // An unknown campaign leaves the list empty and the name at "???" from Clear.
        if (campaignData != null)
        {
            if (CampaignNameText != null)
            {
                CampaignNameText.text = campaignData.Name;
            }

            foreach (CampaignDataWorldData worldData in campaignData.Worlds)
            {
                string worldKey = worldData.WorldKey;

                if (WorldEntryPrefab != null && WorldList != null)
                {
                    GameObject newEntry = Instantiate(WorldEntryPrefab, WorldList.transform);
                    if (newEntry != null)
                    {
                        _instances.Add(newEntry);

                        // The entry is still tracked for cleanup even if the prefab lacks a
                        // WorldEntry component.
                        WorldEntry entry = newEntry.GetComponent<WorldEntry>();
                        if (entry != null)
                        {
                            entry.SetWorldId(worldKey);
                        }
                    }
                }
            }
        }
    }
}
