// Scene builders for "Ingame" (the battle) and "SkillTestScene" (the skill test bench), which shares the battle's view.
using System;
using Simulation;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	static void Ingame()
	{
		// GameLogic is its own root object, outside the canvas.
		Make.Go<GameLogic>("GameLogic");
		// BattleView builds the camera, grid and entity views and returns the canvas, which
		// already holds its PopupManager.
		Transform canvas = BattleView();
		var level = Make.Go<LevelVisualization>("LevelVisualization", canvas);
		level.Fader = Make.Go<Fader>("Fader", level);
		// The loading screen is a prefab with a single Loading... label, filled before it is
		// handed to the level.
		var loading = Make.Prefab<LoadingScreen>("LoadingScreen");
		Label("Text", loading.transform, "Loading...");
		level.LoadingScreenPrefab = Filled(loading.gameObject);
		level.VictoryScreenPrefab = Victory();
		level.LowerLeftButtonGroup = Make.Go("LowerLeftButtons", level.transform);
		// Each lower-left button is an object named after its type and clicked into its own
		// OnClick; click Auto finds AutoManualButton through its label.
		Button<AutoManualButton>(level.LowerLeftButtonGroup, "Auto");
		Button<SpeedToggleButton>(level.LowerLeftButtonGroup, "Speed");
		Button<PlayPauseButton>(level.LowerLeftButtonGroup, "Pause");
		level.LowerRightGroup = Make.Go("LowerRight", level.transform);
		Skills(level.LowerRightGroup.transform);
		level.CommandBarGroup = Make.Go("CommandBar", level.transform);
		// The Mana command bar tracks the player team.
		Make.Go<CommandBar>("Mana", level.CommandBarGroup.transform).Team = Team.Player;
		var ultimates = Make.Go<UltimateUI>("UltimateUI", level.CommandBarGroup.transform);
		ultimates.UltimateEntryPrefab = Filled(Entry<UltimateEntry>("Ultimate").gameObject);
		ultimates.UltimateTooltip = Make.Go<ActionTooltip>("Tooltip", ultimates);
		// Clickable adds a Prilalio.Button, which is a UnityEngine.UI.Button, so the next line
		// finds it.
		var confirm = Make.Clickable(Make.Go<ConfirmButton>("ConfirmButton", canvas));
		confirm.Button = confirm.GetComponent<UnityEngine.UI.Button>();
		confirm.Text = Label("Text", confirm.transform, "Confirm");
		Button<ExitBattleButton>(canvas, "Exit");
		var bar = Make.Go<ActionBar>("ActionBar", canvas);
		var marker = Make.Prefab<ActionMarker>("ActionMarker");
		bar.ActionIndicatorPrefab = Filled(marker.gameObject);
		Make.Go<AreaHelpGroup>("AreaHelpGroup", canvas);
		// Both triggers fire on start: the INGAME tutorial and the musicBattle track.
		Trigger<TutorialTrigger>(canvas, TriggerCondition.OnStart).Id = "INGAME";
		Trigger<MusicTrigger>(canvas, TriggerCondition.OnStart).Track = "musicBattle";
		Tutorials(canvas);
	}

	static void SkillTest()
	{
		Transform canvas = BattleView();
		var manager = Make.Go<SkillTestManager>("SkillTestManager", canvas);
		// The simulation and tank test components are root objects, outside the canvas.
		Make.Go<SimulationTestComponent>("SimulationTest");
		var tankTest = Make.Go<TankTest>("TankTest");
		// Each button is named and labelled after the TankTest method it calls.
		foreach (string method in new[] { "ApplyForce", "Shoot", "ToggleDriving" })
		{
			Label("Text", Make.Button(method, canvas, tankTest, method).transform, method);
		}
		// The tank is a clone of the registered prefab, renamed TestTank so commands find it by
		// that name.
		UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/TANK_DEFAULT")).name = "TestTank";
		// The manager's buttons sit under the manager and call its methods of the same name.
		foreach (string method in new[] { "RespawnTanks", "ReloadScripts", "VerifyCurrentTank", "VerifyAllTanks", "Exit" })
		{
			Label("Text", Make.Button(method, manager.transform, manager, method).transform, method);
		}
		Skills(canvas);
	}

	// The selected tank's skill bar: skills, ultimates and the move action.
	static void Skills(Transform parent)
	{
		var skills = Make.Go<SkillUI>("SkillUI", parent);
		// Skill and ultimate rows are both SkillEntry prefabs, told apart by their names.
		skills.SkillPrefab = Filled(Entry<SkillEntry>("Skill").gameObject);
		skills.UltimatePrefab = Filled(Entry<SkillEntry>("Ultimate").gameObject);
		// The move entry is a live object clicked into MoveEntry.OnClick and labelled Move.
		skills.MoveEntry = Make.Clickable(Make.Go<MoveEntry>("Move", skills));
		Label("Text", skills.MoveEntry.transform, "Move");
		skills.Tooltip = Make.Go<ActionTooltip>("Tooltip", skills);
	}

	// What a battle shows: camera, input, grid, deployment overlay, tanks with their overlays, targeting; returns the UI canvas.
	static Transform BattleView()
	{
		// The battle camera is the tagged main camera with IngameCamera added.
		MainCamera().AddComponent<IngameCamera>();
		Make.Go("PlayArea", null);
		Make.Go<InputHandler>("InputHandler");
		Make.Go<SelectTarget>("SelectTarget");
		var grid = Make.Go<GridVisualization>("Grid");
		// One grid object per team, Team.Count in all, forms the Grid array.
		grid.Grid = Array.ConvertAll(Children<Transform>(grid, "Team", (int)Team.Count), t => t.gameObject);
		grid.TilePrefab = Make.Prefab("Tile", typeof(MeshRenderer));
		grid.MovementTargetPrefab = Make.Prefab("MovementTarget");
		grid.OffensiveTargetPrefab = Make.Prefab("OffensiveTarget");
		grid.HelpfulTargetPrefab = Make.Prefab("HelpfulTarget");
		var deployment = Make.Go<DeploymentVisualization>("Deployment");
		deployment.DeploymentOverlayEmptyPrefab = Make.Prefab("DeployEmpty");
		deployment.DeploymentOverlayOccupiedPrefab = Make.Prefab("DeployOccupied");
		deployment.DeploymentOverlayHighlightedPrefab = Make.Prefab("DeployHighlighted");
		// The melee and ranged line builders are prefabs carrying their line-builder components.
		deployment.MeleeAttackLineBuilderPrefab = Make.Prefab("MeleeLine", typeof(DeploymentLineBuilder_ground));
		deployment.RangedAttackLineBuilderPrefab = Make.Prefab("RangedLine", typeof(DeploymentLineBuilder_air));

		Transform canvas = Canvas();
		var entities = Make.Go<EntityVisualization>("EntityVisualization", canvas);
		// The entity group is a scene root, not under the canvas.
		entities.EntityGroup = Make.Go("Entities", null);
		var healthbar = Make.Prefab<Healthbar>("Healthbar");
		healthbar.TargetIndicator = Make.Go<TankTargetIndicator>("TargetIndicator", healthbar);
		entities.HealthbarPrefab = Filled(healthbar.gameObject);
		entities.BuffEntryPrefab = Filled(Make.Prefab("BuffEntry", typeof(BuffEntry)));
		entities.TurnMarkerPrefab = Make.Prefab("TurnMarker");
		entities.DamageNumberPrefab = Filled(Make.Prefab("DamageNumber", typeof(DamageNumber)));
		entities.SkillTextPrefab = Filled(Make.Prefab("SkillText", typeof(SkillText)));
		entities.TankTargetingIndicatorPrefab = Filled(Make.Prefab("TargetingIndicator", typeof(TankTargetIndicator)));
		entities.GreenBoxPrefab = Make.Prefab("GreenBox");
		entities.RedBoxPrefab = Make.Prefab("RedBox");
		var ai = Make.Prefab<AIParameterVisualization>("AIParameters");
		// These fields contain Template, which Fill skips, so the entry and its row are made here
		// as children of the prefab.
		ai.EntryTemplate = Make.Go<AIParameterVisualizationEntry>("Entry", ai);
		ai.EntryTemplate.RowTemplate = Make.Go<AIParameterVisualizationEntryRow>("Row", ai.EntryTemplate);
		entities.AIParamPrefab = Filled(ai);
		// The battle gets its own popup manager and popups under its canvas.
		Popups(canvas);
		return canvas;
	}

	static T Button<T>(GameObject parent, string label) where T : Component
	{
		// The object is named after the type, e.g. AutoManualButton, and wired to that component's
		// OnClick.
		var button = Make.Clickable(Make.Go<T>(typeof(T).Name, parent.transform));
		Label("Text", button.transform, label);
		return button;
	}

	static T Button<T>(Transform parent, string label) where T : Component
	{
		return Button<T>(parent.gameObject, label);
	}

	static GameObject Victory()
	{
		var victory = Make.Prefab<VictoryScreen>("VictoryScreen");
		var entry = Make.Prefab<EntityExperienceEntry>("Experience");
		// Experience rows use the shared unit icon prefab.
		entry.UnitIconEntryPrefab = UnitIcon().gameObject;
		victory.ExperienceEntryPrefab = Filled(entry);
		Label("Text", (victory.VictoryTextGroup = Make.Go("VictoryTextGroup", victory.transform)).transform, "Victory");
		Label("Text", (victory.DefeatTextGroup = Make.Go("DefeatTextGroup", victory.transform)).transform, "Defeat");
		// The reward tally (resources, experience per unit), then the replay choices.
		victory.RewardGroup = Make.Go("RewardGroup", victory.transform);
		victory.SoftCurrencyAmountText = Make.Go<Text>("SoftCurrencyAmountText", victory.RewardGroup.transform);
		victory.HardCurrencyAmountText = Make.Go<Text>("HardCurrencyAmountText", victory.RewardGroup.transform);
		victory.EnergyAmountText = Make.Go<Text>("EnergyAmountText", victory.RewardGroup.transform);
		// The row count is the length of the array the VictoryScreen already holds, read before
		// Fill runs.
		victory.EntityExperienceListPanel = Array.ConvertAll(Children<Transform>(victory.RewardGroup.transform, "ExperienceRow", victory.EntityExperienceListPanel.Length), t => t.gameObject);
		victory.ReplayGroup = Make.Go("ReplayGroup", victory.transform);
		Transform replay = victory.ReplayGroup.transform;
		// Replay and Next Stage call OnClickReplay and OnClickNextStage on the victory screen.
		victory.ReplayButton = Make.Button("ReplayButton", replay, victory, "OnClickReplay").GetComponent<UnityEngine.UI.Button>();
		victory.NextStageButton = Make.Button("NextStageButton", replay, victory, "OnClickNextStage").GetComponent<UnityEngine.UI.Button>();
		Label("Label", victory.ReplayButton.transform, "Replay");
		Label("Label", victory.NextStageButton.transform, "Next");
		// Each cost text is a child of its button.
		victory.ReplayCost = Make.Go<Text>("ReplayCost", victory.ReplayButton);
		victory.NextStageCost = Make.Go<Text>("NextStageCost", victory.NextStageButton);
		foreach (string method in new[] { "OnClickHome", "OnClickMap", "OnClickPrepare" })
		{
			// Substring(7) drops the OnClick prefix: OnClickHome gives a HomeButton labelled Home.
			Label("Label", Make.Button(method.Substring(7) + "Button", replay, victory, method).transform, method.Substring(7));
		}
		// Filled last, after every hand-set field, so those values are kept.
		return Filled(victory.gameObject);
	}
}
