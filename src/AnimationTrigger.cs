/*
 * Fires the configured Animator trigger, and does nothing when the trigger name or the Animator is
 * missing.
 */
using UnityEngine;

public class AnimationTrigger : MonoBehaviour {

	public string TriggerEvent;
	public Animator Animator;

	public void TriggerAnimation()
	{
		if (string.IsNullOrEmpty(TriggerEvent) == false && Animator != null)
			Animator.SetTrigger(TriggerEvent);
	}
}
