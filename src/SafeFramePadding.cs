/*
 * Sizes a LayoutElement so it fills the gap between one screen edge and the device safe area, in
 * canvas units. Start reads the safe area once, and SetDimensions clears every size field to -1,
 * then sets only the minimum along the chosen edge plus stretch across it. GetSafeFrameSize does
 * the pixel-to-canvas conversion and can be called on its own.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Any layout element with this attached will be given a fixed width along its attached edge matching the total padding required to get into the safe frame area.
/// Useful for padding out screens on iPhone X type devices.
/// </summary>
[RequireComponent(typeof(LayoutElement))]
public class SafeFramePadding : MonoBehaviour
{
    public enum ScreenEdge
    {
        Left = 0,
        Right = 1,
        Top = 2,
        Bottom = 3
    }

    public ScreenEdge Edge;

    LayoutElement _layoutElement;
    Rect _safeFrame;

    public void Start()
    {
        _layoutElement = GetComponent<LayoutElement>();
        _safeFrame = Screen.safeArea;
        SetDimensions();
    }
    
    private void SetDimensions()
    {
        if(_layoutElement != null)
        {
            _layoutElement.minHeight = -1;
            _layoutElement.minWidth = -1;

            _layoutElement.preferredHeight = -1;
            _layoutElement.preferredWidth = -1;

            _layoutElement.flexibleHeight = -1;
            _layoutElement.flexibleWidth = -1;
            
            Canvas canvas = GetComponentInParent<Canvas>();
            float size = GetSafeFrameSize(canvas, Edge, _safeFrame);

            // Assumes always horizontal.
            switch(Edge)
            {
                case ScreenEdge.Left:
                case ScreenEdge.Right:
                    _layoutElement.minWidth = size;
                    // Side padding has a fixed width and stretches vertically; top and bottom
                    // padding do the reverse.
                    _layoutElement.flexibleHeight = 1;
                    break;

                case ScreenEdge.Top:
                case ScreenEdge.Bottom:
                    _layoutElement.minHeight = size;
                    _layoutElement.flexibleWidth = 1;
                    break;
            }
        }
    }
    
    public static float GetSafeFrameSize(Canvas canvas, ScreenEdge edge)
    {
        return GetSafeFrameSize(canvas, edge, Screen.safeArea);
    }

    public static float GetSafeFrameSize(Canvas canvas, ScreenEdge edge, Rect safeFrame)
    {
        if(canvas != null)
        {
            RectTransform rect = canvas.GetComponent<RectTransform>();
            if(rect != null)
            {
                switch (edge)
                {
                    case ScreenEdge.Left:
                        // Safe-area values are screen pixels, so dividing by scaleFactor gives
                        // canvas units; xMin 88 at scale 2 gives 44.
                        return safeFrame.xMin / canvas.scaleFactor;

                    case ScreenEdge.Right:
                        Vector2 size = rect.sizeDelta;
                        // The inset is canvas width minus the scaled right bound; width 1000, xMax
                        // 1900, scale 2 gives 1000 - 950 = 50.
                        return size.x - (safeFrame.xMax / canvas.scaleFactor);

                    case ScreenEdge.Bottom:
                        // Screen y grows upward, so the bottom inset is yMin and the top inset is
                        // height minus yMax.
                        return safeFrame.yMin / canvas.scaleFactor;

                    case ScreenEdge.Top:
                        return rect.sizeDelta.y - (safeFrame.yMax / canvas.scaleFactor);
                }
            }
        }

        // A null canvas or missing RectTransform yields zero padding.
        return 0;
    }
}
