/*
 * Timeline clip asset for the jump-out effect. Each playable is built from the serialized
 * template, and the actor node set by JumpoutTrack is copied onto the new behaviour. Clips declare
 * no clip caps.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using War.Battle;

[Serializable]
public class JumpoutClip : PlayableAsset, ITimelineClipAsset
{
    [NonSerialized]
    public BattleActorNode node;

    public JumpoutBehaviour template = new JumpoutBehaviour();
    public ClipCaps clipCaps
    {
        get { return ClipCaps.None; }
    }

    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
    {
        var jPlayable = ScriptPlayable<JumpoutBehaviour>.Create(graph, template, 0);
        JumpoutBehaviour behaviour = jPlayable.GetBehaviour();

        behaviour.node = node;
        return jPlayable;
    }
}
