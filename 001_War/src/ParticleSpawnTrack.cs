/*
 * Reads the Transform bound to this track from the owner's PlayableDirector. While building the
 * mixer, it writes that Transform and the track's own parents list into every spawn clip.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using TrackBindingStamp = War.Battle.TrackBindingStamp;

[TrackBindingType(typeof(Transform))]
[TrackClipType(typeof(ParticleSpawnClip))]
[TrackColor(0.38f, 0f, 0.13f)]
public class ParticleSpawnTrack : TrackAsset
{
    public TrackBindingStamp bindingStamp;
    public int segment;
    [System.NonSerialized] public List<Transform> parents = new List<Transform>();
    
    public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
    {
        PlayableDirector playableDirector = go.GetComponent<PlayableDirector>();
        // If the owner has no PlayableDirector this throws; an unbound track with no parents leaves
        // the clips' parent fields untouched.
        Transform parent = playableDirector.GetGenericBinding(this) as Transform;
        foreach (var clip in GetClips()) {
            ParticleSpawnClip asset = clip.asset as ParticleSpawnClip;
            if (asset && (parent || parents.Count > 0)) {
                asset.parent = parent;
                // Every clip gets this same list instance, not a copy, so each Transform in it at
                // graph start gets an effect from every clip.
                asset.parents = parents;
            }
        }

        return ScriptPlayable<DefaultMixerBehaviour>.Create(graph, inputCount);
    }

    public override void GatherProperties(PlayableDirector director, IPropertyCollector driver)
    {
        base.GatherProperties(director, driver);
    }
}
