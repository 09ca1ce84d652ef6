// Scene parts for the summon screen: the result clip of its Animator (the engine's Animator is inert).
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	// The summon animation's result clip: it turns the tank info back on and fires its animation event SetTankInfo.
	static void SummonResultClip(SummonScreen screen, SummonScreenTankInfo info)
	{
		var clip = screen.gameObject.AddComponent<ClipStandIn>();
		clip.Show = new[] { info.gameObject };
		clip.Event = "SetTankInfo";
	}

	// A skill row of the tank info: its level texts sit in the level group that the entry hides.
	static GameObject SkillEntry()
	{
		var skill = Make.Prefab<CollectionInfoSkillEntry>("Skill");
		skill.LevelGroup = Make.Go("LevelGroup", skill.transform);
		skill.Level = Make.Go<Text>("Level", skill.LevelGroup.transform);
		skill.MaxLevel = Make.Go<Text>("MaxLevel", skill.LevelGroup.transform);
		return Filled(skill.gameObject);
	}
}

// Stands in for an animation clip played to its end: its curves switch objects on, then its event is called by name
// (played by the start with `send <object> PlayClip`).
public class ClipStandIn : MonoBehaviour
{
	public GameObject[] Show;
	public string Event;

	void PlayClip()
	{
		foreach (GameObject go in Show)
		{
			go.SetActive(true);
		}
		gameObject.SendMessage(Event);
	}
}
