/*
 * Displays a unit's portrait, name, element color, level and star grade. SetEntityId fills it from
 * player data, SetEntityKey from content defaults (natural stars, no level), and the Override
 * methods set parts directly. Each setter first clears what it owns, so repeated calls replace the
 * display rather than add to it. Star objects are created under StarList and tracked so they can
 * be destroyed later.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UnitIconEntry : MonoBehaviour
{
    public GameObject StarList;
    public GameObject StarEntryPrefab;
    public GameObject StarSilverEntryPrefab;
    public Text NameText;
    public Text LevelText;
    public Image PortraitImage;
    public Image ElementImage;

    /// <summary>
    /// Stars created by SetGrade; ClearGrade destroys them.
    /// </summary>
    private List<GameObject> _starInstances = new List<GameObject>();
    private string _entityId = string.Empty;

    // Only use one of these two functions!
    public void SetEntityId(string entityId)
    {
        _entityId = entityId;
        Populate();
    }
    public void SetEntityKey(string entityKey)
    {
        EntityData entityData = GameData.Content.GetData<EntityData>(entityKey);
        if (entityData != null)
        {
            SetKey(entityKey);
            // Subgrade 0 makes every natural star a silver one, and level -1 leaves the level text
            // empty.
            SetGrade(entityData.NatStars, 0);
            SetLevel(-1);
        }
    }
    public void OverrideKeyGradeLevel(string key, int grade, int subgrade, int level)
    {
        SetKey(key);
        SetGrade(grade, subgrade);
        SetLevel(level);
    }

    private void Clear()
    {
        ClearGrade();
        ClearLevel();
        ClearKey();
    }

    private void ClearGrade()
    {
        foreach (GameObject instance in _starInstances)
        {
            GameObject.Destroy(instance);
        }
        _starInstances.Clear();
    }

    private void ClearLevel()
    {
        if (LevelText != null)
            LevelText.text = "??";
    }

    private void ClearKey()
    {
        if (NameText != null)
            NameText.text = "???";

        if (PortraitImage != null)
            PortraitImage.sprite = null;

        if (ElementImage != null)
            ElementImage.color = Color.white;
    }

    private void Populate()
    {
        // Clearing first means an unknown id leaves the placeholders: no stars, "??" for level and
        // "???" for name.
        Clear();

        PlayerData_Entity entity = GameData.Player.GetEntityData(_entityId);
        if (entity != null)
        {
            int grade = entity.Grade;
            int subgrade = entity.Subgrade;
            SetGrade(grade, subgrade);

            int level = entity.Level;
            SetLevel(level);

            string key = entity.Key;
            SetKey(key);
        }
    }

    private void SetLevel(int level)
    {
        ClearLevel();

        if (LevelText != null)
        {
            // Levels below 1 give empty text, replacing the "??" that ClearLevel wrote.
            if (level >= 1)
                LevelText.text = level.ToString();
            else
                LevelText.text = string.Empty;
        }
    }

    private void SetGrade(int grade, int subgrade)
    {
        ClearGrade();
        // All three references are needed; if any is unset no stars are made, though the old ones
        // are still destroyed.
        if (StarEntryPrefab != null && StarSilverEntryPrefab != null && StarList != null)
        {
            for (int i = 0; i < grade; i++)
            {
                // The first subgrade stars use StarEntryPrefab and the rest are silver. For
                // example, grade 5 with subgrade 2 gives two regular stars and three silver ones.
                if (i >= subgrade)
                {
                    GameObject instance = GameObject.Instantiate(StarSilverEntryPrefab, StarList.transform);

                    if (instance != null)
                    {
                        _starInstances.Add(instance);
                    }
                }
                else
                {
                    GameObject instance = GameObject.Instantiate(StarEntryPrefab, StarList.transform);

                    if (instance != null)
                    {
                        _starInstances.Add(instance);
                    }
                }
            }
        }
    }

    private void SetKey(string key)
    {
        ClearKey();

        // An unknown key leaves ClearKey's placeholders in place.
        EntityData entityData = GameData.Content.GetData<EntityData>(key);
        if (entityData != null)
        {
            Sprite icon = AssetLoader.Instance.GetAssetByKey<Sprite>(entityData.IconKey);
            string entityName = entityData.Name;

            if (NameText != null)
                NameText.text = entityName;
            if (PortraitImage != null)
                PortraitImage.sprite = icon;
            if (ElementImage != null)
            {
                // The element color comes from the content's ElementKey, not from player data.
                var element = EnumHelpers.GetElementFromString(entityData.ElementKey);
                var color = ElementHelpers.GetColorFromElement(element);
                ElementImage.color = color;
            }
        }
    }

    /// <summary>
    /// The Override methods change one part at a time, after any of the setup calls.
    /// </summary>
    public void OverrideLevel(int level)
    {
        SetLevel(level);
    }

    public void OverrideGrade(int grade, int subgrade)
    {
        SetGrade(grade, subgrade);
    }

    public void OverrideKey(string key)
    {
        SetKey(key);
    }
}
