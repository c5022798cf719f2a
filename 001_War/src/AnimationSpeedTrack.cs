/*
 * Timeline track for AnimationSpeedClip clips, bound to a BattleActorNode that each clip's
 * behaviour receives as player data. The mixer comes from DefaultMixerBehaviour, and
 * GatherProperties adds nothing beyond the base track.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

[TrackColor(0.368f, 0.458f, 0.024f)]
[TrackClipType(typeof(AnimationSpeedClip))]
[TrackBindingType(typeof(War.Battle.BattleActorNode))]
public class AnimationSpeedTrack : TrackAsset
{
	public override UnityEngine.Playables.Playable CreateTrackMixer(UnityEngine.Playables.PlayableGraph graph, GameObject go, int inputCount)
	{

		return ScriptPlayable<DefaultMixerBehaviour>.Create(graph, inputCount);
	}

	public override void GatherProperties(PlayableDirector director, IPropertyCollector driver)
	{
		base.GatherProperties(director, driver);
	}
}
