/*
 * Fires the named trigger on the injected animator when the clip starts playing; null or empty
 * names are skipped.
 */
using UnityEngine;
using UnityEngine.Playables;

[System.Serializable]
public class CameraShakeBehaviour : PlayableBehaviour
{
	public string trigger;
	[System.NonSerialized]
	public Animator animator;

	public override void OnBehaviourPlay(Playable playable, FrameData info)
	{
		if (trigger != null && trigger != string.Empty)
			if (animator)
			{
				animator.SetTrigger(trigger);
			}
	}

}
