/*
 * Drives the card animator speed of a bound battle actor while a timeline clip plays. On the first
 * frame that has a BattleActorNode with a card, it caches that card's animator and its current
 * speed, and marks the card for an animator speed reset. Each frame it then sets the speed from
 * the curve, or from the fixed speed when the curve is empty. When the graph stops it restores the
 * cached speed.
 */
using UnityEngine;
using UnityEngine.Playables;

[System.Serializable]
public class AnimationSpeedBehaviour : PlayableBehaviour
{
	public float speed = 1;
	public bool revertWhenEnd = true;
	public AnimationCurve speedCurve;
	private Animator animator;
	private float oldSpeed = 1;

	private float inverseDuration;

	public override void OnGraphStart(Playable playable)
	{
		// Precomputed so ProcessFrame can map clip time to 0..1. For example, a 2 s clip at time 1
		// s samples the curve at 0.5.
		inverseDuration = 1.0f / (float)playable.GetDuration();
	}

	public override void ProcessFrame(Playable playable, FrameData info, object playerData)
	{
		if (animator == null)
		{
			War.Battle.BattleActorNode node = playerData as War.Battle.BattleActorNode;
			if (node)
			{
				if (node.card)
				{
					animator = node.card.animator;
					oldSpeed = animator.speed;
					node.card.MarkResetting(War.Battle.CardResetting.ResetAnimatorSpeed);
				}
			}
		}

		if (animator)
		{
			if (speedCurve.length > 0)
			{
				float time = (float)playable.GetTime() * inverseDuration;
				float speed = speedCurve.Evaluate(time);
				animator.speed = speed;
			}
			else
			{
				animator.speed = speed;
			}
		}
	}

	public override void OnGraphStop(Playable playable)
	{
		if (revertWhenEnd && animator)
		{
			animator.speed = oldSpeed;
		}
	}

}
