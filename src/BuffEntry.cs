/*
 * Sets the icon sprite, background colour and remaining-duration number of one buff entry in the
 * UI.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuffEntry : MonoBehaviour
{
	public Image	BuffIconImage;
	public Image	BuffBackgroundImage;
	public Text		BuffDurationText;

	public void SetDuration(int duration)
	{
		if (BuffDurationText != null)
		{
			BuffDurationText.text = duration.ToString();
		}
	}

	public void SetSprite(Sprite sprite)
	{
		BuffIconImage.sprite = sprite;
	}

	public void SetColor(Color color)
	{
		if (BuffBackgroundImage != null)
		{
			BuffBackgroundImage.color = color;
		}
	}
}
