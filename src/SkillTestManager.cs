/*
 * Drives a skill test scene. A dropdown lists every entity by name and element, and choosing one
 * rebuilds the game state with six copies of it, three per team, with the one whose id is TANK_1
 * under the player's control. Events pass through QueuedEventManager: a target selection is turned
 * straight into an accepted action for TANK_1, after which cooldowns are cleared and team mana is
 * refilled so skills can be used again. The action's consequences are queued as a Tick, and the
 * skill bar is refreshed when playback finishes. The scene can also verify one or all entity
 * prefabs and write the combined report to the temporary cache folder.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using Prilalio.Events;

using Simulation;

public class SkillTestManager : MonoBehaviour
{
	#region Unity
	private void Start()
	{
		// These three listeners are removed in OnDestroy using the same handler references.
		QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.SelectTarget, OnSelectTarget);
		QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.AcceptAction, OnAcceptAction);
		QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.PlaybackDone, OnPlaybackDone);

		PopulateTankDropdown();
		// Setting the dropdown to the index it already holds raises no change event, so
		// OnTankChanged is called directly to load the first entry.
		SelectTank(0);
		OnTankChanged(0);
	}

	public void OnDestroy()
	{
		QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.SelectTarget, OnSelectTarget);
		QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.AcceptAction, OnAcceptAction);
		QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.PlaybackDone, OnPlaybackDone);
	}

	private void Update()
	{
	}

	public void OnPlaybackDone(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
	{
		// Refreshing after playback lets the skill bar show the cooldowns cleared in
		// OnAcceptAction.
		PopulateSkillBar();
	}
	#endregion Unity
	#region Private Methods

	private void PopulateTankDropdown()
	{
		if (TankDropdown != null)
		{
			TankDropdown.ClearOptions();

			List<Dropdown.OptionData> options = new List<Dropdown.OptionData>();

			Dictionary<string, EntityData> entityDatas = GameData.Content.GetAllData<EntityData>();
			foreach (KeyValuePair<string, EntityData> kvp in entityDatas)
			{
				OptionData_Key optionData = new OptionData_Key();
				optionData.text = string.Format("{0} ({1})", kvp.Value.Name, EnumHelpers.GetElementFromString(kvp.Value.ElementKey));
				optionData.Key = kvp.Value.Key;
				options.Add(optionData);
			}

			// Options are sorted by their label text, so the list order does not follow the order
			// of the content dictionary.
			options.Sort(new NameSorter());

			TankDropdown.AddOptions(options);
		}
	}

	private void PopulateSkillBar()
	{
		// TANK_NAME is the id that ReloadTanks gives the second spawned copy, which is on the
		// player team.
		QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.PopulateSkillUI, "entityId", TANK_NAME);
	}

	private void SelectTank(int idx)
	{
		if (TankDropdown && TankDropdown.options.Count > 0)
		{
			TankDropdown.value = idx;
		}
	}

	public void OnTankChanged(int idx)
	{
		if (TankDropdown)
		{
			// The cast holds because PopulateTankDropdown adds only OptionData_Key entries.
			OptionData_Key optionData = (OptionData_Key) TankDropdown.options[idx];

			SetSelectedTank(optionData.Key);
			PopulateSkillBar();
		}
	}

	private void SetSelectedTank(string key)
	{
		_tankKey = key;
		ReloadTanks();
	}

	#endregion Private Methods
	#region Public Methods

	public void RespawnTanks()
	{
		ReloadTanks();
	}

	public void ReloadScripts()
	{
		QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.ReloadSkillScripts);
	}

	public void Exit()
	{
		SceneManager.LoadScene("Menu");
	}

	private void ReloadTanks()
	{
		QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.DestroyVisuals);

		// The game state is cleared and its base data set up again before any entity is added.
		ClientState.Instance.Game.Clear();
		InitializationHelpers.InitializeBaseData(ClientState.Instance.Game, 0);

		// Spawns six copies: i = 0 to 2 join the player team and i = 3 to 5 the enemy team. For
		// example, i = 1 is placed at x = 0 * 3 + 2 = 2, z = 2, and i = 4 at x = 1 * 3 + 2 = 5, z
		// = 2, so the teams stand in two facing columns with rows z = 1 to 3.
		for (int i = 0; i < 6; ++i)
		{
			PlayerData_Entity playerData = new PlayerData_Entity();
			playerData.Key = _tankKey;
			// Every copy uses the same fixed level and grade, so skill results can be compared
			// between entities.
			playerData.Level = 40;
			playerData.Grade = 6;
			playerData.Id = string.Format("TANK_{0}", i);

			int x = (i / 3) * 3 + 2;
			int z = 1 + (i % 3);

			Team team = i < 3 ? Team.Player : Team.Enemy;
			Direction direction = Direction.East;
			if (team == Team.Enemy)
			{
				direction = Direction.West;
			}

			LevelPlayerSlotData playerSlotData = new LevelPlayerSlotData
			{
				StartX = x,
				StartZ = z,
				Facing = direction
			};
			InitializationHelpers.InitializeEntity(ClientState.Instance.Game, playerData, team, playerSlotData);
		}
		// Positions are applied once, after all six entities exist.
		InitializationHelpers.SetPositionsOfActiveEntities(ClientState.Instance.Game);

		EntityState entityState = EntityHelpers.GetEntityState(ClientState.Instance.Game, TANK_NAME);
		if (entityState != null)
		{
			var teamState = EntityHelpers.GetTeamState(ClientState.Instance.Game, entityState);
			if (teamState != null)
			{
				// The team's mana is set very high so that skill costs never block a test.
				teamState._currentManaPoints = 10000000;
			}
		}

		QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.RequestVisuals);
	}

	public void OnSelectTarget(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
	{
		// Selecting a target accepts the action at once, with no confirmation step.
		QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.AcceptAction, args);
	}

	public void OnAcceptAction(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
	{
		ActionStruct action = ActionHelpers.CreatePlayerAction(ClientState.Instance.Game, 0, args);
		Action gameAction = ActionHelpers.CreateActionFromPlayerInput(ClientState.Instance.Game, action);

		List<Consequence> actionConsequences = new List<Consequence>();
		// A StartTurn consequence for TANK_1 is placed in the list first, ahead of those the
		// action itself adds.
		ConsequenceHelpers.CreateConsequence_StartTurn(actionConsequences, TANK_NAME, Consequence.Context.PreAction, -1, -1);

		EntityState entityState = EntityHelpers.GetEntityState(ClientState.Instance.Game, TANK_NAME);
		ActionHelpers.ExecuteAction(ClientState.Instance.Game, entityState, gameAction, actionConsequences);

		// Clearing every cooldown after the action runs lets the same skill be used again right
		// away.
		for (int i = 0; i < entityState.Skills.Length; i++)
		{
			if (entityState.Skills[i] != null)
			{
				entityState.Skills[i].RemainingCooldown = 0;
			}
		}

		var teamState = EntityHelpers.GetTeamState(ClientState.Instance.Game, entityState);
		if (teamState != null)
		{
			teamState._currentManaPoints = 10000000;
		}

		// The consequences gathered from the start of the turn and from the action are sent
		// together in one Tick for playback.
		QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.Tick, "consequences", actionConsequences);
	}

	public void VerifyCurrentTank()
	{
		TankVerification.VerifyTankPrintLog(_tankKey);
	}

	public void VerifyAllTanks()
	{
		StringBuilder sb = new StringBuilder();

		Dictionary<string, EntityData> entityDatas = GameData.Content.GetAllData<EntityData>();
		foreach (KeyValuePair<string, EntityData> kvp in entityDatas)
		{
			int warnings = 0;
			int errors = 0;
			StringBuilder sbWarnings = new StringBuilder();
			StringBuilder sbErrors = new StringBuilder();

			TankVerification.VerifyTankPrintLog(kvp.Value.Key, ref warnings, ref sbWarnings, ref errors, ref sbErrors);

			// Only entities that have findings are written to the report.
			if (warnings > 0 || errors > 0)
			{
				string tankName = kvp.Value.Key;
				EntityData entityData = GameData.Content.GetData<EntityData>(kvp.Value.Key);
				if (entityData != null)
				{
					tankName = entityData.Name;
				}

				sb.Append(string.Format("[{0} ({1})]", kvp.Value.Key, tankName));

				if (errors > 0)
				{
					sb.Append(string.Format("\nErrors ({0}):{1}", errors, sbErrors.ToString()));
				}

				if (warnings > 0)
				{
					sb.Append(string.Format("\nWarnings ({0}):{1}", warnings, sbWarnings.ToString()));
				}

				sb.Append("\n\n");
			}
		}

		// An empty report is replaced with a message, so the file never ends up empty.
		if (sb.Length == 0)
		{
			sb.Append("EVERYTHING IS AWESOME!!!");
		}

		DumpTankVerificationToFile(sb);
	}

	public void DumpTankVerificationToFile(StringBuilder sb)
	{
		string folderPath = System.IO.Path.Combine(Application.temporaryCachePath, "TankVerification");
		if (!System.IO.Directory.Exists(folderPath))
		{
			System.IO.Directory.CreateDirectory(folderPath);
		}

		string path = System.IO.Path.Combine(folderPath, "Result.txt");
		// Any earlier result is deleted so the file holds only this run.
		if (System.IO.File.Exists(path))
		{
			System.IO.File.Delete(path);
		}

		try
		{
			using (System.IO.StreamWriter sw = System.IO.File.CreateText(path))
			{
				sw.Write(sb.ToString());
			}
		}
		catch (System.IO.IOException)
		{
			Debug.LogWarning(string.Format("SkillTestManager::DumpTankVerificationToFile() - Failed to write dump file \"{0}\"", path));
		}

		Debug.Log(string.Format("Tank Verification - Dumping result \"{0}\"", path));
	}

	#endregion Public Methods
	#region Private Classes
	private class NameSorter : IComparer<Dropdown.OptionData>
	{
		public int Compare(Dropdown.OptionData a, Dropdown.OptionData b)
		{
			return a.text.CompareTo(b.text);
		}
	}

	private class OptionData_Key : Dropdown.OptionData
	{
		/// <summary>
		/// Entity key for this option, read back in OnTankChanged.
		/// </summary>
		public string Key;
	}
	#endregion Private Classes
	#region Member Data
	/// <summary>
	/// Id of the entity that the test controls and acts as.
	/// </summary>
	private const string TANK_NAME = "TANK_1";

	public Dropdown TankDropdown;
	private string _tankKey = string.Empty;
	#endregion Member Data
}
