/*
 * Fills an experience bar and its label: a whole percent below max level, otherwise a localized
 * max-level text with a full bar when the label is assigned.
 */
using UnityEngine;
using UnityEngine.UI;
using Prilalio.Localization;

public class CollectionInfoExpBar : MonoBehaviour
{
	public Text Number;
	public Image Bar;
	private int _maxLevelLocalizationIndex = 60;

	public void Populate(float value, bool maxLevel)
	{
		if (Number != null)
		{
			if (!maxLevel)
			{
				// Floors the percent, so 0.456 shows "45%" and 0.999 shows "99%".
				Number.text = string.Format("{0}%", Mathf.FloorToInt(value * 100.0f).ToString());
			}
			else
			{
				string maxLevelString;
				LocalizationManager.GetInstance().GetLocalizedString(_maxLevelLocalizationIndex, out maxLevelString);
				Number.text = maxLevelString;
				// Forces a full bar at max level; this runs only when Number is assigned.
				value = 1.0f;
			}
		}
		if (Bar != null)
		{
			Bar.fillAmount = value;
		}
	}
}
