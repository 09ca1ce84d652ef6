/*
 * Shows deployment-phase overlays on the grid: tile markers over the player's deployment area and
 * one attack line with an arrow per source unit. Queued events registered in Start drive all of
 * it. RequestVisuals builds every tile object once. ShowDeployableTiles switches tiles on from a
 * state grid. ShowDeploymentTargeting builds or rebuilds each unit's line, and ExecuteDeployment
 * hides the tiles and destroys the lines. RequestVisuals must arrive before ShowDeployableTiles or
 * ExecuteDeployment, because those walk the tile array it creates.
 */
using System.Collections.Generic;
using Prilalio.Events;
using Simulation;
using UnityEngine;

public class DeploymentVisualization : MonoBehaviour
{
    /// <summary>
    /// Each state's ordinal is the third index into the tile array and the index into the overlay
    /// prefab array; Count sizes both, so new states belong before Count.
    /// </summary>
    public enum DeploymentTileState
    {
        Empty,
        Occupied,
        Highlighted,

        Count
    }

    /// <summary>
    /// Melee and Ranged index the line prefab and material arrays; None sits after Count, so it has
    /// no slot and means no line is drawn.
    /// </summary>
    public enum TargetType
    {
        Melee,
        Ranged,

        Count,

        None
    }

    /// <summary>
    /// The ordinal indexes the line color array, which Count sizes.
    /// </summary>
    public enum TargetColor
    {
        Neutral,
        Positive,
        Negative,

        Count
    }

    /// <summary>
    /// Describes one attack line from a source cell to a target cell; -1 coordinates and type None
    /// are the defaults of an unset entry.
    /// </summary>
    public class TargetInformation
    {
        public TargetColor _color;
        public string _sourceId = string.Empty;
        public int _sourceX = -1;
        public int _sourceZ = -1;
        public int _targetX = -1;
        public int _targetZ = -1;
        public TargetType _type = TargetType.None;

        public TargetInformation()
        {
        }

        /// <summary>
        /// Copies every field, so later changes to either instance leave the other unchanged.
        /// </summary>
        public TargetInformation Copy()
        {
            TargetInformation info = new TargetInformation();
            info._sourceId = _sourceId;
            info._sourceX = _sourceX;
            info._sourceZ = _sourceZ;
            info._targetX = _targetX;
            info._targetZ = _targetZ;
            info._type = _type;
            info._color = _color;

            return info;
        }

        /// <summary>
        /// Compares every field, so a change in any coordinate, type or color makes
        /// OnShowDeploymentTargeting rebuild that entity's line. It is an overload, not an override
        /// of object.Equals, so collections using default equality ignore it.
        /// </summary>
        public bool Equals(TargetInformation i)
        {
            return
                i._sourceId == _sourceId &&
                i._sourceX == _sourceX &&
                i._sourceZ == _sourceZ &&
                i._targetX == _targetX &&
                i._targetZ == _targetZ &&
                i._type == _type &&
                i._color == _color;
        }
    }

    public GameObject DeploymentOverlayEmptyPrefab;
    public GameObject DeploymentOverlayOccupiedPrefab;
    public GameObject DeploymentOverlayHighlightedPrefab;

    public GameObject MeleeAttackLineBuilderPrefab;
    public Material MeleeAttackArrowMaterial;
    public Material MeleeAttackLineMaterial;
    public GameObject RangedAttackLineBuilderPrefab;
    public Material RangedAttackArrowMaterial;
    public Material RangedAttackLineMaterial;
    public Color AttackLineNeutralColor;
    public Color AttackLineNegativeColor;
    public Color AttackLinePositiveColor;

    public Camera DeploymentCamera;

    /// <summary>
    /// Sized to the whole board, but only cells in the player's team area get objects; every other
    /// slot stays null, which is why each loop null-checks.
    /// </summary>
    private GameObject[/*x*/,/*z*/,/*state*/] _deployableTiles;
    /// <summary>
    /// Keyed by source entity id, so each entity has at most one targeting line at a time.
    /// </summary>
    private Dictionary<string, TargetingVisualization> _targetingVisualization = new Dictionary<string, TargetingVisualization>();

    /// <summary>
    /// These arrays map enum ordinals to the inspector assets; InitializeTheme fills them during
    /// Start.
    /// </summary>
    private GameObject[] DeploymentOverlayPrefab = new GameObject[(int)DeploymentTileState.Count];
    private GameObject[] AttackLineBuilderPrefab = new GameObject[(int)TargetType.Count];
    private Material[] AttackLineMaterial = new Material[(int)TargetType.Count];
    private Material[] AttackArrowMaterial = new Material[(int)TargetType.Count];
    private Color[] AttackLineColor = new Color[(int)TargetColor.Count];

    /// <summary>
    /// Pairs the last drawn targeting info with the line object built for it, so unchanged info can
    /// skip a rebuild.
    /// </summary>
    private class TargetingVisualization
    {
        public TargetInformation _info;
        public GameObject _gameObject;

        public TargetingVisualization()
        {

        }
    }

    private void Start()
    {
        // Runs before the listeners are added, so the lookup arrays are filled before any handler
        // can read them.
        InitializeTheme();

        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.RequestVisuals, OnRequestVisuals);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.ShowDeployableTiles, OnShowDeployableTiles);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.ShowDeploymentTargeting, OnShowDeploymentTargeting);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.ExecuteDeployment, OnExecuteDeployment);
    }

    public void OnDestroy()
    {
        // unregister events
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.RequestVisuals, OnRequestVisuals);
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.ShowDeployableTiles, OnShowDeployableTiles);
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.ShowDeploymentTargeting, OnShowDeploymentTargeting);
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.ExecuteDeployment, OnExecuteDeployment);
    }

    /// <summary>
    /// The fixed indices must match enum ordinals: 0, 1 and 2 are Empty, Occupied and Highlighted,
    /// and 0 and 1 are Melee and Ranged. Reordering an enum without updating these lines breaks the
    /// mapping.
    /// </summary>
    private void InitializeTheme()
    {
        DeploymentOverlayPrefab[0] = DeploymentOverlayEmptyPrefab;
        DeploymentOverlayPrefab[1] = DeploymentOverlayOccupiedPrefab;
        DeploymentOverlayPrefab[2] = DeploymentOverlayHighlightedPrefab;

        AttackLineBuilderPrefab[0] = MeleeAttackLineBuilderPrefab;
        AttackArrowMaterial[0] = MeleeAttackArrowMaterial;
        AttackLineMaterial[0] = MeleeAttackLineMaterial;

        AttackLineBuilderPrefab[1] = RangedAttackLineBuilderPrefab;
        AttackArrowMaterial[1] = RangedAttackArrowMaterial;
        AttackLineMaterial[1] = RangedAttackLineMaterial;

        AttackLineColor[(int)TargetColor.Neutral] = AttackLineNeutralColor;
        AttackLineColor[(int)TargetColor.Negative] = AttackLineNegativeColor;
        AttackLineColor[(int)TargetColor.Positive] = AttackLinePositiveColor;
    }

    public void OnRequestVisuals(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
    {
        // Board size comes from the shared client game state, so this must run after that state
        // holds the match.
        GameState state = ClientState.Instance.Game;

        // As an optimization, instead of instantiating and destroying game objects on each
        // deployment phase, instantiate them all at the beginning of the match and just 
        // turn them on and off as needed. This will speed up gameplay for non highend devices.
        _deployableTiles = new GameObject[state.SizeX, state.SizeZ, (int)DeploymentTileState.Count];
        // Bounds are inclusive at both ends, so a team area from 0 to 3 gives four columns.
        for (int px = GridHelpers.GetTeamAreaMinX(state, Team.Player); px <= GridHelpers.GetTeamAreaMaxX(state, Team.Player); px++)
        {
            for (int pz = GridHelpers.GetTeamAreaMinZ(state, Team.Player); pz <= GridHelpers.GetTeamAreaMaxZ(state, Team.Player); pz++)
            {
                Vector3 position;
                GridVisualizationHelpers.GetWorldPositionFromGridPosition(px, pz, out position);

                // Every state gets its own object at the same position; ShowDeployableTiles later
                // activates at most one of them per cell.
                for (int i = 0; i < (int)DeploymentTileState.Count; i++)
                {
                    if (DeploymentOverlayPrefab[i] != null)
                    {
                        // Parented to this component's transform, so the tiles move and are
                        // destroyed with it.
                        _deployableTiles[px, pz, i] = Instantiate(DeploymentOverlayPrefab[i], position, Quaternion.identity, transform);
                        if (_deployableTiles[px, pz, i] != null)
                        {
                            _deployableTiles[px, pz, i].name = string.Format("Deployment Overlay {0} [{1},{2}]", (DeploymentTileState)i, px, pz);
                            // Created inactive, so nothing shows until ShowDeployableTiles runs.
                            _deployableTiles[px, pz, i].SetActive(false);
                        }
                    }
                    else
                    {
                        // A missing prefab leaves the slot null, so that state shows nothing on
                        // any cell.
                        _deployableTiles[px, pz, i] = null;
                    }
                }
            }
        }
    }

    public void OnShowDeployableTiles(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
    {
        // The grid must be at least SizeX by SizeZ, since it is read for every cell of the tile
        // array, including cells outside the team area.
        DeploymentTileState[,] state = (DeploymentTileState[,])args["state"];
        ShowDeployableTiles(state);
    }

    private void ShowDeployableTiles(DeploymentTileState[,] state)
    {
        for (int x = 0; x < _deployableTiles.GetLength(0); x++)
        {
            for (int z = 0; z < _deployableTiles.GetLength(1); z++)
            {
                for (int tile = 0; tile < (int)DeploymentTileState.Count; tile++)
                {
                    if (_deployableTiles[x, z, tile] != null)
                    {
                        // Activates only the object whose ordinal equals the cell's value; for
                        // example, a cell holding Occupied (1) shows slot 1 and hides slots 0 and
                        // 2.
                        _deployableTiles[x, z, tile].SetActive((int)state[x, z] == tile);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Hides every tile without destroying it, so the objects are reused in the next deployment
    /// phase.
    /// </summary>
    private void ClearDeployableTiles()
    {
        for (int x = 0; x < _deployableTiles.GetLength(0); x++)
        {
            for (int z = 0; z < _deployableTiles.GetLength(1); z++)
            {
                for (int tile = 0; tile < (int)DeploymentTileState.Count; tile++)
                {
                    if (_deployableTiles[x, z, tile] != null)
                    {
                        _deployableTiles[x, z, tile].SetActive(false);
                    }
                }
            }
        }
    }

    public void OnShowDeploymentTargeting(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
    {
        // Entities missing from this list keep whatever line they already have; lines are removed
        // only by ClearDeploymentTargeting.
        List<TargetInformation> list = (List<TargetInformation>)args["list"];

        foreach (TargetInformation info in list)
        {
            string entityId = info._sourceId;
            TargetingVisualization visuals = null;
            if (!_targetingVisualization.TryGetValue(entityId, out visuals))
            {
                visuals = new TargetingVisualization();
                _targetingVisualization.Add(entityId, visuals);
            }

            // Rebuilds only for a new entity or when any field differs, so repeated identical
            // updates create no new objects.
            if (visuals._info == null || !visuals._info.Equals(info))
            {
                visuals._info = info;

                // The old object goes first. If the new type is None, the entity keeps its entry
                // but has no line.
                Destroy(visuals._gameObject);
                if (visuals._info._type != TargetType.None)
                {
                    // generate and parameterize the new visuals

                    visuals._gameObject = Instantiate(AttackLineBuilderPrefab[(int)visuals._info._type], transform);
                    DeploymentLineBuilder script = visuals._gameObject.GetComponent<DeploymentLineBuilder>();
                    // Only a prefab carrying DeploymentLineBuilder gets configured; any other
                    // object stays as the prefab made it.
                    if (script != null)
                    {
                        // Type and color ordinals pick the assets; for example, a Ranged, Negative
                        // entry takes slot 1 of both material arrays and the negative color.
                        script.Initialize(visuals._info, 
                                          AttackLineMaterial[(int)visuals._info._type],
                                          AttackArrowMaterial[(int)visuals._info._type],
                                          AttackLineColor[(int)visuals._info._color]);
                    }
                }
            }
        }
    }

    private void ClearDeploymentTargeting()
    {
        foreach (KeyValuePair<string, TargetingVisualization> pair in _targetingVisualization)
        {
            TargetingVisualization visuals = pair.Value;
            if (visuals != null)
            {
                Destroy(visuals._gameObject);
            }
        }
        // Emptying the dictionary after destroying the lines makes the next targeting event
        // rebuild every line from scratch.
        _targetingVisualization.Clear();
    }

    public void OnExecuteDeployment(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
    {
        // Ends the deployment visuals: tiles are hidden for reuse, while targeting lines are
        // destroyed.
        ClearDeployableTiles();
        ClearDeploymentTargeting();
    }
}
