/*
 * Lists the player's owned units as clickable entries and shows the selected one as a 3D tank
 * preview with its name, level, one star per grade, and info and power-up panels. Start builds the
 * list and subscribes to unit-click events. A click stores the clicked id in
 * GameData.Player.CurrentUnit and refreshes the detail view. OnShow redraws the selection, OnHide
 * destroys the preview objects, and OnPlayerDataChanged rebuilds the whole list. The selection
 * shown is always re-read from GameData.Player.CurrentUnit.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Prilalio.Events;
using UnityEngine.SceneManagement;

public class CharacterCollectionScreen : NavigationScreen
{
	/// <summary>
	/// Star icons made for the selected unit; ClearSelectedUnit destroys them before each redraw so
	/// stars from an earlier unit never pile up.
	/// </summary>
	private List<GameObject> _instances = new List<GameObject>();

	public GameObject CharacterPreviewCameraPrefab;
	public GameObject CollectionUnitEntryPrefab;
	public GameObject PlayerUnitPanel;
	private GameObject _previewCameraInstance;
	private GameObject _previewTankInstance;

	public Text PreviewLevelText;
	public Text PreviewNameText;
	public GameObject StarList;
	public GameObject StarEntryPrefab;

	public CharacterCollectionInfoPanel InfoPanel;

	public CharacterCollectionPowerUpPanel PowerUpPanel;
	private string _entityId = "<fnerp>";

	/// <summary>
	/// List entries keyed by entity id; Dictionary.Add throws if the player data holds the same id
	/// twice.
	/// </summary>
	private Dictionary<string, CharacterCollectionScreenCollectionUnitEntry> _units = new Dictionary<string, CharacterCollectionScreenCollectionUnitEntry>();

	private void Start()
	{
		PopulateList();

		QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.CharacterCollectionScreenClickCollectionUnit, OnClickCollectionUnit);
	}

	private void OnDestroy()
	{
		QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.CharacterCollectionScreenClickCollectionUnit, OnClickCollectionUnit);
	}

	public void OnClickCollectionUnit(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
	{
		// The key matches the one CharacterCollectionScreenCollectionUnitEntry sends with the
		// event, so the value is the clicked unit's id.
		GameData.Player.CurrentUnit = (string)args[CharacterCollectionScreenCollectionUnitEntry.UnitIdText];
		PopulateSelectedUnit();
	}

	private void ClearSelectedUnit()
	{
		foreach (GameObject instance in _instances)
		{
			Destroy(instance);
		}
		_instances.Clear();

		// Placeholders stay visible when the selected id has no player or content data, because
		// the branch below then sets nothing.
		if (PreviewNameText != null)
		{
			PreviewNameText.text = "???";
		}

		if (PreviewLevelText != null)
		{
			PreviewLevelText.text = "??";
		}
	}

	public override void OnShow()
	{
		PopulateSelectedUnit();
	}

	public override void OnHide()
	{
		if (_previewCameraInstance != null)
		{
			GameObject.Destroy(_previewCameraInstance);
			_previewCameraInstance = null;
		}

		if (_previewTankInstance != null)
		{
			GameObject.Destroy(_previewTankInstance);
			_previewTankInstance = null;
		}
	}

	private void PopulateSelectedUnit()
	{
		// The field is overwritten from the player's current unit, so any id chosen earlier in
		// PopulateList is replaced here.
		_entityId = GameData.Player.CurrentUnit;

		// Clear runs first so the star row and texts start empty, and the preview is rebuilt for
		// the new id.
		ClearSelectedUnit();
		PopulateCharacterPreview();

		// Marks only the entry whose id equals the selection; if no entry matches, every marker is
		// turned off.
		foreach (KeyValuePair<string, CharacterCollectionScreenCollectionUnitEntry> entry in _units)
		{
			CharacterCollectionScreenCollectionUnitEntry unit = entry.Value;
			if (unit.EntityId.Equals(_entityId))
			{
				unit.SetSelected(true);
			}
			else
			{
				unit.SetSelected(false);
			}
		}

		PlayerData_Entity entityData = GameData.Player.GetEntityData(_entityId);
		if (entityData != null)
		{
			EntityData entity = GameData.Content.GetData<EntityData>(entityData.Key);
			if (entity != null)
			{
				string name = entity.Name;
				if (PreviewNameText != null)
				{
					PreviewNameText.text = name;
				}

				int level = entityData.Level;
				if (PreviewLevelText != null)
				{
					PreviewLevelText.text = level.ToString();
				}

				int grade = entityData.Grade;
				if (StarList != null && StarEntryPrefab != null)
				{
					// One star per grade point: grade 3 creates three stars, and a grade of 0 or
					// less creates none.
					for (int i = 0; i < grade; i++)
					{
						GameObject instance = Instantiate(StarEntryPrefab, StarList.transform);
						if (instance != null)
						{
							_instances.Add(instance);
						}
					}
				}
				
				if (InfoPanel != null)
				{
					InfoPanel.SetEntityId(_entityId);
				}
				if (PowerUpPanel != null)
				{
					PowerUpPanel.SetEntityId(_entityId);
				}
			}
		}
	}

	private void ClearList()
	{
		foreach (KeyValuePair<string, CharacterCollectionScreenCollectionUnitEntry> pair in _units)
		{
			Destroy(pair.Value.gameObject);
		}
		_units.Clear();
	}

	private void PopulateList()
	{
		ClearList();

		bool foundSelectedId = false;
		List<PlayerData_Entity> entityData = GameData.Player.GetAllEntityData();
		// Sorting here fixes the order of the entry objects under PlayerUnitPanel.
		entityData.Sort(new PlayerData_Entity_Sorter());
		foreach (PlayerData_Entity entity in entityData)
		{
			string id = entity.Id;
			GameObject instance = Instantiate(CollectionUnitEntryPrefab, PlayerUnitPanel.transform);
			if (instance != null)
			{
				CharacterCollectionScreenCollectionUnitEntry unitEntry = instance.GetComponent<CharacterCollectionScreenCollectionUnitEntry>();
				if (unitEntry != null)
				{
					_units.Add(id, unitEntry);
					unitEntry.SetEntityId(id);
					if (id.Equals(_entityId))
					{
						foundSelectedId = true;
					}
				}
			}
		}

		if (!foundSelectedId)
		{
			_entityId = string.Empty;

			foreach(KeyValuePair<string, CharacterCollectionScreenCollectionUnitEntry> pair in _units)
			{
				_entityId = pair.Value.EntityId;
				break;
			}
		}

		PopulateSelectedUnit();
	}

	/// <summary>
	/// Any player data change rebuilds every entry, whatever flags are passed.
	/// </summary>
	public void OnPlayerDataChanged(PlayerData.DataTypeFlag flags)
	{
		PopulateList();
	}

	private void PopulateCharacterPreview()
	{
		// The old tank is destroyed first so only one preview tank exists at a time.
		if (_previewTankInstance != null)
		{
			GameObject.Destroy(_previewTankInstance);
			_previewTankInstance = null;
		}

		PlayerData_Entity entityData = GameData.Player.GetEntityData(_entityId);
		if (entityData != null)
		{
			GameObject tankPrefab = EntityVisualization.GetTankPrefab(entityData.Key);
			if (tankPrefab != null)
			{
				// Placed at the world origin, turned 210 degrees around Y.
				_previewTankInstance = Instantiate(tankPrefab, new Vector3(0.0f, 0.0f, 0.0f), Quaternion.Euler(0.0f, 210.0f, 0.0f));
			}
		}
	}
}
