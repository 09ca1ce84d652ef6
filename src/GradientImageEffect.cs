/*
 * Bakes Gradient into a 128 by 8 texture and hands it to Material as _GradientTex when the camera
 * image is drawn through it. The texture is rebuilt on Start, and again whenever inspector edits
 * change the gradient at its sample points.
 */
using UnityEngine;

[ExecuteInEditMode]
public class GradientImageEffect : MonoBehaviour
{
    public Material Material;
    public bool Enabled = true;
    public Gradient Gradient = new Gradient();
    Texture2D _texture;
    int _width = 128;
    int _height = 8;
    Gradient _oldGradient = new Gradient();
    bool _forceUpdate = true;

    void Start()
    {
        if (_texture == null)
        {
            _texture = new Texture2D(_width, _height);
        }

        // The keys are copied here; the first UpdateTexture still fills the texture because the
        // first fill is forced.
        _oldGradient.SetKeys(Gradient.colorKeys, Gradient.alphaKeys);
        UpdateTexture();
    }

    void UpdateTexture()
    {
        // OnValidate can run before Start, when no texture exists yet, so nothing is built until
        // Start creates it.
        if (Gradient != null && _texture != null && _oldGradient != null)
        {
            // Five samples, at 0, 0.25, 0.5, 0.75 and 1, decide whether the gradient changed.
            if (_forceUpdate || !GradientComparer.Equal(Gradient, _oldGradient, 5))
            {
                _forceUpdate = false;
                _oldGradient.SetKeys(Gradient.colorKeys, Gradient.alphaKeys);

                Color[] colors = new Color[_width * _height];

                for (int i = 0; i < _height; i++)
                {
                    for (int j = 0; j < _width; j++)
                    {
                        // Every row is the same; column j maps to j / 127, so the first column is
                        // 0 and the last is exactly 1.
                        colors[j + (_width * i)] = Gradient.Evaluate((float)j / (_width - 1));
                    }
                }

                _texture.SetPixels(colors);
                _texture.Apply();

                Debug.Log("Updated Gradient Texture");
            }
        }
    }

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        if (Enabled && Material != null)
        {
            Material.SetTexture("_GradientTex", _texture);

            Graphics.Blit(source, destination, Material);
        }
        else
        {
            Graphics.Blit(source, destination);
        }
    }

    void OnValidate()
    {
        UpdateTexture();
    }
}
