/*
 * Acts as the tank-details panel. Initialize builds the stats and skill rows; SetEntityId then
 * stores the id and calls Populate. Populate resolves the player entity and its content data,
 * colours and labels the level badge and passes both objects on to the general, stats and skill
 * panels.
 */
using UnityEngine;
using UnityEngine.UI;

public class CollectionInfoTankInfoGroup : MonoBehaviour
{
    public CollectionInfoGeneralInfo GeneralInfoPanel;
    public CollectionInfoStatsGroup StatsInfoPanel;
    public CollectionInfoSkillGroup SkillInfoPanel;

    [Header("LevelIcon")]
    public Image LevelIconBackground;
    public Text LevelIconLevel;

    private string _entityId;

    public void Initialize()
    {
        if (StatsInfoPanel != null)
        {
            StatsInfoPanel.Initialize();
        }

        if (SkillInfoPanel != null)
        {
            SkillInfoPanel.Initialize();
        }
    }

    public void SetEntityId(string entityId)
    {
        _entityId = entityId;

        Populate();
    }

    /// <summary>
    /// If the id has no player entity or content data, nothing is changed and earlier values stay
    /// on screen.
    /// </summary>
    public void Populate()
    {
        PlayerData_Entity playerEntity = GameData.Player.GetEntityData(_entityId);
        if (playerEntity != null)
        {
            EntityData entityData = GameData.Content.GetData<EntityData>(playerEntity.Key);
            if (entityData != null)
            {
                if (LevelIconBackground != null)
                {
                    Simulation.Element faction = EnumHelpers.GetElementFromString(entityData.ElementKey);
                    // The badge colour comes from the element parsed from ElementKey, not from the
                    // Faction field.
                    Color factionColor = ElementHelpers.GetColorFromElement(faction);

                    LevelIconBackground.color = factionColor;
                }

                if (LevelIconLevel != null)
                {
                    // Get data from player entity data
                    LevelIconLevel.text = playerEntity.Level.ToString();
                }

                if (GeneralInfoPanel != null)
                {
                    GeneralInfoPanel.Populate(playerEntity, entityData);
                }

                if (StatsInfoPanel != null)
                {
                    StatsInfoPanel.Populate(playerEntity, entityData);
                }

                if (SkillInfoPanel != null)
                {
                    SkillInfoPanel.Populate(playerEntity, entityData);
                }
            }
        }
    }
}
