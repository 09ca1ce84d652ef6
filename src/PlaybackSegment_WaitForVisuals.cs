/*
 * Lighter barrier that waits only until nothing is active, ignores finishing segments, and
 * completes as soon as it starts.
 */
using UnityEngine;

public class PlaybackSegment_WaitForVisuals :PlaybackSegment {

    public PlaybackSegment_WaitForVisuals() {
        WaitMode = EWaitMode.WaitVisual;
    }

    public override void Start() {
        base.Start();
        _isVisuallyDone = true;
        _isCompletelyDone = true;
    }

    public override void Update(float deltaTime) {
        base.Update(deltaTime);
    }
}
