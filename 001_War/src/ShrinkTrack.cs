/*
 * Accepts shrink clips and binds a BattleActorNode, which each shrink behaviour receives as its
 * player data; the mixer is a plain DefaultMixerBehaviour.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using War.Battle;

[TrackBindingType(typeof(BattleActorNode))]
[TrackClipType(typeof(ShrinkClip))]
[TrackColor(0.393f, 0.887f, 0.524f)]
public class ShrinkTrack : TrackAsset
{
    public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
    {
        return ScriptPlayable<DefaultMixerBehaviour>.Create(graph, inputCount);
    }

    public override void GatherProperties(PlayableDirector director, IPropertyCollector driver)
    {
        base.GatherProperties(director, driver);
    }
}
