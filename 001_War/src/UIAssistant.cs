/*
 * Runs battle-panel timelines for one actor. Play assigns the timeline and binds each track output
 * through a static table keyed by the track's exact runtime type. It then starts a coroutine that
 * raises PlayBegin, polls the director every frame until it stops playing, and raises PlayEnd.
 * Tracks are bound to the node, its card animator, the audio source or the director's transform,
 * and some handlers also branch on the track's binding stamp or write fields on the track. Stop
 * cancels the coroutine first, so a stopped run never raises PlayEnd; Play cancels an earlier run's
 * coroutine the same way, so only the latest run raises PlayEnd.
 */
using UnityEngine;
using UnityEngine.Timeline;
using UnityEngine.Playables;
using System;
using System.Collections;
using System.Collections.Generic;
using War.Battle;


/// <summary>
/// 辅助类，在战斗面板执行地Timeline，方便它与actor进行交互，绑定组件。
/// 绑定了以下delegate：
///     BattleActorNode对应的delegate。根据忍者的body的Animator，得到隐式使用忍者表现的Track；
///     AudioSource对应的delegate。断言填入时为空，在此才绑定。
/// </summary>
public class UIAssistant : MonoBehaviour
{
    public PlayableDirector director;
    public BattleActorNode node;
    public AudioSource audioSource;

    private delegate void BindingHandler(PlayableBinding binding, UIAssistant assistant);
    public delegate void EventHandler(string eventName);
    public EventHandler onEvent;

    private Coroutine routine;

    private static Dictionary<Type, BindingHandler> bindings = new Dictionary<Type, BindingHandler>();

    static UIAssistant()
    {
        bindings.Add(typeof(AnimationSpeedTrack), BindingToNode);
        bindings.Add(typeof(UnityEngine.Timeline.AnimationTrack), BindingToAnimator);
        bindings.Add(typeof(AnimationTriggerTrack), BindingToAnimator);

        bindings.Add(typeof(UnityEngine.Timeline.AudioTrack), BindingAudioTrack);
        bindings.Add(typeof(CardDissolveTrack), BindingToNode);
        bindings.Add(typeof(FlashTrack), BindingFlashTrack);
        bindings.Add(typeof(GraynessTrack), BindingToNode);
        bindings.Add(typeof(JumpoutTrack), BindingToNode);
        bindings.Add(typeof(ParticleSpawnTrack), BindingParticleSpawnTrack);
        bindings.Add(typeof(ParticleAttackTrack), BindingParticleAttackTrack);
        bindings.Add(typeof(ShrinkTrack), BindingToNode);
        bindings.Add(typeof(SpriteColorTrack), BindingToNode);
        bindings.Add(typeof(TransformAnimationTrack), BindingToNode);
    }

    public void Play(TimelineAsset timeline)
    {
        if (routine != null)
        {
            StopCoroutine(routine);
        }
        director.playableAsset = timeline;
        Bind(director, timeline);
        // Binding comes first because the director builds its graph in Play, and that is when
        // track mixers such as TransformAnimationTrack read the bindings.
        routine = StartCoroutine(PlayWork());
    }

    public void Stop()
    {
        if (routine != null)
        {
            StopCoroutine(routine);
            routine = null;
        }
        // The director is stopped and cleared only while it is playing; a paused or finished
        // director keeps its asset.
        if (IsPlaying())
        {
            director.Stop();
            director.playableAsset = null;
        }
    }

    public void RegisterHandler(EventHandler handler)
    {
        onEvent += handler;
    }

    IEnumerator PlayWork()
    {
        if (onEvent != null)
        {
            onEvent("PlayBegin");
        }
        director.Play();
        // Polled once per frame, so PlayEnd fires on the first frame the director is seen not
        // playing, and that includes when it is paused.
        while(IsPlaying())
        {
            yield return null;
        }
        if (onEvent != null)
        {
            onEvent("PlayEnd");
        }
    }

    public bool IsPlaying()
    {
        return director.state == PlayState.Playing;
    }

    public void Bind(PlayableDirector director, TimelineAsset timeline)
    {
        foreach (var binding in timeline.outputs)
        {
            var type = binding.sourceObject.GetType();
            BindingHandler handler = null;
            // Lookup uses the exact type, so track types missing from the table, subclasses
            // included, are skipped and keep any binding already stored on the director.
            if (bindings.TryGetValue(type, out handler))
            {
                handler(binding, this);
            }
        }
    }

    private static void BindingToAnimator(PlayableBinding binding, UIAssistant assistant)
    {
        assistant.director.SetGenericBinding(binding.sourceObject, assistant.node.card.animator);
    }

    private static void BindingToNode(PlayableBinding binding, UIAssistant assistant)
    {
        assistant.director.SetGenericBinding(binding.sourceObject, assistant.node);
    }

    private static void BindingAudioTrack(PlayableBinding binding, UIAssistant assistant)
    {
        assistant.director.SetGenericBinding(binding.sourceObject, assistant.audioSource);
    }

    private static void BindingAnimationSpeedTrack(PlayableBinding binding, UIAssistant assistant)
    {
        assistant.director.SetGenericBinding(binding.sourceObject, assistant.node.card.animator);
    }

    private static void BindingFlashTrack(PlayableBinding binding, UIAssistant assistant)
    {
        var track = (binding.sourceObject as FlashTrack);
        // Only the Card and Mask stamps bind the node; any other stamp leaves the track unbound
        // here.
        switch (track.bindingStamp)
        {
            case TrackBindingStamp.Card:
            case TrackBindingStamp.Mask:
                assistant.director.SetGenericBinding(binding.sourceObject, assistant.node);
                break;
        }
    }

    private static void BindingParticleSpawnTrack(PlayableBinding binding, UIAssistant assistant)
    {
        var track = (binding.sourceObject as ParticleSpawnTrack);
        switch (track.bindingStamp)
        {
            case TrackBindingStamp.Node:
            case TrackBindingStamp.Mask:
                // attach to node transform
                assistant.director.SetGenericBinding(binding.sourceObject, assistant.node.transform);
                break;
            case TrackBindingStamp.Hud:
                break;
        }
    }

    private static void BindingParticleAttackTrack(PlayableBinding binding, UIAssistant assistant)
    {
        var track = (binding.sourceObject as ParticleAttackTrack);
        // Writes directly into the track asset: source becomes this actor, dest is cleared, and
        // the output is bound to the director's own transform.
        track.source = assistant.node;
        track.dest = null;
        assistant.director.SetGenericBinding(binding.sourceObject, assistant.director.transform);
    }
}
