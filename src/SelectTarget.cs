/*
 * Drives the targeting step after an action is picked. OnSelectAction reads the acting entity and
 * action type. It collects valid entity ids and tiles and announces them through queued events.
 * Touch down and move highlight the tiles under the finger for moves and ground skills. Touch up
 * resolves a tile from the grid position, or an entity from a raycast on the tank layer, and
 * queues SelectTarget with the chosen target. All handlers share the selection fields. ClearData
 * resets them on each SelectAction and on AcceptAction, and _showingTargets stays false until a
 * selection yields targets, so touches before that are ignored.
 */
using UnityEngine;

using Simulation;

using Prilalio.Events;
using System.Collections.Generic;


/// <summary>
/// Enabels selection of target
/// </summary>
public class SelectTarget : MonoBehaviour 
{
    /// <summary>
    /// Keys used in queued event payloads. AttackingEntityIdString has the same text, "entityId",
    /// as SkillEntry.EntityIdString, so the SelectAction payload from SkillEntry.OnClick is read
    /// here under this name.
    /// </summary>
    public const string TargetIdsString = "targetIds";
    public const string TargetingTeamString = "targetingTeamString";
    public const string AttackingEntityIdString = "entityId";
    public const string TargetTilesString = "targetTiles";


    /// <summary>
    /// Ids of entities the current skill may hit. GetEntityTargets fills it, touch up checks it,
    /// and ClearData empties it.
    /// </summary>
    private List<string> _targetIds = new List<string>();

    /// <summary>
    /// Tiles that are valid for the current move or ground skill. IsPossibleTileTarget scans it
    /// linearly.
    /// </summary>
    private List<Pos2d> _tileTargets = new List<Pos2d>();


    public static string TouchTankLayer = "TouchTank";

    /// <summary>
    /// Index of the TouchTank layer, resolved once in Start.
    /// </summary>
    private int _tankColliderLayer;
    /// <summary>
    /// Raycast mask built from _tankColliderLayer. It stays 0 until some skill finds at least one
    /// entity target, and a zero mask makes Physics.Raycast hit nothing.
    /// </summary>
    private int _targetLayer;

    private string _entityId;
    private Simulation.Action.Type _actionType;
    private string _skillId;
    private string _targetId;
    private Team _targetTeam;
	/// <summary>
	/// Chosen tile. Both are -1 after ClearData until a release lands on a valid tile.
	/// </summary>
	private int _positionTargetX;
	private int _positionTargetZ;

    /// <summary>
    /// Gate for both touch handlers: while false, touches do nothing.
    /// </summary>
    private bool _showingTargets;


    private void Start()
    {
        _tankColliderLayer = LayerMask.NameToLayer(TouchTankLayer);

        // Every listener added here is removed in OnDestroy with the same delegate. Keep both
        // lists in step, or a destroyed object keeps receiving events.
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.SelectAction, OnSelectAction);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.AcceptAction, OnAcceptAction);

        ImmediateEventManager.AddListener(ImmediateEventManager.ImmediateEventType.TouchDown, OnTouchDownAndMove);
        ImmediateEventManager.AddListener(ImmediateEventManager.ImmediateEventType.TouchMove, OnTouchDownAndMove);
        ImmediateEventManager.AddListener(ImmediateEventManager.ImmediateEventType.TouchUp, OnTouchUp);
    }


    private void OnDestroy()
    {
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.SelectAction, OnSelectAction);
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.AcceptAction, OnAcceptAction);

        ImmediateEventManager.RemoveListener(ImmediateEventManager.ImmediateEventType.TouchDown, OnTouchDownAndMove);
        ImmediateEventManager.RemoveListener(ImmediateEventManager.ImmediateEventType.TouchMove, OnTouchDownAndMove);
        ImmediateEventManager.RemoveListener(ImmediateEventManager.ImmediateEventType.TouchUp, OnTouchUp);
    }


	/// <summary>
	/// When a actionButton is selected in the ui, check the action type
	/// and highlight valid targets.
	/// </summary>
	/// <param name="type">Type.</param>
	/// <param name="args">Arguments.</param>
    private void OnSelectAction(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
    {
        // Reset first so ids and tiles from an earlier selection cannot leak in. The casts below
        // throw if the payload lacks these keys or holds other types.
        ClearData();

        _entityId = (string)args[AttackingEntityIdString];
        _actionType = (Simulation.Action.Type)args["actionType"];

        // An unknown entity leaves everything cleared, so touches stay ignored.
        var entityState = EntityHelpers.GetEntityState(ClientState.Instance.Game, _entityId);
        if(entityState != null)
        {
            if(_actionType == Simulation.Action.Type.Skill)
            {
                _skillId = (string)args["skillIdString"];
                var skillData = GameData.Content.GetData<SkillData>(_skillId);
                if(skillData != null)
                {
                    // Targeting ground - get tiles
                    if(skillData.TargetType == SkillTargetType.Ground)
                    {
                        _targetTeam = TeamHelpers.GetTeamFromSkillTargetTeam(entityState.Team, skillData.TargetTeam);
                        // Order matters here. GetEntityTargets may set _showingTargets false and
                        // queues HideGrid. GetTileTargets then queues ShowGrid and sets
                        // _showingTargets true, so a ground skill stays targetable by tile even
                        // with no entity in range.
                        GetEntityTargets(_skillId);
                        GetTileTargets(_targetTeam, true);
                    }
                    // Targeting units - get units
                    else
                    {
                        // Unit-targeting skills collect only entity ids and leave the tile list
                        // empty. Dragging therefore highlights nothing for them.
                        GetEntityTargets(_skillId);
                    }
                }
            }
            else if (_actionType == Simulation.Action.Type.Move)
            {
                // Moves use the entity's own team tiles and exclude occupied ones (allowOccupied
                // false).
                GetTileTargets(entityState.Team, false);
                QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.HideEntityTargets);
            }
        }
    }


    private void GetEntityTargets(string skillId)
    {
        _skillId = skillId;
		// Null entries returned by the helper are skipped.
		var targetEntityStates = SkillHelpers.GetPossibleTargets(ClientState.Instance.Game, _entityId, _skillId);
		foreach(var entityState in targetEntityStates)
        {
            if (entityState != null)
            {
                _targetIds.Add(entityState.Id);
            }
        }

        if (_targetIds.Count > 0)
        {
            _showingTargets = true;
            // The shift turns the layer index into a bit mask; for example, layer 9 gives 1 << 9 =
            // 512.
            _targetLayer = 1 << _tankColliderLayer;
        }
        else
        {
            _showingTargets = false;
        }

        var dict = new Dictionary<string, object>();
        // The payload holds the same list object as _targetIds, so a later ClearData empties the
        // list that listeners were handed.
        dict[TargetIdsString] = _targetIds;
        var skillData = GameData.Content.GetData<SkillData>(_skillId);
        if(skillData != null)
        {
            dict[TargetingTeamString] = skillData.TargetTeam;
        }
        dict[AttackingEntityIdString] = _entityId; 
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.ShowTargets, dict);
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.HideGrid);
    }


    private void GetTileTargets(Team team, bool allowOccupied)
    {
		// The field is replaced by the helper's list. ShowGrid carries that same object, and
		// ClearData later clears it.
		_tileTargets = GridHelpers.GetTilesOfTeam(ClientState.Instance.Game, team, allowOccupied);
        
        var dict = new Dictionary<string, object>(); 
        dict[TargetTilesString] = _tileTargets;
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.ShowGrid, dict);
        _showingTargets = true;
    }


    /// <summary>
    /// Button was held down or dragging on the screen.
    /// </summary>
    /// <param name="type">Type.</param>
    /// <param name="args">Arguments.</param>
    private void OnTouchDownAndMove(ImmediateEventManager.ImmediateEventType type, Dictionary<string, object> args)
    {
        if (!_showingTargets)
        {
            return;
        }

        if (_actionType != Simulation.Action.Type.Skill && _actionType != Simulation.Action.Type.Move)
        {
            return;
        }

        SkillData skillData = null;

        if (_actionType == Simulation.Action.Type.Skill)
        {
            skillData = GameData.Content.GetData<SkillData>(_skillId);
            // Only ground skills highlight tiles while dragging. Unit-targeting skills wait for
            // touch up.
            if (skillData == null || skillData.TargetType != SkillTargetType.Ground)
            {
                return;
            }
        }

        // Check if we're over a possible tile target.
        Vector3 screenPosition = (Vector3)args["screen"];
        Vector3 worldPosition = (Vector3)args["world"];
        Pos2d gridPosition = default(Pos2d);
        GridVisualizationHelpers.GetGridPositionFromWorldPosition(worldPosition, ref gridPosition);

        // Off a valid tile, any highlight left from an earlier move is switched off.
        if (!IsPossibleTileTarget(gridPosition))
        {
            QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.DisableHighlightAoESkillTiles);
            return;
        }

        var ingameArgs = new Dictionary<string, object>();
        var highlightPositions = new List<Pos2d>();
        if (_actionType == Simulation.Action.Type.Skill)
        {
            // Check if we're close enough so that we can pick up enemies around the target.
            for (int x = skillData.TargetMinX; x <= skillData.TargetMaxX; x++)
            {
                // Offsets are inclusive. With Min -1 and Max 1 on both axes and a touch at (4,2),
                // this tries 9 tiles from (3,1) to (5,3) and drops any outside _targetTeam's area,
                // which OnSelectAction sets for ground skills.
                for (int z = skillData.TargetMinZ; z <= skillData.TargetMaxZ; z++)
                {
                    var highlightTile = new Pos2d(gridPosition.X + x, gridPosition.Z + z);
                    if (GridHelpers.IsWithinTeamArea(ClientState.Instance.Game, highlightTile, _targetTeam))
                    {
                        highlightPositions.Add(highlightTile);
                    }
                }
            }

            // Only Friendly skills get the helpful colour; every other target team is drawn as
            // offensive.
            if (skillData.TargetTeam == Simulation.SkillEffectTeam.Friendly)
            {
                ingameArgs["skillType"] = GridVisualization.HighlightType.Helpful;
            }
            else
            {
                ingameArgs["skillType"] = GridVisualization.HighlightType.Offensive;
            }
        }
        else if (_actionType == Simulation.Action.Type.Move)
        {
            // A move highlights just the touched tile.
            highlightPositions.Add(gridPosition);
            ingameArgs["skillType"] = GridVisualization.HighlightType.Movement;
        }

        ingameArgs["gridPositions"] = highlightPositions;
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.HighlightAoESkillTiles, ingameArgs);
    }


    private void OnTouchUp(ImmediateEventManager.ImmediateEventType type, Dictionary<string, object> args)
    {
        if (!_showingTargets)
        {
            return;
        }

        Vector3 screenPosition = (Vector3)args["screen"];
        Vector3 worldPosition = (Vector3)args["world"];

        if (_actionType == Simulation.Action.Type.Move)
        {
            Pos2d gridPosition = default(Pos2d);
            GridVisualizationHelpers.GetGridPositionFromWorldPosition(worldPosition, ref gridPosition);

            if (IsPossibleTileTarget(gridPosition))
            {
                _positionTargetX = gridPosition.X;
                _positionTargetZ = gridPosition.Z;
                // TriggerSkill does not clear state, so the selection stays live until
                // AcceptAction or another SelectAction runs ClearData.
                TriggerSkill();
            }

            // The highlight is removed whether or not the release landed on a valid tile.
            QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.DisableHighlightAoESkillTiles);
        }
        else if (_actionType == Simulation.Action.Type.Skill)
        {
            var skillData = GameData.Content.GetData<SkillData>(_skillId);
            if (skillData != null)
            {
                if (skillData.TargetType == SkillTargetType.Ground)
                {
                    Pos2d gridPosition = default(Pos2d);
                    GridVisualizationHelpers.GetGridPositionFromWorldPosition(worldPosition, ref gridPosition);

                    if (IsPossibleTileTarget(gridPosition))
                    {
                        _positionTargetX = gridPosition.X;
                        _positionTargetZ = gridPosition.Z;
                        TriggerSkill();
                    }

                    QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.DisableHighlightAoESkillTiles);
                }
                else
                {
                    string targetId;
                    // The raycast uses the screen position. An id is accepted only if it is in
                    // _targetIds.
                    if (GetTargetIdFromRayCast(screenPosition, out targetId))
                    {
                        if (IsPossibleEntityTarget(targetId))
                        {
                            _targetId = targetId;
                            TriggerSkill();
                        }
                    }
                }
            }
        }
    }


    private void TriggerSkill()
    {
        var ingameArgs = new Dictionary<string, object>();
        ingameArgs[AttackingEntityIdString] = _entityId;
        ingameArgs["actionType"] = _actionType;
        ingameArgs["skillIdString"] = _skillId;
        ingameArgs["targetEntityIdString"] = _targetId;
        ingameArgs["TargetXString"] = _positionTargetX;
        ingameArgs["TargetZString"] = _positionTargetZ;
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.SelectTarget, ingameArgs);
    }


    private void OnAcceptAction(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
    {
        ClearData();
    }


    private bool IsPossibleTileTarget(Pos2d position)
    {
        foreach(var targetableTile in _tileTargets)
        {
            if (targetableTile.Equals(position))
            {
                return true;
            }
        }

        return false;
    }


    private bool IsPossibleEntityTarget(string targetId)
    {
        bool isPossibleTarget = false;

        // A raycast miss yields an empty id, which is rejected here.
        if (!string.IsNullOrEmpty(targetId))
        {
            foreach (var id in _targetIds)
            {
                if (id == targetId)
                {
                    isPossibleTarget = true;
                    break;
                }
            }
        }

        return isPossibleTarget;
    }


    private bool GetTargetIdFromRayCast(Vector3 position, out string targetId)
    {
        bool foundLayer = false;
        targetId = string.Empty;
        RaycastHit hit;
        // The hit counts only if the Tank component is on the exact object the ray struck, not on
        // a parent.
        Ray ray = Camera.main.ScreenPointToRay(position);

        if (Physics.Raycast(ray, out hit, Mathf.Infinity, _targetLayer))
        {
            GameObject gameObject = hit.transform.gameObject; 
            if (gameObject != null)
            {
                var tank = gameObject.GetComponent<Tank>();
                if (tank != null)
                {
                    targetId = tank.EntityId;
                    foundLayer = true;
                }
            }
        }
        return foundLayer;
    }


    private void ClearData()
    {
        _entityId = "<none>";
        _actionType = Simulation.Action.Type.Unknown;
        _skillId = "<none>";
        _targetId = "<none>";
        _positionTargetX = -1;
        _positionTargetZ = -1;
        _showingTargets = false;
        _targetIds.Clear();
        _tileTargets.Clear();
    }
}
