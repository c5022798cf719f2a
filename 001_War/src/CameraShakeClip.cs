/*
 * Clip asset that clones its shake template into a playable and passes along the animator that
 * CameraShakeTrack copied onto it. The animator is NonSerialized, so it is null until the track
 * sets it at runtime.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

[System.Serializable]
class CameraShakeClip : PlayableAsset, ITimelineClipAsset
{
	public CameraShakeBehaviour template = new CameraShakeBehaviour();
	[System.NonSerialized]
	public Animator animator;

	public ClipCaps clipCaps
	{
		get { return ClipCaps.None; }
	}

	public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
	{
		var playable = ScriptPlayable<CameraShakeBehaviour>.Create(graph, template);
		CameraShakeBehaviour cameraShakeBehaviour = playable.GetBehaviour();

		cameraShakeBehaviour.animator = animator;

		return playable;
	}
}
