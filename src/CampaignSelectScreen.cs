/*
 * Rebuilds the campaign list each time the screen is shown. Rows from the last showing are
 * destroyed first. Then one prefab instance is created under the container for each campaign in
 * the content data, and each is handed its key, which makes the row fill itself in.
 */
using System.Collections.Generic;
using UnityEngine;

public class CampaignSelectScreen : NavigationScreen
{
    public UnityEngine.GameObject CampaignContainer;
    public UnityEngine.GameObject CampaignFeaturePrefab;

    /// <summary>
    /// Tracks the spawned rows so the next OnShow removes them instead of stacking duplicates.
    /// </summary>
    private List<UnityEngine.GameObject> _instances = new List<UnityEngine.GameObject>();

    public override void OnShow()
    {
        Clear();

        if (CampaignFeaturePrefab != null && CampaignContainer != null)
        {
            Dictionary<string, CampaignData> allData = GameData.Content.GetAllData<CampaignData>();
            foreach (KeyValuePair<string, CampaignData> pair in allData)
            {
                UnityEngine.GameObject instance = UnityEngine.Object.Instantiate(CampaignFeaturePrefab, CampaignContainer.transform);
                if (instance != null)
                {
                    _instances.Add(instance);
                    CampaignEntry entry = instance.GetComponent<CampaignEntry>();
                    if (entry != null)
                    {
                        entry.SetCampaignKey(pair.Key);
                    }
                }
            }
        }
    }

    private void Clear()
    {
        foreach (GameObject instance in _instances)
        {
            Destroy(instance);
        }
        _instances.Clear();
    }
}
