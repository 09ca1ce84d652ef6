/*
 * Creates a square render texture with sides of Screen.height pixels and a 16-bit depth buffer,
 * and sets it as ModelCamera's target for SummonScreen to display. On a 1920x1080 screen it is
 * 1080x1080.
 */
using UnityEngine;

public class SummonScreenBackdropLocatorUpdate : MonoBehaviour
{
	public Camera ModelCamera;

	private RenderTexture _renderTexture;
	
	private void Awake()
	{
		_renderTexture = new RenderTexture(Screen.height, Screen.height, 16, RenderTextureFormat.ARGB32);
		
		if (ModelCamera != null)
		{
			ModelCamera.targetTexture = _renderTexture;
		}
	}

	private void OnDestroy()
	{
		if (ModelCamera != null)
		{
			ModelCamera.targetTexture = null;
		}
		
		if (_renderTexture != null)
		{
			_renderTexture.Release();
		}
	}

	public RenderTexture GetRenderTarget()
	{
		return _renderTexture;
	}
}
