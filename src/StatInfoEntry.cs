/*
 * Shows one row of the stats info popup. Populate first resets the icon and texts to placeholders,
 * then fills the icon, the localized name and the description from StatData. It also records
 * OrderIndex, which the popup uses to place the row.
 */
using UnityEngine;
using UnityEngine.UI;

public class StatInfoEntry : MonoBehaviour
{
    public Image Icon;
    public Text Name;
    public Text Description;

    private int _orderIndex = -1;

    public int OrderIndex { get { return _orderIndex; } }

    public void Populate(StatData statData)
    {
        // Resetting first means null StatData shows "???" instead of the previous stat;
        // _orderIndex is not reset.
        Clear();

        if (statData != null)
        {
            _orderIndex = statData.OrderIndex;

            if (Icon != null)
            {
                Icon.sprite = AssetLoader.Instance.GetAssetByKey<Sprite>(statData.IconKey);
            }

            if (Name != null)
            {
                string strName;
                // The name and the description are looked up by the localization ids NameId and
                // DescId.
                Prilalio.Localization.LocalizationManager.GetInstance().GetLocalizedString(statData.NameId, out strName);
                Name.text = strName;
            }

            if (Description != null)
            {
                string strDesc;
                Prilalio.Localization.LocalizationManager.GetInstance().GetLocalizedString(statData.DescId, out strDesc);
                Description.text = strDesc;
            }
        }
    }

    private void Clear()
    {
        if (Icon != null)
        {
            Icon.sprite = null;
        }

        if (Name != null)
        {
            Name.text = "???";
        }

        if (Description != null)
        {
            Description.text = "???";
        }
    }
}
