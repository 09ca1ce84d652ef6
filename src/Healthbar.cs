/*
 * A screen-space unit bar that follows a world object. Setters store health, level, element color,
 * sprite and action-bar timing, and Update copies them into the UI every frame. Update also eases
 * the health slider toward the current health and reprojects the bar from the reference object.
 * Buff icons are parented under BuffListPanel, and the target indicator is toggled on and off.
 */
using UnityEngine;
using UnityEngine.UI;

public class Healthbar : MonoBehaviour
{
    public Slider Slider;
    public Slider SkillSlider;
    public Text CurrentHealthText;
    public Text MaxHealthText;
    public Text LevelText;
    public Image HealthbarImage;
    public Image ElementImage;
    public TankTargetIndicator TargetIndicator;
    public GameObject BuffListPanel;
    public Vector3 WorldOffset = new Vector3(0.0f, 0.5f, 0.0f);
    public Vector3 ScreenOffset = new Vector3(0.0f, 0.0f, 0.0f);

    public float InterpolationSpeed = 0.2f;

    private GameObject _referenceObject;

    private int _maxHealth;
    private int _currentHealth;
    private float _visualHealth;
    private int _level;

    /// <summary>
    /// This is the fill of the skill slider, kept in the range 0..1. The ActionBar setter clamps to
    /// that range, and UpdateActionBar recomputes it from frame counts.
    /// </summary>
    private float _actionBar = 1.0f;

    private Sprite _healthBarGraphics;
    private Color _elementColor = Color.white;

    private int _currentFrame;
    private int _nextActionFrame;
    private int _totalActionBarLength = 100;

    public int MaxHealth
    {
        get { return _maxHealth; }
        set { _maxHealth = value; }
    }

    public float ActionBar
    {
        get { return _actionBar; }
        set { _actionBar = Mathf.Min(Mathf.Max(value, 0.0f), 1.0f); }
    }

    public int Level
    {
        get { return _level; }
        set { _level = value; }
    }

    public Color ElementColor
    {
        set { _elementColor = value; }
    }

    public Sprite HealthBarGraphics
    {
        set { _healthBarGraphics = value; }
    }

    public void SetReferenceObject(GameObject referenceObject)
    {
        _referenceObject = referenceObject;
    }

    /// <summary>
    /// The icon is reparented without keeping its world position, so it lays out inside the buff
    /// panel. With no panel, the object is left where it is.
    /// </summary>
    public void AddBuff(GameObject buffGO)
    {
        if (BuffListPanel != null)
        {
            buffGO.transform.SetParent(BuffListPanel.transform, false);
        }
    }

    public void SetTargetIndication(TankTargetIndicator.ElementalAdvantage elementalAdvantage, int advantageValue)
    {
        if (TargetIndicator != null)
        {
            TargetIndicator.Initialize(elementalAdvantage, advantageValue);

            TargetIndicator.gameObject.SetActive(true);
        }
    }

    public void HideTargetIndication()
    {
        if (TargetIndicator != null)
        {
            TargetIndicator.gameObject.SetActive(false);
        }
    }

    public void Start()
    {
        HideTargetIndication();
    }

    public void OnDestroy()
    {
        
    }

    public int GetCurrentHealth()
    {
        return _currentHealth;
    }

    public void SetCurrentHealth(int health, bool snap = false)
    {
        // Only negative health is clamped here; the upper clamp to MaxHealth happens in Update.
        // Passing snap skips the easing, so the slider jumps straight to the new value.
        _currentHealth = Mathf.Max(health, 0);
        if (snap)
        {
            _visualHealth = _currentHealth;
        }
    }

    public void SetActionBarValues(int currentFrame, int nextActionFrame, int totalActionBarLength)
    {
        _currentFrame = currentFrame;
        _nextActionFrame = nextActionFrame;
        _totalActionBarLength = totalActionBarLength;

        UpdateActionBar();
    }

    public void SetCurrentFrame(int currentFrame)
    {
        _currentFrame = currentFrame;

        UpdateActionBar();
    }

    private void UpdateActionBar()
    {
        // Example: with the next action at frame 150, the current frame at 100 and a length of
        // 100, 50 frames remain, giving 0.5 and a half-full bar. A length of 0 or less leaves the
        // bar empty. Once the current frame passes the action frame, the bar stays full.
        int actionFramesRemaining = _nextActionFrame - _currentFrame;

        float framesBeforeAction = 1.0f;
        if (_totalActionBarLength > 0)
        {
            framesBeforeAction = (float)actionFramesRemaining / (float)_totalActionBarLength;
        }

        _actionBar = Mathf.Clamp01(1.0f - framesBeforeAction);
    }

    public void Update()
    {
        // InterpolationSpeed is the share of the gap closed per 60 fps frame, scaled by the
        // simulation speed.
        float interpolation = 1.0f - Mathf.Pow(1.0f - InterpolationSpeed, (StateObjectInGame.SpeedScale * Time.deltaTime) * 60.0f);

        _visualHealth += (_currentHealth - _visualHealth) * interpolation;

        // The clamp comes after the easing, so this frame eases toward the unclamped value while
        // the text shows the clamped one.
        _currentHealth = Mathf.Clamp(_currentHealth, 0, _maxHealth);

        if (CurrentHealthText != null)
        {
            CurrentHealthText.text = _currentHealth.ToString();
        }

        if (MaxHealthText != null)
        {
            MaxHealthText.text = _maxHealth.ToString();
        }

		if (LevelText != null)
		{
			LevelText.text = _level.ToString();
		}
		if (ElementImage != null)
		{
			ElementImage.color = _elementColor;
		}
		if (HealthbarImage != null)
		{
			HealthbarImage.sprite = _healthBarGraphics;
		}

		if (Slider != null)
        {
            float percent = 0.0f;
            // With MaxHealth 0, the slider shows empty instead of dividing by zero.
            if (_maxHealth > 0)
            {
                percent = _visualHealth / (float)_maxHealth;
            }
            Slider.value = percent;
        }

        if (SkillSlider != null)
        {
            SkillSlider.value = _actionBar;
        }

        if (_referenceObject != null)
        {
            // Each frame this projects a point WorldOffset above the reference object into screen
            // coordinates, then shifts it by ScreenOffset in screen units.
            transform.position = Camera.main.WorldToScreenPoint(_referenceObject.transform.position + WorldOffset);
            transform.position += ScreenOffset;
        }
    }
}
