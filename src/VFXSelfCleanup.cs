using UnityEngine;

/// <summary>
/// Destroys its own GameObject once all particles and animators have finished, instead of waiting
/// for an owner.
/// </summary>
public class VFXSelfCleanup : VFXBase
{
	protected override void Update_Internal()
	{
		bool particleSyncDone = true;
		foreach (var ps in _particleSystems)
		{
			if (ps.isPlaying)
			{
				particleSyncDone = false;
				break;
			}
		}

        bool animationSyncDone = true;
        foreach (var animator in _animators)
        {
            if (AnimatorIsPlaying(animator))
            {
                animationSyncDone = false;
            }
        }

        if (particleSyncDone && animationSyncDone)
		{  
			DestroyImmediate(gameObject);
		}
	}

    bool AnimatorIsPlaying(Animator animator)
    {
        // A state counts as playing while normalizedTime is below 1 (one full pass of the clip); only
        // layer 0 is checked.
        return animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f;
    }
}
