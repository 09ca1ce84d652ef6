/*
 * Shows the card for a newly summoned entity. It subscribes to SummonScreenShowSummonResult in
 * Awake and takes the first entity id from that event. Populate then looks up the player's entity
 * and its content data to fill the name, one star object per grade, the element colour, max level,
 * role name, five scaled stats and four skill slots. OnClickOk queues
 * SummonScreenAcceptScrollOpening to accept the result.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using Prilalio.Events;
using Simulation;

// ---------------------------------------------------------------------------
public class SummonResult : MonoBehaviour
{
	public Image ElementImage;
	public Text NameText;
	public GameObject StarList;
	public GameObject StarEntryPrefab;

	public Text MaxLevelText;
	public Text TypeText;

	public Text HPText;
	public Text ATKText;
	public Text ARMText;
	public Text PENText;
	public Text SPDText;

	/// <summary>
	/// Populate reads indices 0 to 3 of these arrays and of content.Skill, so shorter arrays throw.
	/// </summary>
	public Text[] SkillName = new Text[4];
	public Image[] SkillBackground = new Image[4];

	/// <summary>
	/// Star objects from the last Populate; Clear destroys them so stars don't pile up across
	/// results.
	/// </summary>
	private List<GameObject> _instances = new List<GameObject>();
	private string _entityId = string.Empty;

	// -----------------------------------------------------------------------
	public void Awake()
	{
		// Added in Awake, so an event dispatched between Awake and Start still reaches this panel.
		QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.SummonScreenShowSummonResult, OnShowSummonResult);
	}

	// -----------------------------------------------------------------------
	private void Start()
	{
		RectTransform rt = GetComponent<RectTransform>();
		if(rt != null)
		{
			// Makes the layout compute now instead of waiting for the end of the frame.
			LayoutRebuilder.ForceRebuildLayoutImmediate(rt);
		}
	}

	// -----------------------------------------------------------------------
	private void OnDestroy()
	{
		QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.SummonScreenShowSummonResult, OnShowSummonResult);
	}

	// =======================================================================
	public void OnShowSummonResult(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
	{
		_entityId = ((string[])args[SummonScreenOld.ScrollOpeningResultIdString])[0];
		Populate();
	}

	// =======================================================================
	public void OnClickOk()
	{
		QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.SummonScreenAcceptScrollOpening);
	}

	// -----------------------------------------------------------------------
	private void Clear()
	{
		foreach(GameObject instance in _instances)
		{
			Destroy(instance);
		}
		_instances.Clear();

		if (NameText != null)
		{
			// Clear resets only the stars and the name; the other fields keep their previous
			// values if the lookups below fail.
			NameText.text = "???";
		}
	}

	// -----------------------------------------------------------------------
	private void Populate()
	{
		Clear();

		PlayerData_Entity entity = GameData.Player.GetEntityData(_entityId);
		if(entity != null)
		{
			EntityData content = GameData.Content.GetData<EntityData>(entity.Key);
			if (content != null)
			{
				string name = content.Name;
				// Grade 4, for example, creates four star objects under StarList.
				int stars = entity.Grade;

				if (NameText != null)
				{
					NameText.text = name;
				}

				// Stars
				for (int i = 0; i < stars; ++i)
				{
					if (StarEntryPrefab && StarList)
					{
						GameObject instance = Instantiate(StarEntryPrefab, StarList.transform) as GameObject;
						if (instance != null)
						{
							_instances.Add(instance);
						}
					}
				}

				// element
				if (ElementImage != null)
				{
					// The content's element key is turned into an Element, and its colour tints
					// the image.
					Element element = EnumHelpers.GetElementFromString(content.ElementKey);
					ElementImage.color = ElementHelpers.GetColorFromElement(element);
				}

				// Max Level
				if (MaxLevelText != null)
				{
					// Max level depends only on the entity's grade.
					MaxLevelText.text = ProgressionHelpers.GetMaxLevel(entity.Grade).ToString();
				}

				// Type
				if (TypeText != null)
				{
					EntityRoleData role = GameData.Content.GetData<EntityRoleData>(content.RoleKey);
					if (role != null)
					{
						TypeText.text = role.Name;
					}
				}

				// Constitution/Health which isn't a displayed Stat
				if(HPText != null)
				{
					// Health is derived in two steps: base CON is scaled by level and grade, then
					// CombatHelpers converts it to health.
					int scaledConstitution = ScalingHelpers.GetScaledStat(Stat.CON, EntityHelpers.GetStatBaseValue(Stat.CON, content), entity.Level, entity.Grade);
					int health = CombatHelpers.GetHealthFromConstitution(scaledConstitution);
					HPText.text = health.ToString();
				}
				// Attack
				if(ATKText != null)
				{
					int scaled = ScalingHelpers.GetScaledStat(Stat.ATK, EntityHelpers.GetStatBaseValue(Stat.ATK, content), entity.Level, entity.Grade);
					ATKText.text = scaled.ToString();
				}
				// Armor
				if(ARMText != null)
				{
					int scaled = ScalingHelpers.GetScaledStat(Stat.ARM, EntityHelpers.GetStatBaseValue(Stat.ARM, content), entity.Level, entity.Grade);
					ARMText.text = scaled.ToString();
				}
				// Penetration
				if(PENText != null)
				{
					int scaled = ScalingHelpers.GetScaledStat(Stat.PEN, EntityHelpers.GetStatBaseValue(Stat.PEN, content), entity.Level, entity.Grade);
					PENText.text = scaled.ToString();
				}
				// Speed
				if(SPDText != null)
				{
					int scaled = ScalingHelpers.GetScaledStat(Stat.SPD, EntityHelpers.GetStatBaseValue(Stat.SPD, content), entity.Level, entity.Grade);
					SPDText.text = scaled.ToString();
				}

				// Skills
				for(int i = 0; i < 4; ++i)
				{
					// name
					Text skillText = SkillName[i];
					if(skillText != null)
					{
						// A slot with no skill data found shows an empty name.
						SkillData skillData = GameData.Content.GetData<SkillData>(content.Skill[i]);
						if(skillData != null)
						{
							skillText.text = skillData.Name;
						}
						else
						{
							skillText.text = string.Empty;
						}
					}
					// background
					Image skillBg = SkillBackground[i];
					if(skillBg != null)
					{
						// The background depends only on whether the skill key is empty, not on
						// whether its data was found.
						if(string.IsNullOrEmpty(content.Skill[i]))
						{
							// grey it out
							Color color = Color.grey;
							// The parsed colour replaces the initial Color.grey through the out
							// parameter.
							ColorUtility.TryParseHtmlString("#666666FF", out color);
							skillBg.color = color;
						}
						else
						{
							// unlock it
							Color color = Color.white;
							ColorUtility.TryParseHtmlString("#CCCCCCFF", out color);
							skillBg.color = color;
						}
					}
				}
			}
		}
	}
}
