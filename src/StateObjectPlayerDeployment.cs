/*
 * Runs the pre-battle deployment phase. In it the player drags their own units between cells of
 * the player team area, or pans the camera when a touch misses a unit. Initialize registers touch
 * and queued-event listeners, builds a per-unit list of current and committed cells from the
 * player entities, and publishes the tile overlay and targeting occupancy; Destroy removes the
 * same listeners. Touch handlers edit only that list and queue visual moves, swapping units that
 * collide. EndTurn sends the list in a BattleDeploy request, and only a successful reply writes
 * the positions into the game state and requests the InGame flow state.
 */
using System.Collections.Generic;
using Simulation;
using UnityEngine;
using Prilalio.Events;

public class StateObjectPlayerDeployment : StateObject
{
	/// <summary>
	/// Per-unit record. _posX/_posZ is the cell the unit currently shows on, and
	/// _originalX/_originalZ is the cell it held in the last committed layout (the start, or the
	/// end of the last drag); displaced units fall back to that cell. The array of these records is
	/// passed as-is in the BattleDeploy request.
	/// </summary>
	public class IntermediateDeploymentData
	{
		public string _id;

		public int _posX;

		public int _posZ;
		
		public int _originalX;

		public int _originalZ;
	}

	/// <summary>
	/// Unit means a touch began on a unit and is dragging it, Camera means it began elsewhere and
	/// pans the view, and None means no gesture is active; TouchUp always returns to None.
	/// </summary>
	enum InputState
	{
		Unit,
		Camera,
		Count,
		None,
	}

	/// <summary>
	/// Set when the deployment request is sent. While it is true, touches are ignored and further
	/// EndTurn events do nothing. A failed reply clears it so the player can confirm again.
	/// </summary>
	bool _hasDeployed = false;

	/// <summary>
	/// Read from ClientState.Instance.Game in Initialize; the player entities, level key, grid size
	/// and the occupancy used for targeting previews all come from it.
	/// </summary>
	GameState _temporaryGameState;

	/// <summary>
	/// Stays null when the level has no player entities; GetDeploymentDataByPosition, UpdateOverlay
	/// and UpdateTargetingInformation all check for that.
	/// </summary>
	IntermediateDeploymentData[] _deploymentList;

	/// <summary>
	/// World-space vector from the touch point to the centre of the grabbed unit's tile. It is
	/// added to later touch positions so the unit keeps its offset under the finger.
	/// </summary>
	Vector3 _dragOffset = Vector3.zero;

	/// <summary>
	/// Id of the unit being dragged. It is not cleared on TouchUp, so code must also check
	/// _inputState, as UpdateOverlay does.
	/// </summary>
	string _deployingId = string.Empty;

	InputState _inputState = InputState.None;

	/// <summary>
	/// Linear search for the first entry with a matching id, or null. It reads every entry, so it
	/// expects a built and fully filled list.
	/// </summary>
	private IntermediateDeploymentData GetDeploymentDataFromId(string id)
	{
		IntermediateDeploymentData result = null;
		for (int i = 0; i < _deploymentList.Length; i++)
		{
			if (_deploymentList[i]._id == id)
			{
				result = _deploymentList[i];
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Returns the entry currently shown at the cell, or null. Unlike the other lookups it
	/// tolerates a null list and null entries, which matters because InitializePlayerUnitData calls
	/// it while the array is only partly filled.
	/// </summary>
	private IntermediateDeploymentData GetDeploymentDataByPosition(int x, int z)
	{
		IntermediateDeploymentData result = null;
		if (_deploymentList != null)
		{
			for (int i = 0; i < _deploymentList.Length; i++)
			{
				if (_deploymentList[i] != null && _deploymentList[i]._posX == x && _deploymentList[i]._posZ == z)
				{
					result = _deploymentList[i];
					break;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Returns the first entry whose committed cell matches, or null; UpdateDeployingUnit uses it
	/// to find a unit displaced from the cell the dragged unit is leaving.
	/// </summary>
	private IntermediateDeploymentData GetDeploymentDataByOriginalPosition(int x, int z)
	{
		IntermediateDeploymentData result = null;
		for (int i = 0; i < _deploymentList.Length; i++)
		{
			if (_deploymentList[i]._originalX == x && _deploymentList[i]._originalZ == z)
			{
				result = _deploymentList[i];
				break;
			}
		}
		return result;
	}	

	public override void Initialize(object data)
	{
		QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.SetCameraMode, IngameCamera.CameraModeString, IngameCamera.CameraMode.Deployment);

		ImmediateEventManager.SendEvent(ImmediateEventManager.ImmediateEventType.RequestUIState, "state", GameFlow.State.PlayerDeployment);

		_hasDeployed = false;

		ImmediateEventManager.AddListener(ImmediateEventManager.ImmediateEventType.TouchDown, OnTouch);
		ImmediateEventManager.AddListener(ImmediateEventManager.ImmediateEventType.TouchMove, OnTouch);
		ImmediateEventManager.AddListener(ImmediateEventManager.ImmediateEventType.TouchUp, OnTouch);

		QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.EndTurn, OnEndTurn);
		QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.BattleDeploy_Complete, OnBattleDeploy_Complete);

		// Must be assigned before InitializePlayerUnitData, which reads the player team from it.
		_temporaryGameState = ClientState.Instance.Game;

		// Initialize unit list
		InitializePlayerUnitData();

		// Update overlay
		UpdateOverlay();

		// Update targeting info
		UpdateTargetingInformation();
	}

	/// <summary>
	/// Removes exactly the listeners Initialize added; any listener added there needs a matching
	/// removal here, or its handler keeps receiving events after this state ends.
	/// </summary>
	public override void Destroy()
	{
		ImmediateEventManager.RemoveListener(ImmediateEventManager.ImmediateEventType.TouchDown, OnTouch);
		ImmediateEventManager.RemoveListener(ImmediateEventManager.ImmediateEventType.TouchMove, OnTouch);
		ImmediateEventManager.RemoveListener(ImmediateEventManager.ImmediateEventType.TouchUp, OnTouch);

		QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.EndTurn, OnEndTurn);
		QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.BattleDeploy_Complete, OnBattleDeploy_Complete);
	}

	/// <summary>
	/// Builds _deploymentList in the order the team query returns entities. If the level has been
	/// unlocked, each entity is first moved to the cell saved for its index. If that cell is
	/// already claimed by an earlier entry, the earlier entry, not the new one, moves to the first
	/// level player slot no entry occupies, and both its current and committed cells are set there.
	/// If no slot is free, the earlier entry stays put and the two share a cell.
	/// </summary>
	public void InitializePlayerUnitData()
	{
		List<EntityState> playerEntities = EntityHelpers.GetAllEntitiesOfTeam(_temporaryGameState, Team.Player);
		if (playerEntities.Count > 0)
		{
			_deploymentList = new IntermediateDeploymentData[playerEntities.Count];
			int index = 0;
			foreach (EntityState e in playerEntities)
			{
				IntermediateDeploymentData data = new IntermediateDeploymentData();
				data._id = e.Id;

				// Set unit to last deployed position
				if (GameData.Player.HasUnlockedLevel(ClientState.Instance.Game.LevelKey))
				{
					// The saved deployment is looked up by position in the entity list, not by id,
					// so a different team order gives each entity a different saved cell.
					LevelProgressDeploymentData ldata = GameData.Player.GetLastDeploymentForEntity(index);
					if (ldata != null)
					{
						e.SetPosition_Restricted(ldata.x, ldata.z);
					}
				}

				// Check for unit collision and reposition
				IntermediateDeploymentData conflictingData = GetDeploymentDataByPosition(e.Position.X, e.Position.Z);
				if (conflictingData != null)
				{
					LevelData levelData = GameData.Content.GetData<LevelData>(_temporaryGameState.LevelKey);
					if (levelData != null)
					{
						foreach (LevelPlayerSlotData pSlot in levelData.PlayerSlots)
						{
							IntermediateDeploymentData allocatedDeploymentData = GetDeploymentDataByPosition(pSlot.StartX, pSlot.StartZ);
							if (allocatedDeploymentData == null)
							{
								conflictingData._posX = pSlot.StartX;
								conflictingData._posZ = pSlot.StartZ;
								conflictingData._originalX = pSlot.StartX;
								conflictingData._originalZ = pSlot.StartZ;
								UpdateUnitVisualization(conflictingData);
								break;
							}
						}
					}
				}

				// The record takes the entity's position after any restore above, with current and
				// committed cells equal.
				data._posX = e.Position.X;
				data._posZ = e.Position.Z;
				data._originalX = e.Position.X;
				data._originalZ = e.Position.Z;
				_deploymentList[index] = data;
				UpdateUnitVisualization(data);
				index++;
			}
		}
		else
		{
			Debug.LogWarning("No player controlled entities in level!");
		}
	}

	/// <summary>
	/// Queues a non-impulse RequestEntityMovement that places the unit's visual at the record's
	/// current cell, with the coordinates cast to float as in the drag events.
	/// </summary>
	private void UpdateUnitVisualization(IntermediateDeploymentData deploymentData)
	{
		Dictionary<string, object> entityArgs = new Dictionary<string, object>();
		entityArgs.Add("id", deploymentData._id);
		entityArgs.Add("x", (float)deploymentData._posX);
		entityArgs.Add("z", (float)deploymentData._posZ);
		entityArgs.Add("impulse", false);
		QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.RequestEntityMovement, entityArgs);
	}

	public override void Update()
	{
		
	}

	/// <summary>
	/// Handles the player's confirm. It re-queues visuals for every unit so each sits on its
	/// recorded cell. It then queues BattleDeploy with the level, world and campaign keys plus the
	/// deployment list, and shows the network overlay, which OnBattleDeploy_Complete hides.
	/// </summary>
	void OnEndTurn(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
	{		
		if (!_hasDeployed)
		{
			_hasDeployed = true;

			// Update network position and move 
			foreach (IntermediateDeploymentData data in _deploymentList)
			{
				UpdateUnitVisualization(data);
			}

			// Request new units
			GameState gameState = ClientState.Instance.Game;
			{
				Dictionary<string, object> serviceArgs = new Dictionary<string, object>();
				serviceArgs.Add("levelKey", gameState.LevelKey);
				serviceArgs.Add("worldKey", GameData.Player.CurrentWorld);
				serviceArgs.Add("campaignKey", GameData.Player.CurrentCampaign);
				serviceArgs.Add("deploymentList", _deploymentList);
				QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.BattleDeploy, serviceArgs);
				ImmediateEventManager.SendEvent(ImmediateEventManager.ImmediateEventType.ShowNetworkActivityOverlay);
			}
		}
	}

	/// <summary>
	/// Handles the BattleDeploy reply, whose args must hold a bool under "success" or the cast
	/// throws. On success the recorded cells are written into the game state and the InGame flow is
	/// requested. On failure an error is shown and _hasDeployed is cleared so the player can
	/// confirm again.
	/// </summary>
	void OnBattleDeploy_Complete(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
	{
		ImmediateEventManager.SendEvent(ImmediateEventManager.ImmediateEventType.HideNetworkActivityOverlay);

		bool success = (bool)args["success"];
		if (success)
		{
			GameState gameState = ClientState.Instance.Game;

			// Set new player deployment
			if (_deploymentList != null)
			{
				// Clear Occupied
				for (int x = GridHelpers.GetTeamAreaMinX(gameState, Team.Player); x <= GridHelpers.GetTeamAreaMaxX(gameState, Team.Player); x++)
				{
					for (int z = GridHelpers.GetTeamAreaMinZ(gameState, Team.Player); z <= GridHelpers.GetTeamAreaMaxZ(gameState, Team.Player); z++)
					{
						// Occupancy over the inclusive player area is cleared first, so cells left
						// by moved units are not still marked when each entity is placed on its
						// new cell below.
						gameState.Occupied[x, z] = false;
					}
				}
				string entityIds = string.Empty;
				for (int i = 0; i < _deploymentList.Length; i++)
				{
					// Records whose id no longer resolves to an entity are skipped.
					EntityState entityState = EntityHelpers.GetEntityState(gameState, _deploymentList[i]._id);
					if (entityState != null)
					{
						if (i > 0)
						{
							entityIds += ",";
						}
						entityIds += entityState.EntityKey;
						InitializationHelpers.InitializePostionsAndSetStartPositions(ClientState.Instance.Game, entityState, _deploymentList[i]._posX, _deploymentList[i]._posZ, false);
					}
				}

				// Log new battle on GameSparks side for server-driven telemetry
				// We need to log 'start' after the battle is confirmed by the server
				StateObjectInGame.LastBattleTelemetryId = System.Guid.NewGuid().ToString();
				// The payload's battle_id is the value just stored in
				// StateObjectInGame.LastBattleTelemetryId, so readers of that static see the same
				// id.
				Dictionary<string, object> level_start = new Dictionary<string, object>();
				level_start.Add("campaign_id", GameData.Player.CurrentCampaign);
				level_start.Add("level_id", GameData.Player.CurrentLevel);
				level_start.Add("world_id", GameData.Player.CurrentWorld);
				level_start.Add("difficulty", "easy");
				level_start.Add("action", "start");
				level_start.Add("time_spent", string.Empty);
				level_start.Add("battle_id", StateObjectInGame.LastBattleTelemetryId);
				QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.Telemetry_BattleAction, level_start);
			}

			// Change to in game
			QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.ExecuteDeployment);
			// The flow change is queued behind ExecuteDeployment, while the UI state is sent
			// through the immediate event manager.
			QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.RequestFlowState, "state", GameFlow.State.InGame);

			ImmediateEventManager.SendEvent(ImmediateEventManager.ImmediateEventType.RequestUIState, "state", GameFlow.State.InGame);
		}
		else
		{
			// Error handling
			SummonScreen.ShowNetworkErrorMessage();

			// Allows the player to keep trying to begin the level if there is a failure
			_hasDeployed = false;
			ShowConfirmButton();
		}
	}

	/// <summary>
	/// Every touch event must carry "world", "screen", "last_world" and "last_screen" as Vector3
	/// values, because all four are cast before the event type is checked.
	/// </summary>
	private void OnTouch(ImmediateEventManager.ImmediateEventType type, Dictionary<string, object> args)
	{
		// Prevent deploying after end turn
		if (_hasDeployed)
			return;

		Vector3 world = (Vector3)args["world"];
		Vector3 screen = (Vector3)args["screen"];
		Vector3 lastWorld = (Vector3)args["last_world"];
		Vector3 lastScreen = (Vector3)args["last_screen"];
		switch (type)
		{
			case ImmediateEventManager.ImmediateEventType.TouchDown:
				int x = -1;
				int z = -1;
				// The touch is converted to a grid cell. A unit on that cell starts a drag;
				// otherwise a camera pan begins.
				GridVisualizationHelpers.GetGridPositionFromWorldPosition(world, out x, out z);
			
				IntermediateDeploymentData data = GetDeploymentDataByPosition(x, z);
				if (data != null)
				{
					_inputState = InputState.Unit;
					_deployingId = data._id;
					// Example: a tile centred at (3, 0, 5) touched at (3.4, 0, 4.8) gives a
					// _dragOffset of (-0.4, 0, 0.2), which shifts later touches back onto the tile
					// centre.
					GridVisualizationHelpers.GetWorldPositionFromGridPosition(x, z, out _dragOffset);
					_dragOffset -= world;
					UpdateOverlay();

					Dictionary<string, object> eventArgs = new Dictionary<string, object>();
					eventArgs["gridPos"] = new Pos2d(x, z);
					
					QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.HighlightDeploymentTile, eventArgs);
					// The confirm button stays visible but disabled during the drag, and TouchUp
					// re-enables it.
					ShowDisabledConfirmButton();
				}
				else
				{
					ImmediateEventManager.SendEvent(ImmediateEventManager.ImmediateEventType.MoveCameraBegin);
					_inputState = InputState.Camera;
					UpdateOverlay();
				}
				break;

			case ImmediateEventManager.ImmediateEventType.TouchMove:
				switch (_inputState)
				{
					case InputState.Unit:
						x = -1;
						z = -1;
						GridVisualizationHelpers.GetGridPositionFromWorldPosition(world + _dragOffset, out x, out z);
						// Clamping keeps the target inside the inclusive player area: with a min X
						// of 0 and a max X of 3, a finger over X 5 targets X 3.
						x = Mathf.Clamp(x, GridHelpers.GetTeamAreaMinX(ClientState.Instance.Game, Team.Player), GridHelpers.GetTeamAreaMaxX(ClientState.Instance.Game, Team.Player));
						z = Mathf.Clamp(z, GridHelpers.GetTeamAreaMinZ(ClientState.Instance.Game, Team.Player), GridHelpers.GetTeamAreaMaxZ(ClientState.Instance.Game, Team.Player));
						UpdateDeployingUnit(x, z);

						Dictionary<string, object> eventArgs = new Dictionary<string, object>();
						eventArgs.Add("id", _deployingId);
						// The visual follows the unsnapped finger position in grid space, while
						// the logical cell above is snapped.
						Vector3 position = world + _dragOffset;
						GridVisualizationHelpers.TransformWorldSpaceToGridSpace(ref position);
						eventArgs.Add("x", position.x);
						eventArgs.Add("z", position.z);
						eventArgs.Add("impulse", false);
						QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.RequestEntityMovement, eventArgs);
						break;

					case InputState.Camera:
						Dictionary<string, object> cameraEventArgs = new Dictionary<string, object>();
						// The pan delta is the touch's world-space movement since the previous
						// event.
						cameraEventArgs.Add("deltaX", world.x - lastWorld.x);
						cameraEventArgs.Add("deltaZ", world.z - lastWorld.z);
						ImmediateEventManager.SendEvent(ImmediateEventManager.ImmediateEventType.MoveCamera, cameraEventArgs);
						break;
				}
				break;

			case ImmediateEventManager.ImmediateEventType.TouchUp:
				switch (_inputState)
				{
					case InputState.Unit:
						x = -1;
						z = -1;
						GridVisualizationHelpers.GetGridPositionFromWorldPosition(world + _dragOffset, out x, out z);
						x = Mathf.Clamp(x, GridHelpers.GetTeamAreaMinX(ClientState.Instance.Game, Team.Player), GridHelpers.GetTeamAreaMaxX(ClientState.Instance.Game, Team.Player));
						z = Mathf.Clamp(z, GridHelpers.GetTeamAreaMinZ(ClientState.Instance.Game, Team.Player), GridHelpers.GetTeamAreaMaxZ(ClientState.Instance.Game, Team.Player));
						UpdateDeployingUnit(x, z);

						// Commits the layout: every current cell becomes the committed cell. Later
						// swaps send displaced units to these cells, and earlier displacements can
						// no longer be undone.
						for (int i = 0; i < _deploymentList.Length; i++)
						{
							_deploymentList[i]._originalX = _deploymentList[i]._posX;
							_deploymentList[i]._originalZ = _deploymentList[i]._posZ;
						}

						Dictionary<string, object> eventArgs = new Dictionary<string, object>();
						eventArgs.Add("id", _deployingId);
						eventArgs.Add("x", (float)x);
						eventArgs.Add("z", (float)z);
						// The final move uses the snapped cell with impulse set, unlike the
						// non-impulse moves sent during the drag.
						eventArgs.Add("impulse", true);
						QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.RequestEntityMovement, eventArgs);
						QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.DisableHighlightDeploymentTile);

						ShowConfirmButton();
						break;

					case InputState.Camera:
						Dictionary<string, object> cameraEventArgs = new Dictionary<string, object>();
						cameraEventArgs.Add("deltaX", world.x - lastWorld.x);
						cameraEventArgs.Add("deltaZ", world.z - lastWorld.z);
						ImmediateEventManager.SendEvent(ImmediateEventManager.ImmediateEventType.MoveCameraEnd, cameraEventArgs);
						break;
				}
				// Reset for both gesture kinds, so a Move or Up that arrives while the state is
				// None does nothing.
				_inputState = InputState.None;
				break;
		}
	}

	/// <summary>
	/// Moves the dragged record to (x, z) when that differs from its current cell, swapping with
	/// any occupant. Trace with A committed at (0,0) and B at (1,0): dragging A onto (1,0) sends B
	/// to A's committed cell (0,0). Dragging A on to an empty (2,0) finds B, whose committed cell
	/// (1,0) is the one A is leaving, and puts B back there. Each displaced unit gets a non-impulse
	/// movement request.
	/// </summary>
	private void UpdateDeployingUnit(int x, int z)
	{
		IntermediateDeploymentData data = GetDeploymentDataFromId(_deployingId);
		if (data != null)
		{
			if (data._posX != x || data._posZ != z)
			{	
				IntermediateDeploymentData conflictingData = GetDeploymentDataByPosition(x, z);
				if (conflictingData != null)
				{
					conflictingData._posX = data._originalX;
					conflictingData._posZ = data._originalZ;
					Dictionary<string, object> resyncArgs = new Dictionary<string, object>();
					resyncArgs.Add("id", conflictingData._id);
					resyncArgs.Add("x", (float)conflictingData._posX);
					resyncArgs.Add("z", (float)conflictingData._posZ);
					resyncArgs.Add("impulse", false);
					QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.RequestEntityMovement, resyncArgs);
				}
				// Looked up with the dragged unit's cell before it is overwritten below. When the
				// match is the dragged unit itself, its position is reset here and then replaced
				// by x, z.
				IntermediateDeploymentData resyncData = GetDeploymentDataByOriginalPosition(data._posX, data._posZ);
				if (resyncData != null)
				{
					resyncData._posX = resyncData._originalX;
					resyncData._posZ = resyncData._originalZ;

					Dictionary<string, object> resyncArgs = new Dictionary<string, object>();
					resyncArgs.Add("id", resyncData._id);
					resyncArgs.Add("x", (float)resyncData._posX);
					resyncArgs.Add("z", (float)resyncData._posZ);
					resyncArgs.Add("impulse", false);
					QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.RequestEntityMovement, resyncArgs);
				}

				data._posX = x;
				data._posZ = z;

				// After the record moves, the overlay and the targeting occupancy are rebuilt from
				// the whole list.
				UpdateOverlay();
				UpdateTargetingInformation();

				Dictionary<string, object> eventArgs = new Dictionary<string, object>();
				eventArgs["gridPos"] = new Pos2d(x, z);
				
				QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.HighlightDeploymentTile, eventArgs);

			}
		}
	}

	/// <summary>
	/// Builds a SizeX by SizeZ tile map and queues it as ShowDeployableTiles. The dragged unit's
	/// cell is Highlighted only while a unit drag is active, other units' cells are Occupied and
	/// all other cells are Empty. Each cell scans the list, so the cost grows with grid area times
	/// unit count.
	/// </summary>
	private void UpdateOverlay()
	{
		DeploymentVisualization.DeploymentTileState[,] states = new DeploymentVisualization.DeploymentTileState[_temporaryGameState.SizeX, _temporaryGameState.SizeZ];
		for (int x = 0; x < states.GetLength(0); x++)
		{
			for (int z = 0; z < states.GetLength(1); z++)
			{
				// The overlay is sized to the whole grid, so cells outside the player area are
				// always Empty.
				IntermediateDeploymentData data = GetDeploymentDataByPosition(x, z);
				if (data != null)
				{
					if (_inputState == InputState.Unit && _deployingId == data._id)
					{
						states[x,z] = DeploymentVisualization.DeploymentTileState.Highlighted;
					}
					else
					{
						states[x, z] = DeploymentVisualization.DeploymentTileState.Occupied;
					}
				}
				else
				{
					states[x, z] = DeploymentVisualization.DeploymentTileState.Empty;
				}
			}
		}
		QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.ShowDeployableTiles, "state", states);
	}

	/// <summary>
	/// Rebuilds occupancy in the temporary state from the edited deployment positions so that
	/// targeting previews reflect the layout being edited.
	/// </summary>
	private void UpdateTargetingInformation()
	{
		if (_deploymentList != null)
		{
			// Clear Occupied
			for (int x = Simulation.GridHelpers.GetTeamAreaMinX(_temporaryGameState, Team.Player); x <= Simulation.GridHelpers.GetTeamAreaMaxX(_temporaryGameState, Team.Player); x++)
			{
				for (int z = Simulation.GridHelpers.GetTeamAreaMinZ(_temporaryGameState, Team.Player); z <= Simulation.GridHelpers.GetTeamAreaMaxZ(_temporaryGameState, Team.Player); z++)
				{
					_temporaryGameState.Occupied[x, z] = false;
				}
			}
			for (int i = 0; i < _deploymentList.Length; i++)
			{
				EntityState entityState = EntityHelpers.GetEntityState(_temporaryGameState, _deploymentList[i]._id);
				if (entityState != null)
				{
					// Positions are applied through ClientState.Instance.Game, the same source
					// Initialize stored in _temporaryGameState.
					Simulation.MovementHelpers.SetPosition(ClientState.Instance.Game, entityState, _deploymentList[i]._posX, _deploymentList[i]._posZ, false);
				}
			}
		}
	}

	/// <summary>
	/// Sends the button visible, enabled and labelled Confirm.
	/// </summary>
	public static void ShowConfirmButton()
	{
		Dictionary<string, object> confirmButtonData = new Dictionary<string, object>();
		confirmButtonData.Add("visible", true);
		confirmButtonData.Add("enabled", true);
		confirmButtonData.Add("text", "Confirm");
		QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.ChangeConfirmButton, confirmButtonData);
	}

	/// <summary>
	/// Sends no "text" key, so the label is not set by this event.
	/// </summary>
	public static void ShowDisabledConfirmButton()
	{
		Dictionary<string, object> confirmButtonData = new Dictionary<string, object>();
		confirmButtonData.Add("visible", true);
		confirmButtonData.Add("enabled", false);
		QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.ChangeConfirmButton, confirmButtonData);
	}

	/// <summary>
	/// Sends only the "visible" key, set to false.
	/// </summary>
	public static void HideConfirmButton()
	{
		Dictionary<string, object> confirmButtonData = new Dictionary<string, object>();
		confirmButtonData.Add("visible", false);
		QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.ChangeConfirmButton, confirmButtonData);
	}
}
