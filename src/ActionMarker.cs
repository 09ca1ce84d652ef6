/*
 * One marker on the action bar. It shows the entity's element colour, portrait and turn number,
 * and eases its anchored x position and scale toward targets set by the bar. Initialize must run
 * before the setters, because it caches the RectTransform, the starting position and the prefab
 * scale. Each frame Update moves the current values a frame-rate-independent fraction of the way
 * to their targets.
 */
using Prilalio.Events;
using Simulation;
using UnityEngine;
using UnityEngine.UI;

public class ActionMarker : MonoBehaviour
{
    public Image TankPortrait;
    public Image ElementColorImage;
    public Text TurnNumberText;

    public Team Team { get { return _team; } }
    public float InterpolationSpeed = 0.1f;

    public int NextAction
    {
        get { return _nextAction; }
        set { _nextAction = value; }
    }

    string _entityId = string.Empty;
    Team _team = Team.None;
    /// <summary>
    /// Absolute tick of the entity's next action; ActionBar sorts and positions markers by it.
    /// </summary>
    int _nextAction;
    RectTransform _rect;

    float _currentX;
    float _targetX;

    float _currentScale = 1.0f;
    float _targetScale = 1.0f;

    /// <summary>
    /// Prefab scale captured in Initialize; _currentScale multiplies it, so 1.3 draws the marker
    /// 30% larger than the prefab.
    /// </summary>
    Vector3 _originalScale = Vector3.one;

    public void Initialize(string entityId, Team team, int nextAction)
    {
        _entityId = entityId;
        _team = team;
        _nextAction = nextAction;

        // Without a RectTransform, x positioning is skipped but scaling still applies.
        _rect = this.gameObject.GetComponent<RectTransform>();
        if (_rect != null)
        {
            _currentX = _rect.anchoredPosition.x;
            _targetX = _rect.anchoredPosition.x;
        }
        _originalScale = this.transform.localScale;

        if (ElementColorImage != null)
        {
            EntityState entityState = EntityHelpers.GetEntityState(ClientState.Instance.Game, _entityId);
            if (entityState != null)
            {
                ElementColorImage.color = ElementHelpers.GetColorFromElement(entityState.Element);
            }
        }

        if (TankPortrait != null)
        {
            Sprite spr = null;
            EntityState entityState = EntityHelpers.GetEntityState(ClientState.Instance.Game, entityId);
            if (entityState != null)
            {
                EntityData data = GameData.Content.GetData<EntityData>(entityState.EntityKey);
                if (data != null)
                {
                    spr = AssetLoader.Instance.GetAssetByKey<Sprite>(data.IconKey);
                }
            }
            TankPortrait.sprite = spr;
        }
    }

    public void Update()
    {
        // Frame-rate independent: with InterpolationSpeed 0.1 and SpeedScale 1, a 60 fps frame
        // gives t = 0.1, while a 30 fps frame gives 1−0.9² = 0.19, the same as two 60 fps steps.
        // SpeedScale speeds up or slows the easing, and InterpolationSpeed 1 jumps straight to the
        // target.
        float t = 1.0f - Mathf.Pow(1.0f - InterpolationSpeed, Time.deltaTime * StateObjectInGame.SpeedScale * 60.0f);
        _currentX += (_targetX - _currentX) * t;
        _currentScale += (_targetScale - _currentScale) * t;

        UpdateTransforms();
    }

    public void SetDesiredX(float x, bool snap)
    {
        _targetX = x;
        if (snap)
        {
            // Snapping sets the current value too, so no easing follows.
            _currentX = x;
        }
        UpdateTransforms();
    }

    public void SetTurnNumber(int number)
    {
        if (TurnNumberText != null)
        {
            TurnNumberText.text = number.ToString();
        }
    }

    public void SetDesiredScale(float scale, bool snap)
    {
        _targetScale = scale;
        if (snap)
        {
            _currentScale = scale;
        }

        UpdateTransforms();
    }

    private void UpdateTransforms()
    {
        if (_rect != null)
        {
            // Only x is driven; y stays pinned at 0 within the group.
            _rect.anchoredPosition = new Vector2(_currentX, 0);
        }
        this.transform.localScale = _originalScale * _currentScale;
    }
}
