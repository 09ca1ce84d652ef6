/*
 * Floating text for a world point, projected to screen space each frame. It starts OffsetY above
 * the point with a random sideways speed and upward speed. It falls under gravity 9.82 scaled by
 * game speed and grows up to 20 percent. It fades over the last 30 percent of LifeTime and
 * destroys itself after that.
 */
using UnityEngine;

using UnityEngine.UI;

// Text that appears shortly after the skill is triggered.
[RequireComponent(typeof(CanvasGroup))]
public class SkillText : MonoBehaviour
{
    public Text AmountText;

    private float _time;

    public Vector2 VelocityYLimits = new Vector2(1f, 2f);
    public Vector2 VelocityXZLimits = new Vector2(1f, 2f);

    public float LifeTime = 2f;
    public float OffsetY = 1f;

    private Vector3 _position = Vector3.zero;
    private Vector3 _velocity = Vector3.zero;


    public void Initialize(Vector3 position, string text, bool large)
    {
        if (AmountText != null)
        {
            AmountText.text = text;
            if (large)
            {
                // Integer math makes the size 1.5 times larger, rounded down; for example, 20
                // becomes 30 and 15 becomes 22.
                AmountText.fontSize = AmountText.fontSize * 3 / 2;
            }
        }

        _position.Set(position.x, position.y + OffsetY, position.z);

        float dir = Random.Range(0f, 360f);
        var speed = Random.Range(VelocityXZLimits.x, VelocityXZLimits.y);
        _velocity = new Vector3(Mathf.Sin(dir) * speed, Random.Range(VelocityYLimits.x, VelocityYLimits.y), Mathf.Cos(dir) * speed);

        UpdatePosition();
    }



    void Start()
    {
        _time = 0;
        UpdatePosition();
    }


    void Update()
    {
        // Gravity, movement and age all use SpeedScale, so faster game speed speeds the whole
        // animation.
        _velocity.Set(_velocity.x, _velocity.y - 9.82f * Time.deltaTime * StateObjectInGame.SpeedScale, _velocity.z);
        _position += _velocity * Time.deltaTime * StateObjectInGame.SpeedScale;
        UpdatePosition();
        _time += Time.deltaTime * StateObjectInGame.SpeedScale;

        float t = _time / LifeTime;

        // Scale grows linearly from 1.0 to 1.2 at the end of the lifetime.
        float scale = 1.0f + 0.2f * t;
        transform.localScale = new Vector3(scale, scale, scale);

        if (t > 1.0f)
        {
            DestroyImmediate(gameObject);
        }
        else if (t > 0.7f)
        {
            // Alpha falls linearly from 1 at t 0.7 to 0 at t 1.0; for example, t 0.85 gives 0.5.
            // The outline uses a squared alpha (0.25 at that point), so it fades faster.
            float a = 1.0f - (t - 0.7f) / 0.3f;

            var canvasGroup = GetComponent<CanvasGroup>();
            if (canvasGroup != null)
            {
                canvasGroup.alpha = a;
            }

            var outline = GetComponentInChildren<Outline>();
            if (outline != null)
            {
                outline.effectColor = new Color(outline.effectColor.r, outline.effectColor.g, outline.effectColor.b, a * a);
            }
        }
    }


    private void UpdatePosition()
    {
        Vector3 screenPosition = Camera.main.WorldToScreenPoint(_position);
        transform.position = screenPosition; 
    }
}
