/*
 * Spins the object by RotateAmount degrees per second on each axis.
 */
using UnityEngine;

public class VFXPlaceholder : MonoBehaviour
{
    public Vector3 RotateAmount;

	private void Update()
    {
        transform.Rotate(RotateAmount * Time.deltaTime);
    }
}
