/*
 * Tests for the battle timeline tracks. Each test builds a fresh BattleScene, adds one or two
 * clips to the action's empty TimelineAsset, plays it through BattlePlayer, and asserts on cards,
 * nodes, animators and the object pool. Go advances the engine loop to an absolute director time,
 * and End runs it until the director stops. The test class constructor resets the host and the
 * global switches before building the scene, so no state carries over between tests.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Rendering;
using UnityEngine.Timeline;
using War.Base;
using War.Battle;
using Xunit;
using static BattleScene;

// A battle scene built as the example builds it: 12 nodes (0-5 facing up), the hub with its camera
// Animator and jumpout manager, a BattlePlayer with BattleAssistant, and the actor and effect prefabs.
public class BattleScene
{
    /// <summary>
    /// Layer numbers for the body and frame sprites and for jumpouts; the tests turn them into
    /// masks with 1 &lt;&lt; layer.
    /// </summary>
    public const int Body = 8, Frame = 9, Jump = 10;
    public BattleActorManager manager;
    public BattleHub hub;
    public BattlePlayer player;
    public PlayableDirector director;
    public GameObject hero, fx;
    /// <summary>
    /// The manager's node list, filled in construction order, so an index here is a layout
    /// position.
    /// </summary>
    public List<BattleActorNode> nodes => manager.nodeList;

    public BattleScene()
    {
        var field = new GameObject("Battle");
        manager = field.AddComponent<BattleActorManager>();
        field.AddComponent<NodeSnapshotManager>();
        manager.sceneBounds = new Bounds(Vector3.zero, new Vector3(7, 11, 10));
        for (int i = 0; i < 12; i++)
        {
            // The three columns sit at x = -2, 0, 2 and the rows at y = ±1.5 and ±4, since (i % 6)
            // / 3 is integer division giving 0 or 1. For example, i = 7 gives (0, 1.5, 0) and i =
            // 3 gives (-2, -4, 0).
            var node = Child(field, "node" + i, new Vector3(2 * (i % 3) - 2, (i < 6 ? -1 : 1) * (1.5f + 2.5f * (i % 6 / 3)), 0)).AddComponent<BattleActorNode>();
            // Nodes 0-5 face up and nodes 6-11 face down, which the facing-down transform test
            // relies on.
            node.torward = i < 6 ? Vector3.up : -Vector3.up;
            node.Mask = Child(node.gameObject, "Mask", Vector3.zero);
            // The Hud starts at (0, -0.8, 0); the transform animation test expects it back there
            // after the clip.
            node.Hud = Child(node.gameObject, "Hud", new Vector3(0, -0.8f, 0));
            node.gameObject.AddComponent<AudioSource>();
            nodes.Add(node);
        }
        hub = new GameObject("Hub", typeof(Animator)).AddComponent<BattleHub>();
        hub.jumpoutManager = Child(hub.gameObject, "Jumpouts", Vector3.zero).AddComponent<BattleJumpoutManager>();
        manager.hub = hub;
        // This runs only after the hub is assigned and all twelve nodes are in the list.
        manager.InitializeAfterLoad();
        var prefabs = new GameObject("Prefabs");
        // The holder is inactive, so the hero and fx templates stay inert in the scene, while
        // copies made with Instantiate keep their own active flag.
        prefabs.SetActive(false);
        hero = Child(prefabs, "hero", Vector3.zero);
        hero.AddComponent<Animator>();
        Child(hero, "body", new Vector3(0, 0.5f, 0)).AddComponent<SpriteRenderer>().gameObject.layer = Body;
        Child(hero, "frame", new Vector3(0, 0.5f, 0)).AddComponent<SpriteRenderer>().gameObject.layer = Frame;
        var card = hero.AddComponent<Card>();
        // The card box is centred 0.5 up and is 1.6 by 2.2; the scene-bounds jumpout test measures
        // the copy with these values.
        card.config = new CardConfig { center = new Vector3(0, 0.5f, 0), size = new Vector3(1.6f, 2.2f, 0) };
        card.Initialize();
        // Registered under the same path that Add puts into each Role's res.
        Resources.Register("actors/hero", hero);
        fx = Child(prefabs, "fx", Vector3.zero);
        // A two-second, non-looping effect, so it has ended before End returns in the tests that
        // wait for it.
        var main = fx.AddComponent<ParticleSystem>().main;
        main.duration = 2;
        main.loop = false;
        fx.AddComponent<ParticleConfig>();
        // The player, assistant and director share one GameObject; roles get this director in Add.
        var go = new GameObject("BattlePlayer", typeof(BattlePlayer), typeof(BattleAssistant), typeof(PlayableDirector));
        player = go.GetComponent<BattlePlayer>();
        player.hub = hub;
        director = go.GetComponent<PlayableDirector>();
    }

    public static GameObject Child(GameObject parent, string name, Vector3 local)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = local;
        return go;
    }

    /// <summary>
    /// Places a new hero copy on node pos, gives the node render order, and registers a Role under
    /// id in player.roles. Reusing an id replaces the earlier role in the map.
    /// </summary>
    public Role Add(uint id, int pos)
    {
        GameObject actor = Object.Instantiate(hero);
        actor.name = "actor" + id;
        BattleActorNode node = nodes[pos];
        node.AttachActor(actor);
        node.AutoAssignRenderOrder();
        var role = new Role(player) { id = id, position = pos, res = "actors/hero", audio = node.GetComponent<AudioSource>() };
        role.node = node;
        role.SetDirector(director, actor);
        player.roles[id] = role;
        return role;
    }

    // Role 1 on casterPos casts on roles 2, 3, ... standing on targetPos (segment 0).
    public EpisodeAction Action(int casterPos, params int[] targetPos)
    {
        // The caster is always id 1; targets get ids 2, 3, … in the order of targetPos.
        Add(1, casterPos);
        // The skill starts with no tracks; each test adds its own through Clip.
        var a = new EpisodeAction { caster = 1, skill = ScriptableObject.CreateInstance<TimelineAsset>() };
        a.targets.Add(new List<uint>());
        for (int i = 0; i < targetPos.Length; i++) a.targets[0].Add(Add((uint)i + 2, targetPos[i]).id);
        return a;
    }

    /// <summary>
    /// Each call adds a new track of type T, named after the type, holding one clip of type C at
    /// start with the given duration. It returns the clip's asset so the test can set its template.
    /// </summary>
    public static C Clip<T, C>(TimelineAsset tl, out T track, double start = 0, double duration = 1) where T : TrackAsset, new() where C : PlayableAsset, new()
    {
        track = tl.CreateTrack<T>(null, typeof(T).Name);
        TimelineClip c = track.CreateClip<C>();
        c.start = start;
        c.duration = duration;
        return (C)c.asset;
    }

    /// <summary>
    /// C is a constant curve over 0..1; L is linear from `from` at 0 to `to` at 1.
    /// </summary>
    public static AnimationCurve C(float v) => AnimationCurve.Constant(0, 1, v);
    public static AnimationCurve L(float from, float to) => AnimationCurve.Linear(0, from, 1, to);
    /// <summary>
    /// The time is absolute: the loop steps by the gap from the director's current time. From 0,
    /// Go(0.5) steps 0.5 s; after director.time = 0.4, Go(0.5) steps 0.1 s.
    /// </summary>
    public void Go(double time) => EngineLoop.Step((float)(time - director.time));
    public void End() => EngineLoop.RunUntil(() => director.state != PlayState.Playing);
    /// <summary>
    /// Includes inactive children, so released effects are still counted.
    /// </summary>
    public static ParticleSystem[] Pool() => GameObject.Find("GameObjectPool").GetComponentsInChildren<ParticleSystem>(true);
    /// <summary>
    /// Vectors match when their distance is under 1e-4.
    /// </summary>
    public static void Near(Vector3 want, Vector3 got) => Assert.True((want - got).magnitude < 1e-4f, $"want {want} got {got}");
}

public class BattleTracksTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own scene.
    /// </summary>
    readonly BattleScene s;

    public BattleTracksTests()
    {
        TestHost.Reset();
        BattleEvent.OnRoundActionBind = null;
        // Move-attack tests switch this on themselves; every other test runs with it off.
        Config.EnableMoveAttackBehaviour = false;
        s = new BattleScene();
    }

    /// <summary>
    /// Most tests call Action(0, …), which puts the caster on node 0.
    /// </summary>
    Animator CasterAnimator => s.nodes[0].card.animator;
    /// <summary>
    /// First throws if the card has no sprite with that name.
    /// </summary>
    static SpriteRenderer Sprite(Card c, string name) => c.GetComponentsInChildren<SpriteRenderer>(true).First(r => r.name == name);

    /// <summary>
    /// During the clip the speed is 0.5; after End it is back to 1 only when revertWhenEnd is set.
    /// </summary>
    [Theory]
    [InlineData(true, 1f)]
    [InlineData(false, 0.5f)]
    public void AnimationSpeedSetsClipSpeedAndRevertsAtStopWhenAsked(bool revertWhenEnd, float speedAfter)
    {
        var a = s.Action(0, 6);
        var b = Clip<AnimationSpeedTrack, AnimationSpeedClip>(a.skill, out _).template;
        b.speed = 0.5f;
        b.revertWhenEnd = revertWhenEnd;
        s.player.Play(a);
        s.Go(0.5);
        Assert.Equal(0.5f, CasterAnimator.speed);
        s.End();
        Assert.Equal(speedAfter, CasterAnimator.speed);
    }

    [Fact]
    public void AnimationSpeedCurveOverridesConstantSpeed()
    {
        var a = s.Action(0, 6);
        var b = Clip<AnimationSpeedTrack, AnimationSpeedClip>(a.skill, out _, 0, 2).template;
        b.speed = 3;
        b.speedCurve = L(0, 2);
        s.player.Play(a);
        s.Go(0.5);
        Assert.Equal(0.5f, CasterAnimator.speed, 4);
    }

    [Fact]
    public void AnimationTriggerFiresOnceAtClipStart()
    {
        var a = s.Action(0, 6);
        Clip<AnimationTriggerTrack, AnimationTriggerClip>(a.skill, out _).template.trigger = "attack";
        s.player.Play(a);
        // The trigger is already set after Play, before any step, because the clip starts at 0.
        Assert.Contains("attack", CasterAnimator.setTriggers);
        s.End();
        // The log holds exactly one set, so the trigger did not fire again on later frames or at
        // stop.
        Assert.Equal(new[] { "set:attack" }, CasterAnimator.triggerLog);
    }

    [Fact]
    public void AnimationTriggerResetClearsTheTrigger()
    {
        var a = s.Action(0, 6);
        var b = Clip<AnimationTriggerTrack, AnimationTriggerClip>(a.skill, out _).template;
        b.trigger = "attack";
        b.setOrReset = false;
        // The trigger is set beforehand so the reset clip has something to clear.
        CasterAnimator.SetTrigger("attack");
        s.player.Play(a);
        Assert.Empty(CasterAnimator.setTriggers);
        Assert.Equal("reset:attack", CasterAnimator.triggerLog.Last());
    }

    [Fact]
    public void AnimationTriggerClipNeverReachedFiresAtGraphStop()
    {
        var a = s.Action(0, 6);
        // This clip starts at 2 s, so it is not reached by 0.5 s.
        Clip<AnimationTriggerTrack, AnimationTriggerClip>(a.skill, out _, 2).template.trigger = "late";
        s.player.Play(a);
        s.Go(0.5);
        Assert.Empty(CasterAnimator.triggerLog);
        s.director.Stop();
        Assert.Equal(new[] { "set:late" }, CasterAnimator.triggerLog);
    }

    [Fact]
    public void CameraShakeTriggersTheHubAnimator()
    {
        var a = s.Action(0, 6);
        Clip<CameraShakeTrack, CameraShakeClip>(a.skill, out _).template.trigger = "shake";
        s.player.Play(a);
        // The shake goes to the hub's Animator, not the caster's.
        Assert.Contains("shake", s.hub.GetComponent<Animator>().setTriggers);
    }

    /// <summary>
    /// The inner settings hold the original card's body layer at alpha 0.3. The outer settings fade
    /// the copy in and scale it from 1 to 2, and fire "jump" after a 0.25 s delay.
    /// </summary>
    static void Jumpout(TimelineAsset tl)
    {
        var j = Clip<JumpoutTrack, JumpoutClip>(tl, out _).template;
        j.inner = new JumpoutBehaviour.Param { alphaCurve = C(0.3f), alphaLayer = 1 << Body, scaleCurve = C(1), scaleFactor = 1 };
        j.outter = new JumpoutBehaviour.Param { alphaCurve = L(0, 1), alphaLayer = 1 << Jump, scaleCurve = L(1, 2), scaleFactor = 1, animatorTrigger = "jump", animationDelay = 0.25f };
        j.jumpoutLayer = 1 << Jump;
    }

    [Fact]
    public void JumpoutShowsPooledCopyAndReleasesIt()
    {
        var a = s.Action(0, 6);
        Jumpout(a.skill);
        s.player.Play(a);
        Card card = s.nodes[0].card;
        // At 0.5 s, L(0, 1) gives the copy alpha 0.5, L(1, 2) gives scale 1.5 on its parent, and
        // the 0.25 s delay for "jump" has passed.
        s.Go(0.5);
        Card copy = card.avatar;
        // The copy sits two levels under a jumpout object, which is itself under the hub's jumpout
        // manager.
        Transform jumpout = copy.transform.parent.parent;
        Assert.Same(s.hub.jumpoutManager.transform, jumpout.parent);
        Assert.Equal(0.5f, Sprite(copy, "body").color.a, 4);
        Assert.Equal(1.5f, copy.transform.parent.localScale.x, 4);
        Assert.Equal(0.3f, Sprite(card, "body").color.a, 4);
        Assert.Contains("jump", copy.animator.setTriggers);
        // After the run, the avatar link is cleared, the jumpout is emptied and hidden, and the
        // copy is back, inactive, under the pool object.
        s.End();
        Assert.Null(card.avatar);
        Assert.False(jumpout.gameObject.activeSelf);
        Assert.Equal(0, jumpout.childCount);
        Assert.Equal("GameObjectPool", copy.transform.parent.name);
        Assert.False(copy.gameObject.activeSelf);
    }

    [Fact]
    public void JumpoutInEditModeClonesAndDestroys()
    {
        // In edit mode the copy exists right after Play, without any step.
        Application.isPlaying = false;
        Application.isEditor = true;
        var a = s.Action(0, 6);
        Jumpout(a.skill);
        s.player.Play(a);
        Card copy = s.nodes[0].card.avatar;
        Assert.NotNull(copy);
        s.End();
        // Unity's overloaded == is used because the destroyed copy is not a C# null; nothing is
        // left in the pool either.
        Assert.True(copy == null);
        Assert.Null(GameObject.Find("GameObjectPool")?.GetComponentInChildren<Card>(true));
    }

    [Fact]
    public void JumpoutCopyStaysInSceneBounds()
    {
        // The bounds are now only 4 wide, x from -2 to 2, and node 0 stands at x = -2.
        s.manager.sceneBounds = new Bounds(Vector3.zero, new Vector3(4, 11, 10));
        var a = s.Action(0, 6);
        Jumpout(a.skill);
        s.player.Play(a);
        s.Go(0.5);
        Card copy = s.nodes[0].card.avatar;
        // This is the left edge of the copy's card box in world space, including the 1.5 scale of
        // its parent.
        Vector3 min = copy.transform.TransformPoint(copy.config.center - copy.config.size * 0.5f);
        // The copy, 2.4 wide at this scale, is kept inside the bounds, so its box starts at the
        // bounds' left edge.
        Assert.Equal(-2f, min.x, 4);
    }

    /// <summary>
    /// Fills every curve the config has and takes only the move curve as an argument. It gives
    /// light intensity L(0, 1) and alpha 0.3 on the body layer of the caster's card.
    /// </summary>
    static MoveAttackConfig MoveCfg(AnimationCurve move)
    {
        AnimationCurve one = C(1);
        return new MoveAttackConfig { moveCurve = move, lightFrameIntensityCurve = L(0, 1), blurCurve = C(0.5f), rotateTargetCurve = one, innerAlphaCurve = C(0.3f), cardAlphaLayer = 1 << Body, topWidthCurve = one, bottomWidthCurve = one, heightCurve = one, scaleCurve = one };
    }

    [Fact]
    public void MoveAttackMovesSnapshotAndPutsBack()
    {
        Config.EnableMoveAttackBehaviour = true;
        var a = s.Action(0, 7);
        // The move curve goes 0 → 1 → 0, so at 0.5 s the snapshot is fully at the target.
        Clip<MoveAttackTrack, MoveAttackClip>(a.skill, out _).template.moveAttackConfig = MoveCfg(new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 1), new Keyframe(1, 0)));
        s.player.Play(a);
        s.Go(0.5);
        Transform snap = s.manager.transform.Find("snapshot_node0");
        // The snapshot stands on node 7 and its up axis points from the caster to the target.
        Near(s.nodes[7].transform.position, snap.position);
        Near((s.nodes[7].transform.position - s.nodes[0].transform.position).normalized, snap.rotation * Vector3.up);
        var block = new MaterialPropertyBlock();
        snap.GetComponent<MeshRenderer>().GetPropertyBlock(block);
        // L(0, 1) at 0.5 s gives 0.5.
        Assert.Equal(0.5f, block.GetFloat("_LightIntensity"), 4);
        Assert.Equal(0.3f, Sprite(s.nodes[0].card, "body").color.a, 4);
        // After End the snapshot is hidden and back on the caster, and the card's alpha is 1
        // again.
        s.End();
        Assert.False(snap.gameObject.activeSelf);
        Near(s.nodes[0].transform.position, snap.position);
        Assert.Equal(1f, Sprite(s.nodes[0].card, "body").color.a);
    }

    // The clip's config stays on the caster; the caster's config for position 7 moves all the way, and
    // its default (id 1, the one for position 8) half way, for a target on a position without a config.
    [Theory]
    [InlineData(7, 1f)]
    [InlineData(6, 0.5f)]
    public void MoveAttackConfigByTargetPositionElseByDefaultId(int targetPos, float share)
    {
        Config.EnableMoveAttackBehaviour = true;
        var a = s.Action(0, targetPos);
        // The clip's own curve is C(0), which would leave the snapshot on the caster, so any
        // movement shows that a caster config was used.
        Clip<MoveAttackTrack, MoveAttackClip>(a.skill, out _).template.moveAttackConfig = MoveCfg(C(0));
        BattleActorNode caster = s.nodes[0];
        caster.actorMoveAttackCfg.Add(new ActorMoveAttackConfig { targetLayoutPos = 7, moveAttackConfig = MoveCfg(C(1)) });
        caster.actorMoveAttackCfg.Add(new ActorMoveAttackConfig { targetLayoutPos = 8, moveAttackConfig = MoveCfg(C(0.5f)) });
        caster.defaultActorMoveAttackId = 1;
        s.player.Play(a);
        s.Go(0.5);
        Vector3 from = caster.transform.position;
        Near(from + (s.nodes[targetPos].transform.position - from) * share, s.manager.transform.Find("snapshot_node0").position);
    }

    [Fact]
    public void ParticleAttackOneEffectPerTarget()
    {
        // Two targets, on nodes 6 and 8, give two pooled effects in target order.
        var a = s.Action(0, 6, 8);
        Clip<ParticleAttackTrack, ParticleAttackClip>(a.skill, out _).template.prefab = s.fx;
        s.player.Play(a);
        s.Go(0.5);
        ParticleSystem[] fx = Pool();
        Assert.Equal(2, fx.Length);
        for (int i = 0; i < 2; i++)
        {
            // Each effect starts at the caster and its up axis points at its own target. Only the
            // first is marked main.
            Vector3 from = s.nodes[0].transform.position, to = s.nodes[i == 0 ? 6 : 8].transform.position;
            Assert.True(fx[i].isPlaying);
            Near(from, fx[i].transform.position);
            Near((to - from).normalized, fx[i].transform.rotation * Vector3.up);
            Assert.Equal(i == 0, fx[i].GetComponent<ParticleConfig>().isMain);
        }
        s.End();
        // Released effects stay in the pool, inactive.
        Assert.All(Pool(), p => Assert.False(p.gameObject.activeSelf));
    }

    [Fact]
    public void ParticleSpawnOnEachParent()
    {
        // The caster is on node 2; targets actor2 and actor3 stand on nodes 7 and 9.
        var a = s.Action(2, 7, 9);
        var c = Clip<ParticleSpawnTrack, ParticleSpawnClip>(a.skill, out var track);
        // With the specify stamp, an effect is spawned under each target actor, at the local
        // offset (0, 1, 0).
        track.bindingStamp = TrackBindingStamp.specify;
        c.template.prefab = s.fx;
        c.template.offset = new Vector3(0, 1, 0);
        s.player.Play(a);
        s.Go(0.5);
        var parents = Object.FindObjectsOfType<ParticleSystem>().Select(p => p.transform.parent.name).OrderBy(n => n);
        Assert.Equal(new[] { "actor2", "actor3" }, parents);
        Assert.All(Object.FindObjectsOfType<ParticleSystem>(), p => Assert.Equal(new Vector3(0, 1, 0), p.transform.localPosition));
        s.End();
        // FindObjectsOfType skips inactive objects, so after End none are active but both sit in
        // the pool.
        Assert.Empty(Object.FindObjectsOfType<ParticleSystem>());
        Assert.Equal(2, Pool().Length);
    }

    // The effect after the playhead went to 0.6 s and was then scrubbed back to 0.3 s.
    ParticleSystem SpawnAfterScrub()
    {
        var a = s.Action(0, 6);
        Clip<ParticleSpawnTrack, ParticleSpawnClip>(a.skill, out _).template.prefab = s.fx;
        s.player.Play(a);
        // The playhead goes to 0.6, is set back to 0.25, and a 0.05 s step brings it to 0.3.
        s.Go(0.6);
        s.director.time = 0.25;
        EngineLoop.Step(0.05f);
        return Object.FindObjectsOfType<ParticleSystem>().Single();
    }

    [Fact]
    public void ParticleSpawnEditModeFollowsPlayhead()
    {
        Application.isPlaying = false;
        Application.isEditor = true;
        // In edit mode the effect's time follows the playhead: 0.3.
        Assert.Equal(0.3f, SpawnAfterScrub().time, 4);
    }

    [Fact]
    public void ParticleSpawnPlayModeRunsOnBoundTransform()
    {
        ParticleSystem fx = SpawnAfterScrub();
        // In play mode the effect keeps running: 0.6 + 0.05 = 0.65, whatever the scrub did, and it
        // stays under the caster's actor.
        Assert.Equal(0.65f, fx.time, 4);
        Assert.Equal("actor1", fx.transform.parent.name);
    }

    [Theory]
    [InlineData(ShrinkBehaviour.ShrinkType.custom, 0.5f, 0.75f)]
    [InlineData(ShrinkBehaviour.ShrinkType.attack, 0.734375f, 0.862918f)]
    [InlineData(ShrinkBehaviour.ShrinkType.suffer, 0.12820514f, 0.77472f)]
    public void ShrinkFollowsTheChosenCurveAndIsOneAtStop(ShrinkBehaviour.ShrinkType type, float time, float scale)
    {
        var a = s.Action(0, 6);
        var b = Clip<ShrinkTrack, ShrinkClip>(a.skill, out _).template;
        b.shrink = type;
        b.animation = L(1, 0.5f);
        s.player.Play(a);
        s.Go(time);
        Assert.Equal(scale, s.nodes[0].card.transform.localScale.x, 4);
        // Stopping resets the card's scale to one, whatever the curve.
        s.director.Stop();
        Assert.Equal(Vector3.one, s.nodes[0].card.transform.localScale);
    }

    [Fact]
    public void ShrinkRefusesZeroLength()
    {
        var a = s.Action(0, 6);
        // The clip has zero duration.
        Clip<ShrinkTrack, ShrinkClip>(a.skill, out _, 0, 0);
        Assert.Throws<UnityException>(() => s.player.Play(a));
        // The failed Play leaves the director not playing.
        Assert.NotEqual(PlayState.Playing, s.director.state);
    }

    [Fact]
    public void SpriteColorTintsTargetMaskLayers()
    {
        var a = s.Action(0, 6);
        var c = Clip<SpriteColorTrack, SpriteColorClip>(a.skill, out var track);
        // With the specify stamp the target on node 6 is tinted, and with the mask only its body
        // layer. The caster's sprites and the target's frame stay white.
        track.bindingStamp = TrackBindingStamp.specify;
        track.mask = 1 << Body;
        c.template.destColor = Color.red;
        s.player.Play(a);
        s.Go(0.5);
        Card target = s.nodes[6].card;
        // Halfway from white to red at 0.5 s gives (1, 0.5, 0.5, 1).
        Assert.Equal(new Color(1, 0.5f, 0.5f, 1), Sprite(target, "body").color);
        Assert.Equal(Color.white, Sprite(target, "frame").color);
        Assert.Equal(Color.white, Sprite(s.nodes[0].card, "body").color);
    }

    [Fact]
    public void SpriteColorClipNeverReachedLeavesTheEndColourAtGraphStop()
    {
        var a = s.Action(0, 6);
        // The clip starts at 1 s, so it is not reached by 0.5 s and the sprite stays white until
        // stop.
        var c = Clip<SpriteColorTrack, SpriteColorClip>(a.skill, out _, 1);
        c.template.destColor = Color.black;
        c.template.curve = L(1, 0.5f);
        s.player.Play(a);
        s.Go(0.5);
        Assert.Equal(Color.white, Sprite(s.nodes[0].card, "body").color);
        s.director.Stop();
        // At stop the end value of L(1, 0.5), which is 0.5, is applied, giving halfway from white
        // to black. With no mask set, both sprites change.
        Color end = new Color(0.5f, 0.5f, 0.5f, 1);
        Assert.Equal(end, Sprite(s.nodes[0].card, "body").color);
        Assert.Equal(end, Sprite(s.nodes[0].card, "frame").color);
    }

    /// <summary>
    /// Local x peaks at 0.3 and y at 0.5 at the middle of the clip, then both return to 0; scale x
    /// is 2 throughout.
    /// </summary>
    static AnimationClip Offset()
    {
        var anim = new AnimationClip();
        anim.SetCurve("", typeof(Transform), "localPosition.x", new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 0.3f), new Keyframe(1, 0)));
        anim.SetCurve("", typeof(Transform), "localPosition.y", new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 0.5f), new Keyframe(1, 0)));
        anim.SetCurve("", typeof(Transform), "localScale.x", C(2));
        return anim;
    }

    // Node, Mask and Hud local positions at the middle of the offset clip played on the caster's node.
    Vector3[] TransformMiddle(int pos, bool byFacing, out BattleActorNode node)
    {
        // The target on node 3 only gives the action a target; the clip plays on the caster's
        // node.
        var a = s.Action(pos, 3);
        var b = Clip<TransformAnimationTrack, TransformAnimationClip>(a.skill, out _).template;
        b.clip = Offset();
        b.shouldDistinguishNodeFoward = byFacing;
        s.player.Play(a);
        s.Go(0.5);
        node = s.nodes[pos];
        return new[] { node.transform.localPosition, node.Mask.transform.localPosition, node.Hud.transform.localPosition };
    }

    [Fact]
    public void TransformAnimationMovesAndPutsBack()
    {
        Vector3 start = s.nodes[0].transform.localPosition;
        Vector3[] mid = TransformMiddle(0, false, out BattleActorNode node);
        // At the middle the node moves by (0.3, 0.5). The Mask ends at (-0.3, 0.5) and the Hud,
        // from (0, -0.8), ends at (0.3, -0.3).
        Near(start + new Vector3(0.3f, 0.5f, 0), mid[0]);
        Near(new Vector3(-0.3f, 0.5f, 0), mid[1]);
        Near(new Vector3(0.3f, -0.3f, 0), mid[2]);
        Assert.Equal(2f, node.transform.localScale.x);
        // End puts the node, Mask, Hud and scale back to where they started.
        s.End();
        Assert.Equal(start, node.transform.localPosition);
        Assert.Equal(Vector3.zero, node.Mask.transform.localPosition);
        Assert.Equal(new Vector3(0, -0.8f, 0), node.Hud.transform.localPosition);
        Assert.Equal(Vector3.one, node.transform.localScale);
    }

    // The playhead moves back into a clip that has ended while the graph still plays.
    [Fact]
    public void TransformAnimationPlaysAgainInTheSameGraph()
    {
        var a = s.Action(0, 3);
        Clip<TransformAnimationTrack, TransformAnimationClip>(a.skill, out _).template.clip = Offset();
        // A 2 s Shrink clip keeps the graph playing after the 1 s transform clip has ended.
        Clip<ShrinkTrack, ShrinkClip>(a.skill, out _, 0, 2);
        Vector3 start = s.nodes[0].transform.localPosition;
        s.player.Play(a);
        s.Go(1.2);
        // One more frame lets the ended clip put the node back before the playhead is moved into
        // it again.
        EngineLoop.Step();
        Assert.Equal(start, s.nodes[0].transform.localPosition);
        s.director.time = 0.4;
        // From 0.4, Go(0.5) steps 0.1 s, reaching the middle of the clip once more.
        s.Go(0.5);
        Near(start + new Vector3(0.3f, 0.5f, 0), s.nodes[0].transform.localPosition);
    }

    [Fact]
    public void TransformAnimationFacingDown()
    {
        Vector3 start = s.nodes[6].transform.localPosition;
        Vector3[] mid = TransformMiddle(6, true, out _);
        // With byFacing set on a node facing down, the y offsets of the node and the Mask flip
        // sign, while x keeps its sign.
        Near(start + new Vector3(0.3f, -0.5f, 0), mid[0]);
        Near(new Vector3(-0.3f, -0.5f, 0), mid[1]);
    }

    static int[] Stencil(Renderer r, int slot)
    {
        // Reads from r.materials, the renderer's own instances, not the shared ones.
        Material m = r.materials[slot];
        // The returned values are the stencil ref, compare function and op, followed by 1 if the
        // material has _StencilComp and 0 if not.
        return new[] { m.GetInt("_Stencil"), m.GetInt("_StencilComp"), m.GetInt("_StencilOp"), m.HasProperty("_StencilComp") ? 1 : 0 };
    }

    // An effect whose renderer has a stencil material (2, Equal, Keep) and one without _StencilComp, set to
    // (5, NotEqual, Replace): only the renderer's own stencil material changes, and Destroy puts it back.
    [Fact]
    public void StencilDriverSetsOwnStencilMaterialsAndRestoresThem()
    {
        var shared = new Material("stencil");
        var plain = new Material("plain");
        // Both materials start with ref 2 and op 0; only the shared one gets a compare function,
        // 3.
        foreach (Material m in new[] { shared, plain }) { m.SetInt("_Stencil", 2); m.SetInt("_StencilOp", 0); }
        shared.SetInt("_StencilComp", 3);
        var prefab = new GameObject("fx_stencil", typeof(ParticleSystem), typeof(MeshRenderer));
        prefab.GetComponent<MeshRenderer>().sharedMaterials = new[] { shared, plain };
        var driver = new ParticleSystemStencilDriver(prefab);
        driver.InitStencilData();
        driver.SetStencil(5, CompareFunction.NotEqual, StencilOp.Replace);
        MeshRenderer r = driver.instance.GetComponent<MeshRenderer>();
        // Slot 0 takes the new values: 6 and 2 are the enum values of NotEqual and Replace.
        Assert.Equal(new[] { 5, 6, 2, 1 }, Stencil(r, 0));
        // The material without _StencilComp is left as it was.
        Assert.Equal(new[] { 2, 0, 0, 0 }, Stencil(r, 1));
        // The source material keeps ref 2; the change is made only on the instance's materials.
        Assert.Equal(2, shared.GetInt("_Stencil"));
        driver.Destroy();
        Assert.Null(driver.instance);
        // Destroy clears the instance link and restores slot 0 to (2, 3, 0).
        Assert.Equal(new[] { 2, 3, 0, 1 }, Stencil(r, 0));
    }
}
