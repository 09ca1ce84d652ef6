/*
 * Provides a global, frame-driven event bus. Any code can queue a typed event with an optional
 * argument dictionary, and the single surviving manager dispatches queued events to registered
 * delegates during its Update. Queuing takes locks on the shared queue and the event pool;
 * draining moves everything into a second queue under the lock and dispatches outside it. The
 * queues, pool and listener table are static, so events queued before the manager exists wait
 * until its first Update. Event objects are pooled: QueueEvent takes one from the pool, and
 * ProcessEvents resets it and returns it after dispatch.
 */
using Prilalio.Helpers;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Prilalio.Events
{
    public class QueuedEventManager : MonoBehaviour
    {
        /// <summary>
        /// Count is the last member and doubles as the "no type" marker on idle pooled events.
        /// </summary>
        public enum QueuedEventType
        {
            TooManyFailedRetries,
            PopsRegistration,
            PopsStartSession,
            PopsRetry,
            GameSparksSyncedContent,
            GameSparksSyncedConfig,
            GameSparksSyncedLanguage,
            GameSparksAvailabilityChange,
            GameSparksRegistration,
            GameSparksAuthentication,
            GameSparksRetry,
            LostConnection,
            EstablishedConnection,
            PlayerDataChanged,
            RequestNameChange,
            ShowScreen,
            RequestScreen,
            RootScreenChanged,
            ShowPopup,
            ShowStandardPopup,
            ShowDebugPopup,
            ClosePopup,
            PopupOpened,
            PopupClosed,
            UpdateTopBarTitle,
            ChangeDeployedUnit,
            ShowDeployableTiles,
            ShowDeploymentTargeting,
            ExecuteDeployment,
            ExecuteSpecialAttack,
            ShowMovableTiles,
            HideMovableTiles,
            ShowGrid,
            ShowDeploymentGrid,
            HighlightDeploymentTile,
            DisableHighlightDeploymentTile,
            HideGrid,
            HighlightAoESkillTiles,
            DisableHighlightAoESkillTiles,
            ShowAttackableTiles,
            HideAttackableTiles,
            ShowAttackPreview,
            HideAttackPreview,
            ShowEnemyAttackPreview,
            HideEnemyAttackPreview,
            UpdateAllEnemyAttackPreviews,
            ExecuteActions,
            ExecuteActions_Complete,
            ExecuteTurn,
            ExecuteTurn_Complete,
            RequestFlowState,
            EndTurn,
            ResetLevel,
            ChangeAttackButton,
            ToggleAttackMode,
            ChangeRoomVisualRequest,
            ChangeRoomShowBanner,
            ChangeRoomCompleted,
            RequestVisuals,
            DestroyVisuals,
            RequestEntityVisuals,
            RequestEntityRemove,
            RequestEntityMovement,
            UpdateEntityHealth,
            PreviewEntityHealth,
            UpdateMissionHealth,
            ShowVictoryScreen,
            ShowLoseScreen,
            ChangeConfirmButton,
            ShowTemporarilyMovedEntity,
            ChangeRemainingTurns,
            ChangeObjective,
            RemoveLoadingScreen,
            SetCameraMode,
            RequestDamageNumber,
            RequestSkillText,
            RequestBuffNotification,
            UpdateMana,
            SetCurrentTick,
            SetActionBarValues,
            TanksLoaded,
            RequestLoadLevelBackdrop,
            LevelBackdropLoaded,
            PlaybackDone,
            SpawnSpecialAttackEffect,
            AnnounceSpecialAttackEffect,
            PauseSimulation,
            ResumeSimulation,
            ToggleGameSpeed,
            UpdateGameSpeed,
            ToggleAutoManualMode,
            UpdateAutoManualMode,
            ShowCinematic,
            ShowCinematic_Complete,
            CreateTactic_Complete,
            DeleteTactic_Complete,
            ResolveStory_Complete,
            RequestNameChange_Complete,
            PassTime_Complete,
            ExecuteBattle_Complete,
            BattleResult_Complete,
            BattleInit_Complete,
            BattleDeploy_Complete,
            Tick,
            ShowTopBar,
            ToggleTopBar,
            Touch,
            SetLoginWarning,
            StartBattle,
            TeamSetupScreenSetSelectedUnit,
            TeamSetupScreenSetEnemyUnit,
            TeamSetupScreenClickSelectedUnit,
            TeamSetupScreenClickCollectionUnit,
            SummonScreenSelectScroll,
            SummonScreenAcceptScrollOpening,
            SummonScreenShowSummonResult,
            SummonScreenSkipSummonAnimation,
            PowerUpScreenClickMaterialUnit,
            PowerUpScreenClickSelectedMaterialUnit,
            CharacterCollectionScreenClickCollectionUnit,
            ShowCharacterCollectionInfoPanelTab,
            CharacterCollectionPreviewSkill,
            CharacterCollectionScreenClickMaterialUnit,
            CharacterCollectionScreenClickSelectedMaterialUnit,
            CollectionScreenUpdateEntityId,
            CollectionScreenSetBackgroundFlag,
            SelectChapter,
            SelectLevel,
            TriggerDeath,
            PopulateSkillUI,
            SelectAction,
            SelectTarget,
            AcceptAction,
            ShowTargets,
            HideEntityTargets,
            ShowActionTooltip,
            HideActionTooltip,
            BattleResult,
            BattleInit,
            BattleDeploy,
            BattleForfeit,
            AcceptLoot,
            OpenScroll,
            OpenScroll_Completed,
            Powerup,
            Powerup_Completed,
            Evolve,
            Evolve_Completed,
            AssetBundleLoaded,
            AssetsLoaded,
            AssetLoaderReady,
            CHEAT_MaxLevelAllCharacters,
            CHEAT_AddScrolls,
            CHEAT_UnlockAllLevels,
            CHEAT_RefillEnergy,
            CHEAT_ResetAccount,
            CHEAT_AddTanks,
            CHEAT_UnlockAllLevels_Completed,
            CHEAT_MaxLevelAllCharacters_Completed,
            CHEAT_AddScrolls_Completed,
            CHEAT_RefillEnergy_Completed,
            CHEAT_ResetAccount_Completed,
            CHEAT_AddTank_Completed,
            UITestFlagsLoaded,
            QueueTelemetryEvent,
            TelemetryCompleted,
            ReloadSkillScripts,
            PlaySFX,
            PlayMusic,
            TutorialTrigger,
            RequestTutorialAction,
            DestroyTutorialActions,
            TutorialClicked,
            ProgressTutorial,
            ProgressTutorial_Completed,
            Telemetry_StartTutorialStep,
            Telemetry_CompleteTutorialStep,
            Telemetry_ResourceAmountChanged,
            Telemetry_BattleAction,
            Telemetry_BattleTanks,
            TriggerUltimate,
            Count,
        }

        /// <summary>
        /// A pooled carrier; Arguments is the caller's dictionary itself, handed unchanged to
        /// listeners.
        /// </summary>
        public class QueuedEvent
        {
            public QueuedEventType Type = QueuedEventType.Count;
            public Dictionary<string, object> Arguments;
        }

        /// <summary>
        /// args may be null when the event was queued without arguments.
        /// </summary>
        public delegate void OnEvent(QueuedEventType eventType, Dictionary<string, object> args);
        
        /// <summary>
        /// Only read by DispatchEvent; when true, each event is logged before its listeners run.
        /// </summary>
        private bool PrintEvents = false;

        /// <summary>
        /// Filled by QueueEvent from any thread and only touched under its own lock.
        /// </summary>
        private static Queue<QueuedEvent> _eventQueue = new Queue<QueuedEvent>();
        /// <summary>
        /// Only ProcessEvents touches this queue; it lets dispatch run without holding the shared
        /// queue's lock.
        /// </summary>
        private static Queue<QueuedEvent> _processQueue = new Queue<QueuedEvent>();

        private const int EventPoolInitialSize = 128;
        /// <summary>
        /// Pre-fills 128 events; the pool creates more when empty and keeps every released one.
        /// </summary>
        private static ObjectPool<QueuedEvent> _eventPool = new ObjectPool<QueuedEvent>(EventPoolInitialSize);

        /// <summary>
        /// One combined delegate per type; a value can be null after every callback for that type
        /// was removed.
        /// </summary>
        private static Dictionary<QueuedEventType, OnEvent> _listeners = new Dictionary<QueuedEventType, OnEvent>();

        private static QueuedEventManager _instance = null;

        public QueuedEventManager()
        {
            
        }

        public void Awake()
        {
            // Any second manager removes itself at once, so only the first one drains the static
            // queues.
            if (_instance != null)
            {
                GameObject.DestroyImmediate(this);
                return;
            }
            
            _instance = this;
            // Keeps the manager across scene loads so dispatching continues after a scene change.
            DontDestroyOnLoad(this);
        }

        public void Update()
        {
            ProcessEvents();
        }

        private void ProcessEvents()
        {
            // Pull all events from the shared queue
            lock(_eventQueue)
            {
                // Moving everything into _processQueue keeps the lock short. Events queued while
                // listeners run, including by the listeners themselves, land in _eventQueue and
                // wait for the next Update.
                while(_eventQueue.Count > 0)
                {
                    _processQueue.Enqueue(_eventQueue.Dequeue());
                }
            }

            // Process all events from the personal queue
            while (_processQueue.Count > 0)
            {
                // Dispatch
                QueuedEvent queuedEvent = _processQueue.Dequeue();
                // If a listener throws, the exception leaves Update here. This event is not reset
                // or returned to the pool, and the rest of _processQueue waits for the next frame.
                DispatchEvent(queuedEvent);
                
                // Cleanup
                queuedEvent.Type = QueuedEventType.Count;
                // Clearing the fields drops the reference to the caller's dictionary before the
                // object is reused.
                queuedEvent.Arguments = null;

                // The pool has no locking of its own, so every Get and Release goes through this
                // lock.
                lock(_eventPool)
                {
                    _eventPool.Release(queuedEvent);
                }
            }
        }

        private void DispatchEvent(QueuedEvent queuedEvent)
        {
            if (PrintEvents)
            {
                // Builds e.g. "Queued Event: ShowPopup <[id=5]>" for one argument named id with
                // value 5.
                string eventPrint = string.Format("Queued Event: {0} <", queuedEvent.Type);
                if (queuedEvent.Arguments != null)
                {
                    foreach (var pair in queuedEvent.Arguments)
                    {
                        eventPrint = string.Format("{0}[{1}={2}]", eventPrint, pair.Key, pair.Value);
                    }
                }
                eventPrint = string.Format("{0}>", eventPrint);

                Debug.Log(eventPrint);
            }

            OnEvent onEvent = null;
            // Types with no entry, or with an entry emptied by RemoveListener, are dropped
            // silently.
            if (_listeners.TryGetValue(queuedEvent.Type, out onEvent))
            {
                if (onEvent != null)
                {
                    // Every delegate in the chain runs in the order it was added, all on the
                    // thread running Update.
                    onEvent(queuedEvent.Type, queuedEvent.Arguments);
                }
            }
        }

        /// <summary>
        /// Adds a function to be called when an event of the type eventType is queued.
        /// </summary>
        /// <param name="eventType">Type of event to listen for.</param>
        /// <param name="callback">OnEvent callback function to call when it happens.</param>
        public static void AddListener(QueuedEventType eventType, OnEvent callback)
        {
            // Adding the same callback twice makes it run twice per event.
            if (_listeners.ContainsKey(eventType))
            {
                if (_listeners[eventType] != null)
                {
                    // The key already exists, so we need to combine the new callback with the old
                    _listeners[eventType] = _listeners[eventType] + callback;
                }
                else
                {
                    // The key exists, but is empty
                    _listeners[eventType] = callback;
                }
            }
            else
            {
                // Add the key, and assign it to this event
                _listeners[eventType] = callback;
            }
        }

        /// <summary>
        /// Removes a function to be called when the event of type eventType occurs.
        /// </summary>
        /// <param name="eventType">Type of event to listen for.</param>
        /// <param name="callback">OnEvent callback function to remove from the event callback.</param>
        public static void RemoveListener(QueuedEventType eventType, OnEvent callback)
        {
            if(_listeners.ContainsKey(eventType))
            {
                // Delegate subtraction removes the last matching entry. Removing the only one
                // leaves null under the key, which AddListener and DispatchEvent both handle. A
                // callback that was never added leaves the chain unchanged.
                _listeners[eventType] = _listeners[eventType] - callback;
            }
        }

        /// <summary>
        /// Queues an event with a given type with no arguments.
        /// </summary>
        /// <param name="eventType">Type of event.</param>
        public static void QueueEvent(QueuedEventType eventType)
        {
            // Listeners receive null as args.
            QueueEvent(eventType, null);
        }

        /// <summary>
        /// Queues an event with a given type and single argument
        /// </summary>
        /// <param name="eventType">Type of event</param>
        /// <param name="id">Id of the argument</param>
        /// <param name="value">Value of the argument</param>
        public static void QueueEvent(QueuedEventType eventType, string id, System.Object value)
        {
            // A fresh dictionary is built for each call; a null id makes Add throw before anything
            // is queued.
            Dictionary<string, object> args = new Dictionary<string, object>();
            args.Add(id, value);
            QueueEvent(eventType, args);
        }

        /// <summary>
        /// Queues an event with a given type and multiple arguments
        /// </summary>
        /// <param name="eventType">Type of event</param>
        /// <param name="args">Dictionary of string-value pairs</param>
        public static void QueueEvent(QueuedEventType eventType, Dictionary<string, object> args)
        {
            // Get event from pool
            QueuedEvent queuedEvent = null;
            lock (_eventPool)
            {
                // Returns a pooled event, or a new one when the pool is empty.
                queuedEvent = _eventPool.Get();
            }

            // Assign values
            queuedEvent.Type = eventType;
            // The dictionary is stored by reference, so listeners see any changes the caller makes
            // before dispatch.
            queuedEvent.Arguments = args;

            // Queue event
            lock(_eventQueue)
            {
                // Dispatch happens during a later Update, not here; events leave in the order they
                // were queued.
                _eventQueue.Enqueue(queuedEvent);
            }
        }
    }
}
