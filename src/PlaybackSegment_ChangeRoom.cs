/*
 * Plays the room-transition banner as a handshake over QueuedEventManager. The constructor
 * subscribes to ChangeRoomShowBanner, and Start asks for the room change with
 * ChangeRoomVisualRequest. Only when the banner event arrives does the segment spawn the overlay
 * and give it the level title and room numbers. Update stays idle until then, then tracks the
 * overlay and queues ChangeRoomCompleted once it is completely done. Destroy removes the listener.
 */
using System.Collections.Generic;

using UnityEngine;
using Prilalio.Events;
using Simulation;


public class PlaybackSegment_ChangeRoom : PlaybackSegment_Base
{
    const string _effectId = "RoomTransition";
    private string _levelTitle = null;
    private int _currentRoom;
    private int _maxRoom;
    private int _vfxUID;
    private bool _showBanner;

    public PlaybackSegment_ChangeRoom(EntityVisualization entityVisualization, EntityPlayback entityPlayback, string levelTitle, int currentLevel, int maxRooms)
        : base(entityVisualization, entityPlayback)
    {
        _levelTitle = levelTitle;
        _currentRoom = currentLevel;
        _maxRoom = maxRooms;
        _showBanner = false;

        // WaitAll, unlike the other segment types here, which all set WaitNone.
        WaitMode = EWaitMode.WaitAll;

        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.ChangeRoomShowBanner, OnShowBanner);
    }

    public override void Start()
    {
        base.Start();

        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.ChangeRoomVisualRequest);
    }

    public override void Destroy()
    {
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.ChangeRoomShowBanner, OnShowBanner);
    }

    private void OnShowBanner(QueuedEventManager.QueuedEventType eventType, Dictionary<string, object> args)
    {
        _vfxUID = _entityVisualization.PlayUIOverlayEffect(_effectId);
        // Only a non-null RoomTransition gets the title and numbers; _showBanner is set either
        // way.
        RoomTransition rt = (RoomTransition)_entityVisualization.GetActiveVFXBase(_vfxUID);
        if (rt != null)
        {
            rt.SetLevelAndLevelNumbers(_levelTitle, _currentRoom, _maxRoom);
        }
        
        _showBanner = true;
    }

    public override void Update(float deltaTime)
    {
        // Before the banner event arrives, not even base.Update runs, and neither finish flag can
        // be set.
        if (_showBanner)
        {
            base.Update(deltaTime);

            if (_entityVisualization.IsVFXVisuallyDone(_vfxUID))
            {
                _isVisuallyDone = true;
            }

            if (_entityVisualization.IsVFXCompletelyDone(_vfxUID))
            {
                _isCompletelyDone = true;

                QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.ChangeRoomCompleted);
            }
        }
    }
}
