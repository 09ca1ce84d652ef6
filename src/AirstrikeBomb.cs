/*
 * Drives an airstrike effect. On start it turns to face along the x axis, in the forward direction
 * of the team opposing the owner of the grid cell under it, and measures a path between two
 * locators. Each update slides a plane shadow along that path and latches the bomb as active once
 * a set fraction is covered. Start_Internal must run first, since it sets the direction and length
 * the updates use.
 */
using System;
using UnityEngine;

public class AirstrikeBomb : VFXBase
{
	[Header("Bomb")]
	public	GameObject 		BombObject;
	public	GameObject 		BombDropLocator;
	
	[Header("Plane Shadow")]
	public	GameObject 		PlaneShadowStartLocator;
	public	GameObject 		PlaneShadowEndLocator;
	public	GameObject 		PlaneShadowObject;
    public	float			PlaneShadowMovementSpeed	= 100.0f;
		
	[Space(10)]
	[Header("Timing")]
    public float PlaneProgressBombDrop          = 0.5f;
    public float BulletTrailProgressVisuallyDone= 0.5f;

    private float _planeMovementCurrentOffset   = 0;
    private bool  _isBombActive					= false;
    
    private Vector3 _planeMovementDirection = Vector3.forward;
    /// <summary>
    /// Without both locators these stay forward and 1, so the offset clamps at 1.
    /// </summary>
    private float   _planeMovementDistance  = 1;

	protected override void Start_Internal()
	{
		base.Start_Internal();
		
		int gridX, gridY;
		GridVisualizationHelpers.GetGridPositionFromWorldPosition(transform.position, out gridX, out gridY);
		Simulation.Team cellOriginTeam			= Simulation.GridHelpers.GetTeamAreaFromGridPosition(gridX, gridY);
		Simulation.Team cellOpposingTeam		= Simulation.TeamHelpers.GetOpposingTeam(cellOriginTeam);
		this.transform.rotation 				= Quaternion.LookRotation(new Vector3(Simulation.GridHelpers.GetTeamForwardSignX(ClientState.Instance.Game, cellOpposingTeam), 0, 0), Vector3.up);
		
		if (PlaneShadowStartLocator != null && PlaneShadowEndLocator != null)
		{
			_planeMovementDirection = PlaneShadowEndLocator.transform.localPosition - PlaneShadowStartLocator.transform.localPosition;
			_planeMovementDistance  = _planeMovementDirection.magnitude;
			
			_planeMovementDirection.Normalize();
			
			_planeMovementCurrentOffset = 0;
		}

		UpdatePlane();
	}

	protected override void Update_Internal()
	{
		UpdatePlane();
        UpdateBombDrop();
		
        UpdateCompletionCriterias();
	}

    void UpdateCompletionCriterias()
    {
    }

    void UpdatePlane()
    {
        // Clamped to the path length so the shadow stops at the end locator. For example, speed
        // 100, timeScale 1 and a 0.02 s frame add 2 units, which finishes a 50-unit path in 25
        // frames.
        _planeMovementCurrentOffset = Mathf.Clamp(_planeMovementCurrentOffset + Time.deltaTime * _timeScale * PlaneShadowMovementSpeed, 0.0f, _planeMovementDistance);

        if (PlaneShadowObject != null && PlaneShadowStartLocator != null)
        {
            PlaneShadowObject.transform.localPosition = PlaneShadowStartLocator.transform.localPosition + _planeMovementDirection * _planeMovementCurrentOffset;
        }
    }

    void UpdateBombDrop()
    {
        bool wasBombActive   = _isBombActive;

        float planeMovementNormalized = _planeMovementCurrentOffset / _planeMovementDistance;
        if (planeMovementNormalized >= PlaneProgressBombDrop)
        {
            _isBombActive   = true;
        }

        if (_isBombActive && !wasBombActive)
        {
        }

        if (_isBombActive)
        {
        }
    }

    void AddAttackHitEffect(Vector3 position)
    {
    }
}
