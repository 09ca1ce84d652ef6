/*
 * Drives one star icon with four looks (none, silver, gold, empty), switching either at once or
 * through Animator triggers. SetState records the highlight glow, then either updates the icons
 * directly or asks PlayAnimation for a transition trigger chosen from the old and new state. In
 * the animated case the icons are refreshed only once AnimationDone is called. Initialize runs
 * lazily from both Start and SetState, so SetState works even before Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class PowerUpStar : MonoBehaviour
{
    public Image GoldStarIcon;
    public Image SilverStarIcon;
    public Image EmptyStarIcon;
    public GameObject StarGlow;
    public enum State
    {
        None,
        Silver,
        Gold,
        Empty
    }

    private State _state = State.None;
    private bool _highlight = false;
    private Animator _animator;
    private bool _initialized = false;
    private int _index = -1;

    public void Start()
    {
        Initialize();
    }

    private void Initialize()
    {
        if (!_initialized)
        {
            _animator = GetComponent<Animator>();
            _initialized = true;
        }
    }

    public void SetIndex(int index)
    {
        _index = index;
    }

    public void SetState(State state, bool highlight, bool animate)
    {
        Initialize();
        _highlight = highlight;
        if (!animate)
        {
            _state = state;
            UpdateIconImage();
        }
        else
        {
            // PlayAnimation must run before _state is overwritten, since it picks the transition
            // trigger from the state being left.
            PlayAnimation(state);
            _state = state;
        }
        if (StarGlow != null)
        {
            StarGlow.SetActive(_highlight);
        }
    }

    private void UpdateIconImage()
    {
        // Icons change only when all three images are assigned; None, like any unlisted value,
        // hides all three.
        if (GoldStarIcon != null && SilverStarIcon != null && EmptyStarIcon != null)
        {
            switch (_state)
            {
                case State.Silver:
                    GoldStarIcon.gameObject.SetActive(false);
                    SilverStarIcon.gameObject.SetActive(true);
                    EmptyStarIcon.gameObject.SetActive(false);
                    break;
                case State.Gold:
                    GoldStarIcon.gameObject.SetActive(true);
                    SilverStarIcon.gameObject.SetActive(false);
                    EmptyStarIcon.gameObject.SetActive(false);
                    break;
                case State.Empty:
                    GoldStarIcon.gameObject.SetActive(false);
                    SilverStarIcon.gameObject.SetActive(false);
                    EmptyStarIcon.gameObject.SetActive(false);
                    break;
                default:
                    GoldStarIcon.gameObject.SetActive(false);
                    SilverStarIcon.gameObject.SetActive(false);
                    EmptyStarIcon.gameObject.SetActive(false);
                    break;
            }
        }

        if (_animator != null)
        {
            // None has no trigger, so the animator is left untouched for it.
            var triggerName = string.Empty;
            switch (_state)
            {
                case State.Silver:
                    triggerName = "SetSilver";
                    break;
                case State.Gold:
                    triggerName = "SetGold";
                    break;
                case State.Empty:
                    triggerName = "SetEmpty";
                    break;
            }
            if (!string.IsNullOrEmpty(triggerName))
            {
                _animator.SetTrigger(triggerName);
            }
        }
    }

    /// <summary>
    /// Only four transitions have triggers: Empty to Silver, Empty to Gold, Gold to Silver and
    /// Silver to Gold. Any other pair applies the new state at once, including staying in the same
    /// state, moving to Empty or starting from None. So does a missing Animator.
    /// </summary>
    private void PlayAnimation(State newState)
    {
        if (_animator == null)
        {
            _state = newState;
            UpdateIconImage();
            return;
        }

        var triggerName = string.Empty;
        if (_state == State.Empty)
        {
            if (newState == State.Silver)
            {
                triggerName = "EmptyToSilver";
            }
            else if (newState == State.Gold)
            {
                triggerName = "EmptyToGold";
            }
        }
        else if (_state == State.Gold && newState == State.Silver)
        {
            triggerName = "GoldToSilver";
        }
        else if (_state == State.Silver && newState == State.Gold)
        {
            triggerName = "SilverToGold";
        }

        if (string.IsNullOrEmpty(triggerName))
        {
            _state = newState;
            UpdateIconImage();
        }
        else
        {
            _animator.SetTrigger(triggerName);
        }
    }

    /// <summary>
    /// Refreshes the icons and fires the matching Set trigger for the current state; SetState
    /// stores the new state right after firing a transition trigger, so a later call here shows the
    /// target look.
    /// </summary>
    public void AnimationDone()
    {
        UpdateIconImage();
    }
}
