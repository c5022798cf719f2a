/*
 * Holds the serialized behaviour template and the runtime parent Transforms that the track writes
 * into it, and builds a spawn behaviour from them for each graph.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

public class ParticleSpawnClip : PlayableAsset, ITimelineClipAsset
{
    public ParticleSpawnBehaviour template = new ParticleSpawnBehaviour();
    [System.NonSerialized] public Transform                   parent;
    [System.NonSerialized] public List<Transform>             parents;

    public ClipCaps clipCaps
    {
        get { return ClipCaps.None; }
    }

    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
    {
        var playable = ScriptPlayable<ParticleSpawnBehaviour>.Create(graph, template);
        var behaviour = playable.GetBehaviour();
        behaviour.parent = parent;
        behaviour.parents = parents;
        // Each created behaviour gets a fresh, empty drivers list, which OnGraphStart fills;
        // without it OnGraphStart would have no list to add to.
        behaviour.drivers = new List<ParticleSystemDriver>();
        return playable;
    }
}
