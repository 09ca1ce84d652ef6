using UnityEngine;

/// <summary>
/// Test driver that drives, pushes and fires the first Tank found in the scene, stepping it each
/// frame itself.
/// </summary>
public class TankTest : MonoBehaviour
{
	public Tank TankObject;

	private bool _driving = false;

	public float ForceSize = 500;

	public void Start()
	{
		Tank[] tanks = FindObjectsOfType<Tank>();

		if (tanks != null && tanks.Length > 0)
		{
			TankObject = tanks[0];
		}	
	}

	private void Update()
	{
		if (TankObject != null)
		{
			if (_driving)
			{
				UpdateDriving();
			}

			// The tank only advances when this calls TankUpdate, so it keeps moving even while
			// driving is off.
			TankObject.TankUpdate(Time.deltaTime);
		}
	}

	public void ApplyForce()
	{
		if (TankObject != null)
		{
			TankObject.ApplyForce(ForceSize);
		}
	}

	public void Shoot()
	{
		if (TankObject != null)
		{
			TankObject.Fire(0);
		}
	}

	public void ToggleDriving()
	{
		if (TankObject != null)
		{
			if (_driving)
			{
				// Turning driving off sends the tank back to grid cell (1,0).
				TankObject.Move(new Pos2d(1, 0));
				_driving = false;
			}
			else
			{
				_driving = true;
			}
		}
	}

	private void UpdateDriving()
	{
		// A new target is issued only once the previous move has finished, so the tank shuttles
		// between cells (1,0) and (1,2) (Move drives in from the tile behind, which column 0 lacks).
		if (TankObject != null && !TankObject.IsMoving())
		{
			Pos2d gridPosition = new Pos2d();
			int gridX, gridY;
			GridVisualizationHelpers.GetGridPositionFromWorldPosition(TankObject.GetPosition(), out gridX, out gridY);

			if (gridX == 1 && gridY == 0)
			{
				gridPosition = new Pos2d(1, 2);
			}
			else
			{
				gridPosition = new Pos2d(1, 0);
			}

			TankObject.Move(gridPosition);
		}
	}
}
