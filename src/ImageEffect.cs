/*
 * Draws the camera image through Effect when it is set, or copies it unchanged.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ImageEffect : MonoBehaviour
{
    public Material Effect;

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        if (Effect != null)
            Graphics.Blit(source, destination, Effect);
        else
            Graphics.Blit(source, destination);
    }
}
