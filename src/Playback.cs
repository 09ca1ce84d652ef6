/*
 * Runs a queue of playback segments as one composite segment, moving each segment through four
 * lists: unstarted, active, finishing and completed. Segments start strictly in the order they
 * were added, and a head segment whose wait mode forbids starting blocks everything behind it. The
 * playback reports itself visually done once nothing is unstarted or active, and completely done
 * once nothing is finishing either.
 */
using System.Collections.Generic;

public class Playback : PlaybackSegment {
    private List<PlaybackSegment> _unstartedSegments = new List<PlaybackSegment>();
    private List<PlaybackSegment> _activeSegments = new List<PlaybackSegment>();
    private List<PlaybackSegment> _finishingSegments = new List<PlaybackSegment>();
    private List<PlaybackSegment> _completedSegments = new List<PlaybackSegment>();

    private List<PlaybackSegment> _tempList = new List<PlaybackSegment>();

    public override void Start() {
    }

    public override void Update(float deltaTime) {
        foreach (PlaybackSegment segment in _activeSegments) {
            segment.Update(deltaTime);
        }

        foreach (PlaybackSegment segment in _finishingSegments) {
            segment.Update(deltaTime);
        }

        // Newly started segments get an Update of zero at once, after the existing ones were
        // advanced, so they do not receive this frame's delta. Because CanStart is checked again
        // for each segment, a segment that has just started counts as active and holds back later
        // segments that wait.
        while (_unstartedSegments.Count > 0 && _unstartedSegments[0].CanStart(this)) {
            PlaybackSegment segment = _unstartedSegments[0];
            segment.Start();
            segment.Update(0f);
            _activeSegments.Add(segment);
            _unstartedSegments.Remove(segment);
        }

        // Transitions are collected into _tempList first, because removing from a list while a
        // foreach is iterating it throws.
        _tempList.Clear();
        foreach (PlaybackSegment segment in _activeSegments) {
            if (segment.IsVisuallyDone) {
                _tempList.Add(segment);
            }
        }

        foreach (PlaybackSegment segment in _tempList) {
            _finishingSegments.Add(segment);
            _activeSegments.Remove(segment);
        }

        _tempList.Clear();
        foreach (PlaybackSegment segment in _finishingSegments) {
            if (segment.IsCompletelyDone) {
                _tempList.Add(segment);
            }
        }

        foreach (PlaybackSegment segment in _tempList) {
            _completedSegments.Add(segment);
            _finishingSegments.Remove(segment);
        }

        _tempList.Clear();

        UpdateDoneFlags();
    }

    public void AddSegment(PlaybackSegment segment) {
        _unstartedSegments.Add(segment);
    }

    private void UpdateDoneFlags() {
        _isVisuallyDone = !HasUnstartedSegments() && !HasActiveSegments();
        _isCompletelyDone = _isVisuallyDone && !HasFinishingSegments();
    }

    public bool HasUnstartedSegments() {
        return _unstartedSegments.Count > 0;
    }
    public bool HasActiveSegments() {
        return _activeSegments.Count > 0;
    }
    public bool HasFinishingSegments() {
        return _finishingSegments.Count > 0;
    }
}
