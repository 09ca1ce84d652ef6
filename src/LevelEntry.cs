/*
 * Renders one level row from a world key and a level key. SetWorldAndLevelId stores the keys and
 * rebuilds the row: Clear sets placeholder text, shows the lock overlay, hides the checkmark and
 * destroys earlier enemy entries. Populate then fills in names, cost, lock and completion state,
 * and spawns one EnemyEntry per level enemy. SelectLevel records the level as current and clicks a
 * NavigationButton in the hierarchy.
 */
using Prilalio.Localization;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LevelEntry : MonoBehaviour
{
    public Text WorldAndLevelNameText;
    public Text CostText;
    public GameObject EnemyEntryPrefab;
    public GameObject EnemyList;
    public GameObject LockedOverlay;
    public GameObject CompletedCheckmark;

    private string _worldKey = string.Empty;
    private string _levelKey = string.Empty;

    /// <summary>
    /// Enemy entries spawned by Populate, kept so the next Clear can destroy them before a rebuild.
    /// </summary>
    private List<GameObject> _instances = new List<GameObject>();

    public void SetWorldAndLevelId(string worldKey, string levelKey)
    {
        _worldKey = worldKey;
        _levelKey = levelKey;
        Populate();
    }

    private void Clear()
    {
        if (WorldAndLevelNameText != null)
        {
            WorldAndLevelNameText.text = "??? - ???";
        }

        if (CostText != null)
        {
            CostText.text = "?";
        }

        // With unknown keys Populate stops after Clear, so the row stays in this locked
        // placeholder state.
        if (LockedOverlay != null)
        {
            LockedOverlay.SetActive(true);
        }

        if (CompletedCheckmark != null)
        {
            CompletedCheckmark.SetActive(false);
        }

        foreach (GameObject obj in _instances)
        {
            Destroy(obj);
        }
        _instances.Clear();
    }

    private void Populate()
    {
        Clear();

        WorldData worldData = GameData.Content.GetData<WorldData>(_worldKey);
        LevelData levelData = GameData.Content.GetData<LevelData>(_levelKey);
        if (worldData != null && levelData != null)
        {
            if (WorldAndLevelNameText != null)
            {
                WorldAndLevelNameText.text = string.Format("{0} - {1}", worldData.Name, levelData.Name);
            }

            if (CostText != null)
            {
                // Only the first resource cost is shown: a level with costs of 5 then 2 displays
                // "5", and a level with no costs displays "0".
                if (levelData.ResourceCosts.Count > 0)
                {
                    CostText.text = levelData.ResourceCosts[0].Amount.ToString();
                }
                else
                {
                    CostText.text = "0";
                }
            }

            if (LockedOverlay != null)
            {
                // The overlay is the inverse of the unlock check, so an unlocked level hides it.
                LockedOverlay.SetActive(!GameData.Player.HasUnlockedLevel(_levelKey));
            }

            if (CompletedCheckmark != null)
            {
                CompletedCheckmark.SetActive(GameData.Player.HasBeatenLevel(_levelKey));
            }

            if (EnemyEntryPrefab != null && EnemyList != null)
            {
                foreach (KeyValuePair<string, LevelEnemyData> pair in levelData.Enemies)
                {
                    GameObject logicInstance = Instantiate(EnemyEntryPrefab, EnemyList.transform);
                    if (logicInstance != null)
                    {
                        _instances.Add(logicInstance);
                        EnemyEntry entry = logicInstance.GetComponent<EnemyEntry>();
                        if (entry != null)
                        {
                            // Initialize must run before the setters, since they only act on the
                            // icon it creates.
                            entry.Initialize();
                            entry.SetGrade(pair.Value.Grade, pair.Value.Grade);
                            entry.SetLevel(pair.Value.Level);
                            entry.SetKey(pair.Value.EntityKey);
                        }
                    }
                }
            }
        }
    }

    public void SelectLevel()
    {
        GameData.Player.CurrentLevel = _levelKey;

        // GetComponentInChildren also checks this object itself, and CurrentLevel is stored first
        // so the value is already in place when the click runs.
        NavigationButton nav = GetComponentInChildren<NavigationButton>();
        if (nav != null)
        {
            nav.OnClick();
        }
    }
}
