/*
 * Clip asset that clones its trigger template into a playable and hands the new behaviour the
 * animator stored on the asset. AnimationTriggerTrack writes that animator in CreateTrackMixer,
 * and clips cannot blend.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

[System.Serializable]
public class AnimationTriggerClip : PlayableAsset, ITimelineClipAsset
{
	public AnimationTriggerBehaviour template = new AnimationTriggerBehaviour();

	public ClipCaps clipCaps
	{
		get
		{
			return ClipCaps.None;
		}
	}

	public Animator animator { get; set; }

	public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
	{
		var playable = ScriptPlayable<AnimationTriggerBehaviour>.Create(graph, template);
		AnimationTriggerBehaviour behaviour = playable.GetBehaviour();

		behaviour.animator = animator;

		return playable;
	}
}
