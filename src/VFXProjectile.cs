/*
 * A projectile effect that travels in a straight line from the source position to the target
 * position. It moves at MovementSpeed scaled by the time scale and sets both completion flags on
 * arrival.
 */
using UnityEngine;

public class VFXProjectile : VFXBase
{
	public float MovementSpeed = 10;

	private float _movementDistance;
	private float _currentMovementDistance;
	private Vector3 _movementDirection = Vector3.one;

	protected override void Start_Internal()
	{
		base.Start_Internal();

		// Relies on Initialize having run. If the source and target are equal, the distance is
		// zero and the projectile finishes on its first update.
		_movementDirection = _position - _sourcePosition;
		_movementDistance = _movementDirection.magnitude;
		_movementDirection.Normalize();
		_currentMovementDistance = 0;

		Quaternion rotation = Quaternion.LookRotation(_movementDirection, Vector3.up);

		transform.position = _sourcePosition;
		transform.rotation = rotation;
	}

	protected override void Update_Internal()
	{
		_currentMovementDistance += Time.deltaTime * _timeScale * MovementSpeed;

		if (_currentMovementDistance >= _movementDistance)
		{
			// The distance is clamped so the final frame lands exactly on the target instead of
			// overshooting it.
			_currentMovementDistance = _movementDistance;
			_isVisuallyDone = true;
			_isCompletelyDone = true;
		}

		transform.position = _sourcePosition + (_movementDirection * _currentMovementDistance);
	}
}
