/// <summary>
/// Barrier that starts only when nothing is active or finishing, and is fully done the moment it
/// starts.
/// </summary>
public class PlaybackSegment_WaitForAll : PlaybackSegment {

    public PlaybackSegment_WaitForAll() {
        WaitMode = EWaitMode.WaitAll;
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
