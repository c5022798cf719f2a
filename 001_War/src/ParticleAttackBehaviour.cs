/*
 * Drives particle-system attack effects on a Timeline clip through ParticleSystemDriver objects.
 * OnGraphStart creates drivers: one per target when there are targets, otherwise one for the
 * source, otherwise one attached to the bound parent. OnBehaviourPlay attaches and starts them,
 * ProcessFrame advances them to the clip time, a pause clears them, and OnGraphStop destroys them.
 * ParticleAttackClip supplies the actors and a new driver list for each behaviour, and
 * ParticleAttackTrack copies its runtime source and targets into every clip.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using War.Battle;

[Serializable]
public class ParticleAttackBehaviour : PlayableBehaviour
{
    public GameObject prefab;

    [NonSerialized]
    public Transform parent;
    [NonSerialized]
    public BattleActorNode source;
    [NonSerialized]
    public System.Collections.Generic.List<BattleActorNode> dest;
    /// <summary>
    /// Created for each behaviour by ParticleAttackClip.CreatePlayable; every method here uses it
    /// without a null check.
    /// </summary>
    [NonSerialized]
    public System.Collections.Generic.List<ParticleSystemDriver> drivers;

    public override void OnGraphStart(Playable playable)
    {
        // 多端
        if (dest != null && dest.Count != 0)
        {
            foreach (BattleActorNode node in dest)
            {
                ParticleSystemDriver driver = new ParticleSystemDriver(prefab);

                // Drivers are prepared with the clip duration only in play mode; in the editor
                // they are created but not prepared.
                if (Application.isPlaying)
                {
                    driver.PrepareParticleSystem((float)playable.GetDuration());
                }
                drivers.Add(driver);
            }
        }
        // 单端
        else if (source != null)
        {
            ParticleSystemDriver driver = new ParticleSystemDriver(prefab);

            if (Application.isPlaying)
            {
                driver.PrepareParticleSystem((float)playable.GetDuration());
            }
            drivers.Add(driver);
        }
        else if (parent != null)
        {
            ParticleSystemDriver driver = new ParticleSystemDriver(prefab);
            // Only this case attaches at graph start; drivers in the other cases are attached in
            // OnBehaviourPlay.
            driver.Attach(parent, Vector3.zero);
            if (Application.isPlaying)
            {
                driver.PrepareParticleSystem((float)playable.GetDuration());
            }
            drivers.Add(driver);
        }
    }

    public override void OnGraphStop(Playable playable)
    {
        // Destroys every driver and empties the list, so the next graph start builds a new set.
        foreach (var driver in drivers)
        {
            driver.Destroy();
        }
        drivers.Clear();
    }

    /// <summary>
    /// Pausing clears each driver but keeps it in the list for the next play.
    /// </summary>
    public override void OnBehaviourPause(Playable playable, FrameData info)
    {
        foreach (var driver in drivers)
        {
            driver.Clear();
        }
    }

    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        float time = (float)playable.GetTime();
        float duration = (float)playable.GetDuration();
        foreach (var driver in drivers)
        {
            // Each driver receives the current clip time and the clip duration every frame.
            driver.Simulate(time, duration);
        }
    }

    public override void OnBehaviourPlay(Playable playable, FrameData info)
    {
        // 多段
        if (dest != null && dest.Count != 0)
        {
            // drivers[i] pairs with dest[i], relying on OnGraphStart having made one driver per
            // target in the same order; the last argument is true only for the first driver.
            for (int i = 0; i < drivers.Count; ++i)
            {
                ParticleSystemDriver driver = drivers[i];
                driver.Attach(source, dest[i], i == 0);
                driver.Play();
            }
        }
        // 单段 
        else if (source != null)
        {
            for (int i = 0; i < drivers.Count; ++i)
            {
                ParticleSystemDriver driver = drivers[i];
                // With no targets, the source is passed as both ends.
                driver.Attach(source, source, i == 0);
                driver.Play();
            }
        }
        // 自身： 不确定
        else
        {
            // Any driver reaching this branch was created for the parent and already attached at
            // graph start.
            for (int i = 0; i < drivers.Count; ++i)
            {
                ParticleSystemDriver driver = drivers[i];
                driver.Play();
            }
        }
    }
}

public class ParticleAttackClip : PlayableAsset, ITimelineClipAsset
{
    [NonSerialized]
    public Transform parent;

    [NonSerialized]
    public BattleActorNode source;

    [NonSerialized]
    public System.Collections.Generic.List<BattleActorNode> dest;

    public ParticleAttackBehaviour template = new ParticleAttackBehaviour();

    public ClipCaps clipCaps
    {
        get { return ClipCaps.None; }
    }

    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
    {
        // The driver list is made here, once per playable, so behaviours built from the same
        // template do not share it.
        var playable = ScriptPlayable<ParticleAttackBehaviour>.Create(graph, template, 0);
        ParticleAttackBehaviour behaviour = playable.GetBehaviour();
        
        behaviour.parent = parent;
        behaviour.source = source;
        behaviour.dest = dest;
        behaviour.drivers = new System.Collections.Generic.List<ParticleSystemDriver>();
        return playable;
    }
}

[TrackColor(0.25f, 0.88f, 0.40f)]
[TrackClipType(typeof(ParticleAttackClip))]
[TrackBindingType(typeof(Transform))]
public class ParticleAttackTrack : TrackAsset
{
    public int segment;

    [NonSerialized]
    public BattleActorNode source;
    [NonSerialized]
    public System.Collections.Generic.List<BattleActorNode> dest;

    /// <summary>
    /// Copies the track's runtime source and targets into each clip only when the binding is a
    /// Transform, which becomes the clip's parent.
    /// </summary>
    public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
    {
        var director = go.GetComponent<PlayableDirector>();
        var parent = director.GetGenericBinding(this) as Transform;

        var clips = GetClips();
        foreach (var timelineClip in clips)
        {
            var particleEffectClip = timelineClip.asset as ParticleAttackClip;
            if (particleEffectClip && parent)
            {
                particleEffectClip.parent = parent;
                particleEffectClip.source = source;
                particleEffectClip.dest = dest;
            }
        }

        return ScriptPlayable<DefaultMixerBehaviour>.Create(graph, inputCount);
    }

    public override void GatherProperties(PlayableDirector director, IPropertyCollector driver)
    {
        base.GatherProperties(director, driver);
    }
}
