/*
 * A/B test variant that recolors this object's Text component when its test flags match.
 */
using UnityEngine;
using UnityEngine.UI;

public class PinkTextTest : ABTest
{
	public override void ApplyUITestChanges()
	{
		Text txt = gameObject.GetComponent<Text>();
		if (txt != null)
		{
			txt.color = new Color(1.0f, 0.5f, 1.0f);
		}
	}
}
