/*
 * Track for trigger clips bound to an Animator. When its mixer is built, it reads this track's
 * binding from the PlayableDirector on the owner GameObject and copies that animator onto every
 * AnimationTriggerClip, which passes it to its behaviour.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

[TrackColor(0.1f, 0f, 1f)]
[TrackClipType(typeof(AnimationTriggerClip))]
[TrackBindingType(typeof(Animator))]
public class AnimationTriggerTrack : TrackAsset
{
	/// <summary>
	/// Checked by EpisodeAction.IsTrackValid at bind time; an invalid segment mutes the track.
	/// </summary>
	public int segment;

	public override UnityEngine.Playables.Playable CreateTrackMixer(UnityEngine.Playables.PlayableGraph graph, GameObject go, int inputCount)
	{
		PlayableDirector director = go.GetComponent<PlayableDirector>();

		Animator animator = director.GetGenericBinding(this) as Animator;

		foreach (var clip in GetClips())
		{
			AnimationTriggerClip triggerClip = clip.asset as AnimationTriggerClip;
			if (triggerClip && animator)
			{
				triggerClip.animator = animator;
			}
		}

        ScriptPlayable<DefaultMixerBehaviour> playable = ScriptPlayable<DefaultMixerBehaviour>.Create(graph, inputCount);

		return playable;
	}
}
