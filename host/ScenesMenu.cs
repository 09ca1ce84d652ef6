// Scene builder for "Menu": navigation, top bar, popups, tutorial widgets and a prefab for each screen.
using System;
using Prilalio.Localization;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	/// <summary>
	/// Screen&lt;T&gt; assigns this same array instance to every screen it builds, so their
	/// top-right areas list soft currency, hard currency and PVE energy in that order; MakeTopBar
	/// stores a prefab for each of these three options.
	/// </summary>
	static readonly TopBar.TopRightAreaOption[] currencies = { TopBar.TopRightAreaOption.SoftCurrency, TopBar.TopRightAreaOption.HardCurrency, TopBar.TopRightAreaOption.PVEEnergy };

	/// <summary>
	/// Builds the menu under the canvas returned by Canvas(): the navigation object holds the
	/// screen panel, the top bar and the screen prefabs, and the popups, tutorials and music
	/// trigger are added afterwards under the same canvas.
	/// </summary>
	static void Menu()
	{
		MainCamera();
		Transform canvas = Canvas();
		var navigation = Make.Go<NavigationData>("Navigation", canvas);
		navigation.ScreenPanel = Make.Go("ScreenPanel", navigation.transform);
		navigation.TopBar = MakeTopBar(navigation.transform);
		// Each of the twelve builders returns a screen GameObject, and Filled is applied to each
		// one in turn; the prefab array keeps exactly this order.
		navigation.ScreenPrefabs = Array.ConvertAll(new[]
		{
			Home(), CampaignSelect(), WorldSelect(), LevelSelect(), CampaignLevelSelect(), TeamSetup(), Summon(), PowerUp(),
			CharacterCollection(), CollectionBrowser(), CollectionInfo(), Cheat(),
		}, Filled);
		Popups(canvas);
		Tutorials(canvas);
		// Trigger returns the typed MusicTrigger with OnStart already set as its condition, so its
		// Track can be set to "musicMenu" in the same statement.
		Trigger<MusicTrigger>(canvas, TriggerCondition.OnStart).Track = "musicMenu";
	}

	/// <summary>
	/// The corner and area arrays are indexed by casting the option enums to int, so each object
	/// lands in the slot its option names; each array must already be long enough for those
	/// indices, or the assignment throws.
	/// </summary>
	static TopBar MakeTopBar(Transform parent)
	{
		var bar = Make.Go<TopBar>("TopBar", parent);
		// The back button passes an empty screen name with Traversal.Back, while the home button
		// names "Home" with Traversal.Root; "Home" is also the ScreenName that Home() gives its
		// screen.
		bar.TopLeftCornerGameObjects[(int)TopBar.TopLeftCornerOption.BackButton] = Nav("BackButton", bar.transform, "", ScreenManager.Traversal.Back, "<");
		bar.TopLeftCornerGameObjects[(int)TopBar.TopLeftCornerOption.PlayerProfile] = Make.Go("PlayerProfile", bar.transform);
		bar.TopRightCornerGameObjects[(int)TopBar.TopRightCornerOption.HomeButton] = Nav("HomeButton", bar.transform, "Home", ScreenManager.Traversal.Root, "Home");
		bar.TopRightCornerGameObjects[(int)TopBar.TopRightCornerOption.SettingsButton] = Make.Go("SettingsButton", bar.transform);
		// Resource uses its key both as prefab name and as ResourceKey, so "MANA" and "CRYSTALS"
		// name the soft and hard currency texts.
		bar.TopRightAreaPrefabs[(int)TopBar.TopRightAreaOption.SoftCurrency] = Resource("MANA");
		bar.TopRightAreaPrefabs[(int)TopBar.TopRightAreaOption.HardCurrency] = Resource("CRYSTALS");
		var energy = Make.Prefab<EnergyCounter>("Energy");
		energy.SecondsBeforeHidingTime = 3;
		// Unlike the two currency texts, the energy counter is not registered with Listen here;
		// its SecondsBeforeHidingTime is set to 3 before Filled is applied.
		bar.TopRightAreaPrefabs[(int)TopBar.TopRightAreaOption.PVEEnergy] = Filled(energy.gameObject);
		return bar;
	}

	static GameObject Resource(string key)
	{
		// With "MANA", the prefab is named "MANA" and its ResourceKey is also "MANA"; Listen
		// registers the text for Resource data before Filled is applied.
		var text = Make.Prefab<ResourceText>(key);
		text.ResourceKey = key;
		Listen(text, PlayerData.DataTypeFlag.Resource);
		return Filled(text.gameObject);
	}

	// A NavigationButton that requests screen with traversal when clicked.
	static GameObject Nav(string name, Transform parent, string screen, ScreenManager.Traversal traversal, string label)
	{
		var nav = Make.Clickable(Make.Go<NavigationButton>(name, parent));
		nav.ScreenName = screen;
		nav.TraversalType = traversal;
		Label("Text", nav.transform, label);
		return nav.gameObject;
	}

	static T Trigger<T>(Component parent, TriggerCondition when) where T : TriggerBase
	{
		// The object is named after the type, so Trigger<TutorialTrigger> yields a child named
		// "TutorialTrigger"; Conditions receives only the one condition passed in, and the typed
		// result lets callers set Track or Id directly.
		var trigger = Make.Go<T>(typeof(T).Name, parent);
		trigger.Conditions = when;
		return trigger;
	}

	static void Tutorials(Transform canvas)
	{
		var tutorials = Make.Go<TutorialVisualization>("Tutorials", canvas);
		// The textbox prefab goes through Filled, while the arrow prefab is requested with an
		// Image component and stored as it is returned.
		tutorials.TextboxPrefab = Filled(Make.Prefab<TutorialTextbox>("TutorialText"));
		tutorials.ArrowPrefab = Make.Prefab("TutorialArrow", typeof(Image));
	}

	// A screen prefab: named, titled, with the top bar's back and home buttons and the currencies.
	static T Screen<T>(string name) where T : NavigationScreen
	{
		// The name serves as both prefab name and ScreenName, which NavigationButtons target:
		// NavEntry<CampaignEntry>(..., "WorldSelect") reaches the screen built by
		// Screen<WorldSelectScreen>("WorldSelect"). Renaming a screen means renaming every
		// ScreenName string that points to it.
		var screen = Make.Prefab<T>(name);
		screen.ScreenName = name;
		// Screens show a title unless the builder turns it off afterwards, as Home does.
		screen.ShowTitle = true;
		screen.TopRightAreaOptions = currencies;
		return screen;
	}

	// A prefab of T that clicks into its own method (named as the inspector wires it).
	static T Entry<T>(string name, string method = "OnClick") where T : Component
	{
		// With no method given, the click is wired to "OnClick"; NavEntry and CollectionBrowser
		// pass other names, such as "SelectWorld" or "OnClickOverride".
		return Make.Clickable(Make.Prefab<T>(name), method);
	}

	// An entry that also navigates: T's select method sets the player's choice, then its NavigationButton requests screen.
	static GameObject NavEntry<T>(string name, string select, string screen) where T : Component
	{
		// The select method is the name wired for the click, e.g. "SelectWorld" for WorldEntry;
		// the added NavigationButton then goes Down to the target screen.
		var entry = Entry<T>(name, select);
		var nav = entry.gameObject.AddComponent<NavigationButton>();
		nav.ScreenName = screen;
		nav.TraversalType = ScreenManager.Traversal.Down;
		// Type.GetField finds only a public field named Button on T; when T has none, the result
		// is null and the ?. skips the assignment. Otherwise the field receives the UI Button
		// found on the entry's GameObject.
		var field = typeof(T).GetField("Button");
		field?.SetValue(entry, entry.GetComponent<UnityEngine.UI.Button>());
		return Filled(entry.gameObject);
	}

	static GameObject PushButton(Component parent, string popup, string label)
	{
		// The object is named after the popup, so "StatsInfoPopup" gives "StatsInfoPopupButton".
		// PopupName holds the same string, and the UI Button's onClick is handed to Make.Call
		// together with the button and the "OnClickPushPopup" method name.
		var button = Make.Go<PopupButton>(popup + "Button", parent);
		button.PopupName = popup;
		Make.Call(button.GetComponent<UnityEngine.UI.Button>(), "onClick", button, "OnClickPushPopup");
		Label("Text", button.transform, label);
		return button.gameObject;
	}

	static T[] Children<T>(Component parent, string name, int count) where T : Component
	{
		// Objects are named with their index appended, so ("Slot", 8) gives Slot0 through Slot7 at
		// array positions 0 to 7; a count of 0 returns an empty array, and a negative count throws
		// when the array is allocated.
		var list = new T[count];
		for (int i = 0; i < count; i++)
		{
			list[i] = Make.Go<T>(name + i, parent);
		}
		return list;
	}

	static GameObject Home()
	{
		var home = Screen<HomeScreen>("Home");
		// Home hides the title that Screen turned on and switches the top bar corners to the
		// player profile and the settings button; its button and feature prefabs both carry a
		// TutorialTarget, and its "HOME" tutorial trigger fires OnEnable.
		home.ShowTitle = false;
		home.TopLeftCornerOption = TopBar.TopLeftCornerOption.PlayerProfile;
		home.TopRightCornerOption = TopBar.TopRightCornerOption.SettingsButton;
		var button = Entry<HomeScreenLeftPanelButton>("MenuButton");
		button.gameObject.AddComponent<TutorialTarget>();
		home.ButtonPrefab = Filled(button.gameObject);
		var feature = Entry<HomeScreenFeature>("Feature");
		feature.gameObject.AddComponent<TutorialTarget>();
		home.FeaturePrefab = Filled(feature);
		Trigger<TutorialTrigger>(home, TriggerCondition.OnEnable).Id = "HOME";
		return home.gameObject;
	}

	static GameObject CampaignSelect()
	{
		var screen = Screen<CampaignSelectScreen>("CampaignSelect");
		// Campaign entries go Down to WorldSelect, world entries to LevelSelect, and level entries
		// to TeamSetup, so these NavEntry targets chain the campaign path across the screens.
		screen.CampaignFeaturePrefab = NavEntry<CampaignEntry>("Campaign", "SelectCampaign", "WorldSelect");
		return screen.gameObject;
	}

	static GameObject WorldSelect()
	{
		var screen = Screen<WorldSelectScreen>("WorldSelect");
		screen.WorldEntryPrefab = NavEntry<WorldEntry>("World", "SelectWorld", "LevelSelect");
		return screen.gameObject;
	}

	static GameObject LevelSelect()
	{
		var screen = Screen<LevelSelectScreen>("LevelSelect");
		var enemy = Make.Prefab<EnemyEntry>("Enemy");
		enemy.UnitIconPrefab = UnitIcon().gameObject;
		screen.LevelEntryPrefab = NavEntry<LevelEntry>("Level", "SelectLevel", "TeamSetup");
		// NavEntry returns a GameObject, so each later step fetches the LevelEntry back with
		// GetComponent to reach its EnemyEntryPrefab, LockedOverlay and CompletedCheckmark.
		screen.LevelEntryPrefab.GetComponent<LevelEntry>().EnemyEntryPrefab = Filled(enemy.gameObject);
		// LockedOverlay and CompletedCheckmark are read here, not assigned, so they must already
		// be set on the LevelEntry, or reading .transform throws.
		Label("Text", screen.LevelEntryPrefab.GetComponent<LevelEntry>().LockedOverlay.transform, "Locked");
		Label("Text", screen.LevelEntryPrefab.GetComponent<LevelEntry>().CompletedCheckmark.transform, "Finished");
		return screen.gameObject;
	}

	static GameObject CampaignLevelSelect()
	{
		var screen = Screen<CampaignSelectLevelScreen>("CampaignLevelSelect");
		screen.ChapterPrefab = Entry<ChapterEntry>("Chapter");
		// Entry returns the ChapterEntry component, and its Button field is pointed at the UI
		// Button on the same GameObject.
		screen.ChapterPrefab.Button = screen.ChapterPrefab.GetComponent<UnityEngine.UI.Button>();
		Filled(screen.ChapterPrefab);
		var reward = Make.Prefab<CampaignSelectRewardEntry>("Reward");
		reward.TankReward = UnitIcon();
		// Blueprint() caches its entry in a static field, so this reward reuses that same
		// BlueprintEntry instead of building a new one.
		reward.BlueprintReward = Blueprint();
		screen.RewardPrefab = Filled(reward);
		var enemy = Make.Prefab<LevelSelectUnitEntry>("Enemy");
		enemy.IconPrefab = UnitIcon();
		screen.EnemyPrefab = Filled(enemy);
		// The start button is a child of the screen and is wired to "OnClickOverride"; its
		// ScreenName "TeamSetup" is the same target that level entries on LevelSelect use.
		var start = Make.Clickable(Make.Go<StartLevelButton>("StartButton", screen), "OnClickOverride");
		start.ScreenName = "TeamSetup";
		start.Button = start.GetComponent<UnityEngine.UI.Button>();
		Label("Text", start.transform, "Start");
		screen.StartButton = start;
		// The two chapter arrows are wired to the screen's own left and right handlers and labeled
		// "<" and ">".
		Label("Text", Make.Button("ChapterLeft", screen.transform, screen, "ChapterSelectLeftButtonClicked").transform, "<");
		Label("Text", Make.Button("ChapterRight", screen.transform, screen, "ChapterSelectRightButtonClicked").transform, ">");
		var map = Make.Go<LevelSelectMap>("Map", screen);
		map.NumberOfLanes = 3;
		screen.Map = map;
		var pin = Make.Prefab<LevelSelectPinEntry>("Pin");
		// The info window is made as a child of the pin, so it belongs to the pin prefab rather
		// than to the screen; its Button field then receives the UI Button on that window.
		pin.LevelInfoWindowPrefab = Make.Clickable(Make.Go<LevelInfoWindow>("LevelInfo", pin));
		pin.LevelInfoWindowPrefab.Button = pin.LevelInfoWindowPrefab.GetComponent<UnityEngine.UI.Button>();
		map.PinPrefab = Filled(pin);
		map.StringPrefab = Filled(Make.Prefab<LevelSelectStringEntry>("String"));
		return screen.gameObject;
	}

	static GameObject TeamSetup()
	{
		var screen = Screen<TeamSetupScreen>("TeamSetup");
		screen.FadeInTime = 0.5f;
		screen.PlaceUnitSound = "unitPlace";
		screen.RemoveUnitSound = "unitRemove";
		var fight = Make.Clickable(Make.Go<FightButton>("FightButton", screen));
		Label("Text", fight.transform, "Fight");
		// StartBattleButton takes the UI Button from the FightButton's own GameObject, so the
		// screen and the FightButton refer to the same control.
		screen.StartBattleButton = fight.GetComponent<UnityEngine.UI.Button>();
		var selected = Entry<TeamSetupScreenSelectedUnitEntry>("SelectedUnit");
		selected.EmptyPrefab = Make.Prefab("Empty");
		selected.UnitIconPrefab = UnitIcon().gameObject;
		screen.SelectedUnitEntryPrefab = Filled(selected.gameObject);
		var unit = Entry<TeamSetupScreenCollectionUnitEntry>("Unit");
		unit.UnitIconPrefab = UnitIcon().gameObject;
		screen.CollectionUnitEntryPrefab = Filled(unit.gameObject);
		var tanks = Make.Prefab<TeamSetupScreenTankVisualization>("TankVisualization");
		// Eight clickable areas are made as Slot0 to Slot7, and each slotIdx is set to its array
		// position, so Slot5 carries slotIdx 5; the loop bound must not exceed the count passed to
		// Children, or the indexing throws.
		tanks.Slots = Children<TeamSetupScreenTankVisualizationClickableArea>(tanks, "Slot", 8);
		for (int i = 0; i < 8; i++)
		{
			tanks.Slots[i].slotIdx = i;
		}
		// UISlots and ParkingLots also get eight children each, converted from Transforms to
		// GameObjects, so index i in each array holds the i-th child made under that name.
		tanks.UISlots = Array.ConvertAll(Children<Transform>(tanks, "UISlot", 8), t => t.gameObject);
		tanks.ParkingLots = Array.ConvertAll(Children<Transform>(tanks, "ParkingLot", 8), t => t.gameObject);
		var tag = Make.Prefab<TeamSetupNameTag>("NameTag");
		tanks.NameTagPrefab = Filled(tag.gameObject);
		screen.TankVisualizationPrefab = Filled(tanks.gameObject);
		// The push button is named "TeamSetupScreenEnemyPreviewPopupButton" and is placed under
		// the screen.
		PushButton(screen, "TeamSetupScreenEnemyPreviewPopup", "Enemies");
		return screen.gameObject;
	}

	static BlueprintEntry blueprint;

	static BlueprintEntry Blueprint()
	{
		// Unity's bool conversion is false for a missing or destroyed object. The entry is
		// therefore built and registered for Scroll data on the first call, and again only if the
		// cached one has been destroyed; otherwise the stored entry is returned.
		if (!blueprint)
		{
			blueprint = Filled(Entry<BlueprintEntry>("Blueprint"));
			Listen(blueprint, PlayerData.DataTypeFlag.Scroll);
		}
		return blueprint;
	}

	// The tank details shown by the collection, summon and power-up screens.
	static CollectionInfoTankInfoGroup TankInfo()
	{
		// Unlike Blueprint(), this builds a new group on every call, so Summon and CollectionInfo
		// each get their own prefab. The parts nest as follows: general info with its level bar,
		// stats with a stat prefab, and skills with their tooltip.
		var info = Make.Prefab<CollectionInfoTankInfoGroup>("TankInfo");
		info.GeneralInfoPanel = Make.Go<CollectionInfoGeneralInfo>("GeneralInfo", info);
		info.GeneralInfoPanel.LevelProgression = Make.Go<CollectionInfoExpBar>("LevelProgression", info.GeneralInfoPanel);
		info.StatsInfoPanel = Make.Go<CollectionInfoStatsGroup>("Stats", info);
		info.StatsInfoPanel.StatPrefab = Filled(Make.Prefab("Stat", typeof(CollectionInfoTankStatEntry)));
		info.SkillInfoPanel = Make.Go<CollectionInfoSkillGroup>("Skills", info);
		info.SkillInfoPanel.SkillPrefab = SkillEntry();
		info.SkillInfoPanel.SkillToolTip = Make.Go<ActionTooltip>("Tooltip", info.SkillInfoPanel);
		return Filled(info);
	}

	static CollectionInfoEntityVisualization Viewer(string name)
	{
		// Each call makes a new prefab, so Summon and CollectionInfo both ask for "TankViewer" and
		// get separate objects.
		return Filled(Make.Prefab<CollectionInfoEntityVisualization>(name));
	}

	static GameObject Summon()
	{
		var screen = Screen<SummonScreen>("Summon");
		screen.SummonSuccesSound = "summonSuccess";
		// The tank info is a child of the screen that holds the fresh TankInfo prefab, a viewer, a
		// title, the OpenNew part and the open-another and continue buttons; the drag part is
		// pointed back at this info.
		var info = Make.Go<SummonScreenTankInfo>("TankInfo", screen);
		info.InfoPrefab = TankInfo();
		info.EntityVisualization = Viewer("TankViewer");
		info.TitleGroup = Make.Go<CollectionInfoTitleGroup>("Title", info);
		info.OpenNew = Make.Go<SummonScreenOpen>("OpenNew", info);
		Label("Text", Make.Button("OpenNewButton", info.transform, info, "OnClickOpenNew").transform, "Open another");
		Label("Text", Make.Button("ContinueButton", info.transform, info, "OnClickContinueButton").transform, "Continue");
		Make.Go<SummonViewEntityDrag>("EntityDrag", info).TankInfo = info;
		// OpenNew, the blueprint list, its entry template and the Open part each register for
		// Scroll data.
		Listen(info.OpenNew, PlayerData.DataTypeFlag.Scroll);
		screen.TankInfo = info;
		SummonResultClip(screen, info);
		var list = Make.Go<BlueprintList>("Blueprints", screen);
		// This BlueprintEntry is a child of the list, separate from the cached one that
		// Blueprint() returns.
		list.EntryTemplate = Make.Clickable(Make.Go<BlueprintEntry>("Blueprint", list));
		Listen(list.EntryTemplate, PlayerData.DataTypeFlag.Scroll);
		Listen(list, PlayerData.DataTypeFlag.Scroll);
		Make.Go<SummonScreenHeader>("Header", screen);
		Make.Go<SummonScreenSelectedBlueprint>("SelectedBlueprint", screen);
		// The screen holds two SummonScreenOpen parts: OpenNew inside the tank info, and this Open
		// on the screen, wired to "OnClickSummon" and keeping its own UI Button as SummonButton.
		var open = Make.Clickable(Make.Go<SummonScreenOpen>("Open", screen), "OnClickSummon");
		open.SummonButton = open.GetComponent<UnityEngine.UI.Button>();
		Listen(open, PlayerData.DataTypeFlag.Scroll);
		return screen.gameObject;
	}

	static GameObject PowerUp()
	{
		var screen = Screen<PowerUpScreen>("PowerUp");
		screen.FadeInTime = 0.5f;
		screen.RemoveSound = "unitRemove";
		var material = Entry<MaterialUnitEntry>("Material");
		material.UnitIconPrefab = UnitIcon().gameObject;
		// This entry's Button is a Prilalio.Button, not the UnityEngine.UI.Button used elsewhere
		// in these builders.
		material.Button = material.GetComponent<Prilalio.Button>();
		screen.MaterialUnitEntryPrefab = Filled(material);
		screen.StarEntryPrefab = Filled(Make.Prefab<PowerUpStar>("Star"));
		// Train and Promote are two buttons wired to the same OnClickTrainOrPromoteButton handler;
		// here they differ only in name and label.
		screen.TrainButton = Make.Button("TrainButton", screen.transform, screen, "OnClickTrainOrPromoteButton").GetComponent<UnityEngine.UI.Button>();
		screen.PromoteButton = Make.Button("PromoteButton", screen.transform, screen, "OnClickTrainOrPromoteButton").GetComponent<UnityEngine.UI.Button>();
		Label("Text", screen.TrainButton.transform, "Train");
		Label("Text", screen.PromoteButton.transform, "Promote");
		var viewer = Make.Prefab<PowerUpEntityVisualization>("TankViewer");
		screen.TankVisualization = Filled(viewer);
		// Five material slots, MaterialSlot0 to MaterialSlot4, are made, and each gets a unit icon
		// prefab of its own from a separate UnitIcon() call.
		screen.MaterialSlot = Children<SelectedMaterialUnitEntry>(screen, "MaterialSlot", 5);
		foreach (SelectedMaterialUnitEntry slot in screen.MaterialSlot)
		{
			slot.UnitIconPrefab = UnitIcon().gameObject;
		}
		var preview = Make.Go<PowerUpScreenPreviewInfoWindow>("PreviewInfo", screen);
		preview.ExperienceBar = Make.Go<CollectionInfoExpBar>("ExperienceBar", preview);
		preview.StatsEntryPrefab = Filled(Make.Prefab<PowerUpScreenTankStatEntry>("Stat"));
		PushButton(screen, "PowerUpScreenCollectionPopup", "Choose tank");
		return screen.gameObject;
	}

	static GameObject CharacterCollection()
	{
		var screen = Screen<CharacterCollectionScreen>("CharacterCollection");
		screen.CharacterPreviewCameraPrefab = Make.Prefab("PreviewCamera", typeof(Camera));
		screen.StarEntryPrefab = Make.Prefab("Star");
		var unit = Make.Prefab<CharacterCollectionScreenCollectionUnitEntry>("Unit");
		unit.UnitIconPrefab = UnitIcon().gameObject;
		screen.CollectionUnitEntryPrefab = Filled(unit.gameObject);
		var info = Make.Go<CharacterCollectionInfoPanel>("InfoPanel", screen);
		info.InfoTankStarPrefab = Make.Prefab("Star");
		// The count comes from the array the info panel already holds, so the new buttons replace
		// it at the same length; each is then made clickable with the default method.
		info.SkillButton = Children<CharacterCollectionSkillButton>(info, "SkillButton", info.SkillButton.Length);
		foreach (var skill in info.SkillButton)
		{
			Make.Clickable(skill);
		}
		// Tab pages take their count from TabContent's current length, and one
		// CharacterCollectionInfoPanelButton is made per page. Index i is cast to Tab for both its
		// name and its AssociatedTab, so the PowerUp value yields "PowerUpTab"; an index with no
		// Tab member would print as a number.
		info.TabContent = Array.ConvertAll(Children<Transform>(info, "Tab", info.TabContent.Length), t => t.gameObject);
		for (int i = 0; i < info.TabContent.Length; i++)
		{
			var tab = Make.Clickable(Make.Go<CharacterCollectionInfoPanelButton>(((CharacterCollectionInfoPanel.Tab)i).ToString() + "Tab", info));
			tab.AssociatedTab = (CharacterCollectionInfoPanel.Tab)i;
		}
		screen.InfoPanel = info;
		// This must come after TabContent is rebuilt, because the power-up panel is placed under
		// the TabContent entry at the PowerUp index.
		screen.PowerUpPanel = CollectionPowerUpPanel(info);
		Listen(screen, PlayerData.DataTypeFlag.Entity);
		return screen.gameObject;
	}

	static GameObject CollectionBrowser()
	{
		var screen = Screen<CollectionBrowserScreen>("CollectionBrowser");
		// Unlike NavEntry, the unit entry carries its own ScreenName and TraversalType and is
		// clicked through "OnClickOverride", going Down to "CollectionInfo".
		var entry = Entry<CollectionBrowserUnitEntry>("Unit", "OnClickOverride");
		entry.ScreenName = "CollectionInfo";
		entry.TraversalType = ScreenManager.Traversal.Down;
		entry.UnitIconPrefab = UnitIcon();
		screen.CollectionEntityPrefab = Filled(entry.gameObject);
		return screen.gameObject;
	}

	static GameObject CollectionInfo()
	{
		var screen = Screen<CollectionInfoScreen>("CollectionInfo");
		screen.FadeInTime = 0.5f;
		screen.TitleGroup = Make.Go<CollectionInfoTitleGroup>("Title", screen);
		screen.TankInfoPrefab = TankInfo();
		screen.TankVisualization = Viewer("TankViewer");
		PushButton(screen, "StatsInfoPopup", "Stats info");
		return screen.gameObject;
	}

	static GameObject Cheat()
	{
		var screen = Screen<CheatScreen>("Cheat");
		// Each cheat string is both the button's name and the screen method it calls; the label
		// drops the six characters of "CHEAT_", so "CHEAT_AddScrolls" shows "AddScrolls".
		foreach (string cheat in new[] { "CHEAT_MaxLevelAllCharacters", "CHEAT_AddScrolls", "CHEAT_UnlockAllLevels", "CHEAT_RefillEnergy", "CHEAT_ResetAccount", "CHEAT_AddTank", "CHEAT_AddAllTanks", "CHEAT_TestSkills", "CHEAT_AnalyzeLevels" })
		{
			Label("Text", Make.Button(cheat, screen.transform, screen, cheat).transform, cheat.Substring(6));
		}
		var time = Make.Clickable(Make.Go<GetServerTime>("GetServerTime", screen));
		Label("Text", time.transform, "Server time");
		return screen.gameObject;
	}
}
