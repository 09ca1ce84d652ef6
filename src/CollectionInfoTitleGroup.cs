/*
 * Shows the unit's name and a row of stars. Grade sets how many stars are visible, and Subgrade
 * sets how many of those use the gold sprite.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CollectionInfoTitleGroup : MonoBehaviour
{
    public Text Name;
    public Image[] Stars;

    public Sprite GoldStarSprite;
    public Sprite SilverStarSprite;

    private List<GameObject> _instances = new List<GameObject>();

    private void Clear()
    {
        foreach (var instance in _instances)
        {
            Destroy(instance);
        }
        _instances.Clear();
    }

    public void Populate(PlayerData_Entity playerEntity, EntityData entityData)
    {
        Clear();

        if (playerEntity != null && entityData != null)
        {
            if (Name != null)
            {
                Name.text = entityData.Name;
            }

            if (Stars != null)
            {
                for (int i = 0; i < Stars.Length; ++i)
                {
                    // With Grade 3, Subgrade 1 and five images, star 0 is gold and visible, stars
                    // 1 and 2 are silver and visible, and stars 3 and 4 are hidden.
                    bool isValidStar = (i < playerEntity.Grade);
                    bool isGoldStar = (i < playerEntity.Subgrade);

                    if (Stars[i] != null)
                    {
                        if (isGoldStar)
                        {
                            Stars[i].sprite = GoldStarSprite;
                        }
                        else
                        {
                            Stars[i].sprite = SilverStarSprite;
                        }

                        Stars[i].gameObject.SetActive(isValidStar);
                    }
                }
            }
        }
    }
}
