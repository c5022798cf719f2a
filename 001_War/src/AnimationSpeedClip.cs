/*
 * Clip asset that creates an AnimationSpeedBehaviour playable cloned from its serialized template,
 * so each clip's speed settings reach playback; clips may blend.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

[System.Serializable]
public class AnimationSpeedClip : PlayableAsset, ITimelineClipAsset
{
	public AnimationSpeedBehaviour template = new AnimationSpeedBehaviour();

	public ClipCaps clipCaps
	{
		get { return ClipCaps.Blending; }
	}

	public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
	{
		var playable = ScriptPlayable<AnimationSpeedBehaviour>.Create(graph, template);
		return playable;
	}
}
