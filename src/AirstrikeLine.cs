/*
 * Drives an airstrike strafing run. On start it moves to the middle column of the team area it
 * stands in and faces along the opposing team's X direction. Each frame it slides a plane shadow
 * between two locators. Once the shadow passes set fractions of its path, it moves a tracer
 * particle object and drops hit effects along a second pair of locators. The plane offset gates
 * the bullet phases, and the hit-effect and tracer offsets feed the visually-done and
 * completely-done flags checked at the end of each update.
 */
using UnityEngine;
using UnityEngine.UI;

public class AirstrikeLine : VFXBase
{
	/// <summary>
	/// Each locator pair marks a start and an end point in local space, and its effect moves along
	/// the straight line between them.
	/// </summary>
	[Header("Bullet Trail")]
	public GameObject	BulletStreakStartLocator;
	public GameObject	BulletStreakEndLocator;
	public GameObject	TracerLinesObject;
	public GameObject	HitEffect;

	[Space(10)]
	[Header("Plane Shadow")]
	public GameObject	PlaneShadowStartLocator;
	public GameObject	PlaneShadowEndLocator;
	public GameObject	PlaneShadowObject;

	// Parameters
	public float	BulletStreakMovementSpeed = 20;		// meters per second
	/// <summary>
	/// Hit effect density along the bullet path; at 1 per meter a 12 m path gets 12 impacts, at 0,
	/// 1, ... 11 m.
	/// </summary>
	public float	BulletsPerMeter = 1;
	/// <summary>
	/// Radius of the random horizontal scatter around each impact point, in world units.
	/// </summary>
	public float	BulletSpreadMagnitude = 5;

	public float	PlaneShadowMovementSpeed = 100;		// meters per second

	[Space(10)]
	[Header("Timing")]
	public float	PlaneProgressTracerLinesStart = 0.5f;
	public float	PlaneProgressHitEffectsStart = 0.5f;
	/// <summary>
	/// Fraction of hit-effect travel at which the visually-done flag is raised.
	/// </summary>
	public float	BulletTrailProgressVisuallyDone = 0.5f;

	/// <summary>
	/// Unit direction, total length and current distance along the plane shadow path; the length
	/// stays 1 if either locator is unassigned.
	/// </summary>
	Vector3	_planeMovementDirection = Vector3.forward;
	float	_planeMovementDistance = 1;
	float	_planeMovementCurrentOffset = 0;

	/// <summary>
	/// Same data for the bullet path; the tracer offset grows without a clamp, while the hit-effect
	/// offset is clamped to the path length.
	/// </summary>
	Vector3	_bulletStreakMovementDirection = Vector3.forward;
	float	_bulletStreakMovementDistance = 1;
	bool	_isTracerLinesActive = false;
	float	_tracerLinesCurrentOffset = 0;
	bool	_isHitEffectsActive = false;
	float	_hitEffectsCurrentOffset = 0;
	ParticleSystem	_tracerLinesParticleSystem;
	/// <summary>
	/// Hit effects spawned so far, so each frame adds only the new ones.
	/// </summary>
	int		_spawnedBullets = 0;

    // Start is called before the first frame update
	protected override void Start_Internal()
	{
		base.Start_Internal();

		int gridZ;
		int gridX;
		GridVisualizationHelpers.GetGridPositionFromWorldPosition(transform.position, out gridX, out gridZ);
		Simulation.Team team = Simulation.GridHelpers.GetTeamAreaFromGridPosition(gridX, gridZ);

		int minX = Simulation.GridHelpers.GetTeamAreaMinX(ClientState.Instance.Game, team);
		int maxX = Simulation.GridHelpers.GetTeamAreaMaxX(ClientState.Instance.Game, team);
		// Integer midpoint, e.g. an area spanning X 0 to 5 gives column 2.
		int middleX = (minX + maxX)/2;

		Vector3 worldPosition;
		GridVisualizationHelpers.GetWorldPositionFromGridPosition(middleX, gridZ, out worldPosition);

		// This will allow us to skip setting world position in the prefab so we can make it belong to any Location node just by making it a child.
		transform.position = worldPosition;

		Simulation.Team enemyTeam = Simulation.TeamHelpers.GetOpposingTeam(team);
		// Turns local forward along world X, with the sign the game reports for the enemy team, so
		// the local-space locator paths run that way.
		transform.rotation = Quaternion.LookRotation(new Vector3(Simulation.GridHelpers.GetTeamForwardSignX(ClientState.Instance.Game, enemyTeam), 0, 0), Vector3.up);

		if (PlaneShadowStartLocator != null && PlaneShadowEndLocator != null)
		{
			// Converting to unit vector		
			_planeMovementDirection = PlaneShadowEndLocator.transform.localPosition - PlaneShadowStartLocator.transform.localPosition;
			_planeMovementDistance = _planeMovementDirection.magnitude;
			_planeMovementDirection.Normalize();
			_planeMovementCurrentOffset = 0;
		}

		if (BulletStreakStartLocator != null && BulletStreakEndLocator != null)
		{
			// Converting to unit vector
			_bulletStreakMovementDirection = BulletStreakEndLocator.transform.localPosition - BulletStreakStartLocator.transform.localPosition;
			_bulletStreakMovementDistance = _bulletStreakMovementDirection.magnitude;
			_bulletStreakMovementDirection.Normalize();
			_isTracerLinesActive = false;
			_tracerLinesCurrentOffset = 0;
			_isHitEffectsActive = false;
			_hitEffectsCurrentOffset = 0;
			_spawnedBullets = 0;
		}

		// The tracer particle system may stay null; every use checks for it.
		if (TracerLinesObject != null)
			_tracerLinesParticleSystem = TracerLinesObject.GetComponentInChildren<ParticleSystem>();

		// Places the objects at their start points, so the first frame already shows them there.
		UpdatePlane();
		UpdateBulletStreak();
	}

    // Update is called once per frame
	protected override void Update_Internal()
	{
		// The plane moves first so the bullet streak sees this frame's plane progress; completion
		// is checked last, against both.
		UpdatePlane();
		UpdateBulletStreak();
		UpdateCompletionCriterias();
	}

	void UpdateCompletionCriterias()
	{
		float planeProgress = _planeMovementCurrentOffset / _planeMovementDistance;
		float hitEffectProgress = _hitEffectsCurrentOffset/_bulletStreakMovementDistance;
		float tracerProgress = _tracerLinesCurrentOffset/_bulletStreakMovementDistance;

		// Once raised, neither flag is cleared here.
		if (hitEffectProgress >= BulletTrailProgressVisuallyDone && _isHitEffectsActive)
		{
			_isVisuallyDone = true;
		}

		// Full completion needs the plane at its end, tracers and hit effects both started and at
		// or past their ends, and the tracer particles no longer playing after Stop.
		if (planeProgress >= 1 && tracerProgress >= 1 && _isTracerLinesActive && hitEffectProgress >= 1 && _isHitEffectsActive)
		{
			// tracer line particles must have finished aswell
			if (_tracerLinesParticleSystem == null || _tracerLinesParticleSystem.isPlaying == false)
			{
				_isCompletelyDone = true;
			}
		}
	}

	void UpdatePlane()
	{
		// Speed is scaled by frame time and _timeScale, then clamped to the path; e.g. speed 100
		// on a 50 m path reaches the end after 0.5 s at scale 1.
		_planeMovementCurrentOffset = Mathf.Clamp(_planeMovementCurrentOffset + Time.deltaTime * _timeScale * PlaneShadowMovementSpeed, 0, _planeMovementDistance);

		if (PlaneShadowObject != null && PlaneShadowStartLocator != null)
		{
			PlaneShadowObject.transform.localPosition = PlaneShadowStartLocator.transform.localPosition + (_planeMovementDirection*_planeMovementCurrentOffset);
		}
	}

	void UpdateBulletStreak()
	{
		// Kept so that Play is called only on the frame the tracers switch on.
		bool wasTracerLineActiveBeforeUpdate = _isTracerLinesActive;

		// Compute planeProgress
		float planeProgress = _planeMovementCurrentOffset / _planeMovementDistance;

		// The activation flags only ever turn on here; Start_Internal resets them.
		if (planeProgress >= PlaneProgressTracerLinesStart)
		{
			_isTracerLinesActive = true;
		}
		if (planeProgress >= PlaneProgressHitEffectsStart)
		{
			_isHitEffectsActive = true;
		}

		// Start the tracer particles when the tracer lines just became active
		if (_isTracerLinesActive && !wasTracerLineActiveBeforeUpdate && _tracerLinesParticleSystem != null)
			_tracerLinesParticleSystem.Play();

		if (_isTracerLinesActive)
		{
			_tracerLinesCurrentOffset += Time.deltaTime * _timeScale * BulletStreakMovementSpeed;

			if (TracerLinesObject != null && BulletStreakStartLocator != null)
				TracerLinesObject.transform.localPosition = BulletStreakStartLocator.transform.localPosition + (_bulletStreakMovementDirection * _tracerLinesCurrentOffset);

			// stop emmiting after travel done
			float bulletStreakProgress = _tracerLinesCurrentOffset / _bulletStreakMovementDistance;
			// From here on Stop is called every frame, because the unclamped offset keeps progress
			// at 1 or above.
			if (bulletStreakProgress >= 1.0f)
			{
				if (_tracerLinesParticleSystem != null)
					_tracerLinesParticleSystem.Stop();
			}
		}

		if (_isHitEffectsActive)
		{
			_hitEffectsCurrentOffset = Mathf.Clamp(_hitEffectsCurrentOffset + Time.deltaTime * _timeScale * BulletStreakMovementSpeed, 0, _bulletStreakMovementDistance);

			// spawn bullets up to that point
			// use _spawnedBullets to track currently spawned bullets

			int shouldHaveBulletIndex = Mathf.FloorToInt(_hitEffectsCurrentOffset * BulletsPerMeter);
			// Starting from the spawned count spawns each impact once, even when several are due
			// in one frame.
			for (int bulletIndex=_spawnedBullets; bulletIndex<shouldHaveBulletIndex; ++bulletIndex)
			{
				float bulletOffsetIntoTravel = bulletIndex/BulletsPerMeter;
				Vector3 point = BulletStreakStartLocator.transform.localPosition + (_bulletStreakMovementDirection * bulletOffsetIntoTravel);
				// Path points are in local space, so they are converted to world space for
				// spawning.
				Vector3 worldPoint = transform.TransformPoint(point);
				AddAttackHitEffect(worldPoint);
				_spawnedBullets++;
			}
		}
	}

	void AddAttackHitEffect(Vector3 position)
	{
		if (HitEffect != null)
		{
			// The scatter is horizontal only; the height is then taken from the ground.
			Vector2 randomCircleOffset = Random.insideUnitCircle;
			randomCircleOffset*=BulletSpreadMagnitude;
			position.x += randomCircleOffset.x;
			position.z += randomCircleOffset.y;

			// Lets try to collide with terrain to find a more accurate height
			Ray ray = new Ray(position + Vector3.up*100, Vector3.down);
			RaycastHit hitInfo;
			if (Physics.Raycast(ray, out hitInfo, 200))
			{
				position = hitInfo.point;
			}

			// The rotation points the effect's forward straight up; the spawned object is not
			// tracked afterwards.
			GameObject grenadeImpact = Instantiate(HitEffect, position, Quaternion.LookRotation(Vector3.up, Vector3.right));
		}
	}
}
