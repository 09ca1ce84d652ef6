/*
 * Checks an entity's content entry and prefab for setup mistakes, adding each finding to counters
 * and text buffers owned by the caller. Findings are either errors or warnings; each one adds one
 * to its counter and appends a tab-indented line to its buffer. VerifyTankPrintLog wraps a run so
 * that only findings added during that call are logged, which lets a batch caller reuse the same
 * counters and buffers across many entities. Prefab checks run only when the entity data is found,
 * and stop early when the prefab itself cannot be found.
 */
using System.Text;
using UnityEngine;

public class TankVerification
{

	/// <summary>
	/// Starts from zero counters and empty buffers, so everything found for this key is logged.
	/// </summary>
	public static void VerifyTankPrintLog(string key)
	{
		int warnings = 0;
		int errors = 0;
		StringBuilder sbWarnings = new StringBuilder();
		StringBuilder sbErrors = new StringBuilder();

		VerifyTankPrintLog(key, ref warnings, ref sbWarnings, ref errors, ref sbErrors);
	}

	public static void VerifyTankPrintLog(string key, ref int warnings, ref StringBuilder sbWarnings, ref int errors, ref StringBuilder sbErrors)
	{
		// Snapshots of the counters and buffer lengths limit the log to this key's findings. For
		// example, if sbErrors already held 40 characters and this run appends 25, ToString(40,
		// 25) returns only the new text.
		int startWarnings = warnings;
		int startErrors = errors;
		int startWarningsLength = sbWarnings.Length;
		int startErrorsLength = sbErrors.Length;

		VerifyTank(key, ref warnings, ref sbWarnings, ref errors, ref sbErrors);

		int tankWarnings = warnings - startWarnings;
		int tankErrors = errors - startErrors;

		string tankName = key;
		EntityData entityData = GameData.Content.GetData<EntityData>(key);
		if (entityData != null)
		{
			tankName = entityData.Name;
		}

		if (tankWarnings > 0)
		{
			Debug.LogWarning(string.Format("WARNING ({0}) in tank: {1} ({2}){3}", tankWarnings, key, tankName, sbWarnings.ToString(startWarningsLength, sbWarnings.Length - startWarningsLength)));
		}

		if (tankErrors > 0)
		{
			Debug.LogError(string.Format("ERRORS ({0}) in tank: {1} ({2}){3}", tankErrors, key, tankName, sbErrors.ToString(startErrorsLength, sbErrors.Length - startErrorsLength)));
		}

		if (tankWarnings == 0 && tankErrors == 0)
		{
			Debug.Log(string.Format("No errors or warnings in tank: {0} ({1}). Good job!", key, tankName));
		}
	}

	public static void VerifyTank(string key, ref int warnings, ref StringBuilder sbWarnings, ref int errors, ref StringBuilder sbErrors)
	{
		// If no entity data is found, VerifyPrefab returns at once, so a missing entry produces
		// exactly one error.
		EntityData entityData = VerifyEntityData(key, ref warnings, ref sbWarnings, ref errors, ref sbErrors);
		VerifyPrefab(entityData, ref warnings, ref sbWarnings, ref errors, ref sbErrors);
	}

	private static EntityData VerifyEntityData(string key, ref int warnings, ref StringBuilder sbWarnings, ref int errors, ref StringBuilder sbErrors)
	{
		EntityData entityData = GameData.Content.GetData<EntityData>(key);
		if (entityData == null)
		{
			errors++;
			sbErrors.Append(string.Format("\n\tFailed to find EntityData (does this unit exist in GameSparks?"));
		}

		return entityData;
	}

	private static void VerifyPrefab(EntityData entityData, ref int warnings, ref StringBuilder sbWarnings, ref int errors, ref StringBuilder sbErrors)
	{
		if (entityData == null)
		{
			return;
		}

		// The prefab is looked up by the entity's key.
		GameObject entityPrefab = AssetLoader.Instance.GetPrefabByKey(entityData.Key);
		if (entityPrefab == null)
		{
			errors++;
			sbErrors.Append(string.Format("\n\tFailed to find prefab"));
			return;
		}

		// Every check runs even when an earlier one has found errors, so a single run reports
		// every problem at once.
		VerifyTankScript(entityPrefab, ref warnings, ref sbWarnings, ref errors, ref sbErrors);
		VerifyTurretsAndGuns(entityPrefab, ref warnings, ref sbWarnings, ref errors, ref sbErrors);
		VerifySuspension(entityPrefab, ref warnings, ref sbWarnings, ref errors, ref sbErrors);
		VerifyCollision(entityPrefab, ref warnings, ref sbWarnings, ref errors, ref sbErrors);
		VerifyShadow(entityPrefab, ref warnings, ref sbWarnings, ref errors, ref sbErrors);
	}

	private static void VerifyTankScript(GameObject entityPrefab, ref int warnings, ref StringBuilder sbWarnings, ref int errors, ref StringBuilder sbErrors)
	{
		// A missing Tank component is one error and ends only this method's checks; the other
		// prefab checks still run.
		Tank tankScript = entityPrefab.GetComponent<Tank>();
		if (tankScript == null)
		{
			errors++;
			sbErrors.Append(string.Format("\n\tFailed to find tank script"));
			return;
		}

		// Missing treads only give a warning, while any missing locator is an error.
		if (tankScript.LeftTread == null || tankScript.RightTread == null)
		{
			warnings++;
			sbWarnings.Append(string.Format("\n\tMissing tank treads"));
		}

		if (tankScript.TopLocator == null || tankScript.CenterLocator == null || tankScript.BaseLocator == null)
		{
			errors++;
			sbErrors.Append(string.Format("\n\tMissing locators (top, center or base)"));
		}

		if (tankScript.ExhaustLocators.Count == 0)
		{
			warnings++;
			sbWarnings.Append(string.Format("\n\tMissing exhaust locators"));
		}

		if (tankScript.ColoredMeshes.Length == 0)
		{
			errors++;
			sbErrors.Append(string.Format("\n\tMissing colored meshes"));
		}
		else
		{
			// Each empty slot gives its own warning. A filled slot is checked in order for a
			// material, then a shader, then a shader named exactly "Custom/Tank", and only the
			// first failure is reported.
			for (int i = 0; i < tankScript.ColoredMeshes.Length; ++i)
			{
				if (tankScript.ColoredMeshes[i] == null)
				{
					warnings++;
					sbWarnings.Append(string.Format("\n\tEmpty colored mesh (make sure the array contains no empty slots)"));
					continue;
				}

				MeshRenderer coloredMesh = tankScript.ColoredMeshes[i];
				if (coloredMesh.sharedMaterial == null)
				{
					errors++;
					sbErrors.Append(string.Format("\n\tColored mesh missing material"));
				}
				else if (coloredMesh.sharedMaterial.shader == null)
				{
					errors++;
					sbErrors.Append(string.Format("\n\tColored mesh material missing a shader (huh??)"));
				}
				else if (!coloredMesh.sharedMaterial.shader.name.Equals("Custom/Tank"))
				{
					errors++;
					sbErrors.Append("\n\tIncorrect shader on colored mesh (Please use \"Custom/Tank\")");
				}
			}
		}
	}

	private static void VerifyTurretsAndGuns(GameObject entityPrefab, ref int warnings, ref StringBuilder sbWarnings, ref int errors, ref StringBuilder sbErrors)
	{
		// Turrets are optional; having none is not a finding.
		Turret[] turrets = entityPrefab.GetComponentsInChildren<Turret>();
		if (turrets != null && turrets.Length > 0)
		{
			for (int i = 0; i < turrets.Length; ++i)
			{
				if (turrets[i].TurretObject == null)
				{
					errors++;
					sbErrors.Append(string.Format("\n\tMissing turret object in turret with index {0}", turrets[i].Index));
				}

				// Every pair is compared in both directions, so a shared index is reported from
				// both sides: two turrets with index 1 add two errors.
				for (int j = 0; j < turrets.Length; ++j)
				{
					if (j != i && turrets[i].Index == turrets[j].Index)
					{
						errors++;
						sbErrors.Append(string.Format("\n\tDuplicate turret index {0}", turrets[i].Index));
					}
				}
			}
		}

		Gun[] guns = entityPrefab.GetComponentsInChildren<Gun>();
		// At least one gun is required.
		if (guns == null || guns.Length < 1)
		{
			errors++;
			sbErrors.Append(string.Format("\n\tMissing guns"));
		}
		else
		{
			for (int i = 0; i < guns.Length; ++i)
			{
				if (guns[i].BarrelObject == null)
				{
					errors++;
					sbErrors.Append(string.Format("\n\tMissing barret object in gun with index {0}", guns[i].Index));
				}

				for (int j = 0; j < guns.Length; ++j)
				{
					if (j != i && guns[i].Index == guns[j].Index)
					{
						errors++;
						sbErrors.Append(string.Format("\n\tDuplicate gun index {0}", guns[i].Index));
					}
				}

				// A turret-mounted gun needs some turret whose Index equals the gun's TurretIndex.
				if (guns[i].TurretMounted)
				{
					bool foundTurret = false;
					for (int j = 0; j < turrets.Length; ++j)
					{
						if (turrets[j].Index == guns[i].TurretIndex)
						{
							foundTurret = true;
							break;
						}
					}

					if (!foundTurret)
					{
						errors++;
						sbErrors.Append(string.Format("\n\tGun index {0} marked as turret mounted, but failed to find turret with index {1}", guns[i].Index, guns[i].TurretIndex));
					}
				}
			}
		}
	}

	private static void VerifySuspension(GameObject entityPrefab, ref int warnings, ref StringBuilder sbWarnings, ref int errors, ref StringBuilder sbErrors)
	{
		Suspension[] suspensions = entityPrefab.GetComponentsInChildren<Suspension>();
		// Exactly one suspension is accepted; zero and more than one are both errors.
		if (suspensions == null || suspensions.Length == 0)
		{
			errors++;
			sbErrors.Append(string.Format("\n\tMissing suspension"));
		}
		else if (suspensions.Length > 1)
		{
			errors++;
			sbErrors.Append(string.Format("\n\tToo many suspensions (supports only one)"));
		}
		else
		{
			Suspension suspension = suspensions[0];
			if (suspension.SuspensionObject == null)
			{
				errors++;
				sbErrors.Append(string.Format("\n\tMissing suspension object"));
			}
		}
	}

	private static void VerifyCollision(GameObject entityPrefab, ref int warnings, ref StringBuilder sbWarnings, ref int errors, ref StringBuilder sbErrors)
	{
		Collider[] colliders = entityPrefab.GetComponentsInChildren<Collider>();
		if (colliders == null || colliders.Length == 0)
		{
			errors++;
			sbErrors.Append(string.Format("\n\tMissing colliders"));
		}
		else
		{
			// Layers are looked up by name; LayerMask.NameToLayer returns -1 for a name that is
			// not defined, and then no collider matches that layer.
			int selectTankLayer = LayerMask.NameToLayer(SelectTarget.TouchTankLayer);
			int tankCollisionLayer = LayerMask.NameToLayer(EntityPlayback.CollisionTankLayer);
			string tankTag = Tank.ChassiTag;

			int selectTankCount = 0;
			int selectTankSphereCount = 0;
			int tankTagCount = 0;
			int tankTagBoxCount = 0;
			int tankCollisionCount = 0;
			// One pass counts colliders on the select layer and those whose GameObject has a
			// SphereCollider, colliders on the collision layer, and colliders with the chassis tag
			// along with those whose GameObject has a BoxCollider.
			for (int i = 0; i < colliders.Length; ++i)
			{
				if (colliders[i].gameObject.layer == selectTankLayer)
				{
					selectTankCount++;
					SphereCollider sphereCollider = colliders[i].gameObject.GetComponent<SphereCollider>();
					if (sphereCollider != null)
					{
						selectTankSphereCount++;
					}
				}

				if (colliders[i].gameObject.layer == tankCollisionLayer)
				{
					tankCollisionCount++;
				}

				if (colliders[i].gameObject.CompareTag(tankTag))
				{
					tankTagCount++;
					BoxCollider boxCollider = colliders[i].gameObject.GetComponent<BoxCollider>();
					if (boxCollider != null)
					{
						tankTagBoxCount++;
					}
				}
			}

			// The tag rule needs exactly one tagged collider, and it must be a box. With no tagged
			// box the message depends on whether anything is tagged; with a tagged box but more
			// than one tagged collider, the message depends on whether more than one of them is a
			// box.
			if (tankTagBoxCount == 0)
			{
				errors++;
				if (tankTagCount == 0)
				{
					sbErrors.Append(string.Format("\n\tMissing box collider with \"{0}\" tag", tankTag));
				}
				else
				{
					sbErrors.Append(string.Format("\n\tCollider with \"{0}\" tag needs to be a BoxCollider", tankTag));
				}
			}
			else if (tankTagCount > 1)
			{
				errors++;
				if (tankTagBoxCount > 1)
				{
					sbErrors.Append(string.Format("\n\tToo many box colliders with \"{0}\" tag (there can be only one)", tankTag));
				}
				else
				{
					sbErrors.Append(string.Format("\n\tToo many colliders with \"{0}\" tag (remove tag from all except the BoxCollider)", tankTag));
				}
			}

			// The same rule as the tag check, applied to the select layer with a SphereCollider in
			// place of the BoxCollider.
			if (selectTankSphereCount == 0)
			{
				errors++;
				if (selectTankCount == 0)
				{
					sbErrors.Append(string.Format("\n\tMissing sphere collider with \"{0}\" layer", SelectTarget.TouchTankLayer));
				}
				else
				{
					sbErrors.Append(string.Format("\n\tCollider with \"{0}\" layer needs to be a SphereCollider", SelectTarget.TouchTankLayer));
				}
			}
			else if (selectTankCount > 1)
			{
				errors++;
				if (selectTankSphereCount > 1)
				{
					sbErrors.Append(string.Format("\n\tToo many sphere colliders with \"{0}\" layer (there can only be one)", SelectTarget.TouchTankLayer));
				}
				else
				{
					sbErrors.Append(string.Format("\n\tToo many colliders with \"{0}\" layer (remove layer from all except the SphereCollider)", SelectTarget.TouchTankLayer));
				}
			}

			// Collision-layer colliders: none is an error, one is a warning, and two or more pass.
			if (tankCollisionCount == 0)
			{
				errors++;
				sbErrors.Append(string.Format("\n\tMissing colliders with \"{0}\" layer (should be at least two)", EntityPlayback.CollisionTankLayer));
			}
			else if (tankCollisionCount < 2)
			{
				warnings++;
				sbWarnings.Append(string.Format("\n\tToo few colliders with \"{0}\" layer (should be at least two)", EntityPlayback.CollisionTankLayer));
			}
		}
	}

	private static void VerifyShadow(GameObject entityPrefab, ref int warnings, ref StringBuilder sbWarnings, ref int errors, ref StringBuilder sbErrors)
	{
		// Renderers are gathered from the whole hierarchy; a shadow is a renderer whose material
		// is named exactly "Shadow".
		MeshRenderer[] meshes = entityPrefab.GetComponentsInChildren<MeshRenderer>();

		if (meshes == null || meshes.Length == 0)
		{
			errors++;
			sbErrors.Append(string.Format("\n\tFailed to find any meshes in tank while looking for a shadow. This is probably bad..."));
			return;
		}

		int shadowCount = 0;
		for (int i = 0; i < meshes.Length; ++i)
		{
			// Renderers without a shared material are skipped.
			if (meshes[i].sharedMaterial != null && meshes[i].sharedMaterial.name.CompareTo("Shadow") == 0)
			{
				shadowCount++;
			}
		}

		// Exactly one shadow is accepted; zero and more than one are both errors.
		if (shadowCount == 0)
		{
			errors++;
			sbErrors.Append(string.Format("\n\tMissing shadow"));
		}
		else if(shadowCount > 1)
		{
			errors++;
			sbErrors.Append(string.Format("\n\tMore than one shadow found"));
		}
	}
}
