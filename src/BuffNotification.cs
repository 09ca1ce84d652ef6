/*
 * Shows a buff's icon on screen: Initialize moves the object to the screen projection of a world
 * position and loads the sprite for the buff's key, and Done destroys the object.
 */
using Simulation;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
public class BuffNotification : VFXSelfCleanup
{
    public Image IconImage;

    public void Initialize(Buff buff, Vector3 position)
    {
        Vector3 screenPosition = Camera.main.WorldToScreenPoint(position);

        transform.position = screenPosition;

        if (IconImage != null)
        {
            IconImage.sprite =
                AssetLoader.Instance.GetAssetByKey<Sprite>(EnumHelpers.GetNotificationAssetKeyFromBuff(buff));
        }
    }

    public void Done()
    {
        Destroy(gameObject);
    }
}
