using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using War.Battle;
using Xunit;

public class BuildTests
{
    public BuildTests() { TestHost.Reset(); }

    [Fact]
    public void ShrinkTimelineScalesTheBoundNodeThroughTheFrameLoop()
    {
        var node = new GameObject("node").AddComponent<BattleActorNode>();
        var actor = new GameObject("actor");
        node.AttachActor(actor);
        node.card = actor.AddComponent<Card>();
        var director = new GameObject("director").AddComponent<PlayableDirector>();
        var timeline = ScriptableObject.CreateInstance<TimelineAsset>();
        var track = timeline.CreateTrack<ShrinkTrack>(null, "shrink");
        var clip = track.CreateClip<ShrinkClip>();
        clip.duration = 1;
        ((ShrinkClip)clip.asset).template.animation = AnimationCurve.Linear(0, 1, 1, 0.5f);
        director.SetGenericBinding(track, node);
        director.playableAsset = timeline;

        director.Play();
        EngineLoop.RunFrames(15, 1f / 30);
        Assert.Equal(0.75f, node.card.transform.localScale.x, 2);

        Assert.True(EngineLoop.RunUntil(() => director.state != PlayState.Playing, 100));
        Assert.Equal(Vector3.one, node.card.transform.localScale);
    }
}
