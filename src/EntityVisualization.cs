/*
 * Builds and drives the scene-side view of a turn-based simulation as a Unity component. Entities
 * from the client game state get a model, health bar and turn marker, each wrapped in an
 * EntityPlayback and keyed by entity id. Start subscribes handlers to QueuedEventManager events,
 * and OnDestroy unsubscribes them. Each Tick's consequences become a Playback, which Update
 * advances with game-speed-scaled time; PlaybackDone is queued once no playback is left. Playbacks
 * call back in to spawn VFX, which are tracked by an integer uid so their completion can be
 * polled. They also call back for buff icons, floating texts and target indicators, and AI
 * intentions feed debug widgets.
 */
using System.Collections.Generic;
using Prilalio.Events;
using Simulation;
using UnityEngine;

public class EntityVisualization : MonoBehaviour
{
     /// <summary>
     /// Keys used in event argument dictionaries. CurrentTickString labels the tick sent with
     /// SetCurrentTick, and EntityIdString is read by the movement and remove handlers.
     /// </summary>
     public const string CurrentTickString = "tick";
     public const string EntityIdString = "id";
     public const string NextActionString = "nextAction";

     /// <summary>
     /// Returned by PlayEffect and PlayUIOverlayEffect when no instance was created. The IsVFX*Done
     /// queries treat any uid not in the active map as done, so waiting on this value ends at once.
     /// </summary>
     public const int InvalidVFXUID = -1;

     // Most container game objects.
     [Header("Groups")]
     public GameObject EntityGroup;
     public GameObject DamageNumberGroup;
     public GameObject HealthBarGroup;
     public GameObject SkillTextGroup;
     public GameObject BuffNotificationGroup;
     /// <summary>
     /// Only checked for null as a gate before target indication is set on entity playbacks;
     /// nothing is parented to it in this component.
     /// </summary>
     public GameObject TankTargetingGroup;
     /// <summary>
     /// Parent for UI overlay effects. If it is unassigned, overlay effects create no instance and
     /// the caller gets InvalidVFXUID.
     /// </summary>
     public GameObject OverlayEffectGroup;

     [Header("Healthbar"), Space(10)]
     public GameObject HealthbarPrefab;
     /// <summary>
     /// Chosen per entity in CreateEntityPlaybackData: Team.Enemy gets EnemyHealthbarGraphics, and
     /// every other team gets this sprite.
     /// </summary>
     public Sprite FriendlyHealthbarGraphics;
     public Sprite EnemyHealthbarGraphics;
     /// <summary>
     /// Instantiated once per buff local id in ApplyBuff. BuffColor tints buffs whose BuffType is
     /// Defensive, and DebuffColor tints every other type.
     /// </summary>
     public GameObject BuffEntryPrefab;
     public Color BuffColor;
     public Color DebuffColor;

     [Header("Turn Marker"), Space(10)]
     public GameObject TurnMarkerPrefab;

     [Header("Ingame Notifications"), Space(10)]
     public GameObject DamageNumberPrefab;
     public GameObject SkillTextPrefab;
     /// <summary>
     /// Only checked for null before target indication is applied; it is not instantiated in this
     /// component.
     /// </summary>
     public GameObject TankTargetingIndicatorPrefab;
     
     [Header("Temp Effects"), Space(10)]
     public GameObject CastBuffEffectPrefab;

     [Header("Debug"), Space(10)]
     public GameObject DebugGroup;
     public GameObject GreenBoxPrefab;
     public GameObject RedBoxPrefab;
     /// <summary>
     /// Instantiated lazily, one per entity id, under DebugGroup by AddAIIntention.
     /// </summary>
     public AIParameterVisualization AIParamPrefab;

     // Prefab to be used by entities loaded really late.
     GameObject _damageNumberPrefab;
     /// <summary>
     /// Assigned from the inspector fields in InitializeTheme, which Start calls. Damage numbers,
     /// skill texts and health bars read these copies, so requests handled before Start find them
     /// null and spawn nothing.
     /// </summary>
     GameObject _skillTextPrefab;
     GameObject _healthBarPrefab;

     /// <summary>
     /// Indexed by (int)HitEfficiency in OnRequestDamageNumber. With four slots, an efficiency
     /// value of 2 picks the third color, and any value outside 0..3 throws
     /// IndexOutOfRangeException.
     /// </summary>
     public Color[] HitEfficiencyDamageNumberColor = new Color[4];

     // The playback data for entities.
     [Space(10)]
     Dictionary<string, EntityPlayback> _entityPlaybackData = new Dictionary<string, EntityPlayback>();
     /// <summary>
     /// One entry per tick that produced a Playback. A non-empty list is what IsPlayingBack
     /// reports, and the list becoming empty is what triggers PlaybackDone.
     /// </summary>
     List<Playback> _activePlaybacks = new List<Playback>();
     
     // Current active buffs - used for visualization
     Dictionary<int, BuffEntry> _activeBuffs = new Dictionary<int, BuffEntry>();

     // use a counter and always increment it
     int _VFXUIDCounter = 666;
     /// <summary>
     /// Maps each VFX uid to its instance. UpdateVFX removes entries once the effect reports
     /// CompletelyDone or its object has been destroyed, so a uid lookup can fail for an effect
     /// that did play.
     /// </summary>
     Dictionary<int, VFXBase> _activeVFX = new Dictionary<int, VFXBase>();
     
     // Used for debug
     Dictionary<string, AIParameterVisualization> _aiParameterInstances = new Dictionary<string, AIParameterVisualization>();

     /// <summary>
     /// HideEntityTargets, AcceptAction and UpdateAutoManualMode all route to
     /// OnRemoveTankTargetIndication, which branches on the event type. InitializeTheme runs after
     /// subscribing, so the prefab copies are in place only from this point on.
     /// </summary>
     public void Start()
     {
          QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.RequestVisuals, OnRequestVisuals);
          QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.DestroyVisuals, OnDestroyVisuals);
          QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.RequestEntityRemove, OnRequestEntityRemove);
          QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.RequestEntityMovement, OnRequestEntityMovement);
          QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.RequestDamageNumber, OnRequestDamageNumber);
          QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.RequestSkillText, OnRequestSkillText);
          QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.RequestBuffNotification, OnRequestBuffNotification);
          QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.Tick, OnTick);

          QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.ShowTargets, OnRequestTankTargetIndication);
          QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.HideEntityTargets, OnRemoveTankTargetIndication);
          QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.AcceptAction, OnRemoveTankTargetIndication);
          QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.UpdateAutoManualMode, OnRemoveTankTargetIndication);
          QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.UpdateGameSpeed, OnUpdateGameSpeed);

          InitializeTheme();
     }

     /// <summary>
     /// Removes every pair registered in Start, one for one. A subscription added to Start needs a
     /// matching removal here.
     /// </summary>
     public void OnDestroy()
     {
         QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.RequestVisuals, OnRequestVisuals);
         QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.DestroyVisuals, OnDestroyVisuals);
         QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.RequestEntityRemove, OnRequestEntityRemove);
         QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.RequestEntityMovement, OnRequestEntityMovement);
         QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.RequestDamageNumber, OnRequestDamageNumber);
         QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.RequestSkillText, OnRequestSkillText);
         QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.RequestBuffNotification, OnRequestBuffNotification);
         QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.Tick, OnTick);

         QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.ShowTargets, OnRequestTankTargetIndication);
         QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.HideEntityTargets, OnRemoveTankTargetIndication);
         QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.AcceptAction, OnRemoveTankTargetIndication);
         QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.UpdateAutoManualMode, OnRemoveTankTargetIndication);
         QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.UpdateGameSpeed, OnUpdateGameSpeed);
     }

     void InitializeTheme()
     {
          _damageNumberPrefab = DamageNumberPrefab;
          _skillTextPrefab = SkillTextPrefab;
          _healthBarPrefab = HealthbarPrefab;

          // Clears indicators on any entity playbacks already present; with none created yet, the
          // loop does nothing.
          HideTargetIndicators();
     }

     /// <summary>
     /// VFX cleanup and AI widget placement run every frame, even while paused; only entity and
     /// playback advancement stop. Entities are advanced before playbacks, so a playback sees
     /// entity state from this frame.
     /// </summary>
     void Update()
     {
          UpdateVFX();

          if (!StateObjectInGame.IsPaused)
          {
               // Update entities
               float deltaTime = Time.deltaTime * StateObjectInGame.SpeedScale;

               foreach (var entityPlayback in _entityPlaybackData)
               {
                    entityPlayback.Value.Update(deltaTime);
               }

               // Then playback update
               UpdatePlayback(deltaTime);
          }
          
          UpdateAIDebugVisualization();
     }

     void UpdateVFX()
     {
          // Keys are collected first and removed in a second loop because removing from a
          // Dictionary while enumerating it throws InvalidOperationException.
          List<int> vfxUIDsToRemove = new List<int>();

          foreach (var vfxEntry in _activeVFX)
          {
               // A destroyed Unity object compares equal to null, so this branch also catches
               // effects destroyed elsewhere.
               if (vfxEntry.Value != null)
               {
                    // We remove the visual effect from being tracked when it is done,
                    // but we leave it around since particles may still show.
                    if (vfxEntry.Value.CompletelyDone)
                    {
                         // silently remve it
                         vfxUIDsToRemove.Add(vfxEntry.Key);
                    }
               }
               else
               {
                    // the gameobject was already destroyed, got to remove the entry to clean up.
                    vfxUIDsToRemove.Add(vfxEntry.Key);
               }
          }

          foreach (int key in vfxUIDsToRemove)
          {
               // fetch the value from the dict
               VFXBase vfxBase = null;
                    
               // The instance is fetched before Remove so it can still be destroyed after the map
               // no longer holds it.
               _activeVFX.TryGetValue(key, out vfxBase);
               
               _activeVFX.Remove(key);
               
               // destroy the object after removing the VFX ref
               if (vfxBase != null)
               {
                    // Only done entries still hold a live instance here; entries for already
                    // destroyed objects come back null and are skipped.
                    Object.Destroy(vfxBase.gameObject);
               }
          }
     }

     /// <summary>
     /// The outer check makes PlaybackDone fire only on the transition from some playbacks to none
     /// within this call, not on every idle frame.
     /// </summary>
     void UpdatePlayback(float deltaTime)
     {
          if (IsPlayingBack())
          {
               List<Playback> playbacksToRemove = new List<Playback>();

               foreach (var playback in _activePlaybacks)
               {
                    // Each playback is advanced before its completion flag is read, so one that
                    // finishes this frame is removed this same frame.
                    playback.Update(deltaTime);

                    if (playback.IsCompletelyDone)
                    {
                         playbacksToRemove.Add(playback);
                    }
               }

               foreach (var playback in playbacksToRemove)
               {
                    // Destroy runs before the list removal, while the playback is still counted as
                    // active.
                    playback.Destroy();
                    _activePlaybacks.Remove(playback);
               }

               // playback just ended - notify queue
               if (!IsPlayingBack())
               {
                    QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.PlaybackDone);
               }
          }
     }

     /// <summary>
     /// Pushes the new SpeedScale to VFX still tracked in _activeVFX. Entities and playbacks pick
     /// the speed up through scaled deltaTime each frame. Buff notifications already spawned keep
     /// the scale they got at creation.
     /// </summary>
     public void OnUpdateGameSpeed(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
     {
          foreach (var vfx in _activeVFX)
          {
               if (vfx.Value != null)
               {
                    vfx.Value.SetTimeScale(StateObjectInGame.SpeedScale);

               }
          }
     }

     /// <summary>
     /// Returns null for an unknown id. A null id throws ArgumentNullException from the Dictionary,
     /// while string.Empty, which PlayEffect can pass, just returns null.
     /// </summary>
     public EntityPlayback GetEntityPlayback(string entityId)
     {
          EntityPlayback entityPlayback = null;
          _entityPlaybackData.TryGetValue(entityId, out entityPlayback);
          return entityPlayback;
     }

     bool IsPlayingBack()
     {
          return _activePlaybacks.Count > 0;
     }

     void OnTick(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
     {
          // The Tick arguments must carry a List<Consequence> under "consequences"; a missing key
          // or another type throws here.
          var consequences = (List<Consequence>)args["consequences"];
          Playback playback = PlaybackFactory.Create(this, consequences);

          // PlaybackFactory.Create may return null when there is nothing to play; such a tick adds
          // nothing to the list.
          if (playback != null)
          {
               _activePlaybacks.Add(playback);
          }

          // no playback needed! notify queue
          if (!IsPlayingBack())
          {
               QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.PlaybackDone);
          }

          // Update AI visualization
          VisualizeAI(consequences);
     }
     
     /// <summary>
     /// Buff entries are keyed by buffLocalId. The first call for an id creates and colors the icon
     /// and attaches it to the entity; later calls with the same id only refresh the duration and
     /// re-fire the triggers below.
     /// </summary>
     public void ApplyBuff(EntityPlayback entityPlayback, int buffLocalId, Buff buffType, int duration)
     {
          BuffEntry buffEntry = null;

          if (!_activeBuffs.TryGetValue(buffLocalId, out buffEntry))
          {
               if (BuffEntryPrefab != null)
               {
                    GameObject buffEntryGo = Instantiate(BuffEntryPrefab);

                    if (buffEntryGo != null)
                    {
                         buffEntry = buffEntryGo.GetComponent<BuffEntry>();

                         if (buffEntry != null)
                         {
                              entityPlayback.AddBuff(buffEntryGo);

                              _activeBuffs.Add(buffLocalId, buffEntry);
                              
                              // The sprite is looked up through an asset key derived from the
                              // specific Buff, while the color depends only on its broader
                              // BuffType.
                              buffEntry.SetSprite(AssetLoader.Instance.GetAssetByKey<Sprite>(EnumHelpers.GetIconAssetKeyFromBuff(buffType)));
                              buffEntry.SetColor(BuffHelpers.GetBuffType(buffType) == BuffType.Defensive ? BuffColor : DebuffColor);
                         }
                    }
               }
          }

          if (buffEntry != null)
          {
               buffEntry.SetDuration(duration);
          }

          // let entity playback dudes know
          entityPlayback.TriggerApplyBuff(buffType);

          // applying a new buff may change the effect on the model
          EntityState entityState = EntityHelpers.GetEntityState(ClientState.Instance.Game, entityPlayback.EntityId);
          // Reads the entity's current buffs from the client game state instead of buffType.
          // Applying any buff therefore re-triggers the incinerate visual while Incinerate is
          // present on that entity.
          bool hasIncinerate = BuffHelpers.HasBuff(entityState, Buff.Incinerate);

          if (hasIncinerate)
          {
               entityPlayback.TriggerApplyIncinerate();
          }
     }

     /// <summary>
     /// Changes only the displayed duration. An id with no entry, for example one never applied or
     /// already removed, is ignored.
     /// </summary>
     public void UpdateBuff(EntityPlayback entityPlayback, int buffLocalId, Buff buffType, int duration)
     {
          BuffEntry buffEntry = null;
          _activeBuffs.TryGetValue(buffLocalId, out buffEntry);

          if (buffEntry != null)
          {
               buffEntry.SetDuration(duration);
          }
     }

     /// <summary>
     /// The icon is removed from the map before its object is destroyed. The incinerate check below
     /// runs even when the id was unknown.
     /// </summary>
     public void RemoveBuff(EntityPlayback entityPlayback, int localBuffId)
     {
          BuffEntry buffEntry = null;

          if (_activeBuffs.TryGetValue(localBuffId, out buffEntry))
          {
               _activeBuffs.Remove(localBuffId);

               Object.Destroy(buffEntry.gameObject);
          }

          // removing a buff may change the effect on the model
          EntityState entityState = EntityHelpers.GetEntityState(ClientState.Instance.Game, entityPlayback.EntityId);
          // TriggerRemoveIncinerate fires whenever the game state shows no Incinerate, even if the
          // removed buff was something else.
          bool hasIncinerate = BuffHelpers.HasBuff(entityState, Buff.Incinerate);

          if (!hasIncinerate)
          {
               entityPlayback.TriggerRemoveIncinerate();
          }
     }

     /// <summary>
     /// Sets the tick on every entity playback first and then queues SetCurrentTick with the value
     /// under the "tick" key.
     /// </summary>
     public void SetCurrentTick(int currentTick)
     {
          foreach (var entityPlaybackData in _entityPlaybackData)
          {
               entityPlaybackData.Value.SetCurrentTick(currentTick);
          }

          QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.SetCurrentTick, CurrentTickString, currentTick);
     }

     /// <summary>
     /// Overlay effects have no world anchor, so all four transforms stay at zero and identity; the
     /// order of Initialize's arguments makes no difference here. The uid comes from the shared
     /// counter and is added to _activeVFX like any other effect.
     /// </summary>
     public int PlayUIOverlayEffect(string effectId)
     {
          int uid = InvalidVFXUID;

          VFXBase vfxPrefab = EntityVisualizationHelpers.LoadVFXOrPlaceholder(effectId);

          if (vfxPrefab != null)
          {
               VFXBase vfxInstance = null;
               Vector3 worldSpaceTargetPosition = Vector3.zero;
               Quaternion worldSpaceTargetRotation = Quaternion.identity;
               Vector3 worldSpaceSourcePosition = Vector3.zero;
               Quaternion worldSpaceSourceRotation = Quaternion.identity;

               if (OverlayEffectGroup != null)
               {
                    vfxInstance = Instantiate(vfxPrefab, OverlayEffectGroup.transform);
               }

               if (vfxInstance != null)
               {
                    vfxInstance.Initialize(worldSpaceSourcePosition, worldSpaceSourceRotation, worldSpaceTargetPosition, worldSpaceTargetRotation);
                    vfxInstance.SetTimeScale(StateObjectInGame.SpeedScale);

                    // add to list of active vfx
                    uid = _VFXUIDCounter++;
                    _activeVFX.Add(uid, vfxInstance);
               }
          }

          return uid;
     }

     /// <summary>
     /// Resolves which entity anchors the effect and which one is its source from the two
     /// ContextualEntity values. For example, entity = Target with sourceEntity = Attacker reads
     /// the attacker's sourceLocator and then places the effect at the target's locator. Ground and
     /// UIOverlay leave the id empty, which matches no playback.
     /// </summary>
     public int PlayEffect(string effectId, string attackerId, string targetId, int targetX, int targetZ, ContextualEntity entity, Tank.Locator locator, ContextualEntity sourceEntity, Tank.Locator sourceLocator)
     {
          // figure out which entity this vfx is associated to - we need this to deal with sourceEntity positioning
          string entityId = string.Empty;

          switch (entity)
          {
          case ContextualEntity.Attacker:
               entityId = attackerId;
               break;

          case ContextualEntity.Target:
               entityId = targetId;
               break;
          }

          string sourceEntityId = string.Empty;

          switch (sourceEntity)
          {
          case ContextualEntity.Attacker:
               sourceEntityId = attackerId;
               break;

          case ContextualEntity.Target:
               sourceEntityId = targetId;
               break;
          }

          VFXBase vfxPrefab = EntityVisualizationHelpers.LoadVFXOrPlaceholder(effectId);
          int uid = InvalidVFXUID;
          if (vfxPrefab != null)
          {
               VFXBase vfxInstance = null;
               Vector3 worldSpaceTargetPosition = Vector3.zero;
               Quaternion worldSpaceTargetRotation = Quaternion.identity;
               Vector3 worldSpaceSourcePosition = Vector3.zero;
               Quaternion worldSpaceSourceRotation = Quaternion.identity;

               // UIOverlay ignores all positional arguments and parents the instance under
               // OverlayEffectGroup.
               if (entity == ContextualEntity.UIOverlay)
               {
                    if (OverlayEffectGroup != null)
                    {
                         vfxInstance = Instantiate(vfxPrefab, OverlayEffectGroup.transform);
                    }

               }
               else if (entity == ContextualEntity.Ground)
               {
                    // Ground effects are placed from targetX and targetZ on the grid, not from any
                    // entity.
                    GridVisualizationHelpers.GetWorldPositionFromGridPosition(targetX, targetZ, out worldSpaceTargetPosition);

                    // We need to calculate a final direction for the VFX since it isn't bound to an entity.
                    // Try to find the original entity based on attackerId and use it facing to get this information.
                    EntityState entityState = EntityHelpers.GetEntityState(ClientState.Instance.Game, attackerId);

                    // If the attacker is not found in the game state, or is on a team other than
                    // Player or Enemy, the rotation stays identity.
                    if (entityState != null)
                    {
                         if (entityState.Team == Team.Player)
                         {
                              // Keep fwd - Entities are by default facing the other team.
                              // Example: Enemies spawn to the "right" of the screen, so they should be facing "left"
                              // and that should be their "forward"
                              
                              worldSpaceTargetRotation = Quaternion.LookRotation(Vector3.right, Vector3.up);
                         }
                         else if (entityState.Team == Team.Enemy)
                         {
                              // reverse - we need to spawn this attack on their opposite direction
                              worldSpaceTargetRotation = Quaternion.LookRotation(Vector3.left, Vector3.up);
                         }
                    }

                    vfxInstance = Instantiate(vfxPrefab, worldSpaceTargetPosition, worldSpaceTargetRotation);
               }
               else
               {
                    // Find the passed in entity to use as a source for locator.
                    // (not needed for temporary effects, added for generic VFX and projectiles).
                    EntityPlayback sourceEntityPlayback = GetEntityPlayback(sourceEntityId);

                    // A missing source leaves the source transform at zero and identity, and the
                    // effect is still placed on the anchor entity.
                    if (sourceEntityPlayback != null)
                    {
                         sourceEntityPlayback.GetLocatorPosition(sourceLocator, Vector3.zero, out worldSpaceSourcePosition, out worldSpaceSourceRotation);
                    }

                    // Actual entity, on the other hand, is the anchor for positions.
                    EntityPlayback targetEntityPlayback = GetEntityPlayback(entityId);

                    if (targetEntityPlayback != null)
                    {
                         // The source position is passed in as GetLocatorPosition's second
                         // argument when resolving the anchor's locator. If the anchor entity has
                         // no playback, no instance is created and InvalidVFXUID is returned.
                         targetEntityPlayback.GetLocatorPosition(locator, worldSpaceSourcePosition, out worldSpaceTargetPosition, out worldSpaceTargetRotation);
                         vfxInstance = Instantiate(vfxPrefab, worldSpaceTargetPosition, worldSpaceTargetRotation);
                    }
               }

               if (vfxInstance != null)
               {
                    vfxInstance.Initialize(worldSpaceTargetPosition, worldSpaceTargetRotation, worldSpaceSourcePosition, worldSpaceSourceRotation);
                    vfxInstance.SetTimeScale(StateObjectInGame.SpeedScale);

                    // add to list of active vfx
                    uid = _VFXUIDCounter++;
                    _activeVFX.Add(uid, vfxInstance);
               }
          }

          return uid;
     }

     public bool IsVFXVisuallyDone(int uid)
     {
          // Defaults to true: an unknown uid, InvalidVFXUID, or one already purged by UpdateVFX
          // all count as visually done.
          bool visuallyDone = true;
          VFXBase vfxBase = null;
          
          if (_activeVFX.TryGetValue(uid, out vfxBase))
          {
               visuallyDone = vfxBase.VisuallyDone;
          }

          return visuallyDone;
     }

     public bool IsVFXCompletelyDone(int uid)
     {
          // Same default as IsVFXVisuallyDone. Once UpdateVFX has purged a finished effect, its
          // uid keeps reporting true.
          bool completelyDone = true;
          VFXBase vfxBase = null;

          if (_activeVFX.TryGetValue(uid, out vfxBase))
          {
               completelyDone = vfxBase.CompletelyDone;
          }

          return completelyDone;
     }

     // Temporary tracking until we remove this concept
     public VFXBase GetActiveVFXBase(int uid)
     {
          // Returns null for any uid not currently tracked, including ones UpdateVFX has already
          // purged.
          VFXBase vfxBase = null;

          _activeVFX.TryGetValue(uid, out vfxBase);

          return vfxBase;
     }

     public void PlayAudio(string entityId, string audioKey)
     {
     }

     public void ShowTurnHighlight(string entityId)
     {
          foreach (var entityPlayback in _entityPlaybackData)
          {
               // Exactly the matching entity shows its marker and all others hide theirs; a null
               // or unknown id hides every marker.
               bool visible = entityPlayback.Key.Equals(entityId);
               
               entityPlayback.Value.ShowTurnMarker(visible);
          }
     }

     public void OnRequestVisuals(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
     {
          // Builds a playback for every entity in the current game state; CreateEntityPlaybackData
          // skips dead ones. TanksLoaded is queued after all are created. A second call without
          // DestroyVisuals in between throws on the duplicate id in Dictionary.Add.
          GameState gameState = ClientState.Instance.Game;
          List<EntityState> entitiesInGame = EntityHelpers.GetAllEntities(gameState);

          foreach (var entityState in entitiesInGame)
          {
               CreateEntityPlaybackData(entityState);
          }

          QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.TanksLoaded);
     }

     public void OnDestroyVisuals(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
     {
          // Each entity playback is cleared before the map is emptied. Active VFX, playbacks and
          // AI widgets are not touched here.
          foreach (var entityPlaybackData in _entityPlaybackData)
          {
               entityPlaybackData.Value.Clear();
          }

          _entityPlaybackData.Clear();
          // Emptying the buff map makes later ApplyBuff calls create fresh icons for any reused
          // local id.
          _activeBuffs.Clear();
     }

     public static GameObject GetTankPrefab(string entityKey)
     {
          // Falls back to the "TANK_DEFAULT" prefab when the entity's key has no asset; it returns
          // null only if both lookups fail.
          GameObject prefab = AssetLoader.Instance.GetPrefabByKey(entityKey);
          if (prefab == null)
          {
              prefab = AssetLoader.Instance.GetPrefabByKey("TANK_DEFAULT");
          }

          return prefab;
     }

     /// <summary>
     /// Returns null when no prefab was found or instantiation failed. Rotation is about the y axis
     /// only, using the angle EntityPlayback derives from the grid direction.
     /// </summary>
     GameObject AddEntity(EntityState entityState, GameObject parent, int x, int z, Direction dir)
     {
          GameObject gameObject = null;

          string entityKey = entityState.EntityKey;
          GameObject prefab = GetTankPrefab(entityKey);

          if (prefab != null)
          {
               Vector3 worldSpacePosition;

               GridVisualizationHelpers.GetWorldPositionFromGridPosition(x, z, out worldSpacePosition);

               GameObject createdGameObject = Instantiate(prefab, worldSpacePosition, Quaternion.Euler(0, EntityPlayback.GetRotationFromDirection(dir), 0), parent.transform);

               if (createdGameObject != null)
               {
                    // Example: key "K", id "7" at grid 2,3 gives the name "K (7) [2,3]".
                    createdGameObject.name = string.Format("{0} ({1}) [{2},{3}]", entityKey, entityState.Id, x, z);

                    // Are we a tank?
                    Tank tankSkin = createdGameObject.GetComponent<Tank>();

                    // The Tank component is optional; prefabs without it are still returned, just
                    // without the entity id or element set.
                    if (tankSkin != null)
                    {
                         tankSkin.EntityId = entityState.Id;
                         tankSkin.SetElement(entityState.Element);
                    }

                    gameObject = createdGameObject;
               }
          }

          return gameObject;
     }

     public void OnRequestEntityMovement(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
     {
          // Requires an "id" entry; a missing key throws KeyNotFoundException, while a null or
          // empty value is ignored.
          string id = (string)args[EntityIdString];

          if (!string.IsNullOrEmpty(id))
          {
               EntityState state = EntityHelpers.GetEntityState(ClientState.Instance.Game, id);

               // The entity must exist both in the game state and in the playback map; otherwise
               // the request is ignored.
               if (state != null)               
               {
                    EntityPlayback entityPlayback = null;

                    if (_entityPlaybackData.TryGetValue(id, out entityPlayback))
                    {
                         // x and z are unboxed as float, so a boxed int sent for either throws
                         // InvalidCastException. The "impulse" flag must be present as a bool.
                         float x = (float)args["x"];
                         float z = (float)args["z"];

                         entityPlayback.SetGridPosition(x, z);
                         
                         if ((bool)args["impulse"])
                         {
                              entityPlayback.TriggerRandomImpulse();
                         }
                    }
               }
          }
     }

     public void OnRequestEntityRemove(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
     {
          // Does not consult the game state; any id with a playback is dropped.
          string id = (string)args[EntityIdString];

          if (!string.IsNullOrEmpty(id))
          {
               EntityPlayback entityPlayback = null;

               if (_entityPlaybackData.TryGetValue(id, out entityPlayback))
               {
                    // The entry is removed before Clear, so nothing looking up this id afterwards
                    // reaches the cleared playback.
                    _entityPlaybackData.Remove(id);

                    entityPlayback.Clear();
               }
          }
     }

     public void OnRequestDamageNumber(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
     {
		// Requires "position" as Vector3, "amount" as int and "hitEfficiency" as a HitEfficiency.
		// DamageNumberGroup is used without a null check, so it must be assigned.
		var position = (Vector3) args["position"];
		int amount = (int)args["amount"];
		HitEfficiency hitEfficiency = (HitEfficiency) args["hitEfficiency"];

		if (_damageNumberPrefab != null)
		{
			var damageNumberGO = Instantiate(_damageNumberPrefab, DamageNumberGroup.transform);

			if (damageNumberGO != null)
			{
				DamageNumber damageNumber = damageNumberGO.GetComponentInChildren<DamageNumber>();

				if (damageNumber != null)
				{
					// The color index comes from the HitEfficiency enum's numeric value; see
					// HitEfficiencyDamageNumberColor for its range.
					damageNumber.Initialize(position, amount, HitEfficiencyDamageNumberColor[(int)hitEfficiency]);
				}
			}
		}
     }

     public void OnRequestSkillText(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
     {
          var position = (Vector3)args["position"];
          var text = (string)args["text"];
          var large = false;

          object largeArg = null;
          // "large" is optional and defaults to false; "position" and "text" are required.
          if (args.TryGetValue("large", out largeArg))
          {
               large = (bool)largeArg;
          }

          if (_skillTextPrefab != null)
          {
               // SkillTextGroup is used without a null check, so it must be assigned whenever the
               // prefab is.
               var skillTextGO = Instantiate(_skillTextPrefab, SkillTextGroup.transform);

               if (skillTextGO != null)
               {
                    SkillText skillText = skillTextGO.GetComponentInChildren<SkillText>();

                    if (skillText != null)
                    {
                         skillText.Initialize(position, text, large);
                    }
               }
          }
     }

     public void OnRequestBuffNotification(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
     {
          var position = (Vector3)args["position"];
          var buff = (Buff)args["type"];

          if (BuffNotificationGroup != null)
          {
               // The notification prefab depends only on the buff's broad BuffType, while the
               // specific Buff is passed to Initialize.
               BuffType buffType = BuffHelpers.GetBuffType(buff);
               GameObject notificationPrefab = AssetLoader.Instance.GetPrefabByKey(EnumHelpers.GetNotificationAssetKeyFromBuffType(buffType));

               if (notificationPrefab != null)
               {
                    var notificationGO = Instantiate(notificationPrefab, BuffNotificationGroup.transform);

                    if (notificationGO != null)
                    {
                         BuffNotification buffNotification = notificationGO.GetComponentInChildren<BuffNotification>();

                         if (buffNotification != null)
                         {
                              buffNotification.Initialize(buff, position);
                              // The time scale is set once at spawn; OnUpdateGameSpeed does not
                              // reach these notifications.
                              buffNotification.SetTimeScale(StateObjectInGame.SpeedScale);
                         }
                    }
               }
          }
     }

     private void OnRequestTankTargetIndication(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
     {
          // Clears every indicator first, so each request replaces the previous set. If the owner
          // is missing from the game state, all stay hidden.
          HideTargetIndicators();

          List<string> targetEntityIds = (List<string>)args["targetIds"];
          string ownerEntityId = (string)args["entityId"];

          var ownerEntityState = EntityHelpers.GetEntityState(ClientState.Instance.Game, ownerEntityId);

          if (ownerEntityState != null)
          {
               // The "targetingTeamString" argument must hold a SkillEffectTeam value, not a
               // string.
               SkillEffectTeam targetingTeam = (SkillEffectTeam)args["targetingTeamString"];

               if (TankTargetingIndicatorPrefab != null && TankTargetingGroup != null)
               {
                    foreach (var id in targetEntityIds)
                    {
                         EntityPlayback entityPlayback;

                         // Target ids without a playback, such as dead entities that were never
                         // created, are skipped.
                         if (_entityPlaybackData.TryGetValue(id, out entityPlayback))
                         {
                              if (entityPlayback != null)
                              {
                                   // Only opposing-team targeting shows elemental matchups and the
                                   // computed advantage. Any other team marks each target as
                                   // Advantage with a value of 100.
                                   if (targetingTeam == SkillEffectTeam.Opposing)
                                   {
                                        EntityState targetEntityState = EntityHelpers.GetEntityState(ClientState.Instance.Game, id);
                                        if (targetEntityState != null)
                                        {
                                             int calculatedAdvantage = CombatHelpers.GetCalculatedAdvantage(ownerEntityState, targetEntityState);
                                             entityPlayback.SetTargetIndication(GetAdvantage(ownerEntityState.Element, targetEntityState.Element), calculatedAdvantage);
                                        }
                                   }
                                   else
                                   {
                                        // apply indication only
                                        entityPlayback.SetTargetIndication(TankTargetIndicator.ElementalAdvantage.Advantage, 100);
                                   }
                              }
                         }
                    }
               }
          }
     }

     /// <summary>
     /// Advantage is tested first, so if both checks were true for a pair, Advantage wins. Neither
     /// true gives Neutral.
     /// </summary>
     TankTargetIndicator.ElementalAdvantage GetAdvantage(Simulation.Element attacker, Simulation.Element target)
     {
          TankTargetIndicator.ElementalAdvantage state = TankTargetIndicator.ElementalAdvantage.Neutral;

          if (CombatHelpers.HasElementalAdvantage(attacker, target))
          {
               state = TankTargetIndicator.ElementalAdvantage.Advantage;
          }
          else if (CombatHelpers.HasElementalDisadvantage(attacker, target))
          {
               state = TankTargetIndicator.ElementalAdvantage.Disadvantage;
          }

          return state;
     }

     /// <summary>
     /// HideEntityTargets and AcceptAction always hide indicators. UpdateAutoManualMode hides them
     /// only when the new mode is auto, so switching to manual leaves them shown.
     /// </summary>
     private void OnRemoveTankTargetIndication(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
     {
          // Disable only if hovering in auto mode
          if (type == QueuedEventManager.QueuedEventType.UpdateAutoManualMode)
          {
               if (!StateObjectInGame.IsAutoMode)
               {
                    return;
               }
          }

          HideTargetIndicators();
     }

     private void HideTargetIndicators()
     {
          // Null playbacks are skipped, so a null stored value cannot stop the loop.
          foreach (var t in _entityPlaybackData)
          {
               if (t.Value != null)
               {
                    t.Value.HideTargetIndication();
               }
          }
     }

     /// <summary>
     /// Dead entities get no playback, which makes later lookups by their id return null or false.
     /// Everything is attached before the entry is added, and the id must not already be present or
     /// Dictionary.Add throws.
     /// </summary>
     void CreateEntityPlaybackData(EntityState entityState)
     {
          // only show entities that are alive.
          if (!EntityHelpers.IsAlive(entityState))
               return;

          int x = entityState.Position.X;
          int z = entityState.Position.Z;
          Direction dir = entityState.BodyDirection;

          // Create the entity representation
          var entityInstance = AddEntity(entityState, EntityGroup, x, z, dir);

          // Create the entity playback component
          EntityPlayback entityPlaybackData = new EntityPlayback();

          // AddEntity's result is passed on even when it is null, for example when no prefab was
          // found.
          entityPlaybackData.Initialize(entityState.Id, entityInstance, this);

          var hbPrefab = _healthBarPrefab;
          if (hbPrefab != null)
          {
               var hbGO = Instantiate(hbPrefab, HealthBarGroup.transform);
               if (hbGO != null)
               {
                    var hb = hbGO.GetComponent<Healthbar>();
                    if (hb != null)
                    {
                         hb.SetCurrentHealth(entityState.CurrentHealth, true);
                         hb.MaxHealth = entityState.MaxHealth;
                         hb.Level = entityState.Level;
                         // The action bar starts at 0, with the entity's SkillBar and its action
                         // cost from ActionHelpers.
                         hb.SetActionBarValues(0, entityState.SkillBar, ActionHelpers.GetActionCost(entityState));
                         hb.ElementColor = ElementHelpers.GetColorFromElement(entityState.Element);

                         // Only Team.Enemy uses the enemy graphics; every other team, Player
                         // included, uses the friendly sprite.
                         if (entityState.Team == Team.Enemy)
                         {
                              hb.HealthBarGraphics = EnemyHealthbarGraphics;
                         }
                         else
                         {
                              hb.HealthBarGraphics = FriendlyHealthbarGraphics;
                         }

                         entityPlaybackData.AddHealthBar(hbGO);
                    }
               }
          }
          
          if (TurnMarkerPrefab != null)
          {
               Vector3 localPos;
               Quaternion localRot;
               // The marker is placed at the playback's Base locator in world space and is not
               // parented here; AddTurnMarker hands it to the playback.
               entityPlaybackData.GetLocatorPosition(Tank.Locator.Base, Vector3.zero, out localPos, out localRot);

               GameObject tm = Instantiate(TurnMarkerPrefab, localPos, localRot);
               if (tm != null)
               {
                    entityPlaybackData.AddTurnMarker(tm);
                    // Starts hidden until ShowTurnHighlight selects this entity.
                    tm.SetActive(false);
               }
          }

          // Setup the current playback data
          entityPlaybackData.SetGridPosition(x, z);
          entityPlaybackData.SetGridDirection(dir);

          _entityPlaybackData.Add(entityState.Id, entityPlaybackData);
     }

     /// <summary>
     /// Get the position of the target entity for the given id.
     /// </summary>
     /// <returns>Whether we found the entity or not.</returns>
     /// <param name="id">Entity's id.</param>
     /// <param name="position">Entity's position if found</param>
	public bool GetEntityPosition(string id, out Vector3 position)
     {
          // A null or empty id returns false with Vector3.zero without touching the Dictionary,
          // which would throw on a null key.
          bool found = false;
          position = Vector3.zero;

          if (!string.IsNullOrEmpty(id))
          {
               EntityPlayback playback = null;
               if (_entityPlaybackData.TryGetValue(id, out playback))
               {
                    position = playback.GetPosition();
                    found = true;
               }
          }

          return found;
     }

     // Visualize AI data
     void VisualizeAI(List<Consequence> consequences)
     {
          // Only the first entity with an AI intention in this tick has its widget cleared and
          // rebuilt. Example: intentions for A, A, B clear A once and add two intents, while B's
          // existing widget gets one more intention appended. A tick with no intentions clears
          // nothing.
          bool clearAI = true;
          
          foreach (var consequence in consequences)
          {
               if (consequence.ConsequenceType == Consequence.Type.AIIntention)
               {
                    object entityIdObject = null;
                    string entityId = string.Empty;
                    
                    // get entity
                    if (consequence._arguments.TryGetValue("entityId", out entityIdObject))
                    {
                         entityId = (string)entityIdObject;
                    }

                    if (!string.IsNullOrEmpty(entityId))
                    {
                         if (clearAI)
                         {
                              ClearAIVisualization(entityId);
                              clearAI = false;
                         }
                         
                         var intent = (AIHelpers.Intention)consequence._arguments["intention"];
                    
                         AddAIIntention(entityId, intent);
                    }
               }
          }
     }

     void ClearAIVisualization(string entityId)
     {
          AIParameterVisualization aiParam = null;

          // Destroys the widget and forgets it, so the next AddAIIntention for this id creates a
          // new one.
          if (_aiParameterInstances.TryGetValue(entityId, out aiParam))
          {
               _aiParameterInstances.Remove(entityId);
               Object.Destroy(aiParam.gameObject);
          }
     }

     void AddAIIntention(string entityId, AIHelpers.Intention intention)
     {
          AIParameterVisualization aiParam = null;
          _aiParameterInstances.TryGetValue(entityId, out aiParam);

          // The widget is created on first use for an entity and activated explicitly. Without the
          // prefab or DebugGroup, intentions are dropped.
          if (aiParam == null)
          {
               if (AIParamPrefab != null && DebugGroup != null)
               {
                    aiParam = Instantiate(AIParamPrefab, DebugGroup.transform);

                    if (aiParam != null)
                    {
                         aiParam.gameObject.SetActive(true);
                         _aiParameterInstances.Add(entityId, aiParam);
                    }
               }
          }

          if (aiParam != null)
          {
               aiParam.AddIntention(intention);
          }
     }

     /// <summary>
     /// Converts each entity's world position to screen coordinates for its widget. Widgets whose
     /// entity no longer has a playback keep their last position. Camera.main must exist.
     /// </summary>
     void UpdateAIDebugVisualization()
     {
          foreach (var param in _aiParameterInstances)
          {
               string entityId = param.Key;
               AIParameterVisualization paramVisualizer = param.Value;

               Vector3 entityPosition = Vector3.zero;

               if (GetEntityPosition(entityId, out entityPosition))
               {
                    paramVisualizer.transform.position = Camera.main.WorldToScreenPoint(entityPosition);
               }
          }
     }

     /// <summary>
     /// Attacker and Target select which id PlayEffect uses; Ground places the effect at grid
     /// coordinates; UIOverlay parents it under OverlayEffectGroup. Explicit values keep the
     /// numbers stable if members are reordered.
     /// </summary>
     public enum ContextualEntity
     {
          Attacker = 0,
          Target = 1,
          Ground = 2,
          UIOverlay = 3,
     }
}
