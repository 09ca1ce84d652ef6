using UnityEngine;

//=============================================================
// This class creates the red string that is connected to 
// the pins in the chapter select map
//=============================================================
public class LevelSelectStringEntry : MonoBehaviour
{
    //=============================================================
    // Public Variables
    //=============================================================
    public RectTransform BaseRectTransform;
    
    //=============================================================
    // Private Variables
    //=============================================================
    private Vector2 _startPosition;
    /// <summary>
    /// Both ends are in the pin container's coordinate space, which the string container must
    /// share.
    /// </summary>
    private Vector2 _endPosition;
    
    //=============================================================
    // Public Functions
    //=============================================================
    public void Initalize(Vector2 startPosition, Vector2 endPosition)
    {
        _startPosition = startPosition;
        _endPosition = endPosition;
        Populate();
    }

    public void Populate()
    {
        if (BaseRectTransform != null)
        {
            // Set position to the start position
            BaseRectTransform.anchoredPosition = _startPosition;

            // Set width of string so it connects to the next point
            // We can also get the rotation needed to rotate the string correctly here as well
            Vector2 offset = _endPosition - _startPosition;

            // The string's length is the distance between the knots; for a 3 by 4 offset it is 5.
            float width = offset.magnitude;

            // Atan2 gives the direction from start to end in degrees, for example 45 degrees for
            // an offset of 1 by 1.
            float angle = Mathf.Rad2Deg * Mathf.Atan2(offset.y, offset.x);

            // Stretches along x, so the prefab's pivot must sit at its start end for the string to
            // reach the end knot.
            BaseRectTransform.sizeDelta = new Vector2(width, BaseRectTransform.sizeDelta.y);

            // Rotate string towards end position
            BaseRectTransform.Rotate(0, 0, angle);
        }
    }
}
