/*
 * Fades a full-screen coloured image in or out over a given time in a coroutine, then runs a
 * callback. In starts opaque, ends transparent and hides the object; Out starts transparent and
 * ends opaque with the object left active.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Fader : MonoBehaviour
{

    private Type _fadeType;
    private float _fadeTime;
    public CanvasGroup FadeInImageCanvasGroup;
    public Image Image;

    private Action _callback;

    /// <summary>
    /// The alpha formula in Fade relies on In being 0 and Out being 1.
    /// </summary>
    public enum Type
    {
        In,
        Out
    }

    public void StartFade(Type fadeType, Color color, float FadeTime, Action callback)
    {
        FadeInImageCanvasGroup.gameObject.SetActive(true);
        FadeInImageCanvasGroup.alpha = fadeType == Type.In ? 1.0f : 0.0f;
        Image.color = color;
        _fadeType = fadeType;
        _fadeTime = FadeTime;
        _callback = callback;
        StartCoroutine("Fade");
    }

    private IEnumerator Fade()
    {
        float time = 0.0f;
        while (time < _fadeTime)
        {
            time += Time.deltaTime;

            if (FadeInImageCanvasGroup != null)
            {
                // With In the result is |t/T - 1|, falling from 1 to 0; with Out it is |t/T|,
                // rising from 0 to 1. For T = 2 and t = 0.5, In gives 0.75 and Out gives 0.25.
                float alphaValue = Mathf.Clamp01(Mathf.Abs(time / _fadeTime + (float)_fadeType - 1.0f));
                FadeInImageCanvasGroup.alpha = alphaValue;
            }

            yield return new WaitForEndOfFrame();
        }

        if (FadeInImageCanvasGroup != null)
        {
            FadeInImageCanvasGroup.alpha = _fadeType == Type.In ? 0.0f : 1.0f;
            FadeInImageCanvasGroup.gameObject.SetActive(_fadeType == Type.Out);
            // The callback runs only while the canvas group reference is still set.
            _callback?.Invoke();
        }
    }
}
