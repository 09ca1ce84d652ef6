/*
 * Places and tilts one map pin and its attached level info window. Initialize stores the level id,
 * index, world number, position, clamped rotation and a window side, then calls Populate. Populate
 * moves the base to the position, rotates the pin, rotates the head back by the same angle and
 * puts the info window above or below at DistanceFromHeadToWindow. It also passes the level data
 * on to the window. SetSelected forwards selection to the window. GetKnotPosition gives the knot
 * point in the base's parent space, which LevelSelectMap uses to anchor string segments.
 */
using UnityEngine;

//=============================================================
// This class is responsible for handling the graphics that 
// play behind the level information button. Things like 
// rotation, and string positioning are taking care of here
//=============================================================
public class LevelSelectPinEntry : MonoBehaviour
{
    //=============================================================
    // Public Variables
    //=============================================================
    public RectTransform BaseRectTransform;
    public RectTransform PinTransform;
    public RectTransform KnotTransform;
    public RectTransform HeadTransform;

    /// <summary>
    /// Used as the pin's own info window: Populate repositions it and sets its level data, and
    /// SetSelected toggles its highlight.
    /// </summary>
    public LevelInfoWindow LevelInfoWindowPrefab;

    /// <summary>
    /// Vertical distance of the info window from the pin's origin; its sign comes from
    /// _windowPlacementSign.
    /// </summary>
    public float DistanceFromHeadToWindow;
    
    public int LevelIndex
    {
        get { return _levelIndex; }
    }

    //=============================================================
    // Private Variables
    //=============================================================
    private string _levelId;
    private int _levelIndex;
    private int _worldNumber;

    private float _pinRotationDeg;
    /// <summary>
    /// +1 puts the window above and -1 puts it below.
    /// </summary>
    private int _windowPlacementSign;
    
    private Vector2 _position = new Vector2();

    //=============================================================
    // Public Functions
    //=============================================================
    public void Initialize(string levelId, int levelIndex, int worldIndex, float xPosition, float yPosition, float rotation, bool placeWindowBelow)
    {
        _levelId = levelId;
        _levelIndex = levelIndex;
        // LevelSelectMap passes its world number here, so this value is shown as the chapter
        // number.
        _worldNumber = worldIndex;

        _pinRotationDeg = rotation;
        _position.x = xPosition;
        _position.y = yPosition;
        _windowPlacementSign = placeWindowBelow ? -1 : 1;

        Populate();
    }

    public void Populate()
    {
        if (BaseRectTransform != null)
        {
            BaseRectTransform.anchoredPosition = _position;
        }

        if (PinTransform != null)
        {
            // Sets world-space rotation, so the tilt holds regardless of parent rotation.
            PinTransform.rotation = Quaternion.Euler(0, 0, _pinRotationDeg);
        }

        if (HeadTransform != null)
        {
            // Local rotation opposite to the pin's tilt, so a head under the pin ends up level.
            HeadTransform.localRotation = Quaternion.Euler(0, 0, -1 * _pinRotationDeg);
        }

        if (LevelInfoWindowPrefab != null)
        {
            RectTransform rectTransform = LevelInfoWindowPrefab.GetComponent<RectTransform>();

            if (rectTransform != null)
            {
                rectTransform.anchoredPosition = new Vector2(0, DistanceFromHeadToWindow * _windowPlacementSign);
            }
            
            // The window is set up again on every Populate, which also deselects it.
            LevelInfoWindowPrefab.SetLevelKeyLevelIndexWorldNumber(_levelId, _levelIndex, _worldNumber);
        }
    }

    public void SetSelected(bool value)
    {
        if (LevelInfoWindowPrefab != null)
        {
            LevelInfoWindowPrefab.Select = value;
        }
    }

    public Vector2 GetKnotPosition()
    {
        Vector2 offset = Vector2.zero;
        
        if (KnotTransform != null)
        {
            // Only the knot's distance from its parent origin is used, not its direction; the
            // offset is rebuilt from the pin rotation.
            float length = KnotTransform.anchoredPosition.magnitude;
            // Rotates (0, length) counter-clockwise by the pin angle: 0° gives (0, length) and 90°
            // gives (-length, 0).
            offset.x = -1 * Mathf.Sin(Mathf.Deg2Rad * _pinRotationDeg) * length;
            offset.y = Mathf.Cos(Mathf.Deg2Rad * _pinRotationDeg) * length;
        }
        
        // Reads the base position without a null check, so BaseRectTransform must be assigned.
        return BaseRectTransform.anchoredPosition + offset;
    }
}
