/*
 * Sets or resets a named trigger on the injected animator at most once per behaviour instance
 * through OnBehaviourPlay. If the clip never played, the trigger still fires when the graph stops.
 * A null animator does nothing.
 */
using UnityEngine;
using UnityEngine.Playables;

[System.Serializable]
public class AnimationTriggerBehaviour : PlayableBehaviour
{
	public string trigger;
	public bool setOrReset = true;//true set trigger  false reset trigger
	public Animator animator;
	private bool excuted = false;

	public override void OnGraphStop(Playable playable)
	{
		if (!excuted)
		{
			ExeEvent();
		}
	}

	public override void OnBehaviourPlay(Playable playable, FrameData info)
	{
		if (!excuted)
		{
			ExeEvent();
			excuted = true;
		}
	}

	private void ExeEvent()
	{
		if (animator)
		{
			if (setOrReset)
				animator.SetTrigger(trigger);
			else
				animator.ResetTrigger(trigger);
		}
	}

}
