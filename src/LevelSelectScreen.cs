/*
 * Lists the levels of the player's current world and scrolls to the last unlocked one. OnShow
 * calls Populate, which clears earlier entries, fills the campaign and world labels, spawns a
 * LevelEntry per world level and records the highest index whose level is unlocked. The scroll
 * itself is deferred: Populate sets _scrollIndex and _refreshScroll, and the next Update calls
 * ScrollToPosition once and lowers the flag.
 */
using Prilalio.Localization;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LevelSelectScreen : NavigationScreen
{
    public Text CampaignAndWorldNameText;
    public Text WorldNameText;

    public GameObject LevelEntryPrefab;
    public GameObject LevelList;

    public ScrollRect ScrollWindow;

    private List<GameObject> _instances = new List<GameObject>();
    /// <summary>
    /// Returns "Campaign - World" from the player's current keys, or an empty string when either
    /// record is missing.
    /// </summary>
    public override string GetTitle()
    {
        string campaignName = string.Empty;
        String campaignId = GameData.Player.CurrentCampaign;
        CampaignData campaignData = GameData.Content.GetData<CampaignData>(campaignId);
        String worldId = GameData.Player.CurrentWorld;
        WorldData worldData = GameData.Content.GetData<WorldData>(worldId);
        if (campaignData != null && worldData != null)
        {
            campaignName = string.Format("{0} - {1}", campaignData.Name, worldData.Name);
        }
        return campaignName;
    }

    public override void OnShow()
    {
        Populate();
    }

    public void Clear()
    {
        if (CampaignAndWorldNameText != null)
        {
            CampaignAndWorldNameText.text = "??? - ???";
        }

        if (WorldNameText != null)
        {
            WorldNameText.text = "???";
        }

        foreach (GameObject obj in _instances)
        {
            Destroy(obj);
        }
        _instances.Clear();
    }

    public void Populate()
    {
        Clear();
        string campaignId = GameData.Player.CurrentCampaign;
        CampaignData campaignData = GameData.Content.GetData<CampaignData>(campaignId);
        String worldId = GameData.Player.CurrentWorld;
        WorldData worldData = GameData.Content.GetData<WorldData>(worldId);
        if (campaignData != null && worldData != null)
        {
            if (CampaignAndWorldNameText != null)
            {
                CampaignAndWorldNameText.text = string.Format("{0} - {1}", campaignData.Name, worldData.Name);
            }

            if (WorldNameText != null)
            {
                WorldNameText.text = worldData.Name;
            }

            int numLevels = worldData.Levels.Count;
            // Stays -1 when no level is unlocked, and ScrollToPosition's range check turns that
            // into no scroll.
            int uppermostLevelUnlocked = -1;
            int levelEntryIdx = 0;
            foreach (WorldDataLevelData worldLevelData in worldData.Levels)
            {
                String loopInWorldKey = worldData.Key;
                String loopInLevelKey = worldLevelData.LevelKey;
                if (LevelEntryPrefab != null && LevelList != null)
                {
                    GameObject logicInstance = Instantiate(LevelEntryPrefab, LevelList.transform);
                    if (logicInstance != null)
                    {
                        _instances.Add(logicInstance);
                        LevelEntry entry = logicInstance.GetComponent<LevelEntry>();
                        if (entry != null)
                        {
                            entry.SetWorldAndLevelId(loopInWorldKey, loopInLevelKey);

                            if (GameData.Player.HasUnlockedLevel(loopInLevelKey))
                            {
                                // Later indices overwrite earlier ones, so with levels 0 to 4
                                // where 0, 1 and 2 are unlocked, the result is 2.
                                uppermostLevelUnlocked = levelEntryIdx;
                            }
                        }
                    }
                }

                // The index advances for every world level, even when no entry was spawned for it.
                levelEntryIdx++;
            }

            _scrollIndex = uppermostLevelUnlocked;
            _refreshScroll = true;
        }
    }

    private void ScrollToPosition(int elementIdx)
    {
        // Indices outside the spawned entries, including -1, leave the scroll position unchanged.
        if (ScrollWindow != null && elementIdx >= 0 && elementIdx < _instances.Count)
        {
            RectTransform viewportRectTransform = ScrollWindow.viewport;
            RectTransform containerRectTransform = ScrollWindow.content;
            GameObject element = _instances[elementIdx];
            RectTransform elementRectTransform = element.GetComponent<RectTransform>();
            float viewportHeight = viewportRectTransform.rect.height;
            float containerHeight = containerRectTransform.rect.height;
            float elementHeight = elementRectTransform.rect.height;
            float elementY = elementRectTransform.offsetMin.y;

            // Example: a container 1000 high, a viewport 400 high and an element with offsetMin.y
            // -700 give 300, and 300 divided by the 600 scrollable height gives 0.5.
            float desiredY = containerHeight + elementY;
            float desiredY_Centered = desiredY / (containerHeight - viewportHeight);
            // Clamped to the 0 to 1 range that verticalNormalizedPosition uses, where 1 is the top
            // and 0 the bottom; a result of 1.17 becomes 1.
            desiredY_Centered = Mathf.Clamp01(desiredY_Centered);
            ScrollWindow.verticalNormalizedPosition = desiredY_Centered;
        }
    }

    public void Update()
    {
        // Runs once per Populate, on the first Update after it.
        if (_refreshScroll)
        {
            ScrollToPosition(_scrollIndex);
            _refreshScroll = false;
        }
    }

    /// <summary>
    /// Set by Populate and consumed by Update.
    /// </summary>
    public bool _refreshScroll = false;
    public int _scrollIndex = -1;
}
