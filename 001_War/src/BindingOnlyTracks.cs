/*
 * Tracks that only the binders (BattleTracksBinding, UIAssistant) name. They hold what the binders
 * write; their effects on the card are not part of these scripts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using War.Battle;

[TrackBindingType(typeof(BattleActorNode))]
public class CardDissolveTrack : TrackAsset
{
}

[TrackBindingType(typeof(BattleActorNode))]
public class GraynessTrack : TrackAsset
{
}

[TrackBindingType(typeof(BattleActorNode))]
public class HudTrack : TrackAsset
{
}

[TrackClipType(typeof(FlashClip))]
[TrackBindingType(typeof(BattleActorNode))]
public class FlashTrack : TrackAsset
{
	public int segment;
	public TrackBindingStamp bindingStamp;
}

public class FlashClip : PlayableAsset
{
	/// <summary>
	/// The nodes to flash, written by the binder from the action's targets.
	/// </summary>
	[NonSerialized] public List<BattleActorNode> nodes;

	public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
	{
		return ScriptPlayable<DefaultMixerBehaviour>.Create(graph);
	}
}

public class EventTrack : TrackAsset
{
	public int segment;
	[NonSerialized] public EpisodeAction bindEpisode;
}

[TrackBindingType(typeof(Transform))]
public class CrazingTrack : TrackAsset
{
	[NonSerialized] public BattleActorNode source;
}
