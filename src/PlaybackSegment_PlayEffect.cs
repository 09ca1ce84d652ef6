/*
 * Spawns a visual effect at Start, and its two finish flags follow the effect's own visual and
 * complete states. The factory passes the target's RayCast locator as the first entity and locator
 * pair and the attacker's Gun0 as the source pair.
 */
using UnityEngine;

using Simulation;


public class PlaybackSegment_PlayEffect : PlaybackSegment_Base
{
    private EntityVisualization.ContextualEntity _entity;
    private Tank.Locator _locator;
    private EntityVisualization.ContextualEntity _sourceEntity;
    private Tank.Locator _sourceLocator;

    private string _entityId = string.Empty;
    private string _targetId = string.Empty;
    private string _effectId = string.Empty;
    private int _targetX = -1;
    private int _targetZ = -1;
    /// <summary>
    /// Stays -1 until Start stores the id returned by PlayEffect.
    /// </summary>
    private int _vfxUID = -1;


    public PlaybackSegment_PlayEffect(EntityVisualization visualization, EntityPlayback entityPlayback, string entityId, string targetId, int targetX, int targetZ, string effectId, EntityVisualization.ContextualEntity entity, Tank.Locator locator, EntityVisualization.ContextualEntity sourceEntity, Tank.Locator sourceLocator)
        : base(visualization, entityPlayback)
    {
        _entityId = entityId;
        _targetId = targetId;
        _targetX = targetX;
        _targetZ = targetZ;
        _effectId = effectId;
        _entity = entity;
        _locator = locator;
        _sourceEntity = sourceEntity;
        _sourceLocator = sourceLocator;

        WaitMode = EWaitMode.WaitNone;
    }

    public override void Start()
    {
        base.Start();

        _vfxUID = _entityVisualization.PlayEffect(_effectId, _entityId, _targetId, _targetX, _targetZ, _entity, _locator, _sourceEntity, _sourceLocator);
    }

    public override void Update(float deltaTime)
    {
        base.Update(deltaTime);

        // The two checks are independent, so visual done can be set frames before complete done.
        if (_entityVisualization.IsVFXVisuallyDone(_vfxUID))
        {
            _isVisuallyDone = true;
        }

        if (_entityVisualization.IsVFXCompletelyDone(_vfxUID))
        {
            _isCompletelyDone = true;
        }
    }
}
