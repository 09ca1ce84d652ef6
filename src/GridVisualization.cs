/*
 * Shows and hides pooled objects over the battle grid in response to queued events: plain grid
 * tiles per team coloured by zone, zone markers for a deployment position, and highlight tiles for
 * skill targets. Initialize, run on RequestVisuals, instantiates every object up front, inactive,
 * filling _grid, _areaMarkers and _tileTargetCache; the other handlers only move these objects and
 * toggle them active. The handlers index these collections without null checks, so they rely on
 * RequestVisuals having been handled first with TilePrefab set.
 */
using System.Collections.Generic;
using Simulation;
using UnityEngine;
using Prilalio.Events;

// Behaviour to control the grid that is displayed when correct situations occurs
public class GridVisualization : MonoBehaviour
{
    // Parameter passing strings
    public const string DeploymentTileTargetPosition = "gridPos";
    /// <summary>
    /// OnHighlightAoESkillTiles expects a List&lt;Pos2d&gt; under this key and a HighlightType
    /// under SkillTypeString.
    /// </summary>
    public const string SkillTileTargetPositions = "gridPositions";
    public const string SkillTypeString = "skillType";
    /// <summary>
    /// Same key string as DeploymentTileTargetPosition.
    /// </summary>
    public const string AffectedAreaPositionString = "gridPos";

    // Enum to denote what kind of targets needs to be highlighted
    public enum HighlightType { Offensive, Helpful, Movement, Count }

    /// <summary>
    /// Parent transforms for the tiles, indexed by Team; a null entry leaves that team's tile
    /// dictionary empty.
    /// </summary>
    public GameObject[] Grid;
    public GameObject TilePrefab = null;

    public GameObject MovementTargetPrefab = null;
    public GameObject OffensiveTargetPrefab = null;
    public GameObject HelpfulTargetPrefab = null;

    [Header("Zone Colors")]
    public Color ArtilleryZoneColor;
    public Color FlankZoneColor;
    public Color SupportZoneColor;
    public Color FrontZoneColor;

    [Header("Enemy Side Zone Colors")]
    public Color EnemyArtilleryZoneColor;
    public Color EnemyFlankZoneColor;
    public Color EnemySupportZoneColor;
    public Color EnemyFrontZoneColor;

    [Header("Area Markers")]
    public GameObject Artillery;
    public GameObject Flank;
    public GameObject FrontLine;
    public GameObject Support;

    private bool _initialized = false;

    /// <summary>
    /// Per team, grid position to tile object; entries stay null until Initialize runs with
    /// TilePrefab set.
    /// </summary>
    private Dictionary<Pos2d, GameObject>[] _grid = new Dictionary<Pos2d, GameObject>[(int)Team.Count];
    /// <summary>
    /// One list of pooled highlight tiles per HighlightType, indexed by the enum value; Count sizes
    /// the array and bounds every loop over it.
    /// </summary>
    private List<GameObject>[] _tileTargetCache = new List<GameObject>[(int)HighlightType.Count];
    /// <summary>
    /// One marker instance per zone; left and right variants get separate instances of the same
    /// prefab.
    /// </summary>
    private Dictionary<Zone, GameObject> _areaMarkers = new Dictionary<Zone, GameObject>();

    /// <summary>
    /// Pool size for offensive and helpful highlights; stays 1 if no game state was available
    /// during Initialize.
    /// </summary>
    private int _maxNbrSkillTargetTiles = 1;

    void Start()
    {
        // Register to get events
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.RequestVisuals, new QueuedEventManager.OnEvent(Initialize));
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.ShowGrid, new QueuedEventManager.OnEvent(OnShowGrid));
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.ShowDeploymentGrid, new QueuedEventManager.OnEvent(OnShowDeploymentGrid));
        // Accepting an action and switching auto/manual mode both hide the grid tiles, the same as
        // a HideGrid event.
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.AcceptAction, new QueuedEventManager.OnEvent(OnHideGrid));
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.HideGrid, new QueuedEventManager.OnEvent(OnHideGrid));
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.UpdateAutoManualMode, new QueuedEventManager.OnEvent(OnHideGrid));
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.HighlightDeploymentTile, new QueuedEventManager.OnEvent(OnHighlightDeploymentTile));
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.DisableHighlightDeploymentTile, new QueuedEventManager.OnEvent(OnDisableDeploymentHighlight));
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.HighlightAoESkillTiles, new QueuedEventManager.OnEvent(OnHighlightAoESkillTiles));
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.DisableHighlightAoESkillTiles, new QueuedEventManager.OnEvent(OnDisableAoESkillTiles));
    }

    /// <summary>
    /// Removes each listener added in Start, passing new delegates for the same methods and events.
    /// </summary>
    void OnDestroy()
    {
        // Unregister to get events
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.RequestVisuals, new QueuedEventManager.OnEvent(Initialize));
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.ShowGrid, new QueuedEventManager.OnEvent(OnShowGrid));
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.ShowDeploymentGrid, new QueuedEventManager.OnEvent(OnShowDeploymentGrid));
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.AcceptAction, new QueuedEventManager.OnEvent(OnHideGrid));
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.HideGrid, new QueuedEventManager.OnEvent(OnHideGrid));
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.UpdateAutoManualMode, new QueuedEventManager.OnEvent(OnHideGrid));
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.HighlightDeploymentTile, new QueuedEventManager.OnEvent(OnHighlightDeploymentTile));
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.DisableHighlightDeploymentTile, new QueuedEventManager.OnEvent(OnDisableDeploymentHighlight));
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.HighlightAoESkillTiles, new QueuedEventManager.OnEvent(OnHighlightAoESkillTiles));
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.DisableHighlightAoESkillTiles, new QueuedEventManager.OnEvent(OnDisableAoESkillTiles));
    }

    // Create the grid, markers and highlight tiles
    private void Initialize( QueuedEventManager.QueuedEventType type, Dictionary<string, object> args )
    {
        // Makes later RequestVisuals events no-ops once the pools have been built.
        if ( _initialized )
        {
            return;
        }

        // Destroys any objects left from an earlier build before new ones are made.
        Clear();

        GameState gameState = ClientState.Instance.Game;

        if ( TilePrefab != null )
        {
            for ( Team team = Team.Player; team < Team.Count; team++ )
            {
                _grid[(int)team] = new Dictionary<Pos2d,GameObject>();

                if ( Grid[(int)team] != null )
                {
                    // Min and max bounds are inclusive; an area from x 0 to 3 and z 0 to 2 yields
                    // 12 tiles.
                    for ( int i = GridHelpers.GetTeamAreaMinX(gameState, team); i <= GridHelpers.GetTeamAreaMaxX(gameState, team); i++ ){
                        for ( int j = GridHelpers.GetTeamAreaMinZ(gameState, team); j <= GridHelpers.GetTeamAreaMaxZ(gameState, team); j++ )
                        {

                            Vector3 worldPos;
                            GridVisualizationHelpers.GetWorldPositionFromGridPosition(i,j,out worldPos);

                            GameObject tile = (GameObject)Instantiate( TilePrefab, worldPos, Quaternion.identity, Grid[(int)team].transform );

                            if ( tile != null )
                            {
                                tile.name = string.Format("Tile {0} [{1},{2}]",Team.Player,i,j);
                                // Tiles start hidden; ShowGrid, OnShowDeploymentGrid and
                                // ShowEnemyGrid activate them later.
                                tile.SetActive(false);
                            }

                            // Dictionary.Add throws on a repeated position, which the nested
                            // ranges do not produce.
                            _grid[(int)team].Add(new Pos2d(i,j), tile);
                        }
                    }
                }
            }

            // Coloured once here, after the dictionaries it looks tiles up in have been filled.
            ColorTiles();
        }

        for ( Zone zone = Zone.Artillery; zone < Zone.Count; zone++ )
        {
            GameObject markerPrefab = null;

            // Zone values without a case get no marker, so HighlightAffectedZones finds nothing to
            // show for them.
            switch( zone )
            {
                case Zone.Artillery:
                    markerPrefab = Artillery;
                    break;

                case Zone.Front:
                    markerPrefab = FrontLine;
                    break;

                case Zone.SupportRight:
                case Zone.SupportLeft:
                    markerPrefab = Support;
                    break;

                case Zone.FlankRight:
                case Zone.FlankLeft:
                    markerPrefab = Flank;
                    break;
            }

            if ( markerPrefab != null )
            {
                GameObject marker = (GameObject)Instantiate( markerPrefab, transform );
                
                if ( marker != null )
                {
                    marker.SetActive(false);
                    _areaMarkers.Add( zone, marker );
                }
            }
        }
        
        if ( gameState != null )
        {
            // Inclusive width times depth of the player's area, so the offensive and helpful pools
            // can cover every player tile; for x 0 to 3 and z 0 to 2 that is 4 × 3 = 12.
            _maxNbrSkillTargetTiles = ( 
                GridHelpers.GetTeamAreaMaxX( gameState, Team.Player ) - GridHelpers.GetTeamAreaMinX( gameState, Team.Player ) + 1) * 
                ( GridHelpers.GetTeamAreaMaxZ( gameState, Team.Player ) - GridHelpers.GetTeamAreaMinZ( gameState, Team.Player ) + 1);
        }

        for ( HighlightType highlightType = HighlightType.Offensive; highlightType < HighlightType.Count; highlightType++ )
        {
            int nbr = _maxNbrSkillTargetTiles;

            GameObject prefab = null;

            switch ( highlightType )
            {
                case HighlightType.Offensive:
                    prefab = OffensiveTargetPrefab;
                    break;

                case HighlightType.Helpful:
                    prefab = HelpfulTargetPrefab;
                    break;

                case HighlightType.Movement:
                    // Only one movement tile is pooled, so OnHighlightAoESkillTiles shows at most
                    // the first movement position and the deployment handlers use index 0.
                    nbr = 1;
                    prefab = MovementTargetPrefab;
                    break;
            }

            // The list is created even when the prefab is null, so later loops see an empty list
            // rather than null.
            _tileTargetCache[(int)highlightType] = new List<GameObject>();

            if ( prefab != null )
            {
                // Create all the tiles needed for a highlight

                for ( int j = 0; j < nbr; ++j )
                {
                    GameObject tile = (GameObject)Instantiate( prefab, transform );

                    if ( tile != null )
                    {
                        _tileTargetCache[(int)highlightType].Add( tile );
                        tile.SetActive(false);
                    }
                }
            }
        }

        _initialized = true;
    }

    // Updates the grid with the correct colors
    private void ColorTiles()
    {
        // One Pos2d is reused for every lookup; only its X and Z change between iterations.
        Pos2d position = new Pos2d();

        for ( Team team = Team.Player; team < Team.Count; team++ )
        {
            for ( Zone zone = Zone.Artillery; zone < Zone.Count; zone++ )
            {
                // The area comes back as pairs of corners: entries i and i + 1 are the inclusive
                // minimum and maximum of one rectangle, so (0,0) and (1,2) cover 6 tiles.
                Pos2d[] positions = GridHelpers.GetZoneAreaOfTeamOfType( ClientState.Instance.Game, team, zone );

                for ( int i = 0; i < positions.Length; i += 2 )
                {
                    for ( int x = positions[i].X; x <= positions[i + 1].X; ++x )
                    {
                        for ( int z = positions[i].Z; z <= positions[i + 1].Z; ++z )
                        {
                            position.X = x;
                            position.Z = z;

                            GameObject tileObj;

                            // Zone rectangles may reach positions with no tile; those are skipped.
                            if ( _grid[(int)team].TryGetValue( position, out tileObj ) )
                            {
                                MeshRenderer render = tileObj.GetComponentInChildren<MeshRenderer>();

                                if ( render != null )
                                {
                                    // Reading material gives this renderer its own material
                                    // instance, so each tile's colour is set independently of the
                                    // shared asset.
                                    render.material.color = GetColor( team, zone );
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    // Get a color for a team/zone combo
    private Color GetColor( Team team, Zone zone )
    {
        switch ( zone )
        {
            case Zone.Artillery:
                // Any team other than Player gets the enemy colour.
                return ( team == Team.Player ) ? ArtilleryZoneColor : EnemyArtilleryZoneColor;

            case Zone.Front:
                return ( team == Team.Player ) ? FrontZoneColor : EnemyFrontZoneColor;

            case Zone.SupportLeft:
            case Zone.SupportRight:
                return ( team == Team.Player ) ? SupportZoneColor : EnemySupportZoneColor;

            case Zone.FlankLeft:
            case Zone.FlankRight:
                return ( team == Team.Player ) ? FlankZoneColor : EnemyFlankZoneColor;
        }

        // Opaque white for any zone without a case.
        return new Color(1f, 1f, 1f, 1f);
    }

    // Remove all tiles
    private void Clear()
    {
        for ( int i = 0; i < (int)Team.Count; ++i )
        {
            if ( _grid[i] != null )
            {
                foreach ( KeyValuePair<Pos2d, GameObject> kvp in _grid[i] )
                {
                    Destroy(kvp.Value);
                }

                // The dictionaries are emptied but kept, whereas the highlight lists below are
                // nulled out.
                _grid[i].Clear();
            }
        }

        foreach ( KeyValuePair<Zone, GameObject> kvp in _areaMarkers )
        {
            Destroy( kvp.Value );
        }

        _areaMarkers.Clear();

        for ( int i = 0; i < _tileTargetCache.Length; ++i )
        {
            if ( _tileTargetCache[i] != null )
            {
                foreach ( GameObject obj in _tileTargetCache[i] )
                {
                    Destroy( obj );
                }

                _tileTargetCache[i].Clear();
            }
        }

        // Nulls each slot so Initialize must create fresh lists.
        System.Array.Clear(_tileTargetCache, 0, _tileTargetCache.Length);
    }

    // Show the grid during deployment
    private void OnShowDeploymentGrid( QueuedEventManager.QueuedEventType type, Dictionary<string, object> args )
    {
        // Shows every player tile, then the whole enemy grid; nothing is hidden first.
        foreach ( KeyValuePair<Pos2d, GameObject> kvp in _grid[(int)Team.Player] )
        {
            kvp.Value.SetActive( true );
        }

        ShowEnemyGrid();
    }

    // Highlight a select deployment tile
    private void OnHighlightDeploymentTile( QueuedEventManager.QueuedEventType type, Dictionary<string, object> args )
    {
        // Does nothing when no movement prefab was set, since the pool is then empty.
        if ( _tileTargetCache[(int)HighlightType.Movement].Count > 0 )
        {
            // Unboxes the position stored under gridPos; this throws if the key is missing or
            // holds another type.
            Pos2d targetPos = (Pos2d)args[DeploymentTileTargetPosition];

            Vector3 worldPos;
            GridVisualizationHelpers.GetWorldPositionFromGridPosition( targetPos.X, targetPos.Z, out worldPos );

            _tileTargetCache[(int)HighlightType.Movement][0].transform.position = worldPos;
            _tileTargetCache[(int)HighlightType.Movement][0].SetActive( true );

            // Also places the zone marker for this tile.
            HighlightAffectedZones( targetPos );
        }
    }

    // Highlight the zones that would be affected by a deployment at a certain tile
    private void HighlightAffectedZones( Pos2d gridPos )
    {
        // Hides every marker first so at most one is active afterwards.
        RemoveHighlihgtAffectedZone();

        Pos2d[] affectedPos = GridHelpers.GetAffectedZoneTiles( ClientState.Instance.Game, Team.Player, gridPos );

        // A null result leaves all markers hidden.
        if ( affectedPos != null )
        {
            Pos2d pos = affectedPos[0];

            // The zone, and so which marker, comes from the tile passed in, while the marker is
            // placed on the first affected tile.
            Zone zone = GridHelpers.GetZoneFromPosition( ClientState.Instance.Game, Team.Player, gridPos.X, gridPos.Z );

            GameObject marker;
            if ( _areaMarkers.TryGetValue( zone, out marker ) )
            {
                Vector3 worldPos;
                GridVisualizationHelpers.GetWorldPositionFromGridPosition( pos.X, pos.Z, out worldPos );
                marker.transform.position = worldPos;
                marker.SetActive( true );
            }
        }
    }

    // Remove the highlight for the affected zones
    private void RemoveHighlihgtAffectedZone()
    {
        foreach ( KeyValuePair<Zone, GameObject> kvp in _areaMarkers )
        {
            kvp.Value.SetActive(false);
        }
    }

    // Remove the highlight for the deployment tile
    private void OnDisableDeploymentHighlight( QueuedEventManager.QueuedEventType type, Dictionary<string, object> args )
    {
        // Hides the markers as well as the movement tile, undoing both parts of
        // OnHighlightDeploymentTile.
        RemoveHighlihgtAffectedZone();

        if ( _tileTargetCache[(int)HighlightType.Movement].Count > 0 )
        {
            _tileTargetCache[(int)HighlightType.Movement][0].SetActive(false);
        }
    }

    // Highlight the grid with a skill target pattern
    private void OnHighlightAoESkillTiles( QueuedEventManager.QueuedEventType type, Dictionary<string, object> args )
    {
        List<Pos2d> targetPositions = (List<Pos2d>)args[SkillTileTargetPositions];
        HighlightType skillType = (HighlightType)args[SkillTypeString];

        for ( HighlightType highlightType = HighlightType.Offensive; highlightType < HighlightType.Count; highlightType++ )
        {
            List<GameObject> targetTiles = _tileTargetCache[(int)highlightType];

            for ( int i = 0; i < targetTiles.Count; ++i )
            {
                // Tiles of the chosen type take positions in order and every other tile is hidden:
                // with an offensive skill and 3 positions against a 12-tile pool, tiles 0 to 2
                // show, while 3 to 11 and all helpful and movement tiles hide. Positions beyond
                // the pool size are not shown.
                if (i < targetPositions.Count && highlightType == skillType)
                {
                    Vector3 worldPos;
                    Pos2d targetPos = targetPositions[i];
                    GridVisualizationHelpers.GetWorldPositionFromGridPosition( targetPos.X, targetPositions[i].Z, out worldPos );

                    targetTiles[i].transform.position = worldPos;
                    targetTiles[i].SetActive( true );
                }
                else
                {
                    targetTiles[i].SetActive( false );
                }
            }
        }

        if ( skillType == HighlightType.Movement)
        {
            // For movement, the first position also drives the zone marker and the enemy grid is
            // shown; indexing element 0 expects at least one position.
            HighlightAffectedZones(targetPositions[0]);
            ShowEnemyGrid();
        }
    }

    // Remove all highlight from the skill targetting
    private void OnDisableAoESkillTiles( QueuedEventManager.QueuedEventType type, Dictionary<string, object> args )
    {
        for ( HighlightType highlightType = HighlightType.Offensive; highlightType < HighlightType.Count; highlightType++ )
        {
            List<GameObject> targetTiles = _tileTargetCache[(int)highlightType];

            for ( int i = 0; i < targetTiles.Count; ++i )
            {
                targetTiles[i].SetActive( false );
            }
        }
        // Markers are hidden too, since a movement highlight may have shown one.
        RemoveHighlihgtAffectedZone();
    }

    // Show grid, uses target tiles in event args
    private void OnShowGrid( QueuedEventManager.QueuedEventType type, Dictionary<string, object> args )
    {
        // Hides all tiles first so only the listed ones remain.
        HideGrid();
        
        // Unlike the other handlers, this key is a literal rather than one of the constants above.
        List<Pos2d> targetTiles = (List<Pos2d>)args["targetTiles"];

        ShowGrid( targetTiles );
        // The entire enemy grid is then shown regardless of the list.
        ShowEnemyGrid();
    }

    // Shows the grid at the correct tiles
    private void ShowGrid( List<Pos2d> tiles)
    {
        foreach ( Pos2d pos in tiles )
        {
            // Each position is looked up in both teams' dictionaries, so a position in either
            // team's area is shown.
            for ( Team team = Team.Player; team < Team.Count; team++ )
            {
                GameObject tileObj = null;

                if ( _grid[(int)team].TryGetValue( pos, out tileObj ) )
                {
                    tileObj.SetActive(true);
                }
            }
        }
    }

    // Hide the grid
    private void OnHideGrid( QueuedEventManager.QueuedEventType type, Dictionary<string, object> args )
    {
        // Only grid tiles are hidden; highlight tiles and zone markers keep their state.
        HideGrid();
    }

    // Hide the grid
    private void HideGrid()
    {
        for ( Team team = Team.Player; team < Team.Count; team++ )
        {
            foreach ( KeyValuePair<Pos2d, GameObject> kvp in _grid[(int)team] )
            {
                kvp.Value.SetActive(false);
            }
        }
    }

    // Show the enemy grid
    private void ShowEnemyGrid()
    {
        foreach ( KeyValuePair<Pos2d, GameObject> kvp in _grid[(int)Team.Enemy] )
        {
            kvp.Value.SetActive( true );
        }
    }
}
