/*
 * Simulates a damped spring on two tilt axes and applies it as the local rotation of
 * SuspensionObject, also while in edit mode. Impulses add velocity scaled by 1/Mass. Each Update
 * pulls the displacement back toward zero, decays the velocity and clamps the displacement to
 * ±MaxDisplacement. Index 0 becomes Euler X and index 1 Euler Z, both in degrees.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class Suspension : MonoBehaviour {
	
	public GameObject SuspensionObject;
    public float Stiffness = 30.0f;
    public float Dampening = 0.015f;
	public float MaxDisplacement = 1.0f;
	public float Mass = 40f;
	
	private float[] _displacement = new float[] {0f,0f};
	private float[] _velocity = new float[] {0f,0f};
	
	private void Update() {
		for ( int i = 0; i < 2; ++i )
		{
			_velocity[i] -= _displacement[i] * Stiffness * Time.deltaTime;
			// Damping is defined per 1/60 s, so the decay does not depend on frame rate. With the
			// default 0.015, the factor is 0.985 per frame at 60 fps and 0.985² ≈ 0.970 per frame
			// at 30 fps.
			_velocity[i] *= Mathf.Pow( 1 - Dampening, Time.deltaTime * 60f );
			_displacement[i] += _velocity[i] * Time.deltaTime;
			
			if ( _displacement[i] < -MaxDisplacement ) 
			{
				_displacement[i] = -MaxDisplacement;
				// At the lower stop, only velocity heading back toward zero is kept, so the axis
				// does not keep pressing into the limit.
				_velocity[i] = Mathf.Max(0, _velocity[i]);
			}
			else if ( _displacement[i] > MaxDisplacement )
			{
				_displacement[i] = MaxDisplacement;
				_velocity[i] = Mathf.Min(0, _velocity[i]);
			}
		}
		
		
		if ( SuspensionObject != null )
		{
			// rotate object
			Quaternion rotation = Quaternion.Euler(_displacement[0],0,_displacement[1]);
			SuspensionObject.transform.localRotation = rotation;
			
		}
	}
	
	private void ApplyImpulse(float x, float z) {
		// Worked example: the default magnitude of 500 with a Mass of 40 adds 12.5 degrees per
		// second to the axis.
		_velocity[0] += x/Mass;
		_velocity[1] += z/Mass;	
	}
	
	/// <summary>
	/// Applies an impulse in a random direction
	/// </summary>
	public void ApplyRandomImpulse(float magnitude = 500f) {
		Vector3 force = new Vector3(0, 0, magnitude);
		force = Quaternion.Euler(0, UnityEngine.Random.Range(0f,360f), 0) * force;		
		
		ApplyImpulse( force.x, force.z );
	}
	
	/// <summary>
	/// Applies an impulse in a given world space direction.
	/// </summary>	
	public void ApplyWorldSpaceImpulse(Vector3 worldDirection, float magnitude = 500f) {		
		if ( SuspensionObject != null ) {
			Vector3 force = SuspensionObject.transform.InverseTransformDirection(worldDirection );
			// Flattening to the local horizontal plane and normalising means only the direction
			// counts. A purely vertical direction normalises to zero and adds no impulse.
			force.Set(force.x, 0, force.z);
			force.Normalize();
			force *= magnitude;
			
			// Local z feeds the X-axis tilt and negated local x feeds the Z-axis tilt, so the
			// object tilts about the axis perpendicular to the push.
			ApplyImpulse(
				force.z,
				-force.x
			);
			
		}
	}
}
