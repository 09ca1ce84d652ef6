/*
 * Drives a character detail panel with Info, Skills and PowerUp tabs. SetEntityId stores a player
 * entity id and rebuilds the panel. Grade, level and XP come from the player's owned record, while
 * name, base stats, skills and role come from the content definition. Tab switching and skill
 * previews arrive as queued events, so tab and skill buttons can drive the panel without holding a
 * reference to it. Start registers both listeners and then queues a request for the Info tab;
 * OnDestroy removes them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Prilalio.Events;
using Simulation;

public class CharacterCollectionInfoPanel : MonoBehaviour
{
    /// <summary>
    /// Sizes SkillButton and bounds the loop in PopulateSkills, which reads this many entries from
    /// the entity's skill list.
    /// </summary>
    private const int MaxNbrSkills = 4;
    /// <summary>
    /// Tab values double as indices into TabContent; Count is the array length rather than a real
    /// tab, so new tabs belong before it.
    /// </summary>
    public enum Tab
    {
        Info,
        Skills,
        PowerUp,
        Count
    }

    public UnityEngine.UI.Text InfoTankName;

    public UnityEngine.GameObject InfoTankStarList;
    public UnityEngine.GameObject InfoTankStarPrefab;

    public UnityEngine.UI.Slider InfoXPSlider;
    public UnityEngine.UI.Text InfoCurrentXPText;
    public UnityEngine.UI.Text InfoMaxXPText;
    public UnityEngine.UI.Text InfoXPPercentText;

    public UnityEngine.GameObject InfoXPGroup;
    public UnityEngine.GameObject InfoXPPercentGroup;
    public UnityEngine.GameObject InfoMaxLevelTextGroup;

    public UnityEngine.UI.Text InfoCurrentLevelText;
    public UnityEngine.UI.Text InfoMaxLevelText;

    public UnityEngine.UI.Text InfoHPStatText;
    public UnityEngine.UI.Text InfoATKStatText;
    public UnityEngine.UI.Text InfoDEFStatText;
    public UnityEngine.UI.Text InfoSPDStatText;
    public UnityEngine.UI.Text InfoPENStatText;
    public UnityEngine.UI.Text InfoCRCStatText;
    public UnityEngine.UI.Text InfoCRDStatText;
    public UnityEngine.UI.Text InfoRESStatText;
    public UnityEngine.UI.Text InfoACCStatText;
    public UnityEngine.UI.Text InfoCOMStatText;

    public UnityEngine.UI.Text InfoTypeText;

    public CharacterCollectionSkillButton[] SkillButton = new CharacterCollectionSkillButton[MaxNbrSkills];

    /// <summary>
    /// One root object per tab, ordered like the Tab enum; ShowTab activates the entry whose index
    /// matches.
    /// </summary>
    public UnityEngine.GameObject[] TabContent = new UnityEngine.GameObject[(int)Tab.Count];

    public UnityEngine.UI.Text SkillNameText;
    public UnityEngine.UI.Text SkillDescriptionText;

    /// <summary>
    /// Player entity id, not a content key; the content key is read from the player record during
    /// populate.
    /// </summary>
    private string _entityId = string.Empty;
    /// <summary>
    /// Keys into the event argument dictionaries; senders and these handlers must agree on them, as
    /// CharacterCollectionInfoPanelButton does for the tab key.
    /// </summary>
    public const string TabNameString = "tab";
    public const string SkillIndexString = "skillIdx";
    public const string SkillKeyString = "skillKey";

    /// <summary>
    /// Star icons spawned for the current grade; they are destroyed on each repopulate so switching
    /// entities does not pile up stars.
    /// </summary>
    private List<UnityEngine.GameObject> _infoInstances = new List<UnityEngine.GameObject>();

    // Use this for initialization
    void Start()
    {
        // The Info request queued below reaches this panel and every tab button listening for the
        // same event, so the visible tab and the button highlights start out in agreement.
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.ShowCharacterCollectionInfoPanelTab, OnShowCharacterCollectionInfoPanelTab);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.CharacterCollectionPreviewSkill, OnCharacterCollectionPreviewSkill);

        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.ShowCharacterCollectionInfoPanelTab, TabNameString, Tab.Info);

    }

    public void OnDestroy()
    {
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.ShowCharacterCollectionInfoPanelTab, OnShowCharacterCollectionInfoPanelTab);
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.CharacterCollectionPreviewSkill, OnCharacterCollectionPreviewSkill);
    }

    public void OnShowCharacterCollectionInfoPanelTab(QueuedEventManager.QueuedEventType type, Dictionary<string, System.Object> args)
    {
        // The tab entry must be present, since the dictionary indexer throws KeyNotFoundException
        // on a missing key.
        Tab tab = (Tab)args[TabNameString];

        ShowTab(tab);
    }

    public void OnCharacterCollectionPreviewSkill(QueuedEventManager.QueuedEventType type, Dictionary<string, System.Object> args)
    {
        int skillIdx = (int)args[SkillIndexString];
        string skillKey = (string)args[SkillKeyString];
        ShowSkillInfo(skillKey);
    }

    public void ShowTab(Tab tab)
    {
        // With the default array length, exactly one tab root stays active; passing Tab.Count
        // matches no index and hides them all.
        for(int i=0; i < TabContent.Length; i++)
        {
            TabContent[i].SetActive(i == (int)tab);
        }
    }

    public void ShowSkillInfo(string skillKey)
    {
        // When the lookup returns null, the 'No skill' placeholder below is shown instead.
        SkillData skillData = GameData.Content.GetData<SkillData>(skillKey);
        if(skillData != null)
        {
            if(SkillNameText != null)
            {
                SkillNameText.text = skillData.Name;
            }

            if (SkillDescriptionText != null)
            {
                string description = skillData.Description;
                // Cooldowns of 0 or 1 add nothing; for example, a cooldown of 3 appends "(Reusable
                // in 3 turn(s))".
                if(skillData.Cooldown > 1)
                {
                    description = string.Format("{0}\n\n(Reusable in {1} turn(s))", description, skillData.Cooldown);
                }
                // Only ultimates show a command cost, placed after the cooldown note when both
                // apply.
                if (skillData.SkillType == SkillType.Ultimate)
                {
                    description = string.Format("{0}\n\nCommand Cost: {1}", description, skillData.ManaCost);
                }
                SkillDescriptionText.text = description;
            }
        }
        else
        {
            if(SkillNameText != null)
            {
                SkillNameText.text = "No skill";
            }

            if (SkillDescriptionText != null)
            {
                SkillDescriptionText.text = string.Empty;
            }
        }
    }

    public void SetEntityId(string entityId)
    {
        _entityId = entityId;
        Populate();
    }

    private void Clear()
    {
        ClearInfo();
        ClearSkills();
    }

    private void ClearInfo()
    {
        foreach(GameObject instance in _infoInstances)
        {
            Destroy(instance);
        }
        _infoInstances.Clear();
    }

    private void ClearSkills()
    {
    }

    private void Populate()
    {
        // Destroys the previous stars first, so repeated SetEntityId calls replace the display
        // rather than add to it.
        Clear();

        PopulateInfo();
        PopulateSkills();
        
    }

    private void PopulateInfo()
    {
        // If either the owned record or its content definition fails to resolve, the text fields
        // keep their previous values; only the stars are cleared.
        PlayerData_Entity playerEntityData = GameData.Player.GetEntityData(_entityId);
        if (playerEntityData != null)
        {
            EntityData entityData = GameData.Content.GetData<EntityData>(playerEntityData.Key);
            if (entityData != null)
            {
                string entityName = entityData.Name;
                if(InfoTankName != null)
                {
                    InfoTankName.text = entityName;
                }

                int grade = playerEntityData.Grade;
                if (InfoTankStarList != null && InfoTankStarPrefab != null)
                {
                    // One star per grade point, so grade 3 spawns three stars.
                    for(int i=0; i < grade; i++)
                    {
                        GameObject starInstance = UnityEngine.Object.Instantiate(InfoTankStarPrefab, InfoTankStarList.transform);
                        if (starInstance != null)
                        {
                            _infoInstances.Add(starInstance);
                        }
                    }
                }

                int currentLevel = playerEntityData.Level;
                // The level cap depends on grade, so the max level shown changes as the unit's
                // grade rises.
                int maxLevel = ProgressionHelpers.GetMaxLevel(playerEntityData.Grade);

                if(InfoCurrentLevelText != null)
                {
                    InfoCurrentLevelText.text = currentLevel.ToString();
                }
                if(InfoMaxLevelText != null)
                {
                    InfoMaxLevelText.text = maxLevel.ToString();
                }

                //Hide xp info if we're at the max level
                bool atMax = (currentLevel == maxLevel);

                if(InfoXPGroup != null)
                {
                    InfoXPGroup.SetActive(!atMax);
                }
                if(InfoXPPercentGroup != null)
                {
                    InfoXPPercentGroup.SetActive(!atMax);
                }
                if (InfoMaxLevelTextGroup != null)
                {
                    InfoMaxLevelTextGroup.SetActive(atMax);
                }

                int currentXp = playerEntityData.Xp;
                // This is the XP needed at the current level and grade; the slider fraction is
                // current over needed, so 150 of 400 gives 0.375.
                int maxXp = ProgressionHelpers.GetXPForLevel(playerEntityData.Level, playerEntityData.Grade);
                float xpPercent = (float)currentXp / (float)maxXp;

                if(InfoXPSlider != null)
                {
                    InfoXPSlider.value = xpPercent;
                }
                if(InfoCurrentXPText != null)
                {
                    InfoCurrentXPText.text = currentXp.ToString();
                }
                if (InfoMaxXPText != null)
                {
                    InfoMaxXPText.text = maxXp.ToString();
                }
                if (InfoXPPercentText != null)
                {
                    // Rounded up, so 0.375 shows 38 and any nonzero progress shows at least 1.
                    int percentValue = Mathf.CeilToInt(xpPercent * 100f);
                    InfoXPPercentText.text = percentValue.ToString();
                }

                // Each stat is the content base value scaled by level and grade. The labels don't
                // match the stat codes one to one: ARM fills the DEF text, CRI fills CRC, GRI
                // fills RES and TAC fills ACC.
                int atk = ScalingHelpers.GetScaledStat(Stat.ATK, EntityHelpers.GetStatBaseValue(Stat.ATK, entityData), playerEntityData.Level, playerEntityData.Grade);
                if (InfoATKStatText != null)
                {
                    InfoATKStatText.text = atk.ToString();
                }

                int arm = ScalingHelpers.GetScaledStat(Stat.ARM, EntityHelpers.GetStatBaseValue(Stat.ARM, entityData), playerEntityData.Level, playerEntityData.Grade);
                if (InfoDEFStatText != null)
                {
                    InfoDEFStatText.text = arm.ToString();
                }

                int spd = ScalingHelpers.GetScaledStat(Stat.SPD, EntityHelpers.GetStatBaseValue(Stat.SPD, entityData), playerEntityData.Level, playerEntityData.Grade);
                if (InfoSPDStatText != null)
                {
                    InfoSPDStatText.text = spd.ToString();
                }

                int pen = ScalingHelpers.GetScaledStat(Stat.PEN, EntityHelpers.GetStatBaseValue(Stat.PEN, entityData), playerEntityData.Level, playerEntityData.Grade);
                if (InfoPENStatText != null)
                {
                    InfoPENStatText.text = pen.ToString();
                }

                int cri = ScalingHelpers.GetScaledStat(Stat.CRI, EntityHelpers.GetStatBaseValue(Stat.CRI, entityData), playerEntityData.Level, playerEntityData.Grade);
                if (InfoCRCStatText != null)
                {
                    InfoCRCStatText.text = cri.ToString();
                }

                int crd = ScalingHelpers.GetScaledStat(Stat.CRD, EntityHelpers.GetStatBaseValue(Stat.CRD, entityData), playerEntityData.Level, playerEntityData.Grade);
                if (InfoCRDStatText != null)
                {
                    InfoCRDStatText.text = crd.ToString();
                }

                int gri = ScalingHelpers.GetScaledStat(Stat.GRI, EntityHelpers.GetStatBaseValue(Stat.GRI, entityData), playerEntityData.Level, playerEntityData.Grade);
                if (InfoRESStatText != null)
                {
                    InfoRESStatText.text = gri.ToString();
                }

                int tac = ScalingHelpers.GetScaledStat(Stat.TAC, EntityHelpers.GetStatBaseValue(Stat.TAC, entityData), playerEntityData.Level, playerEntityData.Grade);
                if (InfoACCStatText != null)
                {
                    InfoACCStatText.text = tac.ToString();
                }

                // HP is not a stored stat: the scaled CON value is converted to health and shown
                // in the HP field.
                int con = ScalingHelpers.GetScaledStat(Stat.CON, EntityHelpers.GetStatBaseValue(Stat.CON, entityData), playerEntityData.Level, playerEntityData.Grade);
                int health = CombatHelpers.GetHealthFromConstitution(con);
                if (InfoHPStatText != null)
                {
                    InfoHPStatText.text = health.ToString();
                }

                // If the role lookup fails, the type label keeps its previous text.
                EntityRoleData roleData = GameData.Content.GetData<EntityRoleData>(entityData.RoleKey);
                if(roleData != null)
                {
                    string roleName = roleData.Name;
                    if(InfoTypeText != null)
                    {
                        InfoTypeText.text = roleName;
                    }
                }
            }
        }
    }

    private void PopulateSkills()
    {
        // Resolves the same records as PopulateInfo, then hands the first MaxNbrSkills entries of
        // the entity's skill list to the matching buttons by position.
        PlayerData_Entity playerEntityData = GameData.Player.GetEntityData(_entityId);
        if (playerEntityData != null)
        {
            EntityData entityData = GameData.Content.GetData<EntityData>(playerEntityData.Key);
            if (entityData != null)
            {
                for(int i=0; i < MaxNbrSkills; i++)
                {
                    string skillKey = entityData.Skill[i];

                    if (SkillButton[i] != null)
                    {
                        SkillButton[i].SetSkillKey(skillKey);
                    }
                }
            }
        }

        //Always hover on the first skill
        Dictionary<string, System.Object> args = new Dictionary<string, object>();
        // Runs even when no entity resolved, so the preview then shows whatever key slot 0 already
        // holds.
        args.Add(SkillIndexString, 0);
        args.Add(SkillKeyString, SkillButton[0].GetSkillKey());
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.CharacterCollectionPreviewSkill, args);
    }


}
