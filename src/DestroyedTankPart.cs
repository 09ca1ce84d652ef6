/*
 * Gives a loose piece of a destroyed tank its look and its first motion. SetElementalGradient
 * swaps the material's "_Gradient" texture. ApplyForce throws the part's Rigidbody with an
 * explosion push from a jittered origin and adds a random spin.
 */
using UnityEngine;

public class DestroyedTankPart : MonoBehaviour {

	public Rigidbody Rigidbody;
    public MeshRenderer MeshRenderer;

    const string _textureGradientString = "_Gradient";

    public void SetElementalGradient(Texture elementalGradient)
    {
        if (MeshRenderer != null)
        {
            MeshRenderer.material.SetTexture(_textureGradientString, elementalGradient);
        }
    }

    public void ApplyForce(ForceData forceData)
    {
        // Jitters the blast origin by up to one unit in the horizontal plane, with the circle's y
        // going to world z, so parts from one blast scatter differently.
        Vector2 randomDirection = Random.insideUnitCircle;
        Vector3 position = forceData.Position;
        position.x += randomDirection.x;
        position.z += randomDirection.y;
        float explosionForce = Random.Range(forceData.ForceRange.x, forceData.ForceRange.y);

        Rigidbody.AddExplosionForce(explosionForce,
                                    position,
                                    forceData.ExplosionRange,
                                    forceData.UpwardsModifier);

        // A random axis inside the unit sphere, scaled by a magnitude picked from
        // TorqueForceRange, gives an impulse spin of random direction and strength.
        randomDirection = Random.insideUnitSphere;
        float forceValue = Random.Range(forceData.TorqueForceRange.x, forceData.TorqueForceRange.y);
        randomDirection *= forceValue;
        Rigidbody.AddTorque(randomDirection, ForceMode.Impulse);
    }
}
