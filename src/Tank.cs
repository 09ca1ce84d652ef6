/*
 * Drives the on-screen model of one tank in a grid-based battle. It sizes the model, collects the
 * guns, turrets and suspension parts under it, and plays effects for firing, death, buffs, heals
 * and burning. A move request becomes a queue of rotate and drive-forward segments built from a
 * pathfinding result and smoothed into a NURBS curve, and TankUpdate works through that queue one
 * segment at a time. Position and heading are stored as flat XZ values, and every change to them
 * goes through UpdateTransforms, which raycasts the terrain to tilt the model and nudges the
 * suspensions. Start must run before TankUpdate, Fire or Aim, because it fills the gun, turret and
 * suspension lookups and loads the effect prefabs that those calls read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Simulation;
using UnityEngine;

public class Tank : MonoBehaviour
{
    /// <summary>
    /// Tag of the chassis child. InitializeScaling uses it to find the box collider that sets
    /// scaling, and StartIncinerate uses it to find the mesh the burning effect is attached to.
    /// </summary>
    public static string ChassiTag = "Chassi";

    /// <summary>
    /// GetLocator treats the first three values as fixed locators. Every later value, RayCast
    /// included, is read as a gun index equal to the value minus three.
    /// </summary>
    public enum Locator
    {
        Base,
        Center,
        Top,
        Gun0,
        Gun1,
        Gun2,
        Gun3,
        Gun4,
        Gun5,
        Gun6,
        Gun7,
        Gun8,
        Gun9,
        RayCast
    }

    public enum MuzzleFlashType
    {
        Normal,
        MachineGun
    }

    /// <summary>
    /// Each value indexes TankSizeArray by its position, so the two must keep the same order.
    /// </summary>
    public enum TankSize
    {
        Small,
        Medium,
        Large
    }

    [Header("Sizing")]
    public TankSize Size = TankSize.Medium;

    [Space(10)]
    [Header("Driving")]
    public float MaxSpeed = 30f;
    public float Acceleration = 50f;

    /// <summary>
    /// Multiplied by the current speed and BaselineTreadTextureScrollSpeed to get the texture
    /// offset added on each frame.
    /// </summary>
    public float TreadTextureScrollSpeed = 7f;

    public MeshRenderer LeftTread;
    public MeshRenderer RightTread;

    /// <summary>
    /// Each locator gets one exhaust smoke instance parented to it, on the first TankUpdate after
    /// the prefab has loaded.
    /// </summary>
    public List<GameObject> ExhaustLocators = new List<GameObject>();

    [Space(10)]
    [Header("Locators")]
    public GameObject BaseLocator;

    public GameObject CenterLocator;
    public GameObject TopLocator;

    [Space(10)]
    [Header("Coloring")]
    public MeshRenderer[] ColoredMeshes;

    [Space(10)]
    [Header("Debugging")]
    public bool ShowMovementPath = false;

    /// <summary>
    /// Guns and turrets are keyed by their own Index values. When two share an index, the first one
    /// found is kept and the other is skipped with a warning.
    /// </summary>
    private Dictionary<int, Gun> _guns = new Dictionary<int, Gun>();
    private Dictionary<int, Turret> _turrets = new Dictionary<int, Turret>();

    /// <summary>
    /// Set in InstantiateTreadMaterials. UpdateTreads scrolls the main texture offset on these
    /// materials.
    /// </summary>
    private Material _leftTreadMaterial;
    private Material _rightTreadMaterial;

    private List<Suspension> _suspensions = new List<Suspension>();

    /// <summary>
    /// Distance travelled along the current drive curve. It is reset to zero, together with
    /// _currentSpeed, every time a segment finishes.
    /// </summary>
    private float _currentDistance = 0f;
    private float _currentSpeed = 0f;
    /// <summary>
    /// Both values wrap back into the range from 0 up to but not including 1.
    /// </summary>
    private float _currentRightTreadTextureScrollValue = 0f;
    private float _currentLeftTreadTextureScrollValue = 0f;
    /// <summary>
    /// Uniform scale applied to the transform by Rescale. The tread scroll step is divided by it.
    /// </summary>
    private float _internalScale = 1f;
    /// <summary>
    /// Length along local z of the chassis box collider. It falls back to 10 when no tagged
    /// collider is found.
    /// </summary>
    private float _originalLength = 10f;

    private const float BaselineTreadTextureScrollSpeed = 0.001f;
    /// <summary>
    /// Once less than this much curve length remains, the speed limit is halved.
    /// </summary>
    private const float BreakDistance = 7.5f;
    /// <summary>
    /// Degrees per second passed to RotateTowards, both for hull aiming and for rotate segments.
    /// </summary>
    private const float RotationSpeed = 100f;
    private const float RotationDiffThreshold = 0.1f;

    /// <summary>
    /// Pending movement, worked through from index 0. IsMoving reports true while any segment
    /// remains. Move appends new segments after any still queued.
    /// </summary>
    private List<MovementSegment> _movementSegments = new List<MovementSegment>();

    private string _entityId = string.Empty;

    private Team _team;
    private Element _element;

    /// <summary>
    /// State for aiming the whole hull, used for guns not mounted on a turret. UpdateAiming resets
    /// it to -1 and zero once the aim is done or the gun is gone.
    /// </summary>
    private bool _isAiming = false;
    private int _aimingGun = -1;

    private Vector3 _aimTarget = Vector3.zero;

    /// <summary>
    /// Angle in degrees below which TurnTowards reports the turn finished.
    /// </summary>
    private const float TankRotationAllowedThreshold = 0.1f;

    private bool _isDead = false;

    /// <summary>
    /// Prefabs below are loaded once in Start. _incinerateVFXInstance holds the live burning effect
    /// and is non-null only while the tank is burning.
    /// </summary>
    private List<VFXBase> _exhaustSmokeInstances = new List<VFXBase>();

    private VFXDeathEffect _deathEffect = null;

    private VFXBase _buffEffect = null;
    private VFXBase _debuffEffect = null;
    private VFXBase _cleanseEffect = null;
    private VFXBase _stripEffect = null;
    private VFXBase _healEffect = null;
    private VFXBase _incinerateEffect = null;
    private VFXBase _incinerateVFXInstance = null;

    private VFXBase _exhaustSmokeEffect = null;
    /// <summary>
    /// Makes sure exhaust smoke is spawned only once.
    /// </summary>
    private bool _hasExhaustSmoke = false;

    /// <summary>
    /// Logical pose kept flat on XZ. The real transform may sit higher and be tilted by terrain
    /// fitting in UpdateTransforms. _currentXZForward is recomputed on each SetRotation.
    /// </summary>
    private Vector3 _currentXZPosition = Vector3.zero;
    private Quaternion _currentXZRotation = Quaternion.identity;
    private Vector3 _currentXZForward = Vector3.forward;
    /// <summary>
    /// The heading a finished move turns back to, through the final rotate segment.
    /// </summary>
    private Quaternion _initialRotation = Quaternion.identity;

    /// <summary>
    /// Setting the id looks up the entity in the current game state and caches its team and
    /// element. If no state is found, the earlier team and element stay in place.
    /// BuildMovementSegments reads the cached team to decide which way counts as forward.
    /// </summary>
    public string EntityId
    {
        get { return _entityId; }
        set
        {
            _entityId = value;

            EntityState state = EntityHelpers.GetEntityState(ClientState.Instance.Game, _entityId);

            if (state != null)
            {
                _team = state.Team;
                _element = state.Element;
            }
        }
    }

    /// <summary>
    /// Target chassis lengths in world units for Small, Medium and Large. For example, Medium with
    /// a collider length of 10 gives 12.5 / 10 = 1.25 as the scale.
    /// </summary>
    private float[] TankSizeArray = { 11f, 12.5f, 14f };
    private bool _scalingEnabled = true;

    // Start is called before the first frame update
    public void Start()
    {
        // Must come before Rescale, which divides by the length measured here.
        InitializeScaling();

        Rescale();

        // These lookups must be filled before any call to Fire, Aim, GetLocator or ApplyForce can
        // find guns, turrets or suspension.
        AddAllGuns();
        AddAllTurrets();
        AddAllSuspension();

        InstantiateTreadMaterials();

        FetchDeathEffectPrefabs();
        FetchBuffEffectPrefabs();
        FetchHealEffectPrefabs();
        FetchIncinerateEffectPrefabs();
        FetchExhaustSmokePrefab();
    }

    /// <summary>
    /// Called from outside with its own delta time, once per frame. Driving runs before aiming, so
    /// hull aiming starts from the pose set by driving.
    /// </summary>
    public void TankUpdate(float deltaTime)
    {
        UpdateExhaustSmoke();

        if (Application.isEditor)
        {
            Rescale(); // For live editing of the values
        }

        UpdateDriving(deltaTime);
        UpdateAiming(deltaTime);
    }

    public GameObject GetLocator(Locator locator)
    {
        // Values 0 to 2 are Base, Center and Top. A null locator drops through to the warning
        // below.
        if ((int)locator < 3)
        {
            switch (locator)
            {
                case Locator.Base:
                    if (BaseLocator != null)
                        return BaseLocator;
                    break;
                case Locator.Center:
                    if (CenterLocator != null)
                        return CenterLocator;
                    break;
                case Locator.Top:
                    if (TopLocator != null)
                        return TopLocator;
                    break;
            }
        }
        else
        {
            // For example, Gun2 has value 5, so it looks up gun index 2 and returns that gun's
            // muzzle flash locator.
            int gunIndex = ((int)locator) - 3;

            Gun gun = null;

            if (_guns.TryGetValue(gunIndex, out gun))
            {
                return gun.MuzzleFlashLocator;
            }
        }

        Debug.LogWarning($"Failed to find locator \"{locator}\" in tank: {gameObject.name}");

        // Falling back to the tank itself lets callers use the result's transform without a null
        // check.
        return gameObject;
    }

    /// <summary>
    /// Gives each suspension part a random push of the given strength.
    /// </summary>
    public void ApplyForce(float force)
    {
        foreach (var suspension in _suspensions)
        {
            suspension.ApplyRandomImpulse(force);
        }
    }

    /// <summary>
    /// Shoots the gun, then pushes each suspension opposite to the gun's aim direction, using the
    /// gun's RecoilForce. An unknown index only logs a warning.
    /// </summary>
    public void Fire(int index)
    {
        Gun gun = null;

        if (_guns.TryGetValue(index, out gun))
        {
            gun.Shoot();

            Vector3 aimDirection = Vector3.forward;

            if (gun != null)
            {
                aimDirection = gun.GetAimDirection();
            }

            foreach (var suspension in _suspensions)
            {
                suspension.ApplyWorldSpaceImpulse(-aimDirection, gun.RecoilForce);
            }
        }
        else
        {
            Debug.LogWarning($"Trying to fire undefined gun {index} in tank: {gameObject.name}");
        }
    }

    /// <summary>
    /// For a turret-mounted gun, hands the target to that gun's turret, and does nothing if the
    /// turret is missing. Otherwise it arms hull aiming, which UpdateAiming carries out over the
    /// next frames. An unknown index is ignored.
    /// </summary>
    public void Aim(int index, Vector3 position)
    {
        Gun gun = null;

        if (_guns.TryGetValue(index, out gun))
        {
            if (gun.TurretMounted)
            {
                int turretIndex = gun.TurretIndex;

                Turret turret = null;

                if (_turrets.TryGetValue(turretIndex, out turret))
                {
                    turret.SetTarget(position);
                }
            }
            else
            {
                _isAiming = true;

                _aimingGun = index;
                _aimTarget = position;
            }
        }
    }

    public void Move(Pos2d endPosition)
    {
        int gridX;
        int gridZ;

        // Starts from the logical flat position, not the tilted transform, turned into grid
        // coordinates.
        GridVisualizationHelpers.GetGridPositionFromWorldPosition(GetPosition(), out gridX, out gridZ);

        Pos2d startPosition = new Pos2d(gridX, gridZ);

        bool buildSuccessful = BuildMovementSegments(startPosition, endPosition);

        // When no path or curve could be built, the tank jumps straight to the world position of
        // the end tile.
        if (!buildSuccessful)
        {
            // Simply move, don't bother with turning etc:

            Vector3 endPosition3d = default(Vector3);
            GridVisualizationHelpers.GetWorldPositionFromGridPosition(endPosition.X, endPosition.Z, out endPosition3d);

            SetPosition(endPosition3d);
        }
    }

    /// <summary>
    /// Only the first call has any effect. It spawns the death effect half a unit above the tank,
    /// tinted with the element gradient, then stops burning. _isDead also stops StartIncinerate
    /// from running later.
    /// </summary>
    public void Die()
    {
        if (!_isDead)
        {
            if (_deathEffect != null)
            {
                var effectInstance = Instantiate(_deathEffect, transform.position + Vector3.up * 0.5f, Quaternion.identity);
                Texture gradientTexture = GetElementTexture(_element);
                effectInstance.SetElementTexture(gradientTexture);
            }

            _isDead = true;

            StopIncinerate();
        }
    }

    /// <summary>
    /// Defensive buffs play the buff effect and offensive ones the debuff effect. Any other type
    /// plays nothing. The effect spawns at the base locator and its time scale follows the game
    /// speed.
    /// </summary>
    public void Buff(Buff buff)
    {
        VFXBase effect = null;

        var buffType = BuffHelpers.GetBuffType(buff);

        if (buffType == BuffType.Defensive)
        {
            effect = _buffEffect;
        }
        else if (buffType == BuffType.Offensive)
        {
            effect = _debuffEffect;
        }

        if (effect != null)
        {
            GameObject effectSpawnLocator = GetLocator(Locator.Base);

            var instance = Instantiate(effect, effectSpawnLocator.transform.position, Quaternion.identity);
            if (instance != null)
                instance.SetTimeScale(StateObjectInGame.SpeedScale);
        }
    }

    /// <summary>
    /// One-shot effect at the base locator, scaled to the game speed, skipped when the prefab did
    /// not load.
    /// </summary>
    public void Cleanse()
    {
        VFXBase effect = _cleanseEffect;

        if (effect != null)
        {
            GameObject effectSpawnLocator = GetLocator(Locator.Base);

            var instance = Instantiate(effect, effectSpawnLocator.transform.position, Quaternion.identity);
            if (instance != null)
                instance.SetTimeScale(StateObjectInGame.SpeedScale);
        }
    }

    /// <summary>
    /// Same spawning as Cleanse, using the strip prefab.
    /// </summary>
    public void Strip()
    {
        VFXBase effect = _stripEffect;

        if (effect != null)
        {
            GameObject effectSpawnLocator = GetLocator(Locator.Base);

            var instance = Instantiate(effect, effectSpawnLocator.transform.position, Quaternion.identity);
            if (instance != null)
                instance.SetTimeScale(StateObjectInGame.SpeedScale);
        }
    }

    /// <summary>
    /// Depth-first search. Each child is tested before its own children are searched, and the first
    /// match wins. The parent itself is never tested, and null comes back when nothing matches.
    /// </summary>
    Transform FindChildRecursive(Transform parent, string tag)
    {
        Transform child = null;

        for (int i = 0; i < parent.childCount; i++)
        {
            child = parent.GetChild(i);

            if (child.CompareTag(tag))
            {
                return child;
            }

            if (child.childCount > 0)
            {
                Transform nestedChild = FindChildRecursive(child, tag);

                if (nestedChild != null)
                {
                    return nestedChild;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Runs only when no burning effect is live and the tank is alive. The effect is parented to
    /// the tank so it follows it, and it is given the chassis mesh renderer so it can cover that
    /// mesh.
    /// </summary>
    public void StartIncinerate()
    {
        if (_incinerateVFXInstance == null && !_isDead)
        {
            _incinerateVFXInstance = Instantiate(_incinerateEffect, gameObject.transform);

            if (_incinerateVFXInstance != null)
            {
                Transform chassisTransform = FindChildRecursive(transform, ChassiTag);

                if (chassisTransform != null)
                {
                    var meshRenderer = chassisTransform.GetComponent<MeshRenderer>();

                    if (meshRenderer != null)
                    {
                        _incinerateVFXInstance.SetMeshRenderer(meshRenderer);
                    }
                }
                else
                {
                    Debug.LogWarning($"Can't find a child with the Chassi tag on tank: {gameObject.name}");
                }
            }
        }
    }

    /// <summary>
    /// Stops emission on the first particle system found in the effect and on its children, then
    /// clears the reference so StartIncinerate can make a new instance.
    /// </summary>
    public void StopIncinerate()
    {
        if (_incinerateVFXInstance != null)
        {
            var particleSystem = _incinerateVFXInstance.GetComponentInChildren<ParticleSystem>();

            particleSystem.Stop(true);

            _incinerateVFXInstance = null;
        }
    }

    public void Heal()
    {
        VFXBase effect = _healEffect;

        if (effect != null)
        {
            GameObject effectSpawnLocator = GetLocator(Locator.Base);

            var instance = Instantiate(_healEffect, effectSpawnLocator.transform.position, Quaternion.identity);
            if (instance != null)
                instance.SetTimeScale(StateObjectInGame.SpeedScale);
        }
    }

    /// <summary>
    /// Every call clones each mesh's current shared material and sets its _Gradient texture. Meshes
    /// without a material are skipped, and nothing changes when the gradient texture cannot be
    /// found.
    /// </summary>
    public void SetElement(Element element)
    {
        if (ColoredMeshes != null)
        {
            Texture gradientTexture = GetElementTexture(element);

            if (gradientTexture != null)
            {
                for (int i = 0; i < ColoredMeshes.Length; i++)
                {
                    if (ColoredMeshes[i] != null && ColoredMeshes[i].sharedMaterial != null)
                    {
                        Material newMaterial = new Material(ColoredMeshes[i].sharedMaterial);

                        newMaterial.SetTexture("_Gradient", gradientTexture);

                        ColoredMeshes[i].sharedMaterial = newMaterial;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Loads the gradient texture through the asset key mapped from the element.
    /// </summary>
    private Texture GetElementTexture(Element element)
    {
        Texture gradientTexture = AssetLoader.Instance.GetAssetByKey<Texture>(EnumHelpers.GetgradientKeyFromElement(element));

        return gradientTexture;
    }

    /// <summary>
    /// Turns the whole hull until the gun's muzzle points at the target in the XZ plane. The target
    /// direction is first taken into the muzzle locator's local space and then rotated by the
    /// current hull rotation, which gives the hull heading that would line the muzzle up. The hull
    /// turns toward it at RotationSpeed degrees per second, scaled by the game speed, and the aim
    /// counts as done once it is within 0.1 degrees.
    /// </summary>
    private void UpdateAiming(float deltaTime)
    {
        if (_isAiming)
        {
            Gun gun = null;

            if (_guns.TryGetValue(_aimingGun, out gun))
            {
                GameObject gunLocator = gun.MuzzleFlashLocator;

                Vector3 muzzleAimAxis = gunLocator.transform.forward;

                muzzleAimAxis.Scale(new Vector3(1f, 0f, 1f));
                muzzleAimAxis.Normalize();

                Vector3 worldSpaceTargetDirection = (_aimTarget - _currentXZPosition).normalized;
                Vector3 aimDirectionLocalSpace = gunLocator.transform.InverseTransformDirection(worldSpaceTargetDirection);


                Vector3 rotatedAimDirection = _currentXZRotation * aimDirectionLocalSpace;

                // Dropping y keeps the hull upright, so only the heading changes.
                rotatedAimDirection.Scale(new Vector3(1f, 0f, 1f));

                Quaternion targetRotation = Quaternion.LookRotation(rotatedAimDirection, Vector3.up);

                Quaternion currentRotation = Quaternion.RotateTowards(_currentXZRotation, targetRotation, RotationSpeed * Time.deltaTime * StateObjectInGame.SpeedScale);

                SetRotation(currentRotation);

                if (Quaternion.Angle(currentRotation, targetRotation) < 0.1f)
                {
                    _isAiming = false;
                    _aimingGun = -1;
                    _aimTarget = Vector3.zero;
                }
            }
            else
            {
                _isAiming = false;

                _aimingGun = -1;
                _aimTarget = Vector3.zero;
            }
        }
    }

    /// <summary>
    /// While driving, points the turret of gun 0 at the centre tile of the opposing team's area.
    /// The centre uses integer division: for example, a minimum X of 6 and a maximum X of 11 give
    /// (6 + 11) / 2 = 8.
    /// </summary>
    private void UpdateDriveAiming()
    {
        Gun gun = null;

        if (_guns.TryGetValue(0, out gun) && gun.TurretMounted)   // Note only works in singleplayer, assumes all turrets to be aimed at the enemy origo
        {
            int turretIndex = gun.TurretIndex;

            Turret turret = null;

            if (_turrets.TryGetValue(turretIndex, out turret))
            {
                EntityState entityState = EntityHelpers.GetEntityState(ClientState.Instance.Game, _entityId);

                if (entityState != null)
                {
                    var opposingTeam = TeamHelpers.GetOpposingTeam(entityState.Team);

                    int opposingTeamTargetX = (GridHelpers.GetTeamAreaMinX(ClientState.Instance.Game, opposingTeam) + GridHelpers.GetTeamAreaMaxX(ClientState.Instance.Game, opposingTeam)) / 2;
                    int opposingTeamTargetZ = (GridHelpers.GetTeamAreaMinZ(ClientState.Instance.Game, opposingTeam) + GridHelpers.GetTeamAreaMaxZ(ClientState.Instance.Game, opposingTeam)) / 2;

                    Vector3 worldPos = default(Vector3);

                    GridVisualizationHelpers.GetWorldPositionFromGridPosition(opposingTeamTargetX, opposingTeamTargetZ, out worldPos);
                    turret.SetTarget(worldPos);
                }
            }
        }
    }

    /// <summary>
    /// Searches the tank and its children for the first box collider tagged as chassis, and takes
    /// its local z size as the model's unscaled length.
    /// </summary>
    private void InitializeScaling()
    {
        BoxCollider chassiCollider = null;

        BoxCollider[] childCollider = GetComponentsInChildren<BoxCollider>();

        if (childCollider != null)
        {
            for (int i = 0; i < childCollider.Length; i++)
            {
                if (childCollider[i].tag == ChassiTag)
                {
                    chassiCollider = childCollider[i];
                    break;
                }
            }
        }

        if (chassiCollider != null)
        {
            _originalLength = chassiCollider.size.z;
        }
        else
        {
            _originalLength = 10f;    // assume default size

            Debug.LogWarning($"Failed to find chassi collider to determine size in tank: {gameObject.name}");
        }
    }

    /// <summary>
    /// Applies the change straight away, so turning scaling off resets the model to scale 1.
    /// </summary>
    public void EnableScaling(bool enable)
    {
        _scalingEnabled = enable;
        Rescale();
    }

    /// <summary>
    /// For example, Large (14) with an original length of 10 gives a scale of 1.4. With scaling
    /// disabled the scale is 1.
    /// </summary>
    private void Rescale()
    {
        if (_scalingEnabled)
        {
            float size = TankSizeArray[(int)Size];
            _internalScale = size / _originalLength;
        }
        else
        {
            _internalScale = 1f;
        }

        transform.localScale = new Vector3(_internalScale, _internalScale, _internalScale);
    }

    private void FetchDeathEffectPrefabs()
    {
        // The cast uses as, so a loaded object that is not a VFXDeathEffect leaves this null and
        // Die skips the effect.
        _deathEffect = EntityVisualizationHelpers.LoadVFXOrPlaceholder("DeathEffect") as VFXDeathEffect;
    }

    private void FetchBuffEffectPrefabs()
    {
        _buffEffect = EntityVisualizationHelpers.LoadVFXOrPlaceholder("Buff");

        _debuffEffect = EntityVisualizationHelpers.LoadVFXOrPlaceholder("Debuff");

        _cleanseEffect = EntityVisualizationHelpers.LoadVFXOrPlaceholder("CleansePulse");

        // The strip effect loads the same prefab key as the cleanse effect.
        _stripEffect = EntityVisualizationHelpers.LoadVFXOrPlaceholder("CleansePulse");
    }

    private void FetchHealEffectPrefabs()
    {
        _healEffect = EntityVisualizationHelpers.LoadVFXOrPlaceholder("Heal");
    }

    private void FetchIncinerateEffectPrefabs()
    {
        _incinerateEffect = EntityVisualizationHelpers.LoadVFXOrPlaceholder("IncinerateOngoing");
    }

    private void FetchExhaustSmokePrefab()
    {
        _exhaustSmokeEffect = EntityVisualizationHelpers.LoadVFXOrPlaceholder("ExhaustSmoke");

    }

    /// <summary>
    /// Spawns smoke at every exhaust locator once, on the first update after the prefab loaded. If
    /// the prefab is null, no smoke ever spawns.
    /// </summary>
    private void UpdateExhaustSmoke()
    {
        if (_exhaustSmokeEffect != null)
        {
            if (!_hasExhaustSmoke)
            {
                foreach (var particleLocator in ExhaustLocators)
                {
                    var particleObj = Instantiate(_exhaustSmokeEffect, particleLocator.transform);

                    if (particleObj != null)
                    {
                        _exhaustSmokeInstances.Add(particleObj);
                    }
                }

                _hasExhaustSmoke = true;
            }
        }
    }

    /// <summary>
    /// Stores the flat position and fits the model to the terrain again.
    /// </summary>
    public void SetPosition(Vector3 position)
    {
        _currentXZPosition = position;

        UpdateTransforms();
    }

    public Vector3 GetPosition()
    {
        return _currentXZPosition;
    }

    /// <summary>
    /// Also records the heading that a move turns back to at its end.
    /// </summary>
    public void SetInitialRotation(Quaternion rotation)
    {
        _initialRotation = rotation;
        SetRotation(rotation);
    }

    /// <summary>
    /// Caches the flat forward vector, which terrain alignment and curve realignment both read,
    /// before the transform is refreshed.
    /// </summary>
    private void SetRotation(Quaternion rotation)
    {
        _currentXZRotation = rotation;
        _currentXZForward = _currentXZRotation * Vector3.forward;

        UpdateTransforms();
    }

    public Quaternion GetRotation()
    {
        return _currentXZRotation;
    }

    /// <summary>
    /// Casts four rays at the corners of a small footprint, ±0.25 sideways and ±0.4 along the
    /// heading, turned with the hull. Each ray starts 10 units above the flat position and runs 20
    /// units down. If any ray misses, the flat pose is used unchanged.
    /// </summary>
    private void UpdateTransforms()
    {
        var oldUp = transform.up;

        // Only colliders on the Terrain layer are hit by the rays.
        int mask = 1 << LayerMask.NameToLayer("Terrain");

        Vector3[] localRaycastOffsets = new Vector3[4];

        localRaycastOffsets[0] = _currentXZRotation * new Vector3(-.25f, 0, -.4f);
        localRaycastOffsets[1] = _currentXZRotation * new Vector3(-.25f, 0, .4f);
        localRaycastOffsets[2] = _currentXZRotation * new Vector3(.25f, 0, .4f);
        localRaycastOffsets[3] = _currentXZRotation * new Vector3(.25f, 0, -.4f);

        bool raycastMissed = false;

        RaycastHit[] cornerHits = new RaycastHit[4];

        for (int i = 0; i < 4; i++)
        {
            Vector3 localRaycastOffset = localRaycastOffsets[i];
            Vector3 raycastPosition = _currentXZPosition + localRaycastOffset;

            if (!Physics.Raycast(raycastPosition + Vector3.up * 10f, Vector3.down, out cornerHits[i], 20f, mask))
            {
                raycastMissed = true;
                break;
            }
        }

        if (!raycastMissed)
        {
            bool terrainPlaneFound = false;
            float averageHitY = 0f;
            Vector3 planeNormal = Vector3.up;

            // Tries each corner as the start of a plane through it and the next two corners, and
            // accepts the first plane with the fourth corner on it or behind it. For example, i =
            // 0 tests the plane of corners 0, 1 and 2 against corner 3. The height is the mean of
            // the two diagonal corners, index1 and index3.
            for (int i = 0; i < 4; ++i)
            {
                int index1 = i;
                int index2 = (i + 1) % 4;
                int index3 = (i + 2) % 4;
                int index4 = (i + 3) % 4;

                // Check if index4 lies behind the plane defined by the other three indices
                Plane terrainPlane = new Plane(cornerHits[index1].point, cornerHits[index2].point, cornerHits[index3].point);
                float distanceToPlane = terrainPlane.GetDistanceToPoint(cornerHits[index4].point);

                if (distanceToPlane <= 0)
                {
                    terrainPlaneFound = true;

                    planeNormal = terrainPlane.normal;

                    averageHitY = (cornerHits[index1].point.y + cornerHits[index3].point.y) * 0.5f;

                    break;
                }
            }

            if (terrainPlaneFound)
            {
                // adjust tank rotation to align with terrain
                Vector3 vtx1 = Vector3.Cross(_currentXZForward, planeNormal);
                Vector3 vtx2 = Vector3.Cross(planeNormal, vtx1);

                Vector3 newFinalPosition = new Vector3(_currentXZPosition.x, averageHitY, _currentXZPosition.z);

                Quaternion rotationRelativeToTerrain = Quaternion.LookRotation(vtx2, planeNormal);

                transform.position = newFinalPosition;
                transform.rotation = rotationRelativeToTerrain;
            }
            else
            {
                transform.position = _currentXZPosition;
                transform.rotation = _currentXZRotation;
            }
        }
        else
        {
            transform.position = _currentXZPosition;
            transform.rotation = _currentXZRotation;
        }

        // When the tilt changes by more than 0.01 degrees, each suspension is pushed along the
        // change in the up vector, with a strength of 10000 times the size of that change.
        Vector3 newUp = transform.up;

        if (Vector3.Angle(oldUp, newUp) > 0.01f)
        {
            Vector3 diff = newUp - oldUp;

            foreach (var suspension in _suspensions)
            {
                suspension.ApplyWorldSpaceImpulse(diff, 10000f * diff.magnitude);
            }
        }
    }

    /// <summary>
    /// Builds the segments for one move. A team-dependent sign on X gives the tile one step forward
    /// from the start and the tile one step before the end. When those tiles are free, the path is
    /// planned between them, so the tank drives straight out of its start tile and straight into
    /// its end tile. For example, with sign +1, going from (2,3) to (6,5) plans from (3,3) to
    /// (5,5), then puts (2,3) at the front and (6,5) at the back.
    /// </summary>
    private bool BuildMovementSegments(Pos2d from, Pos2d to)
    {
        bool buildSuccessful = false;

        // "ManuallyMovedTiles" are the tiles manually inserted into the final path to start and end driving forward.
        // We can skip them if we're not on them (if we are on them, do the rotation to drive forward etc)

        int driveForwardGridSignChange = GridHelpers.GetTeamForwardSignX(ClientState.Instance.Game, _team);

        Pos2d forwardDrivingStart = new Pos2d(from.X + driveForwardGridSignChange, from.Z);
        Pos2d forwardDrivingEnd = new Pos2d(to.X - driveForwardGridSignChange, to.Z);

        // Calculate if we need to avoid or incldue forward tiles in movement:

        bool addInitialTile = false;
        bool addEndTile = false;

        Pos2d pathFindStart = from;
        Pos2d pathFindEnd = to;

        List<Pos2d> manualMoveTiles = new List<Pos2d>();

        // When the destination is the forward tile itself, no manual tiles are used and the path
        // runs straight from start to destination.
        if (to.X != forwardDrivingStart.X || to.Z != forwardDrivingStart.Z)
        {
            if (!PathfindingHelpers.IsTileOccupied(ClientState.Instance.Game, forwardDrivingStart))
            {
                addInitialTile = true;

                manualMoveTiles.Add(from);

                pathFindStart = forwardDrivingStart;
            }

            if (!PathfindingHelpers.IsTileOccupied(ClientState.Instance.Game, forwardDrivingEnd))
            {
                addEndTile = true;

                manualMoveTiles.Add(to);

                pathFindEnd = forwardDrivingEnd;
            }
        }

        List<Pos2d> correctedPath = new List<Pos2d>();

        if (PathfindingHelpers.GetPath(ClientState.Instance.Game, pathFindStart, pathFindEnd, correctedPath, manualMoveTiles))
        {
            // Add back the manually inserted movement tiles:

            correctedPath.Insert(0, pathFindStart);

            if (addInitialTile)
            {
                correctedPath.Insert(0, from);
            }

            if (addEndTile)
            {
                correctedPath.Add(to);
            }

            // Build curve out of the path:

            NURBS newCurve = BuildNewMovementCurve(correctedPath, addInitialTile);

            if (newCurve != null)
            {
                newCurve.BuildSmoothLUT();

                // Without the forward start tile, the tank first turns on the spot toward the
                // curve's second point.
                if (!addInitialTile)
                {
                    // Start with a rotation instead of driving forwards:

                    MovementSegment rotationSegment = new MovementSegment();

                    rotationSegment.type = MovementSegmentType.Rotate;
                    rotationSegment.point = newCurve.GetPoint(1);

                    _movementSegments.Add(rotationSegment);
                }

                // Keep building from the curve:

                MovementSegment segment = new MovementSegment();

                segment.type = MovementSegmentType.DriveForward;
                segment.curve = newCurve;

                _movementSegments.Add(segment);

                // Without the forward end tile, a final turn faces a point one unit ahead along
                // the initial heading, so the tank ends facing the way it started.
                if (!addEndTile)
                {
                    // Rotate into the final position

                    Vector3 end = newCurve.GetPoint(newCurve.GetNbrPoints() - 1);

                    MovementSegment finalRotationSegment = new MovementSegment();

                    finalRotationSegment.type = MovementSegmentType.Rotate;
                    finalRotationSegment.point = end + _initialRotation * Vector3.forward;

                    _movementSegments.Add(finalRotationSegment);
                }

                buildSuccessful = true;
            }
        }

        // Editor-only debug markers along each queued curve, kept in _cubeInstances.
        if (Application.isEditor && ShowMovementPath)
        {
            GameObject cubePrefab = AssetLoader.Instance.GetPrefabByKey("XXXXX");

            if (cubePrefab != null)
            {
                GameObject cubeInstance = null;

                foreach (var segment in _movementSegments)
                {
                    if (segment.curve != null)
                    {
                        for (float i = 0; i < segment.curve.GetLength(); i += 1f)
                        {
                            float percentage = i / segment.curve.GetLength();

                            Vector3 point = segment.curve.EvaluateNormalizedSmooth(percentage);

                            cubeInstance = Instantiate(cubePrefab, point, Quaternion.identity);

                            if (cubeInstance != null)
                            {
                                _cubeInstances.Add(cubeInstance);
                            }
                        }

                        Vector3 lastpoint = segment.curve.EvaluateNormalizedSmooth(1f);

                        cubeInstance = Instantiate(cubePrefab, lastpoint, Quaternion.identity);

                        if (cubeInstance != null)
                        {
                            _cubeInstances.Add(cubeInstance);
                        }
                    }
                }
            }
        }

        return buildSuccessful;
    }

    /// <summary>
    /// Advances only the front segment. When it finishes, distance and speed reset, drive segments
    /// give each suspension a push of 500 along the tank's facing (backward for DriveBackward), and
    /// the segment is removed. Treads and the turret aim update on every frame the queue is
    /// non-empty, including the frame its last segment is removed.
    /// </summary>
    private void UpdateDriving(float deltaTime)
    {
        if (_movementSegments.Count > 0)
        {
            bool segmentDone = UpdateDrivingSegment(_movementSegments[0], deltaTime);

            if (segmentDone)
            {
                _currentDistance = 0f;
                _currentSpeed = 0f;

                if (_movementSegments[0].type == MovementSegmentType.DriveForward ||
                    _movementSegments[0].type == MovementSegmentType.DriveBackward)
                {
                    Vector3 launchDirection = transform.forward;

                    if (_movementSegments[0].type == MovementSegmentType.DriveBackward)
                    {
                        launchDirection = -launchDirection;
                    }

                    foreach (var suspension in _suspensions)
                    {
                        suspension.ApplyWorldSpaceImpulse(launchDirection, 500f);
                    }
                }

                _movementSegments.RemoveAt(0);
            }

            UpdateTreads();
            UpdateDriveAiming();

            if (Application.isEditor)
            {
                if (!IsMoving())
                {
                    foreach (var cubeInstance in _cubeInstances)
                    {
                        Destroy(cubeInstance);
                    }

                    _cubeInstances.Clear();
                }
            }
        }
    }

    /// <summary>
    /// Any type without a handler, such as DriveBackward, counts as finished straight away.
    /// </summary>
    private bool UpdateDrivingSegment(MovementSegment segment, float deltaTime)
    {
        bool segmentDone = false;

        switch (segment.type)
        {
            case MovementSegmentType.Rotate:
                segmentDone = UpdateDrivingSegment_Rotate(segment, deltaTime);
                break;
            case MovementSegmentType.DriveForward:
                segmentDone = UpdateDrivingSegment_DriveForward(segment, deltaTime);
                break;
            default:
                segmentDone = true;
                break;
        }

        return segmentDone;
    }

    private bool UpdateDrivingSegment_Rotate(MovementSegment segment, float deltaTime)
    {
        bool segmentDone = false;

        if (TurnTowards(segment.point, deltaTime))
        {
            segmentDone = true;
        }

        return segmentDone;
    }

    /// <summary>
    /// Works out a speed limit, eases the current speed toward it, then moves along the curve.
    /// Curvature is sampled half a world unit ahead. Above 2, the limit drops: for example, 12
    /// gives 30 / (1 + 1) = 15. Near the end it is halved again. Speeding up pushes the suspension
    /// backward with strength 200, and slowing down pushes it forward.
    /// </summary>
    private bool UpdateDrivingSegment_DriveForward(MovementSegment segment, float deltaTime)
    {
        float currentMaxSpeed = MaxSpeed;

        // Calculate break distance:

        float percentage = Mathf.Clamp01(_currentDistance / segment.curve.GetLength());

        // Half a world unit ahead in normalized terms. For example, a curve 20 long adds 0.025.
        float angle = segment.curve.GetCurvatureNormalizedSmooth(percentage + 0.5f / segment.curve.GetLength(), 1f);

        if (angle > 2)
        {
            currentMaxSpeed = MaxSpeed / (1f + ((angle - 2) * 0.1f));
        }

        float remainingDist = segment.curve.GetLength() - _currentDistance;

        if (remainingDist < BreakDistance)
        {
            currentMaxSpeed *= 0.5f;
        }

        // Acc/deacc to MaxSpeed:

        if (_currentSpeed < currentMaxSpeed)
        {
            _currentSpeed += deltaTime * Acceleration;

            if (_currentSpeed >= currentMaxSpeed)
            {
                _currentSpeed = currentMaxSpeed;
            }

            Vector3 oppositeForce = -transform.forward;

            foreach (var suspension in _suspensions)
            {
                suspension.ApplyWorldSpaceImpulse(oppositeForce, 200f);
            }
        }
        else if (_currentSpeed > currentMaxSpeed)
        {
            _currentSpeed -= deltaTime * Acceleration;

            if (_currentSpeed <= currentMaxSpeed)
            {
                _currentSpeed = currentMaxSpeed;
            }

            Vector3 oppositeForce = transform.forward;

            foreach (var suspension in _suspensions)
            {
                suspension.ApplyWorldSpaceImpulse(oppositeForce, 200f);
            }
        }

        return UpdateCurveMovement(segment.curve, deltaTime);
    }

    /// <summary>
    /// Adds this frame's travel, clamps it to the curve length and reports whether the end was
    /// reached. The pose is updated on the finishing frame too.
    /// </summary>
    private bool UpdateCurveMovement(NURBS curve, float deltaTime)
    {
        bool reachedEnd = false;

        _currentDistance += _currentSpeed * deltaTime;

        if (_currentDistance >= curve.GetLength())
        {
            _currentDistance = curve.GetLength();
            reachedEnd = true;
        }

        UpdatePositionFromCurve(curve);

        return reachedEnd;
    }

    /// <summary>
    /// Both treads scroll by the same amount each frame. For example, speed 30, scroll speed 7, the
    /// 0.001 baseline and a scale of 1.25 give 30 × 7 × 0.001 / 1.25 = 0.168. Subtracting the floor
    /// keeps the offset below 1.
    /// </summary>
    private void UpdateTreads()
    {
        _currentRightTreadTextureScrollValue += _currentSpeed * TreadTextureScrollSpeed * BaselineTreadTextureScrollSpeed / _internalScale;
        _currentRightTreadTextureScrollValue -= Mathf.Floor(_currentRightTreadTextureScrollValue);

        _currentLeftTreadTextureScrollValue += _currentSpeed * TreadTextureScrollSpeed * BaselineTreadTextureScrollSpeed / _internalScale;
        _currentLeftTreadTextureScrollValue -= Mathf.Floor(_currentLeftTreadTextureScrollValue);

        if (_leftTreadMaterial != null)
        {
            _leftTreadMaterial.SetTextureOffset("_MainTex", new Vector2(0f, _currentLeftTreadTextureScrollValue));
        }

        if (_rightTreadMaterial != null)
        {
            _rightTreadMaterial.SetTextureOffset("_MainTex", new Vector2(0f, _currentRightTreadTextureScrollValue));
        }
    }

    /// <summary>
    /// Turns the hull in place toward a point, ignoring height, by at most deltaTime ×
    /// RotationSpeed degrees. It returns true once the remaining angle is below
    /// TankRotationAllowedThreshold.
    /// </summary>
    private bool TurnTowards(Vector3 point, float deltaTime)
    {
        Vector3 direction = point - GetPosition();

        direction.Scale(new Vector3(1f, 0f, 1f));

        Quaternion wantedRotation = Quaternion.LookRotation(direction, Vector3.up);

        SetRotation(Quaternion.RotateTowards(GetRotation(), wantedRotation, deltaTime * RotationSpeed));

        bool turningDone = false;
        float angle = Quaternion.Angle(GetRotation(), wantedRotation);

        if (angle < TankRotationAllowedThreshold)
        {
            turningDone = true;
        }

        return turningDone;
    }

    /// <summary>
    /// Puts the tank at the point for the current distance and faces it along the direction from a
    /// point 1% of the curve behind. A zero-length curve uses the end point. When the direction is
    /// almost zero, the heading is kept.
    /// </summary>
    private void UpdatePositionFromCurve(NURBS curve)
    {
        float percentage = 1f;

        if (curve.GetLength() > 0f)
        {
            percentage = Mathf.Clamp01(_currentDistance / curve.GetLength());
        }

        Vector3 pointPosition = curve.EvaluateNormalizedSmooth(percentage);
        Vector3 oldPointPosition = curve.EvaluateNormalizedSmooth(percentage - 0.01f);

        Vector3 direction = (pointPosition - oldPointPosition).normalized;

        SetPosition(pointPosition);

        if (direction.magnitude > 0.0001f)
        {
            Quaternion wantedRotation = Quaternion.LookRotation(direction, Vector3.up);

            SetRotation(wantedRotation);
        }
    }

    public bool IsMoving()
    {
        return _movementSegments.Count > 0;
    }

    /// <summary>
    /// Assigns the tread materials back to each renderer and keeps them for UpdateTreads. A tread
    /// renderer or material that is missing is left alone.
    /// </summary>
    private void InstantiateTreadMaterials()
    {
        if (LeftTread != null)
        {
            Material sharedMat = LeftTread.material;

            if (sharedMat != null)
            {
                _leftTreadMaterial = Instantiate(sharedMat);

                LeftTread.material = _leftTreadMaterial;
            }
        }

        if (RightTread != null)
        {
            Material sharedMat = RightTread.material;

            if (sharedMat != null)
            {
                _rightTreadMaterial = Instantiate(sharedMat);

                RightTread.material = _rightTreadMaterial;
            }
        }
    }

    public enum MovementSegmentType
    {
        Rotate,
        DriveForward,
        DriveBackward
    }

    /// <summary>
    /// Rotate segments use point, and drive segments use curve.
    /// </summary>
    private struct MovementSegment
    {
        public MovementSegmentType type;
        public Vector3 point;
        public NURBS curve;
    }

    /// <summary>
    /// Turns grid tiles into world points and builds a degree-3 NURBS through them. With
    /// realignForward, the second point is moved onto the line along the current heading, so the
    /// curve leaves the start straight ahead. For example, with forward +x, start (0,0,0) and next
    /// point (4,0,1), the next point becomes (4,0,0).
    /// </summary>
    private NURBS BuildNewMovementCurve(List<Pos2d> path, bool realignForward = false)
    {
        List<Vector3> worldPositions = new List<Vector3>();

        foreach (var p in path)
        {
            Vector3 pos = default(Vector3);
            GridVisualizationHelpers.GetWorldPositionFromGridPosition(p.X, p.Z, out pos);
            worldPositions.Add(pos);
        }

        var newPath = worldPositions.ToArray();

        if (realignForward && newPath.Length >= 2)
        {
            Vector3 startPos = newPath[0];
            Vector3 secondPos = newPath[1];

            Vector3 hopefullyForwardDirection = Vector3.Project(secondPos - startPos, _currentXZForward);
            Vector3 projectedNextTIle = startPos + hopefullyForwardDirection;

            // Set is called on the array element itself, so the stored point changes in place.
            newPath[1].Set(projectedNextTIle.x, projectedNextTIle.y, projectedNextTIle.z);
        }

        return new NURBS(newPath, 3);
    }

    private void AddAllSuspension()
    {
        // Fills the suspension list with every Suspension component on the tank and its children.
        GetComponentsInChildren<Suspension>(_suspensions);
    }

    private void AddAllGuns()
    {
        List<Gun> guns = new List<Gun>();

        GetComponentsInChildren<Gun>(guns);

        AddGuns(guns);
    }

    private void AddGuns(List<Gun> guns)
    {
        foreach (var gun in guns)
        {
            if (!_guns.ContainsKey(gun.Index))
            {
                _guns.Add(gun.Index, gun);
            }
            else
            {
                Debug.LogWarning($"Trying to add several guns with the same index ({gun.Index}) in tank: {gameObject.name}");
            }
        }
    }

    private void AddAllTurrets()
    {
        List<Turret> turrets = new List<Turret>();

        GetComponentsInChildren<Turret>(turrets);

        AddTurrets(turrets);
    }

    private void AddTurrets(List<Turret> turrets)
    {
        foreach (var turret in turrets)
        {
            if (!_turrets.ContainsKey(turret.Index))
            {
                _turrets.Add(turret.Index, turret);
            }
            else
            {
                Debug.LogWarning($"Trying to add several turrets with the same index ({turret.Index}) in tank: {gameObject.name}");
            }
        }
    }

    /// <summary>
    /// A turret-mounted gun reports its turret's aiming state, and false when the turret is
    /// missing. Other guns report the shared hull flag, which is true while any hull aim is still
    /// running. An unknown gun reports false.
    /// </summary>
    public bool IsAiming(int index)
    {
        bool retVal = false;

        Gun gun = null;

        if (_guns.TryGetValue(index, out gun))
        {
            if (gun.TurretMounted)
            {
                int turretIndex = gun.TurretIndex;

                Turret turret = null;

                if (_turrets.TryGetValue(turretIndex, out turret))
                {
                    retVal = turret.IsAiming();
                }
            }
            else
            {
                retVal = _isAiming;
            }
        }

        return retVal;
    }

    /// <summary>
    /// Debug path markers created in BuildMovementSegments and destroyed by UpdateDriving once the
    /// tank stops moving.
    /// </summary>
    List<GameObject> _cubeInstances = new List<GameObject>();
}
