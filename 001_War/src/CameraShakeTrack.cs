/*
 * Track for camera shake clips bound to an Animator. Building the mixer looks up this track's
 * binding on the owner's PlayableDirector and writes it to every CameraShakeClip. It writes null
 * when nothing is bound, so each build replaces the animator from earlier graphs. The mixer itself
 * comes from DefaultMixerBehaviour.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

[TrackColor(0.857f, 0.658f, 0.244f)]
[TrackClipType(typeof(CameraShakeClip))]
[TrackBindingType(typeof(Animator))]
public class CameraShakeTrack : TrackAsset
{
	public override UnityEngine.Playables.Playable CreateTrackMixer(UnityEngine.Playables.PlayableGraph graph, GameObject go, int inputCount)
	{
		PlayableDirector director = go.GetComponent<PlayableDirector>();

		Animator animator = director.GetGenericBinding(this) as Animator;

		foreach (var clip in GetClips())
		{
			CameraShakeClip shakeClip = clip.asset as CameraShakeClip;
			if (shakeClip)
			{
				shakeClip.animator = animator;
			}
		}

		ScriptPlayable<DefaultMixerBehaviour> playable = ScriptPlayable<DefaultMixerBehaviour>.Create(graph, inputCount);

		return playable;
	}

	public override void GatherProperties(PlayableDirector director, IPropertyCollector driver)
	{
		base.GatherProperties(director, driver);
	}
}
