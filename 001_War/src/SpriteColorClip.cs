/*
 * Carries the runtime node and mask that the track writes, and copies them onto each behaviour it
 * creates, where they are non-serialized fields.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using War.Battle;

public class SpriteColorClip : PlayableAsset, ITimelineClipAsset
{
    [NonSerialized] public BattleActorNode node;
    public SpriteColorBehaviour template = new SpriteColorBehaviour();
    [NonSerialized] public LayerMask mask = -1;

    public ClipCaps clipCaps
    {
        // Declares blending support, so clips on this track can overlap and blend in the timeline
        // editor.
        get { return ClipCaps.Blending; }
    }

    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
    {
        var playable = ScriptPlayable<SpriteColorBehaviour>.Create(graph, template);
        var      behaviour = playable.GetBehaviour();
        behaviour.node = node;
        behaviour.mask = mask;
        return playable;
    }
}
