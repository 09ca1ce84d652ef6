/*
 * Common base for playback segments that act on one entity, holding the visualization and the
 * entity playback.
 */
using UnityEngine;

using Simulation;

public abstract class PlaybackSegment_Base : PlaybackSegment
{
    protected EntityVisualization _entityVisualization;
    protected EntityPlayback _entityPlayback;

    /// <summary>
    /// Hiding the parameterless constructor means every subclass must pass both references, though
    /// either may still be null.
    /// </summary>
    private PlaybackSegment_Base() { }

    public PlaybackSegment_Base(EntityVisualization entityVisualization, EntityPlayback entityPlayback)
    {
        _entityVisualization = entityVisualization;
        _entityPlayback = entityPlayback;
    }
}
