/*
 * A skill button that shows a skill's icon, or its name when no icon sprite exists. It grays its
 * background when the slot has no skill. A click broadcasts its index and key as a preview event.
 * Every button listens for that event and highlights itself only when the broadcast index equals
 * its own SkillIdx, so exactly the clicked index stays highlighted.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CharacterCollectionSkillButton : MonoBehaviour
{
	private string _skillKey = string.Empty;
	public GameObject HighlightObject;
	public int SkillIdx;
	public Image IconBackground;
	public Image IconImage;
	public Text NameText;

	public string GetSkillKey()
	{
		return _skillKey;
	}

	public void SetSkillKey(string skillKey)
	{
		_skillKey = skillKey;

		// Loaded once and reused for both the name text and the icon below.
		Sprite sprite = AssetLoader.Instance.GetAssetByKey<Sprite>(skillKey);

		if (NameText != null)
		{
			SkillData data = GameData.Content.GetData<SkillData>(_skillKey);
			if (data != null)
			{
				// The name appears only as a fallback: with a sprite it is cleared, and without
				// skill data it is also cleared.
				if (sprite != null)
				{
					NameText.text = string.Empty;
				}
				else
				{
					NameText.text = data.Name;
				}
			}
			else
			{
				NameText.text = string.Empty;
			}
		}

		if (IconBackground != null)
		{
			if (string.IsNullOrEmpty(skillKey))
			{
				// Dark grey marks an empty slot; the parsed color overwrites the default because
				// the string is valid.
				Color bgColor = Color.grey;
				ColorUtility.TryParseHtmlString("#666666FF", out bgColor);
				IconBackground.color = bgColor;
			}
			else
			{
				// Light grey for any slot that has a key.
				Color bgColor = Color.white;
				ColorUtility.TryParseHtmlString("#CCCCCCFF", out bgColor);
				IconBackground.color = bgColor;
			}
		}

		if (IconImage != null)
		{
			if (sprite != null)
			{
				IconImage.sprite = sprite;
				IconImage.gameObject.SetActive(true);
			}
			else
			{
				IconImage.gameObject.SetActive(false);
			}
		}
	}

	private void Start()
	{
		// Index 0 starts highlighted before any click arrives.
		SetHighlight(SkillIdx == 0);
		Prilalio.Events.QueuedEventManager.AddListener(Prilalio.Events.QueuedEventManager.QueuedEventType.CharacterCollectionPreviewSkill, OnCharacterCollectionPreviewSkill);
	}

	public void OnDestroy()
	{
		Prilalio.Events.QueuedEventManager.RemoveListener(Prilalio.Events.QueuedEventManager.QueuedEventType.CharacterCollectionPreviewSkill, OnCharacterCollectionPreviewSkill);
	}

	public void OnClick()
	{
		Dictionary<string, object> args = new Dictionary<string, object>();
		args.Add("skillIdx", SkillIdx);
		args.Add("skillKey", _skillKey);
		Prilalio.Events.QueuedEventManager.QueueEvent(Prilalio.Events.QueuedEventManager.QueuedEventType.CharacterCollectionPreviewSkill, args);
	}

	public void OnCharacterCollectionPreviewSkill(Prilalio.Events.QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
	{
		// The event must carry an int under "skillIdx", as OnClick adds; a missing key or another
		// type throws.
		int skillIdx = (int)args["skillIdx"];
		SetHighlight(skillIdx == SkillIdx);
	}

	private void SetHighlight(bool highlight)
	{
		if (HighlightObject != null)
		{
			HighlightObject.SetActive(highlight);
		}
	}
}
