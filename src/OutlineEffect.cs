/*
 * Blurs the camera image with two rounds of horizontal and vertical passes, then draws the source
 * through Composite with the blur bound as _BlurTex. When disabled, it copies the image unchanged.
 */
using UnityEngine;

[ExecuteInEditMode]
public class OutlineEffect : MonoBehaviour
{
    public Material GaussVertical;
    public Material GaussHorizontal;
    public Material Composite;

    public bool Enabled = true;

    RenderTexture _intermediate1;
    RenderTexture _intermediate2;

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        RenderImage(source, destination);
    }

    void OnDestroy()
    {
        if (_intermediate1 != null)
        {
            _intermediate1.Release();
        }
        if (_intermediate2 != null)
        {
            _intermediate2.Release();
        }
    }

    protected void RenderImage(RenderTexture source, RenderTexture destination)
    {
        if (Enabled)
        {
            if (_intermediate1 == null)
            {
                // The intermediates take the first source's settings and are kept for later
                // frames; OnDestroy releases them.
                _intermediate1 = new RenderTexture(source);
            }
            if (_intermediate2 == null)
            {
                _intermediate2 = new RenderTexture(source);
            }

            // Each target is discarded before it is overwritten, since its old contents are not
            // read.
            _intermediate1.DiscardContents();
            Graphics.Blit(source, _intermediate1, GaussHorizontal);

            _intermediate2.DiscardContents();
            Graphics.Blit(_intermediate1, _intermediate2, GaussVertical);

            _intermediate1.DiscardContents();
            Graphics.Blit(_intermediate2, _intermediate1, GaussHorizontal);

            _intermediate2.DiscardContents();
            Graphics.Blit(_intermediate1, _intermediate2, GaussVertical);

            // Composite is used without a null check, so it must be set while Enabled is true.
            Composite.SetTexture("_BlurTex", _intermediate2);

            Graphics.Blit(source, destination, Composite);
        }
        else
        {
            Graphics.Blit(source, destination);
        }
    }
}
