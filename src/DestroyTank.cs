/*
 * Breaks a tank model apart. Each child piece's rigidbody is made dynamic and pushed by an
 * explosion force and a random torque, and a scorch mark is placed on the ground. Optionally, a
 * coroutine later shrinks the pieces away and destroys the whole object. The blast happens once
 * from Update when BlowOnSpawn is set, or by calling BlowTank directly.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DestroyTank : MonoBehaviour
{
	public GameObject ScorchMarkPrefab = null;

	public bool BlowOnSpawn = false;
	public bool CleanUpDebris = false;
	public float CleanupDelay = 0.5f;

	public Vector2 ForceRange;

	private bool _doOnce = false;
	private float _scaleOutFactor = 1.0f;

	public void Update()
	{
		// _doOnce limits the blast to a single frame.
		if(BlowOnSpawn && _doOnce == false)
		{
			_doOnce = true;

			BlowTank();

		}
	}

	public void BlowTank()
	{
		for (int i = 0; i < this.transform.childCount; ++i)
		{
			var go = this.transform.GetChild(i).gameObject;

			var rb = go.GetComponent<Rigidbody>();
			rb.isKinematic = false;

			// Blow a tank piece
			Vector3 force = this.transform.position;
			// The blast centre sits below the tank, jittered up to 0.35 units horizontally, so
			// pieces fly upward and slightly sideways.
			force.y = -1.0f;
			Vector2 displace = UnityEngine.Random.insideUnitCircle;
			displace *= 0.35f;
			force.x += displace.x;
			force.z += displace.y;

			float range = UnityEngine.Random.Range(ForceRange.x, ForceRange.y);

			// A radius of 1000 keeps every piece within reach of the blast.
			rb.AddExplosionForce(range, force, 1000.0f);

			Vector3 torque = UnityEngine.Random.insideUnitSphere;
			float strength = UnityEngine.Random.Range(100.0f, 200.0f);
			torque *= strength;

			rb.AddTorque(torque);
		}

		var pos = transform.position;
		// The scorch mark is placed at ground height zero.
		pos.y = 0;
		if (ScorchMarkPrefab != null)
		{
		    var scorch = Instantiate(ScorchMarkPrefab, pos, Quaternion.identity);
		    scorch.transform.localScale *= UnityEngine.Random.Range(0.5f, 1.5f);
		}

		if (CleanUpDebris)
		{
			StartCoroutine("CleanUp");
		}

	}

	IEnumerator CleanUp()
	{
		yield return new WaitForSeconds(CleanupDelay);

		var rbs = gameObject.GetComponentsInChildren<Rigidbody>();
		var currentScale = rbs[0].transform.localScale;
		while(_scaleOutFactor > 0.0f)
		{
			// ScaleOut

			List<GameObject> childrenToDelete = new List<GameObject>();
			for (int i = 0; i < this.transform.childCount; ++i)
			{
				var go = this.transform.GetChild(i).gameObject;

				// Scaling compounds each frame while the factor drops by 0.1 per second, so pieces
				// fall under 0.05 and are deleted long before the factor reaches zero, after about
				// ten seconds.
				go.transform.localScale *= _scaleOutFactor;
				if (go.transform.localScale.x < 0.05f)
				{
					childrenToDelete.Add(go);
				}
			}

			foreach (var go in childrenToDelete)
			{
				DestroyImmediate(go);
			}

			_scaleOutFactor -= Time.deltaTime * 0.1f;
			yield return null;
		}

		// Delete 

		DestroyImmediate(gameObject);

		yield return null;

	}
}
