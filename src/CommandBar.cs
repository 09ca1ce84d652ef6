/*
 * Displays one team's mana. OnUpdateMana takes queued UpdateMana events and keeps only those for
 * this Team, setting the number text and a target value. Update then eases the slider toward that
 * target every frame. The listener is added in Start and removed in OnDestroy.
 */
using System.Collections.Generic;
using Prilalio.Events;
using Simulation;
using UnityEngine;
using UnityEngine.UI;

public class CommandBar : MonoBehaviour
{
    public Team Team;
    public Text CurrentManaText;
    public Slider ManaBarSlider;

    public float InterpolationSpeed = 0.2f;

    public const string TeamString = "team";
    public const string CurrentCommandPointsString = "points";

    float _currentMana;
    float _visualMana;

    void Start()
    {
        if (ManaBarSlider != null)
        {
            ManaBarSlider.minValue = 0;
            ManaBarSlider.maxValue = Constants.NbrManaSegments;
            ManaBarSlider.value = 0;
        }
        _currentMana = 0;
        _visualMana = 0;

        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.UpdateMana, OnUpdateMana);
    }

    public void OnDestroy()
    {
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.UpdateMana, OnUpdateMana);
    }

    private void Update()
    {
        // The easing is independent of frame rate. With InterpolationSpeed 0.2 and SpeedScale 1, a
        // 60 fps frame gives exponent 1 and closes 20% of the gap; a 30 fps frame gives 1 - 0.8^2
        // = 36%.
        float interpolation = 1.0f - Mathf.Pow(1.0f - InterpolationSpeed, (StateObjectInGame.SpeedScale * Time.deltaTime) * 60.0f);

        _visualMana += (_currentMana - _visualMana) * interpolation;

        if (ManaBarSlider != null)
        {
            ManaBarSlider.value = _visualMana;
        }
    }

    void OnUpdateMana(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
    {
        Team team = (Team)args[TeamString];
        if (team == Team)
        {
            int totalCommandPoints = (int)args[CurrentCommandPointsString];
            // Points arrive as an int scaled by a million, so 2,500,000 becomes 2.5. The text
            // shows the clamped floor of 2, while the slider target keeps 2.5.
            float currentCommandPoints = totalCommandPoints / 1000000.0f;

            int currentIntCommandPoints = Mathf.Clamp(Mathf.FloorToInt(currentCommandPoints), 0, Constants.NbrManaSegments);
            if (CurrentManaText != null)
            {
                CurrentManaText.text = currentIntCommandPoints.ToString();
            }
            _currentMana = currentCommandPoints;
        }
    }
}
