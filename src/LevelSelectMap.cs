/*
 * Builds the scrolling map of level pins for one world and keeps the selected pin in view.
 * SetWorldIdAndNumber rebuilds the map: it makes one pin per level, places it by index along x and
 * by lane along y, joins the pins' knots in order with string segments, and widens the pin
 * container and background to fit. SelectLevel highlights a pin and moves the container so that
 * pin's index maps to x offset 0, either at once or eased over frames in Update. A pointer press
 * stops the easing so the user can drag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

//=============================================================
// This class controls how the map is utilized in the
// campaign select level screen.
//=============================================================
public class LevelSelectMap : MonoBehaviour
{
    //=============================================================
    // Public Variables
    //=============================================================
    [Header("Variables")]
    public float LaneTop;
    public float LaneBottom;
    /// <summary>
    /// Lane count is at least 2, which keeps the divisor in GetYPosition above zero.
    /// </summary>
    [Range(2, 10)] public int NumberOfLanes;
    public float SpaceBetweenPins;
    public float PinLeftOffset;
    
    /// <summary>
    /// Clamp range for each level's PinRotation, in degrees.
    /// </summary>
    public float MinPinRotationDeg = -20;
    public float MaxPinRotationDeg = 20;
    
    /// <summary>
    /// Per-1/30 s catch-up fraction for scrolling, the same scheme CampaignSelectLevelScreen uses
    /// for its highlight.
    /// </summary>
    public float InterpolationSpeed = 0.2f;
    
    [Header("Prefabs")]
    public LevelSelectPinEntry PinPrefab;
    public LevelSelectStringEntry StringPrefab;
    
    [Header("Containers")]
    public RectTransform PinContainer;
    public GameObject StringContainer;
    
    [Header("Objects")]
    public RectTransform MapBackground;
    public ScrollRect ScrollView;
    
    //=============================================================
    // Private Variables
    //=============================================================
    private string _currentSelectedLevel = string.Empty;
    
    /// <summary>
    /// Pins keyed by level key; their count sets the container width.
    /// </summary>
    private Dictionary<string, LevelSelectPinEntry> _levelInstances = new Dictionary<string, LevelSelectPinEntry>();
    /// <summary>
    /// String segments; they are destroyed with the pins in Clear.
    /// </summary>
    private List<GameObject> _instances = new List<GameObject>();

    private string _worldId;
    private int _worldNumber;
    
    /// <summary>
    /// Container x that puts the selected pin in view: minus its index times SpaceBetweenPins.
    /// </summary>
    private float _scrollTargetX;
    private bool _shouldScroll;
    
    //=============================================================
    // UI Functions
    //=============================================================
    public void OnPointerDown()
    {
        // Stops the automatic scroll at once so it does not fight a user drag; only a new
        // SelectLevel with scrolling restarts it.
        _shouldScroll = false;
    }
    
    //=============================================================
    // Public Functions
    //=============================================================
    public void SetWorldIdAndNumber(string worldId, int worldNumber)
    {
        _worldId = worldId;
        _worldNumber = worldNumber;
        Populate();
    }

    public void Populate()
    {
        Clear();

        // Knots are collected in world.Levels order, so strings follow list order rather than
        // Index order.
        List<Vector2> knotPositions = new List<Vector2>();

        WorldData world = GameData.Content.GetData<WorldData>(_worldId);
        if (world != null && PinContainer != null)
        {
            if (PinPrefab != null)
            {
                foreach (WorldDataLevelData worldLevelData in world.Levels)
                {
                    LevelSelectPinEntry instance = Instantiate(PinPrefab, PinContainer.transform) as LevelSelectPinEntry;
                    if (instance != null)
                    {
                        // A duplicate LevelKey makes Add throw and ends the rebuild.
                        _levelInstances.Add(worldLevelData.LevelKey, instance);

                        instance.Initialize(worldLevelData.LevelKey,
                            worldLevelData.Index,
                            _worldNumber,
                            GetXPosition(worldLevelData.Index),
                            GetYPosition(worldLevelData.LaneNumber),
                            Mathf.Clamp(worldLevelData.PinRotation, MinPinRotationDeg, MaxPinRotationDeg),
                            ShouldPlaceInfoWindowBelowPinHead(worldLevelData.LaneNumber));
                        
                        // The pin has already been placed by Initialize, so the knot position
                        // reflects its position and tilt.
                        knotPositions.Add(instance.GetKnotPosition());
                    }
                }
            }

            // need to readjust after we generate the pins so it spans the distance
            float width = (_levelInstances.Count - 1) * SpaceBetweenPins;
            // With 5 pins and SpaceBetweenPins 200, the width is 4 * 200 = 800, from the first
            // pin's x to the last's.
            PinContainer.sizeDelta = new Vector2(width, PinContainer.sizeDelta.y);

            if (MapBackground != null)
            {
                // Height grows with the world number: world 2 gives Screen.height * (2 * 0.5 + 1),
                // which is twice the screen height. The width adds the background's own x offset.
                MapBackground.sizeDelta = new Vector2(width + Mathf.Abs(MapBackground.anchoredPosition.x), Screen.height * (_worldNumber * 0.5f + 1));
            }
        }
        
        // N knots give N - 1 strings, one between each neighbouring pair; with zero or one knot,
        // none are made.
        for (int i = 0; i < knotPositions.Count - 1; ++i)
        {
            LevelSelectStringEntry instance = Instantiate(StringPrefab, StringContainer.transform) as LevelSelectStringEntry;
            if (instance != null)
            {
                _instances.Add(instance.gameObject);
                instance.Initalize(knotPositions[i], knotPositions[i + 1]);
            }
        }
    }
    
    //=============================================================
    // MonoBehaviour Functions
    //=============================================================
    private void Update()
    {
        LevelSelectPinEntry pinEntry;
        // Scrolls only while the selected level has a pin; otherwise the flag stays set but
        // nothing moves.
        if (_shouldScroll == true && _levelInstances.TryGetValue(_currentSelectedLevel, out pinEntry) == true)
        {
            if (PinContainer != null)
            {
                Vector2 oldPosition = PinContainer.anchoredPosition;

                // Integer 60/2 is 30, so at 30 fps the container closes InterpolationSpeed of the
                // gap each frame.
                float dt = 1 - Mathf.Pow(1 - InterpolationSpeed, Time.deltaTime * (60/2));
                
                oldPosition.x += (_scrollTargetX - oldPosition.x) * dt;

                PinContainer.anchoredPosition = oldPosition;

                // Stops once within 0.02 units, because the exponential ease never reaches the
                // target exactly.
                if (Mathf.Abs(_scrollTargetX - oldPosition.x) < 0.02f)
                {
                    _shouldScroll = false;
                }
            }
            else
            {
                // Without a container there is nothing to move, so the scroll is dropped.
                _shouldScroll = false;
            }
        }
    }

    //=============================================================
    // Private Functions
    //=============================================================
    public void SelectLevel(string levelId, bool shouldScroll)
    {
        LevelSelectPinEntry oldPinEntry;
        // The old pin must be deselected while _currentSelectedLevel still holds its key.
        if (_levelInstances.TryGetValue(_currentSelectedLevel, out oldPinEntry) == true)
        {
            oldPinEntry.SetSelected(false);
        }

        // Stored even when no pin matches, which leaves no pin selected and no scroll.
        _currentSelectedLevel = levelId;

        LevelSelectPinEntry newPinEntry;
        if (_levelInstances.TryGetValue(_currentSelectedLevel, out newPinEntry) == true)
        {
            newPinEntry.SetSelected(true);

            // Index 3 with spacing 200 gives -600, which shifts the container left so pin 3 sits
            // where pin 0 started.
            _scrollTargetX = newPinEntry.LevelIndex * SpaceBetweenPins * -1;
            _shouldScroll = shouldScroll;
            
            // When not scrolling, the container jumps straight to the target.
            if (_shouldScroll == false && PinContainer != null)
            {
                Vector2 position = PinContainer.anchoredPosition;
                position.x = _scrollTargetX;
                PinContainer.anchoredPosition = position;
            }
        }
    }
    
    private void Clear()
    {    
        foreach (KeyValuePair<string, LevelSelectPinEntry> pinEntry in _levelInstances)
        {
            Destroy(pinEntry.Value.gameObject);
        }
        _levelInstances.Clear();

        foreach (GameObject instance in _instances)
        {
            Destroy(instance);
        }
        _instances.Clear();
    }

    private float GetXPosition(int levelIndex)
    {
        // Spacing 200, offset 50, index 3 gives 650.
        return SpaceBetweenPins * levelIndex + PinLeftOffset;
    }

    private float GetYPosition(int laneNumber)
    {
        // Out-of-range lanes are clamped: with 4 lanes, lane 7 becomes 3 and lane -1 becomes 0.
        laneNumber = Mathf.Clamp(laneNumber, 0, NumberOfLanes - 1);
        float range = LaneTop - LaneBottom;
        // LaneTop 300, LaneBottom 0, 4 lanes gives 100 per lane, so lane 2 sits at 200; lane 0 is
        // LaneBottom and the last lane is LaneTop.
        return (range / (NumberOfLanes - 1) * laneNumber) + LaneBottom;
    }

    private bool ShouldPlaceInfoWindowBelowPinHead(int laneNumber)
    {
        // Integer division: 4 lanes put lanes 2 and 3 below, and 5 lanes put lanes 2, 3 and 4
        // below.
        int middleLane = NumberOfLanes / 2;
        return laneNumber >= middleLane;
    }
}
