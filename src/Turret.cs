using UnityEngine;

[ExecuteInEditMode]
public class Turret : MonoBehaviour
{
	/// <summary>
	/// Degrees; tracking stops once the turret is within this angle of the goal rotation.
	/// </summary>
	private const float AllowedAimingThreshold = 1f;

	public int Index;
	public GameObject TurretObject;
	/// <summary>
	/// The vertical and turn-limit fields are never read by this class, so setting them has no
	/// effect on aiming.
	/// </summary>
	public float MinVerticalTurnAngle;
	public float MaxVerticalTurnAngle;
	public float TrackingSpeed = 100.0f;		// degrees per second
	public float MinTurnAngle = -180f;			// minimum turn allowed from turret base
	public float MaxTurnAngle = 180f;			// maximum turn allowed from turret base

	private bool _tracking = false;
	private Vector3 _targetPosition = Vector3.zero;

	void Update()
	{
		if (_tracking)
		{
			Track(_targetPosition);
		}
	}

	public void SetTarget(Vector3 targetPosition)
	{
		_targetPosition = targetPosition;
		_tracking = true;
	}

	public void SetNoTarget()
	{
		_tracking = false;
	}

	public bool IsAiming()
	{
		return _tracking;
	}

	public Vector3 GetAimDirection()
	{
		return TurretObject.transform.rotation * Vector3.forward;
	}

	// Pointing turret at a world position, converted into the turret's parent transform space.
	private void Track(Vector3 worldPosition)
	{
		if (TurretObject != null)
		{
			// Turret object expected to be a child of base object to determine local space.
			Vector3 aimDirection;
			// With a parent, the target is taken in parent space, which matches localRotation;
			// without one the world offset is used.
			if (TurretObject.transform.parent != null)
			{
				aimDirection = TurretObject.transform.parent.InverseTransformPoint(worldPosition);
			}
			else
			{
				aimDirection = worldPosition - TurretObject.transform.position;
			}

			// We only need to rotate the turret around the Y axis, so the height of the target is ignored.
			aimDirection.Set(aimDirection.x, 0f, aimDirection.z);

			// Calculate the goal quaternion
			Quaternion goalQuaternion = Quaternion.LookRotation(aimDirection, Vector3.up);

			// Turn turret towards goal quaternion at given speed.
			TurretObject.transform.localRotation = Quaternion.RotateTowards(TurretObject.transform.localRotation, goalQuaternion, TrackingSpeed * Time.deltaTime * StateObjectInGame.SpeedScale);

			// Check if we are "close enough", and stop aiming if so.
			float angleFromGoal = Quaternion.Angle(TurretObject.transform.localRotation, goalQuaternion);
			// Tracking also stops at this point, so a moving target needs SetTarget to be called
			// again.
			if(angleFromGoal < AllowedAimingThreshold)
			{
				_tracking = false;
			}
		}
	}
}
