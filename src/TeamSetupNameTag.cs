/*
 * Shows an owned entity's name, level and element colour and keeps the tag over a world-space
 * anchor. SetEntityId looks the entity up in player data and then in content data. SetAnchorObject
 * sets the object to follow, and Update re-projects its position through the main camera every
 * frame.
 */
using UnityEngine;
using UnityEngine.UI;

using Simulation;

public class TeamSetupNameTag : MonoBehaviour
{
    public Text NameText;
    public Text LevelText;
    public Image ElementImage;
    
    private GameObject _anchor;

    private string _entityId = string.Empty;

    public void SetEntityId(string entityId)
    {
        _entityId = entityId;
        Populate();
    }

    public void SetAnchorObject(GameObject anchor)
    {
        _anchor = anchor;
        RecalculatePosition();
    }

    private void Clear()
    {
        if (NameText != null)
        {
            NameText.text = "???";
        }

        if (LevelText != null)
        {
            LevelText.text = "??";
        }
    }

    private void Populate()
    {
        // Name and level show "???" and "??" when the id matches no owned entity or no content
        // entry.
        Clear();

        PlayerData_Entity playerEntity = GameData.Player.GetEntityData(_entityId);
        if (playerEntity != null)
        {
            var key = playerEntity.Key;
            EntityData entityData = GameData.Content.GetData<EntityData>(key);
            if (entityData != null)
            {
                if (NameText != null)
                {
                    NameText.text = entityData.Name;
                }
                
                if (LevelText != null)
                {
                    LevelText.text = playerEntity.Level.ToString();
                }
                
                if (ElementImage != null)
                {
                    var element = EnumHelpers.GetElementFromString(entityData.ElementKey);
                    ElementImage.color = ElementHelpers.GetColorFromElement(element);
                }
            }
        }
    }

    private void Update()
    {
        RecalculatePosition();
    }

    private void RecalculatePosition()
    {
        if (_anchor != null && Camera.main != null)
        {
            // WorldToScreenPoint gives pixel coordinates with z as the distance from the camera;
            // nothing moves without an anchor or a main camera.
            transform.position = Camera.main.WorldToScreenPoint(_anchor.transform.position);
        }
    }

    public void OnClick()
    {
    }
}
