/// <summary>
/// Waits until nothing is active or finishing, then completes fully once the accumulated delta time
/// reaches the given delay.
/// </summary>
public class PlaybackSegment_Delay : PlaybackSegment {
    float _delay;

    public PlaybackSegment_Delay(float delay) {
        _delay = delay;
        WaitMode = EWaitMode.WaitAll;
    }

    public override void Start() {
        base.Start();
    }

    public override void Update(float deltaTime) {
        base.Update(deltaTime);
        if (_timer >= _delay) {
            _isVisuallyDone = true;
            _isCompletelyDone = true;
        }
    }
}
