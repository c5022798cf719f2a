/*
 * Timeline track bound to a battle actor node; it pushes the node into each of its transform
 * animation clips before their playables are built, then supplies a default mixer for them.
 */
using UnityEngine;
using UnityEngine.Timeline;
using UnityEngine.Playables;
using War.Battle;

/// <summary>
/// 适用于<see cref="BattleActorNode"/>
/// 用于底层模型表现之外，额外的图像起伏、震动和位置偏移；它们在时间线中是叠加关系
/// 这类动画会无视节点的实际朝向，而是固定向右为正
/// 通过OnGraphStart方法进行一些附带效果的初始化，通过OnBehaviourPause和OnGraphStop方法恢复初始状态
/// </summary>

[TrackColor(0.396f, 0.228f, 0.555f)]
[TrackClipType(typeof(TransformAnimationClip))]
[TrackBindingType(typeof(BattleActorNode))]
public class TransformAnimationTrack : TrackAsset
{
    public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
    {
        // The node comes from this track's binding on the graph owner's PlayableDirector; a
        // missing or non-node binding yields null, and the behaviours then skip all work.
        var director = go.GetComponent<PlayableDirector>();
        var node = director.GetGenericBinding(this) as BattleActorNode;
        foreach (var clip in this.GetClips())
        {
            var asset = clip.asset as TransformAnimationClip;
            if (asset)
            {
                // actual bahaviour will copy template
                asset.node = node;
            }
        }
        return ScriptPlayable<DefaultMixerBehaviour>.Create(graph, inputCount);
    }

    public override void GatherProperties(PlayableDirector director, IPropertyCollector driver)
    {
        base.GatherProperties(director, driver);
    }
}
