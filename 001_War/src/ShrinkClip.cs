/*
 * Creates a shrink behaviour from its serialized template for each graph; with no clip
 * capabilities it offers no blending or extrapolation options.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

[System.Serializable]
public class ShrinkClip : PlayableAsset, ITimelineClipAsset
{
    public ShrinkBehaviour template = new ShrinkBehaviour();
    
    public ClipCaps clipCaps
    {
        get { return ClipCaps.None; }
    }

    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
    {
        var playable = ScriptPlayable<ShrinkBehaviour>.Create(graph, template);
        return playable;
    }
}
