/*
 * Reads the BattleActorNode bound to this track from the owner's PlayableDirector. While building
 * the mixer, it writes that node and the track's layer mask into every sprite colour clip.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using War.Battle;
using TrackBindingStamp = War.Battle.TrackBindingStamp;

[TrackBindingType(typeof(BattleActorNode))]
[TrackClipType(typeof(SpriteColorClip))]
[TrackColor(1f, 0.75f, 0.75f)]
public class SpriteColorTrack : TrackAsset
{
    public TrackBindingStamp bindingStamp;
    public int segment;
    /// <summary>
    /// -1 sets every layer bit.
    /// </summary>
    public LayerMask mask = -1;

    public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
    {
        PlayableDirector playableDirector = go.GetComponent<PlayableDirector>();
        var                 node              = playableDirector.GetGenericBinding(this) as BattleActorNode;
        foreach (var clip in GetClips()) {
            SpriteColorClip asset = clip.asset as SpriteColorClip;
            if (asset) {
                // Unlike the particle track, the node is written even when the track is unbound,
                // so clips then get null and their behaviours skip their work.
                asset.node = node;
                asset.mask = mask;
            }
        }

        return ScriptPlayable<DefaultMixerBehaviour>.Create(graph, inputCount);
    }
        
    public override void GatherProperties(PlayableDirector director, IPropertyCollector driver)
    {
        base.GatherProperties(director, driver);
    }
}
