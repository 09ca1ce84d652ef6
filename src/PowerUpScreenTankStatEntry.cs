/*
 * One stat row on the power-up preview: Initialize sets its icon from the stat's IconKey through
 * AssetLoader, and SetValues writes the current and previewed numbers, showing the new-value group
 * only when they differ.
 */
using UnityEngine;
using UnityEngine.UI;

public class PowerUpScreenTankStatEntry : MonoBehaviour
{
    public Image Icon;
    public Text CurrentValueText;
    public Text NewValueText;
    public GameObject NewValueGroup;

    public void Initialize(StatData statData)
    {
        if (statData != null && Icon != null)
        {
            var sprite = AssetLoader.Instance.GetAssetByKey<Sprite>(statData.IconKey);
            Icon.sprite = sprite;
        }
    }

    public void SetValues(int currentValue, int newValue)
    {
        if (CurrentValueText != null)
        {
            CurrentValueText.text = currentValue.ToString();
        }
        if (NewValueText != null)
        {
            NewValueText.text = newValue.ToString();
        }
        if (NewValueGroup != null)
        {
            NewValueGroup.SetActive(currentValue != newValue);
        }
    }
}
