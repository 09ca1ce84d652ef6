/// <summary>
/// Base for one step of a Playback. Start resets the timer and Update adds each delta to it, while
/// subclasses set the visually-done and completely-done flags. CanStart checks the wait mode:
/// WaitNone, the default, starts at once; WaitVisual waits until there are no active segments;
/// WaitAll also waits until there are no finishing ones.
/// </summary>
public abstract class PlaybackSegment {
    public enum EWaitMode {
        WaitNone,
        WaitVisual,
        WaitAll
    }

    EWaitMode _waitMode;
    protected bool _isVisuallyDone;
    protected bool _isCompletelyDone;

    protected float _timer;

    public EWaitMode WaitMode {
        get { return _waitMode; }
        set { _waitMode = value; }
    }

    public bool IsVisuallyDone { get { return _isVisuallyDone; } }
    public bool IsCompletelyDone { get { return _isCompletelyDone; } }

    public virtual void Start() {
        _timer = 0;
    }

    public virtual void Update(float deltaTime) {
        _timer += deltaTime;
    }

    public virtual void Destroy() {
    }

    public bool CanStart(Playback parent) {
        switch (_waitMode) {
            case EWaitMode.WaitNone:
                return true;
            case EWaitMode.WaitVisual:
                return !parent.HasActiveSegments();
            case EWaitMode.WaitAll:
                return !parent.HasActiveSegments() && !parent.HasFinishingSegments();
        }

        return true;
    }
}
