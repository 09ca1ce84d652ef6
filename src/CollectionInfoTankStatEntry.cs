/*
 * Shows one stat row. Initialize sets the icon and records the stat's OrderIndex, which the stats
 * group reads for ordering; Populate writes the value and shows the bonus group only for a
 * non-zero bonus.
 */
using UnityEngine;
using UnityEngine.UI;

public class CollectionInfoTankStatEntry : MonoBehaviour
{

    public Image Icon;
    public GameObject StatBonusGroup;
    public Text Number;
    public Text AddNumber;

    /// <summary>
    /// Stays -1 until Initialize receives non-null StatData.
    /// </summary>
    private int _orderIndex = -1;

    public int OrderIndex { get { return _orderIndex; } }

    public void Initialize(StatData statData)
    {
        if (statData != null)
        {
            if (Icon != null)
            {
                Sprite icon = AssetLoader.Instance.GetAssetByKey<Sprite>(statData.IconKey);
                Icon.sprite = icon;
            }

            _orderIndex = statData.OrderIndex;
        }
    }

    public void Populate(int value, int addValue)
    {
        if (Number != null)
        {
            Number.text = value.ToString();
        }

        if (StatBonusGroup != null)
        {
            // A bonus of 0 hides the group, but its text is still set to "0".
            StatBonusGroup.SetActive(addValue != 0);
        }

        if (AddNumber != null)
        {
            AddNumber.text = addValue.ToString();
        }
    }
}
