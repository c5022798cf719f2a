/*
 * Timeline clip asset that clones its template behaviour into a new playable each time the graph
 * is built, and hands that playable the actor node, which the owning track writes into this asset
 * just before the clips are created.
 */
using System;
using UnityEngine;
using UnityEngine.Timeline;
using UnityEngine.Playables;
using War.Battle;

[Serializable]
class TransformAnimationClip : PlayableAsset, ITimelineClipAsset
{
    [NonSerialized] public BattleActorNode node;

    public TransformAnimationBehaviour template = new TransformAnimationBehaviour();

    public ClipCaps clipCaps
    {
        get { return ClipCaps.None; }
    }

    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
    {
        var playable = ScriptPlayable<TransformAnimationBehaviour>.Create(graph, template);
        var behaviour = playable.GetBehaviour();
        behaviour.node = node;
        return playable;
    }
}
