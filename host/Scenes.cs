// Scene builders for the start: each scene's objects with the components and inspector fields the code uses (no art, no layout).
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Prilalio.Events;
using Prilalio.Localization;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using Row = TeamSetupScreenEnemyPreviewPopup.ERow;

public static partial class Scenes
{
	public static void Register()
	{
		// Only Startup goes into the build list, so LoadScene(0) in Launcher.Boot loads it; the
		// other scenes are reached by name.
		EngineHost.BuildScenes.Add("Startup");
		// Each builder is wrapped in Build, so its objects get serialized defaults after the
		// builder has set its own fields.
		EngineHost.RegisterScene("Startup", () => Build(Startup));
		EngineHost.RegisterScene("Menu", () => Build(Menu));
		EngineHost.RegisterScene("Ingame", () => Build(Ingame));
		EngineHost.RegisterScene("SkillTestScene", () => Build(SkillTest));
		// Resources are registered before any scene is built, because the Startup and
		// SkillTestScene builders load Prefabs/TANK_DEFAULT.
		RegisterResources();
	}

	// Runs a builder, then gives the new objects Unity's serialized defaults (see Make.Fill).
	static void Build(Action build)
	{
		// Roots present before the builder runs, such as objects kept from an earlier scene, are
		// not filled again; only new roots are.
		var before = new HashSet<GameObject>(EngineHost.RootObjects);
		build();
		foreach (GameObject root in EngineHost.RootObjects)
		{
			if (!before.Contains(root))
			{
				// Fill comes after the builder because it only sets fields that are still null, so
				// values the builder set are kept.
				Make.Fill(root);
			}
		}
	}

	// The assets MASTER.assets places in a Resources folder: blank art, and the few prefabs it names.
	static void RegisterResources()
	{
		// Factories for the prefab paths; other asset types get blank objects.
		var made = new Dictionary<string, Func<UnityEngine.Object>>
		{
			{ "Prefabs/TANK_DEFAULT", TankPrefab },
			{ "Prefabs/VFX_PLACEHOLDER", () => { var v = Make.Prefab<VFXBase>("VFX_PLACEHOLDER"); v.UseTimeout = true; return v.gameObject; } },
			// The banner's animation ends in its Done event; with the animator inert, its timeout stands in.
			{ "Prefabs/RoomTransition", () => { var r = Make.Prefab<RoomTransition>("RoomTransition"); r.UseTimeout = true; return Filled(r.gameObject); } },
			{ "Prefabs/MUZZLEFLASH_NORMAL", () => Make.Prefab("MUZZLEFLASH_NORMAL", typeof(VFXSelfCleanup)) },
			{ "Prefabs/MUZZLEFLASH_MACHINEGUN", () => Make.Prefab("MUZZLEFLASH_MACHINEGUN", typeof(VFXSelfCleanup)) },
			{ "Prefabs/NOTI_BUFF", () => Filled(Make.Prefab("NOTI_BUFF", typeof(BuffNotification))) },
			{ "Prefabs/NOTI_DEBUFF", () => Filled(Make.Prefab("NOTI_DEBUFF", typeof(BuffNotification))) },
		};
		// MASTER.assets is read as JSON; each entry of its indices array gives a path, an asset
		// type, a source and a key.
		JObject master = JObject.Parse(Resources.Load<TextAsset>("MASTER.assets").text);
		foreach (JToken index in master["indices"])
		{
			string path = (string)index["DestinationPath"], type = (string)index["AssetType"];
			// A PREFAB is built only when its path has a factory; AUDIO, TEXTURE and any other
			// type get an empty clip, a 1x1 texture or a new sprite.
			UnityEngine.Object asset = type == "PREFAB" ? (made.TryGetValue(path, out var build) ? build() : null)
				: type == "AUDIO" ? new AudioClip() : type == "TEXTURE" ? new Texture2D(1, 1) : new Sprite();
			// Only RESOURCE_FOLDER entries are registered, under their path and named by their
			// key.
			if (asset != null && (string)index["Source"] == "RESOURCE_FOLDER")
			{
				asset.name = (string)index["Key"];
				EngineHost.RegisterResource(path, asset);
				// Removing the factory means a later entry with the same prefab path builds
				// nothing and is skipped.
				made.Remove(path);
			}
		}
	}

	// A blank tank: hull with a chassis collider (its length sets the scale), one turret with one gun.
	static GameObject TankPrefab()
	{
		var tank = Make.Prefab<Tank>("TANK_DEFAULT");
		// The touch sphere SelectTarget's raycast finds (on the TouchTank layer), as wide as a tile.
		var touch = tank.gameObject.AddComponent<SphereCollider>();
		touch.radius = 7.5f;
		touch.gameObject.layer = LayerMask.NameToLayer(SelectTarget.TouchTankLayer);
		// The chassis child is both named and tagged with Tank.ChassiTag.
		var chassis = Make.Go<BoxCollider>(Tank.ChassiTag, tank);
		chassis.tag = Tank.ChassiTag;
		chassis.size = new Vector3(4, 2, 10);
		var turret = Make.Go<Turret>("Turret", tank);
		Make.Go<Gun>("Gun", turret);
		// Filled runs last, after the turret and gun exist, so their fields are filled too.
		return Filled(tank.gameObject);
	}

	/// <summary>
	/// Both Filled overloads fill and return their argument, so a build can be written as one
	/// expression.
	/// </summary>
	static GameObject Filled(GameObject go)
	{
		Make.Fill(go);
		return go;
	}

	static T Filled<T>(T c) where T : Component
	{
		Make.Fill(c);
		return c;
	}

	// The first scene: loading screen, sign-in, and the singletons every later scene reads.
	static void Startup()
	{
		Make.Go<QueuedEventManager>("QueuedEventManager");
		MainCamera();
		// The screen manager starts on the Home screen.
		Make.Go<ScreenManager>("ScreenManager").StartScreen = "Home";
		Make.Go<BackdropManager>("BackdropManager");
		// This reads the tank prefab that RegisterResources has already registered.
		Make.Go<LegacyResourceManager>("LegacyResourceManager").DefaultTankModel = Resources.Load<GameObject>("Prefabs/TANK_DEFAULT");
		Make.Go<SkillScriptManager>("SkillScriptManager");
		var audio = Make.Go<AudioHandler>("AudioHandler");
		// Blank mixer objects fill the handler's three mixer fields.
		audio.MusicMixerGroup = new AudioMixerGroup();
		audio.SoundEffectMixerGroup = new AudioMixerGroup();
		audio.MasterMixer = new AudioMixer();
		var telemetry = Make.Go<TelemetryManager>("TelemetryManager");
		telemetry.GameplayTelemetryHandler = TelemetryHandlerTypes.PRILALIO_SDK;
		// One GameplayTelemetryTracker is shared: the manager and the PRILALIO_SDK handler both
		// point at it.
		telemetry.GameplayTracker = telemetry.gameObject.AddComponent<GameplayTelemetryTracker>();
		telemetry.gameObject.AddComponent<TelemetryHandler_PRILALIO_SDK>().GameplayTracker = telemetry.GameplayTracker;
		telemetry.gameObject.AddComponent<TelemetryHandler_LogDump>();
		Make.Go<ConnectivityMonitor>("ConnectivityMonitor");
		var tutorial = Make.Go<TutorialManager>("TutorialManager");
		// The tutorial manager hears changes to the Tutorial part of the player data.
		Listen(tutorial, PlayerData.DataTypeFlag.Tutorial);
		Make.Go<HardwareButtonHandler>("HardwareButtonHandler");

		// Kept across scenes (PopsGoldenGirls marks it), so the GameSparks mediator outlives the first scene.
		var login = Make.Go("GameSparks", null, typeof(PopsGoldenGirls), typeof(GameSparksGoldenGirls), typeof(GameSparks.Core.GameSparksConnector));
		var pops = login.GetComponent<PopsGoldenGirls>();
		pops.ConnectToGamesparks = true;
		var gs = login.GetComponent<GameSparksGoldenGirls>();
		// POPS_SHADOW authentication, with the PopsGoldenGirls component on the same object as its
		// Pops link.
		gs.AuthMethod = GameSparksGoldenGirls.GameSparksAuthenticationMethods.POPS_SHADOW;
		gs.Pops = pops;
		Make.Go<AssetLoader>("AssetLoader");

		Transform canvas = Canvas();
		var startup = Make.Go<StartupLogic>("Startup", canvas);
		// The progress bar is a plain object whose Slider child holds the value.
		startup.ProgressBar = Make.Go("ProgressBar", startup.transform);
		Make.Go<Slider>("Slider", startup.ProgressBar.transform);
		var touch = Make.Go<Text>("TouchToStart", startup.transform);
		touch.text = "Touch to start";
		touch.gameObject.AddComponent<TouchToStartText>();
		startup.TouchToStart = touch.gameObject;
		// The touch area sits under the canvas with an Image; a one-finger touch command clicks it
		// directly.
		Make.Go<TouchSensitiveArea>("TouchArea", canvas).gameObject.AddComponent<Image>();
		Popups(canvas);
	}

	static GameObject MainCamera()
	{
		var camera = Make.Go("Main Camera", null, typeof(Camera));
		// The MainCamera tag is what Camera.main looks up, which Drag uses to map tiles to the
		// screen.
		camera.tag = "MainCamera";
		return camera;
	}

	// The scene's UI root (found by name by the code) and its event system.
	static Transform Canvas()
	{
		// Click builds its event data from EventSystem.current.
		Make.Go<EventSystem>("EventSystem");
		return Make.Go("Canvas", null, typeof(Canvas), typeof(CanvasScaler)).transform;
	}

	// A PlayerDataListener beside target, calling target.OnPlayerDataChanged for the flags.
	static void Listen(Component target, PlayerData.DataTypeFlag flags)
	{
		var listener = target.gameObject.AddComponent<PlayerDataListener>();
		listener.DataFlags = flags;
		// Callback must already be an instance when the InspectorCall wakes, since it looks the
		// event up on the listener and calls AddListener on it.
		listener.Callback = new PlayerDataListener.DataTypeFlagEvent();
		Make.Call(listener, "Callback", target, "OnPlayerDataChanged");
	}

	static Text Label(string name, Transform parent, string text)
	{
		var label = Make.Go<Text>(name, parent);
		label.text = text;
		return label;
	}

	// The scene's PopupManager with every popup the code shows by name.
	static void Popups(Transform canvas)
	{
		// Make.Fill never fills fields whose names contain Prefab or Template, so each such field
		// here is set by hand.
		var manager = Make.Go<PopupManager>("PopupManager", canvas);
		manager.PopupArea = Make.Go("PopupArea", canvas);
		manager.PopupBGPrefab = Make.Prefab("PopupBackground", typeof(Image));
		// One clickable button prefab, wired to its own OnClick, serves both the standard and the
		// debug popup.
		var button = Make.Clickable(Filled(Make.Prefab<PopupStandardButton>("PopupButton")));
		var standard = Make.Prefab<PopupStandard>("PopupStandard");
		standard.ButtonPrefab = button;
		standard.HeaderPanel = Make.Go("HeaderPanel", standard.transform);
		// The standard popup's header is a LocalizedText while the debug popup's is a plain Text.
		standard.HeaderText = Make.Go<LocalizedText>("HeaderText", standard.HeaderPanel.transform);
		standard.CloseButton = CloseButton(standard);
		manager.PopupStandardPrefab = Filled(standard);
		var debug = Make.Prefab<PopupDebug>("PopupDebug");
		debug.ButtonPrefab = button;
		debug.HeaderPanel = Make.Go("HeaderPanel", debug.transform);
		debug.HeaderText = Make.Go<Text>("HeaderText", debug.HeaderPanel.transform);
		debug.CloseButton = CloseButton(debug);
		manager.PopupDebugPrefab = Filled(debug);

		var legal = Make.Prefab<PopupLegal>("LegalPopup");
		legal.HyperlinkPrefab = Make.Clickable(Filled(Make.Prefab<Hyperlink>("Hyperlink")));
		Label("Header", legal.transform, "Legal documents");
		// The Accept button's label is a Text child, so click Accept finds the button through its
		// text.
		Label("Text", Make.Button("AcceptButton", legal.transform, legal, "OnAcceptLegal").transform, "Accept");

		var reward = Make.Prefab<RewardPopUp>("RewardPopup");
		reward.TankIconPrefab = UnitIcon();
		// Each loot's parts sit inside the container that RewardPopUp switches on and off.
		reward.UnitLootContainer = Make.Go("UnitLootContainer", reward.transform);
		reward.UnitLootTankIconSlot = Make.Go("UnitLootTankIconSlot", reward.UnitLootContainer.transform);
		reward.ScrollLootContainer = Make.Go("ScrollLootContainer", reward.transform);
		reward.ScrollLootImage = Make.Go<Image>("ScrollLootImage", reward.ScrollLootContainer.transform);
		reward.ScrollLootHeaderText = Make.Go<Text>("ScrollLootHeaderText", reward.ScrollLootContainer.transform);
		reward.ScrollLootBodyText = Make.Go<LocalizedTextDynamic>("ScrollLootBodyText", reward.ScrollLootContainer.transform);
		// A two-slot array set before Fill stays as it is, since Fill only replaces null arrays
		// with empty ones.
		reward.ScrollLootBodyText.Arguments = new string[2];
		reward.ScrollLootBodyText.UniqueId = 1401;
		Label("Text", Make.Button("OkButton", reward.transform, reward, "OnClickOk").transform, "OK");

		var stats = Make.Prefab<StatsInfoPopup>("StatsInfoPopup");
		stats.StatEntry = Filled(Make.Prefab("StatInfoEntry", typeof(StatInfoEntry)));
		// The returned button is not kept; it stays on the popup as a child.
		CloseButton(stats);

		var collection = Make.Prefab<PowerUpScreenCollectionPopup>("PowerUpScreenCollectionPopup");
		var entry = Make.Prefab<PowerUpScreenCollectionPopupUnitEntry>("UnitEntry");
		entry.UnitIconPrefab = UnitIcon();
		collection.EntryPrefab = Make.Clickable(Filled(entry));
		CloseButton(collection);

		var enemies = Make.Prefab<TeamSetupScreenEnemyPreviewPopup>("TeamSetupScreenEnemyPreviewPopup");
		enemies.EnemyPreviewPrefab = UnitIcon().gameObject;
		enemies.EnemyPreviewSlotPrefab = Make.Prefab("EnemySlot");
		// Eight slots: indices 0 to 3 go in the top row, 4 to 7 in the bottom row.
		enemies.IndexToRow = new[] { Row.Top, Row.Top, Row.Top, Row.Top, Row.Bottom, Row.Bottom, Row.Bottom, Row.Bottom };
		CloseButton(enemies);

		var popups = new Popup[] { legal, reward, stats, collection, enemies };
		// Each popup is named after its object, e.g. LegalPopup, and filled only now, after its
		// hand-set fields; the manager gets the filled objects.
		manager.PopupPrefabs = Array.ConvertAll(popups, p =>
		{
			p.PopupName = p.name;
			return Filled(p.gameObject);
		});
	}

	// A close button on a popup (a PopupButton popping the top popup).
	static GameObject CloseButton(Component popup)
	{
		var close = Make.Go<PopupButton>("CloseButton", popup);
		// The button calls OnClickPopPopup on its own PopupButton.
		Make.Call(close.GetComponent<UnityEngine.UI.Button>(), "onClick", close, "OnClickPopPopup");
		Label("Text", close.transform, "X");
		return close.gameObject;
	}

	// The unit portrait used by lists and popups (a shared prefab).
	static UnitIconEntry unitIcon;

	static UnitIconEntry UnitIcon()
	{
		// Unity's null check also treats a destroyed icon as missing, so it is made again;
		// otherwise every caller shares the one prefab.
		if (!unitIcon)
		{
			unitIcon = Make.Prefab<UnitIconEntry>("UnitIcon");
			unitIcon.StarEntryPrefab = Make.Prefab("Star");
			unitIcon.StarSilverEntryPrefab = Make.Prefab("SilverStar");
			// Filled after the star fields are set; Fill never fills fields named Prefab.
			Make.Fill(unitIcon);
		}
		return unitIcon;
	}
}
