// The battle example modes: the objects a Unity battle scene would hold are built in code (no scene or
// asset file), then a skill timeline plays through the project's own classes and the frame loop.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine.UI;
using War.Base;
using War.Battle;
using Object = UnityEngine.Object;

/// <summary>
/// Battle, Ui and Skill each return 0, or 2 when Positions rejects the arguments. Battle and Skill
/// share BuildScene for the field, hub and prefabs, and BuildSkill for an eleven-track timeline
/// whose clips follow one another. Watch then steps EngineLoop to fixed times on the director
/// clock, and Describe prints what each track changed by reading the Scene record. BuildScene has
/// to run before BuildSkill, which takes its effect prefab. Bindings are printed only after Play or
/// Bind, because only then does the director hold them. Ui builds its own panel and timeline
/// instead.
/// </summary>
public static class BattleExample
{
    /// <summary>
    /// These numbers are used both as GameObject layers for the sprites and as masks through 1
    /// &lt;&lt; layer; for example, 1 &lt;&lt; 8 is 256.
    /// </summary>
    const int CardLayer = 8, FrameLayer = 9, JumpoutLayer = 10;

    // What the printing reads: the scene parts and the caster and target nodes.
    class Scene
    {
        public BattleActorManager manager;
        public BattleHub hub;
        public BattlePlayer player;
        public PlayableDirector director;
        public GameObject hero, effect;
        /// <summary>
        /// Describe reads caster.card and targets[0], so Battle and Skill both fill these before
        /// anything is printed.
        /// </summary>
        public BattleActorNode caster;
        public List<BattleActorNode> targets = new List<BattleActorNode>();
    }

    // battle [attackerPos] [defenderPos ...]
    public static int Battle(string[] args)
    {
        // No arguments gives [0, 6], node 0 facing up attacking node 6 facing down; one argument
        // "3" gives [3, 6].
        int[] pos = Positions(args, 0, 6);
        if (pos == null) return 2;
        Scene s = BuildScene();
        var playerGo = new GameObject("BattlePlayer");
        s.player = playerGo.AddComponent<BattlePlayer>();
        playerGo.AddComponent<BattleAssistant>();
        s.player.hub = s.hub;
        // This one director is shared by every role through SetDirector below.
        s.director = playerGo.AddComponent<PlayableDirector>();
        Resources.Register("actors/hero", s.hero);
        // A game setting turns move attacks on.
        Config.EnableMoveAttackBehaviour = true;

        // Caster id 1 matches the id given to the first position in the loop (i + 1 for i == 0).
        var action = new EpisodeAction { caster = 1, res = "skill_demo" };
        // Only one target list is added, so the action has segment 0 only, and IsTrackValid(1) is
        // false.
        action.targets.Add(new List<uint>());
        for (int i = 0; i < pos.Length; i++)
        {
            GameObject actor = Object.Instantiate(s.hero);
            actor.name = "actor" + (i + 1);
            BattleActorNode node = s.manager.nodeList[pos[i]];
            node.AttachActor(actor);
            node.AutoAssignRenderOrder();
            // Ids follow argument order: positions 0 6 7 make role 1 the caster and roles 2 and 3
            // its targets.
            var role = new Role(s.player) { id = (uint)(i + 1), position = pos[i], res = "actors/hero", audio = node.GetComponent<AudioSource>() };
            // The node setter also points node.role back at this role, clearing the link of any
            // node the role stood on before.
            role.node = node;
            role.SetDirector(s.director, actor);
            s.player.roles[role.id] = role;
            if (i == 0) s.caster = node; else { s.targets.Add(node); action.targets[0].Add(role.id); }
            // BuildScene gives nodes 6-11 a downward torward, which is how the facing is read
            // here.
            Console.WriteLine($"role {role.id} on node {pos[i]} ({(node.torward.y < 0 ? "facing down" : "facing up")}) at {V(node.transform.position)}");
        }
        action.skill = BuildSkill(s.effect, out List<TrackAsset> order);
        Console.WriteLine($"BattlePlayer.Play: role 1 casts '{action.res}' on [{string.Join(", ", action.targets[0])}] (segment 0)");
        // PrintBindings comes after Play, so it shows the bindings Play left on the director.
        s.player.Play(action);
        PrintBindings(s.director, action.skill);
        Watch(s, order);
        return 0;
    }

    // ui: a panel node with a card; UIAssistant.Play runs a timeline to its end, then a second run is stopped half way.
    public static int Ui(string[] args)
    {
        var panel = new GameObject("Panel");
        var director = panel.AddComponent<PlayableDirector>();
        var audio = panel.AddComponent<AudioSource>();
        // The panel node gets a copy of a hero built under its own inactive Prefabs root, so the
        // copy starts active.
        var node = Child(panel, "PanelNode", Vector3.zero).AddComponent<BattleActorNode>();
        node.AttachActor(Object.Instantiate(MakeHero(Prefabs())));
        var ui = panel.AddComponent<UIAssistant>();
        ui.director = director;
        ui.node = node;
        ui.audioSource = audio;
        ui.RegisterHandler(e => Console.WriteLine($"  event {e} (frame {Time.frameCount})"));

        // Ui's clips get no start times, unlike BuildSkill's.
        var tl = ScriptableObject.CreateInstance<TimelineAsset>();
        ((AnimationSpeedClip)tl.CreateTrack<AnimationSpeedTrack>(null, "AnimationSpeed").CreateClip<AnimationSpeedClip>().asset).template.speed = 2f;
        ((AnimationTriggerClip)tl.CreateTrack<AnimationTriggerTrack>(null, "AnimationTrigger").CreateClip<AnimationTriggerClip>().asset).template.trigger = "show";
        // 44100 samples at 44100 Hz on one channel make a one second clip.
        tl.CreateTrack<AudioTrack>(null, "Audio").CreateClip(AudioClip.Create("panel_sound", 44100, 1, 44100, false));
        ((ShrinkClip)tl.CreateTrack<ShrinkTrack>(null, "Shrink").CreateClip<ShrinkClip>().asset).template.shrink = ShrinkBehaviour.ShrinkType.attack;
        tl.CreateTrack<SpriteColorTrack>(null, "SpriteColor").CreateClip<SpriteColorClip>();

        Card card = node.card;
        // The lambda reads the live values on each call, so the same text shows the middle, the
        // end and the stopped state.
        Func<string> state = () => $"speed {F(card.animator.speed)}, {Triggers(card.animator)}, audio playing {audio.isPlaying}, card scale {F(card.transform.localScale.x)}, sprites {Colors(card)}";
        Console.WriteLine("UIAssistant.Play(timeline):");
        ui.Play(tl);
        PrintBindings(director, tl);
        RunTo(director, 0.5);
        Console.WriteLine("  middle: " + state());
        // Play stops when IsPlaying turns false; one more frame is stepped before the state is
        // read.
        EngineLoop.RunUntil(() => !ui.IsPlaying());
        EngineLoop.Step();
        Console.WriteLine("  after the end: " + state());

        Console.WriteLine("second run, UIAssistant.Stop() half way:");
        ui.Play(tl);
        RunTo(director, 0.5);
        Console.WriteLine("  middle: " + state());
        ui.Stop();
        // Three frames run after Stop, so the state printed next is not the one read on the frame
        // Stop was called.
        EngineLoop.RunFrames(3);
        Console.WriteLine($"  stopped: director {director.state}, asset {(director.playableAsset == null ? "cleared" : "kept")}, no PlayEnd; " + state());
        return 0;
    }

    // skill [attackerPos] [defenderPos]: SkillEditHelper previews the skill in edit mode.
    public static int Skill(string[] args)
    {
        int[] pos = Positions(args, 0, 6);
        if (pos == null) return 2;
        // These flags are set before any object is built, so every component in the preview sees
        // edit mode from the start.
        Application.isPlaying = false;
        Application.isEditor = true;
        Scene s = BuildScene();
        var editor = new GameObject("SkillEditor");
        s.director = editor.AddComponent<PlayableDirector>();
        var playerGo = Child(editor, "BattlePlayer", Vector3.zero);
        s.player = playerGo.AddComponent<BattlePlayer>();
        s.player.hub = s.hub;
        Child(editor, "Bubbles", Vector3.zero).AddComponent<BattleTalkingBubbleManager>();
        // The bubble hangs under the inactive Prefabs root beside the hero prefab, with its label
        // half a unit above it.
        GameObject bubble = Child(s.hero.transform.parent.gameObject, "bubble", Vector3.zero);
        Child(bubble, "label", new Vector3(0, 0.5f, 0)).AddComponent<Text>();

        // The timeline goes straight onto the director, with no EpisodeAction; binding is left to
        // helper.Bind.
        s.director.playableAsset = BuildSkill(s.effect, out List<TrackAsset> order);
        var helper = editor.AddComponent<SkillEditHelper>();
        // The same hero prefab serves both sides, so only the two positions tell attacker from
        // defender.
        helper.attacker = s.hero;
        helper.defender = s.hero;
        helper.attackerPos = pos[0];
        // pos[1] always exists, because Positions returns at least two entries.
        helper.defenderPos = pos[1];
        helper.bubble = bubble;
        s.caster = s.manager.nodeList[pos[0]];
        s.targets.Add(s.manager.nodeList[pos[1]]);

        // The roles printed next are those present after one stepped frame.
        EngineLoop.Step();
        Console.WriteLine("SkillEditHelper.Start -> Load:");
        foreach (var pair in s.player.roles)
            Console.WriteLine($"  role {pair.Key} on node {s.manager.nodeList.IndexOf(pair.Value.node)}: actor {N(pair.Value.roleGO)}, card {N(pair.Value.node.card)}");
        Console.WriteLine($"  Config.EnableMoveAttackBehaviour {Config.EnableMoveAttackBehaviour}");
        Console.WriteLine("SkillEditHelper.Bind:");
        helper.Bind();
        PrintBindings(s.director, (TimelineAsset)s.director.playableAsset);
        Console.WriteLine("director.Play (edit mode):");
        s.director.Play();
        Watch(s, order);

        helper.Bubble();
        // FirstOrDefault gives null when no active Text is found, and the line prints "no bubble".
        Text label = Object.FindObjectsOfType<Text>().FirstOrDefault();
        Console.WriteLine($"SkillEditHelper.Bubble: {(label ? $"'{label.text}' on {label.transform.parent.name} at {V(label.transform.parent.position)}" : "no bubble")}");

        // Destroy takes effect at the end of the frame, so one Step runs before the leftovers are
        // counted.
        Object.Destroy(helper);
        EngineLoop.Step();
        Console.WriteLine("SkillEditHelper destroyed -> Unload:");
        Console.WriteLine($"  node {pos[0]} card {N(s.caster.card)}, node {pos[1]} card {N(s.targets[0].card)}, actors left {Object.FindObjectsOfType<Card>().Length}, Config.EnableMoveAttackBehaviour {Config.EnableMoveAttackBehaviour}");
        return 0;
    }

    static int[] Positions(string[] args, params int[] defaults)
    {
        // With no arguments the defaults array itself is returned. Otherwise each argument is
        // parsed into its own slot.
        int[] pos = args.Length > 0 ? new int[args.Length] : defaults;
        for (int i = 0; i < args.Length; i++)
            if (!int.TryParse(args[i], out pos[i]) || pos[i] < 0 || pos[i] > 11)
            {
                Console.WriteLine($"positions are node numbers 0-11 (0-5 facing up, 6-11 facing down): '{args[i]}'");
                return null;
            }
        // One argument is padded with defaults[1]: ["4"] becomes [4, 6]. Two or more are returned
        // as they are.
        return pos.Length > 1 ? pos : new[] { pos[0], defaults[1] };
    }

    // The field (12 nodes with Mask, Hud and AudioSource), the hub with its camera Animator and
    // jumpout manager, and the prefabs of the actor and the effect.
    static Scene BuildScene()
    {
        var s = new Scene();
        var field = new GameObject("Battle");
        s.manager = field.AddComponent<BattleActorManager>();
        field.AddComponent<NodeSnapshotManager>();
        s.manager.sceneBounds = new Bounds(Vector3.zero, new Vector3(7, 11, 10));
        for (int i = 0; i < 12; i++)
        {
            bool up = i < 6;
            // x is -2, 0 or 2 by column (i % 3); the integer row i % 6 / 3 adds 2.5 to a 1.5
            // offset, negative for up nodes. So nodes 0-2 sit at y -1.5, 3-5 at -4, 6-8 at 1.5 and
            // 9-11 at 4, all inside the 7 by 11 sceneBounds around the origin.
            var go = Child(field, "node" + i, new Vector3(-2 + 2 * (i % 3), (up ? -1 : 1) * (1.5f + 2.5f * (i % 6 / 3)), 0));
            var node = go.AddComponent<BattleActorNode>();
            // Nodes 0-5 face up and 6-11 face down, which matches the message Positions prints.
            node.torward = up ? Vector3.up : -Vector3.up;
            node.Mask = Child(go, "Mask", Vector3.zero);
            node.Hud = Child(go, "Hud", new Vector3(0, -0.8f, 0));
            go.AddComponent<AudioSource>();
            s.manager.nodeList.Add(node);
        }
        var hubGo = new GameObject("Hub");
        hubGo.AddComponent<Animator>();
        s.hub = hubGo.AddComponent<BattleHub>();
        s.hub.jumpoutManager = Child(hubGo, "Jumpouts", Vector3.zero).AddComponent<BattleJumpoutManager>();
        s.manager.hub = s.hub;
        // This runs only after the twelve nodes and the hub are set on the manager.
        s.manager.InitializeAfterLoad();

        GameObject prefabs = Prefabs();
        s.hero = MakeHero(prefabs);
        s.effect = Child(prefabs, "fx_hit", Vector3.zero);
        // MainModule is a struct view of the particle system, so the assignments below change the
        // system itself.
        var main = s.effect.AddComponent<ParticleSystem>().main;
        main.duration = 0.5f;
        main.loop = false;
        s.effect.AddComponent<ParticleConfig>();
        s.effect.AddComponent<AnimatorHub>();
        Child(s.effect, "glow", Vector3.zero).AddComponent<Animator>();
        return s;
    }

    // The actor prefab: a Card with an Animator, a body sprite on the card layer and a frame sprite.
    // Prefabs wait under an inactive root, as assets outside the scene: their copies start active.
    static GameObject Prefabs()
    {
        // Each call makes a new inactive root; Ui and BuildScene each build their own hero.
        var root = new GameObject("Prefabs");
        root.SetActive(false);
        return root;
    }

    static GameObject MakeHero(GameObject prefabs)
    {
        var hero = Child(prefabs, "hero", Vector3.zero);
        hero.AddComponent<Animator>();
        // The body and frame sprites sit on different layers, so a layer mask can pick either one;
        // MoveAttackConfig's cardAlphaLayer below takes both.
        Child(hero, "body", new Vector3(0, 0.5f, 0)).AddComponent<SpriteRenderer>().gameObject.layer = CardLayer;
        Child(hero, "frame", new Vector3(0, 0.5f, 0)).AddComponent<SpriteRenderer>().gameObject.layer = FrameLayer;
        var card = hero.AddComponent<Card>();
        // min = center - size/2 = (-0.8, -0.6) and max = (0.8, 1.6): NodeSnapshotManager builds
        // its quad corners from this rectangle in card space.
        card.config = new CardConfig { center = new Vector3(0, 0.5f, 0), size = new Vector3(1.6f, 2.2f, 0) };
        // Initialize runs after config and the child sprites exist.
        card.Initialize();
        return hero;
    }

    // One clip of every battle track, one after another, 1 s each.
    static TimelineAsset BuildSkill(GameObject effect, out List<TrackAsset> order)
    {
        var tl = ScriptableObject.CreateInstance<TimelineAsset>();
        var list = new List<TrackAsset>();
        // The clip start is the count of tracks added so far, so the nth added track plays from n
        // to n + 1 s: AnimationSpeed at 0-1 up to TransformAnimation at 10-11, 11 tracks in all.
        T Add<T>(T track, Func<T, TimelineClip> clip) where T : TrackAsset
        {
            TimelineClip c = clip(track);
            c.start = list.Count;
            c.duration = 1;
            list.Add(track);
            return track;
        }
        // Each track here holds a single clip, so the first clip is that track's clip.
        T Clip<T>(TrackAsset track) where T : PlayableAsset, new() => (T)track.GetClips().First().asset;

        var speed = Add(tl.CreateTrack<AnimationSpeedTrack>(null, "AnimationSpeed"), t => t.CreateClip<AnimationSpeedClip>());
        Clip<AnimationSpeedClip>(speed).template.speed = 0.5f;
        var trigger = Add(tl.CreateTrack<AnimationTriggerTrack>(null, "AnimationTrigger"), t => t.CreateClip<AnimationTriggerClip>());
        Clip<AnimationTriggerClip>(trigger).template.trigger = "attack";
        AudioClip sound = AudioClip.Create("slash", 44100, 1, 44100, false);
        Add(tl.CreateTrack<AudioExTrack>(null, "AudioEx"), t => t.CreateClip(sound));
        // This track stays out of the order list, so Watch never prints it. Its segment 1 has no
        // target list in Battle's action, and its clip at 2 s overlaps the listed AudioEx clip.
        var muted = tl.CreateTrack<AudioExTrack>(null, "AudioEx (segment 1)");
        muted.segment = 1;
        muted.CreateClip(sound).start = 2;
        var shake = Add(tl.CreateTrack<CameraShakeTrack>(null, "CameraShake"), t => t.CreateClip<CameraShakeClip>());
        Clip<CameraShakeClip>(shake).template.trigger = "shake";

        var jump = Clip<JumpoutClip>(Add(tl.CreateTrack<JumpoutTrack>(null, "Jumpout"), t => t.CreateClip<JumpoutClip>())).template;
        // Inner alpha falls linearly from 1 to 0.5 on the card layer; outer alpha eases from 0 to
        // 1 while its scale grows from 1 to 1.5 on the jumpout layer.
        jump.inner = new JumpoutBehaviour.Param { alphaCurve = AnimationCurve.Linear(0, 1, 1, 0.5f), alphaLayer = 1 << CardLayer, scaleCurve = AnimationCurve.Constant(0, 1, 1), scaleFactor = 1 };
        jump.outter = new JumpoutBehaviour.Param { alphaCurve = AnimationCurve.EaseInOut(0, 0, 1, 1), alphaLayer = 1 << JumpoutLayer, scaleCurve = AnimationCurve.Linear(0, 1, 1, 1.5f), scaleFactor = 1, animatorTrigger = "jump", animationDelay = 0.5f };
        jump.jumpoutLayer = 1 << JumpoutLayer;

        var move = Clip<MoveAttackClip>(Add(tl.CreateTrack<MoveAttackTrack>(null, "MoveAttack"), t => t.CreateClip<MoveAttackClip>())).template;
        move.moveAttackConfig = new MoveAttackConfig
        {
            moveCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 1), new Keyframe(1, 0)),
            lightFrameIntensityCurve = AnimationCurve.Linear(0, 0, 1, 1),
            blurCurve = AnimationCurve.Constant(0, 1, 0.5f),
            rotateTargetCurve = AnimationCurve.Linear(0, 0, 1, 1),
            innerAlphaCurve = AnimationCurve.Constant(0, 1, 0.3f),
            cardAlphaLayer = (1 << CardLayer) | (1 << FrameLayer),
            topWidthCurve = AnimationCurve.Linear(0, 1, 1, 0.8f),
            bottomWidthCurve = AnimationCurve.Constant(0, 1, 1),
            heightCurve = new AnimationCurve(new Keyframe(0, 1), new Keyframe(0.5f, 1.2f), new Keyframe(1, 1)),
            scaleCurve = AnimationCurve.Constant(0, 1, 1),
        };

        Clip<ParticleAttackClip>(Add(tl.CreateTrack<ParticleAttackTrack>(null, "ParticleAttack"), t => t.CreateClip<ParticleAttackClip>())).template.prefab = effect;
        var spawn = Add(tl.CreateTrack<ParticleSpawnTrack>(null, "ParticleSpawn"), t => t.CreateClip<ParticleSpawnClip>());
        // SpriteColor below also uses the specify stamp; PrintBindings shows each stamp.
        spawn.bindingStamp = TrackBindingStamp.specify;
        Clip<ParticleSpawnClip>(spawn).template.prefab = effect;
        Clip<ParticleSpawnClip>(spawn).template.offset = new Vector3(0, 1, 0);
        Clip<ShrinkClip>(Add(tl.CreateTrack<ShrinkTrack>(null, "Shrink"), t => t.CreateClip<ShrinkClip>())).template.shrink = ShrinkBehaviour.ShrinkType.suffer;
        var color = Add(tl.CreateTrack<SpriteColorTrack>(null, "SpriteColor"), t => t.CreateClip<SpriteColorClip>());
        color.bindingStamp = TrackBindingStamp.specify;
        // Only card-layer sprites are in this mask; the frame sprite sits on FrameLayer.
        color.mask = 1 << CardLayer;
        Clip<SpriteColorClip>(color).template.destColor = Color.red;

        var anim = new AnimationClip();
        // Both curves peak at 0.5 s, at an offset of (0.3, 0.5), and return to 0 at 1 s.
        anim.SetCurve("", typeof(Transform), "localPosition.x", new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 0.3f), new Keyframe(1, 0)));
        anim.SetCurve("", typeof(Transform), "localPosition.y", new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 0.5f), new Keyframe(1, 0)));
        var move2 = Clip<TransformAnimationClip>(Add(tl.CreateTrack<TransformAnimationTrack>(null, "TransformAnimation"), t => t.CreateClip<TransformAnimationClip>())).template;
        move2.clip = anim;
        move2.shouldDistinguishNodeFoward = true;
        order = list;
        return tl;
    }

    static void PrintBindings(PlayableDirector director, TimelineAsset tl)
    {
        // A timeline has one output for each track, including the unlisted segment 1 track, whose
        // sourceObject is the track itself.
        foreach (PlayableBinding b in tl.outputs)
        {
            var track = (TrackAsset)b.sourceObject;
            string extra = "";
            switch (track)
            {
                case ParticleAttackTrack p: extra = $", source {N(p.source)}, dest [{Names(p.dest)}]"; break;
                case MoveAttackTrack m: extra = $", source {N(m.source)}, dest [{Names(m.dest)}], target positions [{(m.targetPosSet == null ? "" : string.Join(", ", m.targetPosSet))}]"; break;
                case ParticleSpawnTrack p: extra = $", stamp {p.bindingStamp}, parents [{Names(p.parents)}]"; break;
                case SpriteColorTrack c: extra = $", stamp {c.bindingStamp}"; break;
            }
            // A binding that is null or destroyed converts to false and prints as "nothing".
            Object bound = director.GetGenericBinding(track);
            Console.WriteLine($"  bind {track.name,-20} -> {(bound ? bound.name + " (" + bound.GetType().Name + ")" : "nothing")}{(track.muted ? ", MUTED" : "")}{extra}");
        }
    }

    // Runs the skill: each track's state after its clip starts, in its middle and after it stops,
    // then what is back in place after the graph stop.
    static void Watch(Scene s, List<TrackAsset> order)
    {
        // Track i's clip runs from i to i + 1 s. At i + 0.1 the previous clip has just ended,
        // which gives its "after" line, and the current one has started; i + 0.5 is its middle.
        for (int i = 0; i < order.Count; i++)
        {
            RunTo(s.director, i + 0.1);
            if (i > 0) Print(s, order[i - 1], "after");
            Print(s, order[i], "start");
            RunTo(s.director, i + 0.5);
            Print(s, order[i], "middle");
        }
        // Once the last clip is past, the loop waits for the director to stop and steps one more
        // frame before the final reads.
        EngineLoop.RunUntil(() => s.director.state != PlayState.Playing);
        EngineLoop.Step();
        Print(s, order.Last(), "after");
        Console.WriteLine($"graph stopped (frame {Time.frameCount}); what is back in place:");
        foreach (TrackAsset t in order) Print(s, t, "end");
    }

    static void RunTo(PlayableDirector d, double time)
    {
        // The stop test ends the wait even when the director halts before the target time, so no
        // call can loop forever.
        EngineLoop.RunUntil(() => d.state != PlayState.Playing || d.time >= time);
    }

    static void Print(Scene s, TrackAsset track, string when)
    {
        Console.WriteLine($"  [{when,-6} t={F((float)s.director.time)}] {track.name,-18} {Describe(s, track)}");
    }

    static string Describe(Scene s, TrackAsset track)
    {
        Card card = s.caster.card;
        switch (track)
        {
            case AnimationSpeedTrack _: return "caster Animator speed " + F(card.animator.speed);
            case AnimationTriggerTrack _: return "caster Animator " + Triggers(card.animator);
            case AudioExTrack _:
                AudioSource a = s.caster.GetComponent<AudioSource>();
                return $"caster AudioSource playing {a.isPlaying}, clip {(a.clip ? a.clip.name : "none")}";
            case CameraShakeTrack _: return "hub Animator " + Triggers(s.hub.GetComponent<Animator>());
            case JumpoutTrack _:
                // Jumpout nodes in use are the active children of the jumpout manager.
                int inUse = s.hub.jumpoutManager.transform.Cast<Transform>().Count(t => t.gameObject.activeSelf);
                Card j = card.avatar;
                string copy = j ? $"copy {j.name} in {j.transform.parent.parent.name}: alpha {F(j.GetComponentInChildren<SpriteRenderer>().color.a)}, scale {F(j.transform.parent.localScale.x)}, at {V(j.transform.parent.position)}, {Triggers(j.animator)}" : "no copy";
                return $"{copy}; jumpout nodes in use {inUse}; caster body alpha {F(card.GetComponentInChildren<SpriteRenderer>().color.a)}";
            case MoveAttackTrack _:
                // NodeSnapshotManager shares the field object with the manager and names its quads
                // "snapshot_" plus the node name, so the caster's quad is found by that name.
                Transform d = s.manager.transform.Find("snapshot_" + s.caster.name);
                if (d == null) return "no snapshot";
                // Index 3 is the top right corner in the order the quad is built: bottom left,
                // bottom right, top left, top right.
                Vector3 tr = d.GetComponent<MeshFilter>().mesh.vertices[3];
                return $"snapshot shown {d.gameObject.activeSelf} at {V(d.position)}, turned {F(d.eulerAngles.z)}, top right vertex {V(tr)}; caster sprites {Colors(card)}";
            case ParticleAttackTrack _:
            case ParticleSpawnTrack _:
                // FindObjectsOfType skips inactive objects, so the effect prefab under the
                // inactive Prefabs root is not listed.
                var fx = Object.FindObjectsOfType<ParticleSystem>().Select(p => $"{p.name} under {p.transform.parent.name} at {V(p.transform.position)} turned {F(p.transform.eulerAngles.z)} {(p.isPlaying ? "playing" : "stopped")} t={F(p.time)}");
                return "effects shown: " + (fx.Any() ? string.Join("; ", fx) : "none");
            case ShrinkTrack _: return "caster card scale " + F(card.transform.localScale.x);
            // Only the first target is shown: in Battle the first defender position, in Skill the
            // defender position.
            case SpriteColorTrack _: return "target sprites " + Colors(s.targets[0].card);
            case TransformAnimationTrack _:
                Transform n = s.caster.transform;
                return $"caster node {V(n.localPosition)}, Mask {V(s.caster.Mask.transform.localPosition)}, Hud {V(s.caster.Hud.transform.localPosition)}";
        }
        return "";
    }

    static GameObject Child(GameObject parent, string name, Vector3 local)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = local;
        return go;
    }

    static string Triggers(Animator a) => $"triggers set [{string.Join(", ", a.setTriggers)}], log [{string.Join(", ", a.triggerLog)}]";
    /// <summary>
    /// Inactive child sprites are included, so a hidden sprite still shows its colour.
    /// </summary>
    static string Colors(Card c) => string.Join(", ", c.GetComponentsInChildren<SpriteRenderer>(true).Select(r => $"{r.name} ({F(r.color.r)}, {F(r.color.g)}, {F(r.color.b)}, {F(r.color.a)})"));
    static string Names<T>(List<T> list) where T : Component => list == null ? "" : string.Join(", ", list.Select(x => x.name));
    static string N(Object o) => o ? o.name : "none";
    /// <summary>
    /// Up to three decimals with none trailing: 0.5 prints "0.5", 1.23456 prints "1.235" and 2
    /// prints "2".
    /// </summary>
    static string F(float f) => f.ToString("0.###");
    static string V(Vector3 v) => $"({F(v.x)}, {F(v.y)}, {F(v.z)})";
}
