/*
 * Floating damage text. Initialize sets the number and color, converts a world point raised by
 * OffsetY into screen space plus ScreenOffsetY, and picks a random upward speed. Update moves the
 * text in screen units, fades it over the last tenth of LifeTime and destroys it.
 */
using Simulation;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
[ExecuteInEditMode]
public class DamageNumber : MonoBehaviour
{
    public Text AmountText;

    public Vector2 VelocityYLimits = new Vector2(1.0f, 2.0f);
    public Vector2 VelocityXZLimits = new Vector2(1.0f, 2.0f);
    public float LifeTime = 2.0f;
    public float OffsetY = 1.0f;
    public float ScreenOffsetY = 1.0f;

    private float _time = 0.0f;
    private Vector3 _position = Vector3.zero;
    private Vector3 _velocity = Vector3.zero;

    public void Initialize(Vector3 position, int amount, Color color)
    {
        if (AmountText != null)
        {
            AmountText.text = amount.ToString();
            AmountText.color = color;
        }

        _position.Set(position.x, position.y + OffsetY, position.z);
        _position = Camera.main.WorldToScreenPoint(_position);
        _position += new Vector3(0.0f, ScreenOffsetY, 0.0f);

        // Starting up to half a second below zero delays the fade by a random amount, so numbers
        // spawned together do not vanish together.
        _time = Random.Range(-0.5f, 0.0f);

        _velocity = new Vector3(0.0f, Random.Range(VelocityYLimits.x, VelocityYLimits.y), 0.0f);

        UpdatePosition();
    }

    void Start()
    {
        UpdatePosition();
    }

    void Update()
    {
        // Motion and age both scale by StateObjectInGame.SpeedScale, so a faster simulation
        // shortens the visible life in real time.
        _position += _velocity * (Time.deltaTime * (float)StateObjectInGame.SpeedScale);

        _time += Time.deltaTime * StateObjectInGame.SpeedScale;

        UpdatePosition();

        float fadeTimer = _time / LifeTime;

        if (fadeTimer > 1.0f)
        {
            DestroyImmediate(gameObject);
        }
        else if (fadeTimer > 0.9f)
        {
            // With LifeTime 2, the fade starts once _time passes 1.8. At fadeTimer 0.95 the alpha
            // is 0.5 and the outline alpha 0.25, and both reach zero at 1.0.
            float alpha = 1.0f - (fadeTimer - 0.9f) / 0.1f;

            CanvasGroup group = GetComponent<CanvasGroup>();
            if (group != null)
            {
                group.alpha = alpha;
            }

            Outline outline = GetComponentInChildren<Outline>();
            if (outline != null)
            {
                outline.effectColor = new Color(outline.effectColor.r, outline.effectColor.g, outline.effectColor.b, alpha * alpha);
            }
        }
    }

    void UpdatePosition()
    {
        Vector3 position = _position;

        transform.position = position;
    }
}
