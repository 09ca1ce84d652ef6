/*
 * A death explosion effect that runs after the base positioning. It tints and launches each
 * destroyed tank part with one shared force description, then gives the scorch mark a random
 * texture, yaw and scale. SetElementTexture must be called before Start for the parts to receive
 * the texture.
 */
using System.Collections.Generic;
using UnityEngine;

public class VFXDeathEffect : VFXBase
{
    [Header("Scorch Mark")]
	public MeshRenderer ScorchMark;
	public Vector2 MinMaxYRotation;
	public Vector2Int MinMaxScale;
	public List<string> ScorchMarkKeys;

    [Header("Tank Parts")]
    public Vector2Int TorqueForceRange;
    public Vector2Int ForceRange;
    public float ExplosionRange;
    public float UpwardsModifier;
    public List<DestroyedTankPart> TankParts;

	private Texture _elementTexture;

	public void SetElementTexture(Texture elementTexture)
	{
		_elementTexture = elementTexture;
	}

	protected override void Start_Internal()
	{
		base.Start_Internal();

      ForceData forceData = new ForceData{ Position = gameObject.transform.position, ForceRange = ForceRange, TorqueForceRange = TorqueForceRange, 
        ExplosionRange = ExplosionRange, UpwardsModifier = UpwardsModifier };

		foreach (var part in TankParts)
		{
			part.SetElementalGradient(_elementTexture);
         part.ApplyForce(forceData);
		}

		if (ScorchMark != null && ScorchMarkKeys != null && ScorchMarkKeys.Count > 0)
		{
			// Integer Range excludes the upper bound, so every key index is valid.
			int index = Random.Range(0, ScorchMarkKeys.Count);
			Texture2D texture = AssetLoader.Instance.GetAssetByKey<Texture2D>(ScorchMarkKeys[index]);
			ScorchMark.material.mainTexture = texture;					

			float yRotation = Random.Range(MinMaxYRotation.x, MinMaxYRotation.y);
			ScorchMark.transform.rotation = Quaternion.Euler(0f, yRotation, 0f);

			// The +1 makes the upper bound inclusive, because integer Range excludes it. For
			// example, MinMaxScale (80, 120) picks a whole percent from 80 to 120, and the current
			// scale is multiplied by that value divided by 100.
			int scale = Random.Range(MinMaxScale.x, MinMaxScale.y + 1);
			ScorchMark.transform.localScale = ScorchMark.transform.localScale / 100f * scale;
		}
	}
}
