/*
 * Pulses this object's alpha and uniform scale together along a sine wave over time.
 */
using UnityEngine;

public class TouchToStartText : MonoBehaviour
{
    public float MinAlpha;
    public float MaxAlpha;
    public float MinScale;
    public float MaxScale;
    public float Frequency;

    void Update()
    {
        // Maps the sine into 0..1: at t 0 both values sit at their minimum, and one full cycle
        // lasts 2π / Frequency seconds.
        var t = Mathf.Sin(Time.time * Frequency) * 0.5f + 0.5f;
        var alpha = MinAlpha + t * (MaxAlpha - MinAlpha);
        var scale = MinScale + t * (MaxScale - MinScale);

        var canvasGroup = GetComponent<CanvasGroup>();
        if (canvasGroup != null)
        {
            canvasGroup.alpha = alpha;
        }
        transform.localScale = new Vector3(scale, scale, scale);
    }
}
