/*
 * Tutorial text widget. SetAnchor pins its pivot and both anchors to one normalized point with
 * zero offset, and SetTextUid selects the localized text.
 */
using Prilalio.Localization;
using UnityEngine;
using UnityEngine.UI;

public class TutorialTextbox : TutorialWidget
{
	public LocalizedText Text;
	private RectTransform Transform;

	public void Start()
	{
		Transform = GetComponent<RectTransform>();
	}

	public void SetAnchor(Vector2 anchor)
	{
		// SetAnchor can run right after Instantiate, before Start, so the transform is fetched
		// here as well.
		if (Transform == null)
			Transform = GetComponent<RectTransform>();

		if (Transform != null)
		{
			var anchorPosition = anchor;
			Transform.pivot = anchorPosition;
			Transform.anchorMin = anchorPosition;
			Transform.anchorMax = anchorPosition;
			Transform.anchoredPosition = Vector2.zero;
		}
	}

	public void SetTextUid(int uid)
	{
		Text.UniqueId = uid;
	}
}
