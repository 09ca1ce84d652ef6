/*
 * Fills a popup with previews of the current level's enemies. Populate clears the earlier
 * previews, then for each enemy entry it picks the top or bottom panel from IndexToRow by the
 * entry's position, instantiates a slot prefab there with an icon inside it, and overrides the
 * icon's key, grade and level with the enemy's data. Each created object goes into _instances, so
 * Clear can destroy them on the next Populate and on destroy.
 */
using System.Collections.Generic;
using UnityEngine;

public class TeamSetupScreenEnemyPreviewPopup : Popup
{
    public GameObject EnemyPreviewPrefab;
    public GameObject EnemyPreviewPanelTop;
    public GameObject EnemyPreviewPanelBottom;
    public GameObject EnemyPreviewSlotPrefab;

    /// <summary>
    /// Index is the position of the enemy in the level's enemy list. Result is the row whose panel
    /// the enemy preview is instantiated in.
    /// </summary>
    public ERow[] IndexToRow;

    public enum ERow
    {
        Top,
        Bottom
    }

    private List<GameObject> _instances = new List<GameObject>();

    public override void Populate(Dictionary<string, object> args)
    {
        Clear();

        // Nothing is built unless both prefabs are assigned, but the earlier previews are still
        // cleared.
        if (EnemyPreviewPrefab != null && EnemyPreviewSlotPrefab != null)
        {
            LevelData updated_level_data = GameData.Content.GetData<LevelData>(GameData.Player.CurrentLevel);
            if (updated_level_data != null)
            {
                int loop_index = 0;

                foreach (KeyValuePair<string, LevelEnemyData> pair in updated_level_data.Enemies)
                {                    
                    GameObject panel = GetPanelToInstatiateInto(loop_index);
                    // The index advances before the null check, so an unmapped enemy is skipped
                    // without shifting later enemies into other rows. With IndexToRow of length 3,
                    // a fourth enemy gets no preview.
                    ++loop_index;

                    if(panel == null)
                    {
                        continue;
                    }

                    GameObject slotObj = UnityEngine.Object.Instantiate(EnemyPreviewSlotPrefab, panel.transform);

                    if (slotObj != null)
                    {
                        _instances.Add(slotObj);

                        GameObject instance = UnityEngine.Object.Instantiate(EnemyPreviewPrefab, slotObj.transform);
                        if (instance != null)
                        {
                            _instances.Add(instance);

                            UnitIconEntry unitIconEntry = instance.GetComponent<UnitIconEntry>();
                            if (unitIconEntry != null)
                            {
                                unitIconEntry.OverrideKey(pair.Value.EntityKey);
                                // The enemy's single grade is passed as both grade arguments.
                                unitIconEntry.OverrideGrade(pair.Value.Grade, pair.Value.Grade);
                                unitIconEntry.OverrideLevel(pair.Value.Level);
                            }
                        }
                    }
                }
            }
        }
    }
    
    void OnDestroy()
    {
        Clear();
    }

    void Clear()
    {
        foreach (GameObject instance in _instances)
        {
            Destroy(instance);
        }
        _instances.Clear();
    }

    /// <summary>
    /// Returns null for an index outside IndexToRow, or when the mapped panel is unassigned.
    /// </summary>
    GameObject GetPanelToInstatiateInto(int index)
    {
        GameObject result = null;

        if (index >= 0 && index < IndexToRow.Length)
        {
            ERow row = IndexToRow[index];
            if (row == ERow.Top)
            {
                result = EnemyPreviewPanelTop;
            }
            else if (row == ERow.Bottom)
            {
                result = EnemyPreviewPanelBottom;
            }
        }

        return result;
    }
}
