/*
 * Plays back one simulated entity on screen. It wraps the entity's GameObject, the Tank, Turret
 * and Suspension components found on it, and an optional health bar and turn marker. The owner
 * calls Initialize first, then AddHealthBar and AddTurnMarker, then Update every frame with the
 * elapsed time. Trigger methods turn simulation results into calls on those components and into
 * queued events for damage numbers, skill text, buff notifications and action bar values. Most
 * methods prefer the Tank, fall back to the plain transform or the Turret, and do nothing when
 * neither exists.
 */
using System.Collections.Generic;
using Prilalio.Events;
using Simulation;
using UnityEngine;

public class EntityPlayback
{
    private EntityVisualization _entityVisualization;
    private GameObject _gameObject;
    private GameObject _healthBarGameObject;
    private Turret _turret;
    private Suspension _suspension;
    private Healthbar _healthbar;
    private GameObject _turnMarker;
    /// <summary>
    /// The force TriggerRandomImpulse passes to the tank.
    /// </summary>
    private const float RandomImpulseMagnitude = 200f;

    /// <summary>
    /// Yaw in degrees, indexed by Direction ordinal.
    /// </summary>
    private static float[] OverlayRotation = { 0f, 90f, 180f, 270f, 0f, 0f };
    private Tank _tank;

    private string _entityId = string.Empty;

    /// <summary>
    /// Layer name whose mask limits the RayCast locator lookup to tank colliders.
    /// </summary>
    public static string CollisionTankLayer = "CollisionTank";

    public EntityPlayback()
    {
    }

    public string EntityId
    {
        get { return _entityId; }
    }

    /// <summary>
    /// Looks up the yaw for ordinals up to West and returns 0 for any larger ordinal; for example,
    /// ordinal 2 gives 180 degrees.
    /// </summary>
    public static float GetRotationFromDirection(Direction direction)
    {
        float rotation = 0f;

        if ((int)direction <= (int)Direction.West)
        {
            rotation = OverlayRotation[(int)direction];
        }

        return rotation;
    }

    /// <summary>
    /// Must run before the other methods. It stores the id and object and caches components found
    /// on the object or its children, so a null object leaves all three component fields null.
    /// </summary>
    public void Initialize(string id, GameObject gameObject, EntityVisualization entityVisualization)
    {
        _entityId = id;
        _gameObject = gameObject;
        _entityVisualization = entityVisualization;

        if (_gameObject != null)
        {
            _suspension = _gameObject.GetComponentInChildren<Suspension>();
            _turret = _gameObject.GetComponentInChildren<Turret>();
            _tank = _gameObject.GetComponentInChildren<Tank>();
        }
    }

    public void AddTurnMarker(GameObject turnMarker)
    {
        _turnMarker = turnMarker;
    }

    /// <summary>
    /// Without a Tank, the result is the object's own position (zero if there is no object) and an
    /// identity rotation.
    /// </summary>
    public void GetLocatorPosition(Tank.Locator locator, Vector3 referencePosition, out Vector3 position, out Quaternion rotation)
    {
        if (_gameObject != null)
        {
            position = _gameObject.transform.position;
        }
        else
        {
            position = Vector3.zero;
        }

        rotation = Quaternion.identity;
        if (_tank != null)
        {
            // A named locator returns that child's position; only RayCast uses the reference
            // position.
            if(locator != Tank.Locator.RayCast)
            {
                GameObject locatorGO = _tank.GetLocator(locator);
                position = locatorGO.transform.position;
            }
            else
            {
                // RayCast finds the tank's surface facing the reference. The ray starts 7.5 units
                // back from the centre along the attack direction and travels 7.5 units toward the
                // centre, hitting only CollisionTank colliders. For a reference at (0,0,0) and a
                // centre at (10,0,0), the ray runs from (2.5,0,0) to the centre, and a hit gives
                // the surface point with a rotation facing the reference.
                GameObject targetsLocator = _tank.GetLocator(Tank.Locator.Center);
                Vector3 target = targetsLocator.transform.position;
                Vector3 attackDir = (target - referencePosition).normalized;
                float startLength = 7.5f;
				RaycastHit hit;
                int mask = 1 << LayerMask.NameToLayer(CollisionTankLayer);
				if (Physics.Raycast(target - attackDir * startLength, attackDir, out hit, startLength, mask))
				{
					position = hit.point;
					rotation = Quaternion.LookRotation(-attackDir, Vector3.up);
				}
				else
				{
					// With no hit in range, the centre is used and the rotation stays identity.
					position = target;
				}
            }
        }
    }

    public void ShowTurnMarker(bool highlight)
    {
        if (_turnMarker != null)
        {
            // Activation comes first because UpdateTurnMarkerTransform only moves an active
            // marker.
            _turnMarker.SetActive(highlight);
            UpdateTurnMarkerTransform();
        }
    }

    private void UpdateTurnMarkerTransform()
    {
        if (_turnMarker != null && _turnMarker.activeInHierarchy)
        {
            Vector3 position = GetPosition();
            // Flattens the height to zero, so (3, 1.2, 5) becomes (3, 0, 5) and the marker sits on
            // the ground plane.
            position.Scale(new Vector3(1f, 0f, 1f));

            _turnMarker.transform.position = position;
            // Reset on every update so the marker never follows the entity's rotation.
            _turnMarker.transform.rotation = Quaternion.identity;
        }
    }

    /// <summary>
    /// Call after Initialize, because the health bar is pointed at the object stored there.
    /// </summary>
    public void AddHealthBar(GameObject healthBarGameObject)
    {
        _healthBarGameObject = healthBarGameObject;
        if (healthBarGameObject != null)
        {
            _healthbar = healthBarGameObject.GetComponent<Healthbar>();
            if (_healthbar != null)
            {
                _healthbar.SetReferenceObject(_gameObject);
            }
        }
    }

    /// <summary>
    /// Returns false when the entity has no Tank.
    /// </summary>
    public bool IsMoving()
    {
        return _tank != null && _tank.IsMoving();
    }

    public void AddBuff(GameObject buffGO)
    {
        if (_healthbar != null)
        {
            _healthbar.AddBuff(buffGO);
        }
    }

    public void SetTargetIndication(TankTargetIndicator.ElementalAdvantage elementalAdvantage, int advantageValue)
    {
        if (_healthbar != null)
        {
            _healthbar.SetTargetIndication(elementalAdvantage, advantageValue);
        }
    }

    public void HideTargetIndication()
    {
        if (_healthbar != null)
        {
            _healthbar.HideTargetIndication();
        }
    }

    public void SetGridPosition(float x, float z)
    {
        Vector3 position;
        GridVisualizationHelpers.GetWorldPositionFromGridPosition(x, z, out position);

        SetPosition(position);
    }

    /// <summary>
    /// Returns true only when the Tank took the position; moving the plain transform, or having no
    /// object, returns false.
    /// </summary>
    public bool SetPosition(Vector3 position)
    {
        bool hasPosition = false;

        if (_tank != null)
        {
            _tank.SetPosition(position);
            hasPosition = true;
        }
        else if (_gameObject != null)
        {
            _gameObject.transform.position = position;
        }

        return hasPosition;
    }

    public Vector3 GetPosition()
    {
        if (_tank != null)
        {
            return _tank.GetPosition();
        }
        else if (_gameObject != null)
        {
            return _gameObject.transform.position;
        }
        return Vector3.zero;
    }

    /// <summary>
    /// Applies only when a Tank exists; other entities keep their rotation. For direction ordinal
    /// 1, the yaw lands between 85 and 95 degrees.
    /// </summary>
    public void SetGridDirection(Direction dir)
    {
        // Give the units some "life" by adding a small random offset.
        float degrees = EntityPlayback.GetRotationFromDirection(dir) + UnityEngine.Random.Range(-5f, 5f);

        Quaternion quaternion = Quaternion.Euler(0f, degrees, 0f);

        if (_tank != null)
        {
            _tank.SetInitialRotation(quaternion);
        }
    }

    /// <summary>
    /// Uses the same fallback order as GetPosition.
    /// </summary>
    public Quaternion GetRotation()
    {
        if (_tank != null)
        {
            return _tank.GetRotation();
        }
        else if (_gameObject != null)
        {
            return _gameObject.transform.rotation;
        }
        return Quaternion.identity;
    }

    /// <summary>
    /// Advances the tank with the frame time and keeps the turn marker under the entity.
    /// </summary>
    public void Update(float deltaTime)
    {
        if (_tank != null)
        {
            _tank.TankUpdate(deltaTime);
        }

        UpdateTurnMarkerTransform();
    }

    /// <summary>
    /// Unity destroys these objects at the end of the current frame, not immediately.
    /// </summary>
    public void Clear()
    {
        if (_gameObject != null)
        {
            UnityEngine.Object.Destroy(_gameObject);
            _gameObject = null;
        }
        UnityEngine.Object.Destroy(_healthBarGameObject);
        UnityEngine.Object.Destroy(_turnMarker);
        _healthBarGameObject = null;
    }

    public void SetActionBarTimers(int currentFrame, int nextActionFrame, int totalActionBarLength)
    {
        if (_healthbar != null)
        {
            _healthbar.SetActionBarValues(currentFrame, nextActionFrame, totalActionBarLength);
        }

        // The same values also go out as a SetActionBarValues event keyed by the entity id; the
        // total bar length goes only to the health bar.
        Dictionary<string, object> eventArgs = new Dictionary<string, object>();
        eventArgs.Add("id", _entityId);
        eventArgs.Add("tick", currentFrame);
        eventArgs.Add("nextAction", nextActionFrame);
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.SetActionBarValues, eventArgs);
    }

    public void SetCurrentTick(int currentTick)
    {
        if (_healthbar != null)
        {
            _healthbar.SetCurrentFrame(currentTick);
        }
    }

    /// <summary>
    /// Hides the health bar and the object, then calls Die on the tank. The tank check uses Unity's
    /// object truth test, which is also false for a destroyed component.
    /// </summary>
    public void TriggerDeath()
    {
        if (_healthbar != null)
        {
            _healthbar.gameObject.SetActive(false);
        }

        if (_gameObject != null)
        {
            _gameObject.SetActive(false);
        }

		if (_tank)
		{
			_tank.Die();
		}
    }

    public void TriggerTakeDamage(string attackerId, string targetId, int amount, HitEfficiency hitEfficiency)
    {
        // After the lookups, direction holds the attacker's position and location holds the
        // target's; both lookups run only when a visualization reference exists.
        Vector3 direction = Vector3.zero;
        Vector3 location = Vector3.one;

        if (_entityVisualization != null)
        {
            _entityVisualization.GetEntityPosition(attackerId, out direction);
            _entityVisualization.GetEntityPosition(targetId, out location);
        }

        // An empty attacker id skips the knock-back, so the entity only loses health and shows a
        // number.
        if (!string.IsNullOrEmpty(attackerId))
        {
            // Points from attacker to target, so the impulse of 70 pushes the target away from the
            // attacker.
            Vector3 attackDir = (location - direction).normalized;

            if (_suspension != null)
            {
                _suspension.ApplyWorldSpaceImpulse(attackDir, 70f);
            }
        }

        if (_healthbar != null)
        {
            // The health bar value is adjusted locally by the amount, starting from what the bar
            // currently shows.
            _healthbar.SetCurrentHealth(_healthbar.GetCurrentHealth() - amount, false);
        }

        if (_gameObject != null)
        {
            Dictionary<string, object> damageArgs = new Dictionary<string, object>();
            damageArgs.Add("position", _gameObject.transform.position);
            damageArgs.Add("amount", amount);
            damageArgs.Add("hitEfficiency", hitEfficiency);

            QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.RequestDamageNumber, damageArgs);
        }
    }

    public void TriggerTakeHealing(string attackerId, string targetId, int amount)
    {
        // Mirrors TriggerTakeDamage, but adds health, applies no impulse and tags the number as a
        // heal.
        if (_tank != null)
        {
            _tank.Heal();
        }

        if (_healthbar != null)
        {
            _healthbar.SetCurrentHealth(_healthbar.GetCurrentHealth() + amount, false);
        }

        if (_gameObject != null)
        {
            Dictionary<string, object> damageArgs = new Dictionary<string, object>();
            damageArgs.Add("position", _gameObject.transform.position);
            damageArgs.Add("amount", amount);
            damageArgs.Add("hitEfficiency", HitEfficiency.Heal);

            QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.RequestDamageNumber, damageArgs);
        }
    }

    /// <summary>
    /// Shows Resist text at the entity's position; it does nothing if there is no object.
    /// </summary>
    public void TriggerResist()
    {
        if (_gameObject != null)
        {
            Dictionary<string, object> damageArgs = new Dictionary<string, object>();
            damageArgs.Add("position", _gameObject.transform.position);
            damageArgs.Add("text", "Resist");
            QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.RequestSkillText, damageArgs);
        }
    }

    public void TriggerGlance()
    {
        if (_gameObject != null)
        {
            Dictionary<string, object> damageArgs = new Dictionary<string, object>();
            damageArgs.Add("position", _gameObject.transform.position);
            damageArgs.Add("text", "Glancing");
            QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.RequestSkillText, damageArgs);

			// Play immediate sound effect
			ImmediateEventManager.SendEvent(ImmediateEventManager.ImmediateEventType.Glance);
        }
    }

    public void TriggerApplyBuff(Simulation.Buff type)
    {
        // Without a Tank, the notification is still queued, but at the world origin.
        Vector3 position = Vector3.zero;

        if (_tank != null)
        {
            _tank.Buff(type);
            position = _tank.GetLocator(Tank.Locator.Center).transform.position;
        }

        Dictionary<string, object> eventArgs = new Dictionary<string, object>();
        eventArgs.Add("position", position);
        eventArgs.Add("type", type);
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.RequestBuffNotification, eventArgs);
    }

    public void TriggerCleanse()
    {
        if (_tank != null)
        {
            _tank.Cleanse();
        }
    }

    public void TriggerStrip()
    {
        if (_tank != null)
        {
            _tank.Strip();
        }
    }

    public void TriggerApplyIncinerate()
    {
        if (_tank != null)
        {
            _tank.StartIncinerate();
        }
    }

    public void TriggerRemoveIncinerate()
    {
        if (_tank != null)
        {
            _tank.StopIncinerate();
        }
    }

    public void TriggerRandomImpulse()
    {
        if (_tank != null)
        {
            _tank.ApplyForce(RandomImpulseMagnitude);
        }
    }

    public void TriggerUseSkill(string skillId)
    {
        // Only skills with a cooldown above zero announce their name in large text; an unknown id
        // or a zero cooldown shows nothing.
        SkillData skillData = GameData.Content.GetData<SkillData>(skillId);
        if (skillData != null && _gameObject != null)
        {
            if (skillData.Cooldown > 0)
            {
                Dictionary<string, object> eventArgs = new Dictionary<string, object>();
                eventArgs.Add("position", _gameObject.transform.position);
                eventArgs.Add("text", skillData.Name);
                eventArgs.Add("large", true);
                QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.RequestSkillText, eventArgs);
            }
        }
    }

    public void TriggerShoot(int gunIdx)
    {
        if (_tank != null)
        {
            _tank.Fire(gunIdx);
        }
    }

    /// <summary>
    /// Aims only when the target's position resolves. A Tank aims the given gun; otherwise a Turret
    /// turns toward the target and gunIdx is not used.
    /// </summary>
    public void TriggerAim(string targetId, int gunIdx)
    {
        Vector3 position = Vector3.zero;

        if (_entityVisualization.GetEntityPosition(targetId, out position))
        {
            if (_tank != null)
            {
                _tank.Aim(gunIdx, position);
            }
            else if (_turret != null)
            {
                _turret.SetTarget(position);
            }
        }
    }

    /// <summary>
    /// Returns false when the entity has neither a Tank nor a Turret.
    /// </summary>
    public bool IsAiming(int index)
    {
        bool isAiming = false;

        if (_tank != null)
        {
            isAiming = _tank.IsAiming(index);
        }
        else if (_turret != null)
        {
            isAiming = _turret.IsAiming();
        }

        return isAiming;
    }

    /// <summary>
    /// A Tank handles the move itself; anything else is placed directly at the cell's world
    /// position.
    /// </summary>
    public void TriggerMoveTo(string entityId, Pos2d position)
    {
        if (_tank != null)
        {
            _tank.Move(position);
        }
        else
        {
            Vector3 worldPosition;
            GridVisualizationHelpers.GetWorldPositionFromGridPosition(position.X, position.Z, out worldPosition);

            if(_gameObject != null)
            {
                _gameObject.transform.position = worldPosition;
            }
        }
    }

    /// <summary>
    /// Returns where to place a hit effect and how to orient it. The ray starts one unit back along
    /// the attack from the raised point and runs up to 20 units against any collider.
    /// </summary>
    private void GetHitEffectTransform(Vector3 targetPosition, Vector3 attackDirection, out Vector3 hitEffectPosition, out Quaternion hitEffectRotation)
    {
        // Cast from slightly above target position down onto the target in the direction of
        // the projectile. This helps align the hit effect to inclines.
        Vector3 startPos = targetPosition + (Vector3.up * 0.2f);

        Vector3 direction = attackDirection.normalized;
        RaycastHit raycastHit;
        if (Physics.Raycast(startPos - direction, direction, out raycastHit, 20f))
        {
            hitEffectPosition = raycastHit.point;
            // The effect's up axis points halfway between the surface normal and back toward the
            // attacker; on flat ground with a horizontal attack, it tilts 45 degrees toward the
            // attacker.
            Vector3 hitEffectDirection = Vector3.Slerp(raycastHit.normal, -attackDirection, 0.5f);
            hitEffectRotation = Quaternion.FromToRotation(UnityEngine.Vector3.up, hitEffectDirection);
        }
        else
        {
            // With no hit, the effect sits at the target position with no rotation.
            hitEffectPosition = targetPosition;
            hitEffectRotation = Quaternion.identity;
        }
    }
}
