/*
 * Links a Timeline track bound to a Transform with MoveAttackBehaviour playables. When the mixer
 * is built, the track copies its runtime source, target list and layout positions into each clip;
 * each clip then hands the first target and its position to a new behaviour.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using System;
using System.Collections.Generic;
using War.Battle;


[Serializable]
public class MoveAttackClip : PlayableAsset, ITimelineClipAsset
{
    [NonSerialized]
    public Transform parent;
    
    [NonSerialized]
    public BattleActorNode source;

    [NonSerialized]
    public List<BattleActorNode> dest;

    /// <summary>
    /// Layout position of each target, read by index alongside dest.
    /// </summary>
    [NonSerialized]
    public List<int> targetPosSet;

    public MoveAttackBehaviour template = new MoveAttackBehaviour ();

    public ClipCaps clipCaps
    { 
        get { return ClipCaps.None; }
    }

    public override Playable CreatePlayable (PlayableGraph graph, GameObject owner)
    {
        var movePlayable = ScriptPlayable<MoveAttackBehaviour>.Create (graph, template, 0);
        MoveAttackBehaviour behaviour = movePlayable.GetBehaviour ();
        

        behaviour.parent = parent;
        behaviour.source = source;

        // Only the first target and its layout position are used; targetPosSet needs at least one
        // entry whenever dest has one.
        if (dest != null && dest.Count>0)
        {
            behaviour.dest = dest[0];
            behaviour.destPosition = targetPosSet[0];
        }
        else
        {
            behaviour.dest = null;
            behaviour.destPosition = -1;
        }

        return movePlayable;
    }
}

[Serializable]
[TrackColor(0.25f, 0.86f, 0.61f)]
[TrackClipType(typeof(MoveAttackClip))]
[TrackBindingType(typeof(Transform))]
public class MoveAttackTrack : TrackAsset
{
    public int segment;

    [NonSerialized]
    public BattleActorNode source;
    [NonSerialized]
    public List<BattleActorNode> dest;
    [NonSerialized]
    public List<int> targetPosSet;

    /// <summary>
    /// Copies the runtime actors into each clip only when the binding resolves to a Transform,
    /// which becomes the clip's parent.
    /// </summary>
    public override Playable CreateTrackMixer (PlayableGraph graph, GameObject go, int inputCount)
    {
        var director = go.GetComponent<PlayableDirector> ();
        var parent = director.GetGenericBinding (this) as Transform;

        var clips = GetClips ();
        foreach (var timelineClip in clips)
        {
            var moveClip = timelineClip.asset as MoveAttackClip;
            if (moveClip && parent)
            {
                moveClip.parent = parent;
                moveClip.source = source;
                moveClip.dest = dest;
                moveClip.targetPosSet = targetPosSet;
            }
        }

        return ScriptPlayable<DefaultMixerBehaviour>.Create (graph, inputCount);
    }
}
