/*
 * A rotatable 3D preview of a tank entity. SetEntity destroys any previous instance, resets the
 * slot to a fixed yaw, instantiates the entity's prefab at the slot's origin and applies the
 * element. Horizontal drags then spin the slot about its up axis. The drag distance is scaled by
 * the ratio of screen width to the canvas reference width, which is computed once in Start.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Simulation;

public class PowerUpEntityVisualization : MonoBehaviour, IDragHandler
{
	public GameObject EntitySlot;
    public float RotationSpeed = 1.0f;

    private GameObject _entityInstance;
    private float _screenWidthRatio;

    void Start()
    {
        _screenWidthRatio = CalcWidthRatio();
    }

	public void SetEntity(string entityId, Element element)
	{
        Clear();
		if(EntitySlot != null)
		{
			GameObject prefab = EntityVisualization.GetTankPrefab(entityId);

			if(prefab != null)
			{
				// The instance is parented with worldPositionStays set to true, then its local
				// position and rotation are reset, so it always sits at the slot's pivot.
				_entityInstance = Instantiate(prefab, EntitySlot.transform, true);
                if(_entityInstance != null)
                {
                    Tank entity = _entityInstance.GetComponent<Tank>();
                    if (entity != null)
                    {
                        entity.SetElement(element);
                    }

                    _entityInstance.transform.localPosition = Vector3.zero;
                    _entityInstance.transform.localRotation = Quaternion.identity;
                }
			}
		}
	}

    private void Clear()
    {
        if (EntitySlot != null)
        {
            // Every new entity starts at a 150-degree yaw, because the earlier rotation from
            // dragging is discarded here.
            EntitySlot.transform.localRotation = Quaternion.Euler(0f, 150f, 0f);
        }

        if (_entityInstance != null)
        {
            Destroy(_entityInstance);
            _entityInstance = null;
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (eventData.delta.x != 0)
        {
            // For example, with a 2160-pixel screen and a 1080 reference width the ratio is 2, so
            // a 50-pixel drag to the right gives 25 and rotates the slot by -25 degrees at
            // RotationSpeed 1.
            float angle = eventData.delta.x / _screenWidthRatio;
            EntitySlot.transform.Rotate(EntitySlot.transform.up, angle * -1f * RotationSpeed);
        }
    }

    private float CalcWidthRatio()
    {
        float ratio = 1f;

        // GameObject.Find returns null when no object named Canvas exists, so this line then
        // throws NullReferenceException. If the canvas has no CanvasScaler, the ratio stays 1.
        CanvasScaler scaler = GameObject.Find("Canvas").gameObject.GetComponent<CanvasScaler>();
        if (scaler != null)
        {
            ratio = Screen.width / scaler.referenceResolution.x;
        }

        return ratio;
    }
}
