/*
 * Shows a navigation screen with details for the player's current unit. OnShow and the
 * CollectionScreenUpdateEntityId event both read GameData.Player.CurrentUnit into _entityId and
 * call Populate, which rebuilds only when that id differs from _loadedEntityId. A rebuild sets the
 * fade image fully opaque and requests a backdrop; the backdrop callback spawns the 3D
 * visualization, queues the background-flag event and starts FadeIn. The title group and a new
 * tank-info group are filled at once, without waiting for that callback. Spawned objects go into
 * _instances so that Clear, run on hide or before a reload, can destroy them, unload the backdrop
 * and reset the loaded id.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CollectionInfoScreen : NavigationScreen
{
    /// <summary>
    /// _entityId is the unit requested and _loadedEntityId is the unit on screen; an empty string
    /// means nothing is loaded.
    /// </summary>
    private string _entityId = string.Empty;
    private string _loadedEntityId = string.Empty;
    private string _entityName = string.Empty;

    [Header("Groups")]
    public GameObject EquipmentGroup;
    public CollectionInfoTitleGroup TitleGroup;
    public CollectionInfoTankInfoGroup TankInfoPrefab;
    public GameObject TankInfoSlot;
    public CollectionInfoEntityVisualization TankVisualization;
    public CanvasGroup FadeInImageCanvasGroup;
    public float FadeInTime = 0.5f;

    /// <summary>
    /// The objects this screen owns; Clear destroys them.
    /// </summary>
    private List<GameObject> _instances = new List<GameObject>();

    /// <summary>
    /// Stays -1 until a backdrop has been requested; Clear hands it to UnloadBackdrop.
    /// </summary>
    private int _loadedBackdropUid = -1;

    public override void OnCreated()
    {
        // The listener is added when the screen is created and removed in OnDestroy, so a
        // destroyed screen gets no more update events.
        Prilalio.Events.QueuedEventManager.AddListener(Prilalio.Events.QueuedEventManager.QueuedEventType.CollectionScreenUpdateEntityId, OnUpdateEntityId);
    }

    void OnDestroy()
    {
        Prilalio.Events.QueuedEventManager.RemoveListener(Prilalio.Events.QueuedEventManager.QueuedEventType.CollectionScreenUpdateEntityId, OnUpdateEntityId);
    }

    public override void OnShow()
    {
        _entityId = GameData.Player.CurrentUnit;

        Populate();
    }

    public void Populate()
    {
        // An inactive screen returns without recording the id, so the same id is built by a later
        // call.
        if (!gameObject.activeSelf)
        {
            return;
        }
        // Only reload if the loaded tank isn't the same
        if (!_loadedEntityId.Equals(_entityId))
        {
            // Clear runs only when a different unit is already on screen.
            if (!string.IsNullOrEmpty(_loadedEntityId))
            {
                Clear();
            }

            if (FadeInImageCanvasGroup != null)
            {
                // The image covers the screen fully opaque until FadeIn, started in the backdrop
                // callback, fades it out.
                FadeInImageCanvasGroup.gameObject.SetActive(true);
                FadeInImageCanvasGroup.alpha = 1.0f;
            }

            if (!string.IsNullOrEmpty(_entityId))
            {
                PlayerData_Entity playerEntity = GameData.Player.GetEntityData(_entityId);
                EntityData entityData = null;
                if (playerEntity != null)
                {
                    entityData = GameData.Content.GetData<EntityData>(playerEntity.Key);
                    if (entityData != null)
                    {
                        _entityName = entityData.Name;

                        // The visualization is built inside this callback and so appears only when
                        // the backdrop manager calls back; the lambda captures entityData, and the
                        // returned uid is kept for Clear.
                        _loadedBackdropUid = BackdropManager.Instance.LoadBackdrop("CollectionInfoBackdrop", delegate (bool success)
                        {
                            if (TankVisualization != null)
                            {
                                CollectionInfoEntityVisualization instance = Instantiate(TankVisualization, Vector3.zero, Quaternion.identity);
                                if (instance != null)
                                {
                                    _instances.Add(instance.gameObject);
                                    instance.SetEntity(entityData.Key, EnumHelpers.GetElementFromString(entityData.ElementKey));
                                }
                            }

                            SetBackgroundFlag();

                            StartCoroutine("FadeIn");
                        });
                    }
                }

                // This runs even when entityData is null because the content lookup failed, and
                // the title group then only runs its own Clear.
                if (TitleGroup != null)
                {
                    TitleGroup.Populate(playerEntity, entityData);
                }

                // Initialize has to come before SetEntityId, because the stats and skill panels
                // fill only the rows that Initialize created.
                if (TankInfoSlot != null && TankInfoPrefab != null)
                {
                    CollectionInfoTankInfoGroup instance = Instantiate(TankInfoPrefab, TankInfoSlot.transform);
                    if (instance != null)
                    {
                        _instances.Add(instance.gameObject);
                        instance.Initialize();
                        instance.SetEntityId(_entityId);
                    }
                }

                // The id is marked loaded even if the lookups above failed, so the same id is not
                // tried again until Clear resets it.
                _loadedEntityId = _entityId;
            }
        }
    }

    public override void OnHide()
    {
        Clear();
    }

    /// <summary>
    /// Resetting _loadedEntityId forces the next Populate to rebuild, for example when the screen
    /// is shown again for the same unit after OnHide.
    /// </summary>
    private void Clear()
    {
        BackdropManager.Instance.UnloadBackdrop(_loadedBackdropUid, null);

        foreach (GameObject instance in _instances)
        {
            Destroy(instance);
        }
        _instances.Clear();

        _loadedEntityId = string.Empty;
    }

    public override string GetTitle()
    {
        return _entityName;
    }

    /// <summary>
    /// The event arguments are ignored; the id is always read again from CurrentUnit.
    /// </summary>
    private void OnUpdateEntityId(Prilalio.Events.QueuedEventManager.QueuedEventType eventType, Dictionary<string, object> args)
    {
        _entityId = GameData.Player.CurrentUnit;

        Populate();
    }

    /// <summary>
    /// The entity is looked up again from _entityId as it stands when the backdrop callback runs,
    /// and its faction is queued under the "faction" key.
    /// </summary>
    private void SetBackgroundFlag()
    {
        PlayerData_Entity playerEntity = GameData.Player.GetEntityData(_entityId);
        EntityData entityData = null;
        if (playerEntity != null)
        {
            entityData = GameData.Content.GetData<EntityData>(playerEntity.Key);
            if (entityData != null)
            {
                Dictionary<string, object> eventData = new Dictionary<string, object>();
                eventData["faction"] = entityData.Faction;
                Prilalio.Events.QueuedEventManager.QueueEvent(Prilalio.Events.QueuedEventManager.QueuedEventType.CollectionScreenSetBackgroundFlag, eventData);
            }
        }
    }

    /// <summary>
    /// Alpha falls in a straight line from 1 to 0 over FadeInTime; with 0.5 seconds and 0.2 seconds
    /// gone it is 0.6. If FadeInTime is 0 or less the loop is skipped and the image is hidden at
    /// once.
    /// </summary>
    private IEnumerator FadeIn()
    {
        float time = 0.0f;
        while (time < FadeInTime)
        {
            time += Time.deltaTime;
            if (FadeInImageCanvasGroup != null)
            {
                float alphaValue = Mathf.Clamp01(1.0f - (time / FadeInTime));
                FadeInImageCanvasGroup.alpha = alphaValue;
            }

            yield return new WaitForEndOfFrame();
        }

        if (FadeInImageCanvasGroup != null)
        {
            FadeInImageCanvasGroup.alpha = 0.0f;
            FadeInImageCanvasGroup.gameObject.SetActive(false);
        }
    }
}
