/*
 * Checks how playing an episode action on the battle scene's player binds each timeline track of
 * the action's skill on the shared director. Each test adds tracks to the skill, plays it, then
 * reads the director's bindings and the fields that binding writes onto tracks and clips. The
 * cases cover segments beyond the action's target lists, binding stamps, roles without a player or
 * card, hotfix handlers merged into the built-in table, a UI panel's play and stop events, and the
 * skill editor helper's preview set-up and teardown. Each test gets a new instance, so the
 * constructor resets the host and the static switches before a fresh scene is built.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine.UI;
using War.Battle;
using Xunit;
using static BattleScene;

public class BattleHotfixTrack : TrackAsset { }

public class BattleStartsTests
{
    readonly BattleScene s;

    public BattleStartsTests()
    {
        // OnRoundActionBind and EnableMoveAttackBehaviour are static and change during tests;
        // SkillEditorPreview, for one, expects the flag to start false.
        TestHost.Reset();
        BattleEvent.OnRoundActionBind = null;
        Config.EnableMoveAttackBehaviour = false;
        s = new BattleScene();
    }

    /// <summary>
    /// The segment goes in through reflection only when T has a public field named segment; for
    /// other track types the argument is ignored.
    /// </summary>
    T Track<T>(EpisodeAction a, int segment = 0) where T : TrackAsset, new()
    {
        T t = a.skill.CreateTrack<T>(null, typeof(T).Name);
        typeof(T).GetField("segment")?.SetValue(t, segment);
        return t;
    }

    /// <summary>
    /// Null when nothing is bound, because GetGenericBinding falls back to null for an unknown key.
    /// </summary>
    Object Bound(TrackAsset t) => s.director.GetGenericBinding(t);

    [Fact]
    public void RoundActionBindsEveryTrackType()
    {
        var a = s.Action(0, 6, 7);
        BattleActorNode caster = s.nodes[0];
        Role role = s.player.roles[1];
        var flash = Track<FlashTrack>(a);
        FlashClip flashClip = FlashClipOf(flash);
        var attack = Track<ParticleAttackTrack>(a);
        var move = Track<MoveAttackTrack>(a);
        var evt = Track<EventTrack>(a);
        // Expected binding per track type: the caster's node for node effects, the caster card's
        // animator for animation, role 1's audio for audio, the hub's Animator for camera shake,
        // and role 1's transform for particles, move and crazing.
        var want = new Dictionary<TrackAsset, Object>
        {
            [Track<AnimationSpeedTrack>(a)] = caster, [Track<CardDissolveTrack>(a)] = caster, [Track<GraynessTrack>(a)] = caster,
            [Track<HudTrack>(a)] = caster, [Track<JumpoutTrack>(a)] = caster, [Track<ShrinkTrack>(a)] = caster,
            [Track<SpriteColorTrack>(a)] = caster, [Track<TransformAnimationTrack>(a)] = caster, [flash] = caster,
            [Track<AnimationTrack>(a)] = caster.card.animator, [Track<AnimationTriggerTrack>(a)] = caster.card.animator,
            [Track<AudioTrack>(a)] = role.audio, [Track<AudioExTrack>(a)] = role.audio,
            [Track<CameraShakeTrack>(a)] = s.hub.GetComponent<Animator>(),
            [Track<ParticleSpawnTrack>(a)] = role.roleGO.transform, [attack] = role.roleGO.transform,
            [move] = role.roleGO.transform, [Track<CrazingTrack>(a)] = role.roleGO.transform,
        };
        s.player.Play(a);
        Assert.Same(a.skill, s.director.playableAsset);
        Assert.Equal(PlayState.Playing, s.director.state);
        // Assert.Same checks identity, so an equal but different object fails.
        foreach (var pair in want) Assert.Same(pair.Value, Bound(pair.Key));
        var targets = new[] { s.nodes[6], s.nodes[7] };
        Assert.Equal(targets, flashClip.nodes);
        Assert.Same(caster, attack.source);
        Assert.Equal(targets, attack.dest);
        Assert.Equal(targets, move.dest);
        Assert.Equal(new[] { 6, 7 }, move.targetPosSet);
        Assert.Same(a, evt.bindEpisode);
        // With segment 0 and a target list present, no track is muted.
        Assert.DoesNotContain(a.skill.GetOutputTracks(), t => t.muted);
    }

    [Fact]
    public void SegmentOutOfRangeMutesTracksAndLeavesNoTargets()
    {
        // One target list only, so every track below asks for segment 1, which is out of range.
        var a = s.Action(0, 6);
        var audio = Track<AudioExTrack>(a, 1);
        audio.CreateClip(AudioClip.Create("slash", 44100, 1, 44100, false));
        var attack = Track<ParticleAttackTrack>(a, 1);
        var muting = new TrackAsset[] { Track<AnimationTriggerTrack>(a, 1), attack, Track<EventTrack>(a, 1), audio };
        var move = Track<MoveAttackTrack>(a, 1);
        var color = Track<SpriteColorTrack>(a, 1);
        color.bindingStamp = TrackBindingStamp.specify;
        FlashClip flash = FlashClipOf(Track<FlashTrack>(a, 1));
        var spawn = Track<ParticleSpawnTrack>(a, 1);
        s.player.Play(a);
        Assert.All(muting, t => Assert.True(t.muted));
        // Muted tracks are skipped when the graph is built, so the audio clip never reaches the
        // source.
        EngineLoop.Step();
        Assert.False(s.player.roles[1].audio.isPlaying);
        Assert.Same(s.nodes[0], attack.source);
        // Out of range, attack keeps the caster as source but gets an empty target list, while
        // move gets null targets and null positions.
        Assert.Empty(attack.dest);
        Assert.Same(s.nodes[0], move.source);
        Assert.Null(move.dest);
        Assert.Null(move.targetPosSet);
        // The specify stamp still binds the colour track to the caster's node without targets.
        Assert.Same(s.nodes[0], Bound(color));
        Assert.Same(s.player.roles[1].roleGO.transform, Bound(spawn));
        Assert.Null(flash.nodes);
        // A second target list makes segment 1 valid, so the replay unmutes every track and the
        // audio plays.
        a.targets.Add(new List<uint> { 2 });
        s.player.Play(a);
        Assert.All(a.skill.GetOutputTracks(), t => Assert.False(t.muted));
        EngineLoop.Step();
        Assert.True(s.player.roles[1].audio.isPlaying);
    }

    [Fact]
    public void ParticleSpawnSpecifiedWithOneTargetBindsItsTransform()
    {
        var a = s.Action(0, 6);
        var one = Track<ParticleSpawnTrack>(a);
        one.bindingStamp = TrackBindingStamp.specify;
        s.player.Play(a);
        // With the specify stamp the spawn binds roles[2]'s transform, where an unstamped spawn
        // binds roles[1]'s (compare 715).
        Assert.Same(s.player.roles[2].roleGO.transform, Bound(one));
    }

    static FlashClip FlashClipOf(FlashTrack t) => (FlashClip)t.CreateClip<FlashClip>().asset;

    [Fact]
    public void FlashStamps()
    {
        var a = s.Action(0, 6, 7);
        FlashClip targets = FlashClipOf(Track<FlashTrack>(a));
        var track = Track<FlashTrack>(a);
        // The caster stamp sets the clip's nodes to the caster alone and binds the track to the
        // caster's node, while the unstamped clip gets both targets.
        track.bindingStamp = TrackBindingStamp.caster;
        FlashClip caster = FlashClipOf(track);
        s.player.Play(a);
        Assert.Equal(new[] { s.nodes[6], s.nodes[7] }, targets.nodes);
        Assert.Equal(new[] { s.nodes[0] }, caster.nodes);
        Assert.Same(s.nodes[0], Bound(track));
    }

    [Fact]
    public void RoleWithoutPlayer()
    {
        var a = s.Action(0, 6);
        Role lone = s.player.roles[1];
        // A role with a null player that shares the lone role's node and game object; with no
        // player, segment 1 leaves attack unmuted and without a source, unlike 699 and 709.
        a.role = new Role(null) { node = lone.node };
        a.role.SetDirector(s.director, lone.roleGO);
        var attack = Track<ParticleAttackTrack>(a, 1);
        var move = Track<MoveAttackTrack>(a);
        s.player.Play(a);
        Assert.Null(a.player);
        Assert.Same(lone.roleGO.transform, Bound(attack));
        Assert.Same(lone.roleGO.transform, Bound(move));
        Assert.Null(attack.source);
        Assert.False(attack.muted);
        Assert.Null(move.dest);
    }

    [Fact]
    public void RoleWithoutCard()
    {
        var a = s.Action(0, 6);
        // Without a card the trigger track gets no animator and stays unbound, but it is not
        // muted; the shrink track still binds the node.
        s.nodes[0].DettachActor();
        var trigger = Track<AnimationTriggerTrack>(a, 1);
        var shrink = Track<ShrinkTrack>(a);
        s.player.Play(a);
        Assert.Null(Bound(trigger));
        Assert.False(trigger.muted);
        Assert.Same(s.nodes[0], Bound(shrink));
    }

    [Fact]
    public void HotfixHandlersMerged()
    {
        // The handler binds the role node's HUD transform, so a hit proves the hotfix entry ran
        // for the custom track type.
        War.Hotfix.BattleTracksBinding.Register(typeof(BattleHotfixTrack), (d, b, e) => d.SetGenericBinding(b.sourceObject, e.role.node.Hud.transform));
        var a = s.Action(0, 6);
        a.role = s.player.roles[1];
        var hot = Track<BattleHotfixTrack>(a);
        var shrink = Track<ShrinkTrack>(a);
        var table = new War.Battle.BattleTracksBinding();
        // Bind runs for each output by hand, without Play, so the assertions rely on the merged
        // table alone.
        foreach (PlayableBinding b in a.skill.outputs) table.Bind(s.director, b, a);
        Assert.Same(s.nodes[0].Hud.transform, Bound(hot));
        Assert.Same(s.nodes[0], Bound(shrink));
    }

    [Fact]
    public void UiPanelPlaysToPlayEnd()
    {
        var ui = Panel(out TimelineAsset tl, out List<string> events);
        ui.Play(tl);
        Assert.Equal(new[] { "PlayBegin" }, events);
        Assert.Same(ui.node, s.director.GetGenericBinding(tl.GetOutputTracks().First()));
        // Half a second in, the speed clip's template value of 2 is on the animator and the audio
        // clip is playing.
        s.Go(0.5);
        Assert.Equal(2f, ui.node.card.animator.speed);
        Assert.True(ui.audioSource.isPlaying);
        EngineLoop.RunUntil(() => !ui.IsPlaying());
        EngineLoop.Step();
        Assert.Equal(new[] { "PlayBegin", "PlayEnd" }, events);
        // After the end the animator speed is back to 1.
        Assert.Equal(1f, ui.node.card.animator.speed);
    }

    [Fact]
    public void UiPanelStopCancelsWithoutPlayEnd()
    {
        var ui = Panel(out TimelineAsset tl, out List<string> events);
        ui.Play(tl);
        s.Go(0.25);
        // Replaying the same timeline mid-play fires a second PlayBegin; the Stop that follows
        // must cancel without a PlayEnd, even over 40 more frames.
        ui.Play(tl);
        s.Go(0.5);
        ui.Stop();
        EngineLoop.RunFrames(40);
        Assert.Equal(new[] { "PlayBegin", "PlayBegin" }, events);
        Assert.NotEqual(PlayState.Playing, s.director.state);
        Assert.Null(s.director.playableAsset);
    }

    UIAssistant Panel(out TimelineAsset tl, out List<string> events)
    {
        // Builds a panel with an AudioSource, a child node holding a copy of the hero card, and a
        // UIAssistant on the shared director that records each event name.
        var panel = new GameObject("Panel", typeof(AudioSource));
        var node = Child(panel, "PanelNode", Vector3.zero).AddComponent<BattleActorNode>();
        node.AttachActor(Object.Instantiate(s.hero));
        var ui = panel.AddComponent<UIAssistant>();
        ui.director = s.director;
        ui.node = node;
        ui.audioSource = panel.GetComponent<AudioSource>();
        var list = events = new List<string>();
        ui.RegisterHandler(e => list.Add(e));
        tl = ScriptableObject.CreateInstance<TimelineAsset>();
        Clip<AnimationSpeedTrack, AnimationSpeedClip>(tl, out _).template.speed = 2;
        tl.CreateTrack<AudioTrack>(null, "Audio").CreateClip(AudioClip.Create("panel", 44100, 1, 44100, false));
        return ui;
    }

    [Fact]
    public void SkillEditorPreview()
    {
        // Not playing but in the editor, so the first Step lets SkillEditHelper set up its preview
        // scene.
        Application.isPlaying = false;
        Application.isEditor = true;
        new GameObject("Bubbles").AddComponent<BattleTalkingBubbleManager>();
        GameObject bubble = Child(s.hero.transform.parent.gameObject, "bubble", Vector3.zero);
        Child(bubble, "label", Vector3.zero).AddComponent<Text>();
        var tl = ScriptableObject.CreateInstance<TimelineAsset>();
        var shrink = tl.CreateTrack<ShrinkTrack>(null, "Shrink");
        var color = tl.CreateTrack<SpriteColorTrack>(null, "SpriteColor");
        color.bindingStamp = TrackBindingStamp.specify;
        var move = tl.CreateTrack<MoveAttackTrack>(null, "MoveAttack");
        s.director.playableAsset = tl;
        var helper = s.director.gameObject.AddComponent<SkillEditHelper>();
        helper.attacker = helper.defender = s.hero;
        helper.attackerPos = 2;
        helper.defenderPos = 9;
        helper.bubble = bubble;

        EngineLoop.Step();
        // The helper puts the attacker at position 2 and the defender at 9, with the defender as a
        // separate copy of the hero.
        Assert.Same(s.nodes[2], s.player.roles[1].node);
        Assert.Same(s.nodes[9], s.player.roles[2].node);
        Assert.NotNull(s.nodes[2].card);
        Assert.NotSame(s.hero, s.nodes[9].card.gameObject);
        Assert.True(Config.EnableMoveAttackBehaviour);
        helper.Bind();
        Assert.Same(s.nodes[2], Bound(shrink));
        Assert.Same(s.nodes[9], Bound(color));
        Assert.Equal(new[] { 9 }, move.targetPosSet);
        helper.Bubble();
        // The bubble's label is the only active Text, and it shows the helper's bubbleText.
        Assert.Equal(helper.bubbleText, Object.FindObjectsOfType<Text>().Single().text);

        // Destroy is deferred until the next frame, so the Step is what runs the helper's
        // teardown, removing both cards and switching the flag back off.
        Object.Destroy(helper);
        EngineLoop.Step();
        Assert.Null(s.nodes[2].card);
        Assert.Null(s.nodes[9].card);
        Assert.Empty(Object.FindObjectsOfType<Card>());
        Assert.False(Config.EnableMoveAttackBehaviour);
    }
}
