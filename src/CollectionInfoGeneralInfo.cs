/*
 * Fills a tank's general-info panel from a player entity and its content data: an XP progress bar,
 * the faction and doctrine names, a class label and a localized max-level line. Populate does
 * nothing unless both arguments are non-null, and each UI reference left unassigned is skipped.
 */
using UnityEngine;
using UnityEngine.UI;

public class CollectionInfoGeneralInfo : MonoBehaviour
{
    public CollectionInfoExpBar LevelProgression;
    public Text Faction;
    public Text Doctrine;
    public Text Class;
    public Text MaxLevelText;

    // For getting localized string
    private const int maxLevelLocalizedTextId = 122;

    /// <summary>
    /// Indexed directly by the integer value of entityData.Faction, so the enum order must match
    /// this order; a value outside 0 to 3 throws IndexOutOfRangeException.
    /// </summary>
    private static string[] Country = new string[]
    {
        "United Kingdom",
        "USA",
        "Germany",
        "Soviet"
    };

    /// <summary>
    /// Indexed by the element parsed from ElementKey, so that element enum's order must match this
    /// array.
    /// </summary>
    private static string[] DoctrineTable = new string[]
    {
        "Heroic",
        "Steady",
        "Calculated"
    };

    public void Populate(PlayerData_Entity playerEntity, EntityData entityData)
    {
        if (playerEntity != null && entityData != null)
        {
            int maxLevel = ProgressionHelpers.GetMaxLevel(playerEntity.Grade);
            int xpForLevel = ProgressionHelpers.GetXPForLevel(playerEntity.Level, playerEntity.Grade);
            // The bar defaults to full and stays full when xpForLevel is 0, which avoids dividing
            // by zero; for example Xp 150 against 600 needed gives 0.25.
            float xpProgression = 1.0f;

            if (xpForLevel != 0)
            {
                xpProgression = playerEntity.Xp / (float)xpForLevel;
            }

            if (LevelProgression != null)
            {
                // The second argument is true only when the level equals the grade's max level.
                LevelProgression.Populate(xpProgression, (playerEntity.Level == maxLevel));
            }

            if (Faction != null)
            {
                Faction.text = Country[(int)(entityData.Faction)];
            }

            if (Doctrine != null)
            {
                Doctrine.text = DoctrineTable[(int)(EnumHelpers.GetElementFromString(entityData.ElementKey))];
            }

            if (Class != null)
            {
                Class.text = GetClass(entityData.RoleKey);
            }

            if (MaxLevelText != null)
            {
                string formatString;
                // The localized text is used as a format string, and {0} receives maxLevel.
                Prilalio.Localization.LocalizationManager.GetInstance().GetLocalizedString(maxLevelLocalizedTextId, out formatString);
                MaxLevelText.text = string.Format(formatString, maxLevel);
            }
        }
    }

    /// <summary>
    /// The comparison ignores case because of ToUpper, so "dps" also gives "Attack"; any other role
    /// key gives "???".
    /// </summary>
    private string GetClass(string s)
    {
        switch (s.ToUpper())
        {
            case "DPS":
                {
                    return "Attack";
                }
            case "SUP":
                {
                    return "Support";
                }
            case "DEF":
                {
                    return "Defense";
                }
            default:
                {
                    return "???";
                }
        }
    }
}
