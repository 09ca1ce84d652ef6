/*
 * A debug screen. On show it fills a dropdown with every content entity and sets the version and
 * player id labels. Most buttons just queue a cheat event for other code to handle. The add-tank
 * buttons send the selected key, or all keys, as a list under AddTankIdsString. Two more buttons
 * load a skill test scene or run a level difficulty analysis directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Prilalio.Events;
using UnityEngine.SceneManagement;

public class CheatScreen : NavigationScreen
{
	public Dropdown TankDropdown;
	public Text VersionLabel;
	public Text PlayerIdLabel;
	public const string AddTankIdsString = "ids";

	public override void OnShow()
	{
		base.OnShow();

		PopulateTankDropdown();
		SetVersionInfo();
		SetPlayerID();
	}

	public void SetPlayerID()
	{
		// When the display name is empty the label is left as it was.
		if (GameData.Player.GetAccountData().DisplayName.Length > 0)
		{
			PlayerIdLabel.text = "Player ID: " + GameData.Player.GetAccountData().DisplayName;
		}
	}

	public void SetVersionInfo()
	{
		VersionLabel.text = AssetHelpers.GetVersionLabelString();
	}

	public void CHEAT_MaxLevelAllCharacters()
	{
		QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.CHEAT_MaxLevelAllCharacters);
	}

	public void CHEAT_AddScrolls()
	{
		QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.CHEAT_AddScrolls);
	}

	public void CHEAT_UnlockAllLevels()
	{
		QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.CHEAT_UnlockAllLevels);
	}

	public void CHEAT_RefillEnergy()
	{
		QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.CHEAT_RefillEnergy);
	}

	public void CHEAT_ResetAccount()
	{
		QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.CHEAT_ResetAccount);
	}

	public void CHEAT_AddTank()
	{
		if (TankDropdown)
		{
			List<string> ids = new List<string>();
			// The cast works because PopulateTankDropdown adds only OptionData_Key items; an
			// option added some other way would throw here.
			string key = ((OptionData_Key)TankDropdown.options[TankDropdown.value]).Key;
			ids.Add(key);

			// A list is sent even for one tank, so handlers read the same argument shape as in
			// CHEAT_AddAllTanks.
			QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.CHEAT_AddTanks, AddTankIdsString, ids);
		}
	}

	public void CHEAT_AddAllTanks()
	{
		if (TankDropdown)
		{
			List<string> ids = new List<string>();
			foreach (Dropdown.OptionData data in TankDropdown.options)
			{
				string key = ((OptionData_Key)data).Key;
				ids.Add(key);
			}

			QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.CHEAT_AddTanks, AddTankIdsString, ids);
		}
	}

	public void CHEAT_TestSkills()
	{
		SceneManager.LoadScene("SkillTestScene", LoadSceneMode.Single);
	}

	public void CHEAT_AnalyzeLevels()
	{
		DifficultyAnalysis.AnalyzeLevelDifficulty();
	}

	/// <summary>
	/// Dropdown option that keeps the entity key next to its display text, since the text alone may
	/// not be unique.
	/// </summary>
	private class OptionData_Key : Dropdown.OptionData
	{
		public string Key;
	}

	private void PopulateTankDropdown()
	{
		if(TankDropdown != null)
		{
			// Cleared first so repeated OnShow calls don't duplicate options.
			TankDropdown.ClearOptions();

			List<Dropdown.OptionData> dataList = new List<Dropdown.OptionData>();

			
			Dictionary<string, EntityData> dataDic = GameData.Content.GetAllData<EntityData>();
			foreach (KeyValuePair<string, EntityData> entry in dataDic)
			{
				OptionData_Key data = new OptionData_Key();
				// Text reads as name plus element, for example "Name (Fire)" if the element string
				// is Fire.
				data.text = string.Format("{0} ({1})", entry.Value.Name, EnumHelpers.GetElementFromString(entry.Value.ElementKey));
				data.Key = entry.Value.Key;
				dataList.Add(data);
			}

			// Sorted by text after building so the order doesn't depend on dictionary order.
			dataList.Sort(new NameSorter());

			TankDropdown.AddOptions(dataList);
		}
	}

	private class NameSorter : IComparer<Dropdown.OptionData>
	{
		public int Compare(Dropdown.OptionData a, Dropdown.OptionData b)
		{
			// Culture-aware string comparison of the option labels.
			return a.text.CompareTo(b.text);
		}
	}
}
