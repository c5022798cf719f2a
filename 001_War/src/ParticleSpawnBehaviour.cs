/*
 * Runs the particle effects of one spawn clip. At graph start it takes one pooled effect for each
 * Transform in the shared parents list, or a single effect on the bound parent. It then plays them
 * when the clip becomes active, hands each frame's clip time to the drivers, and clears live
 * particles on pause. The drivers list must already exist when the graph starts, and graph stop
 * returns every driver to the pool.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;

[Serializable]
public class ParticleSpawnBehaviour : PlayableBehaviour
{
    //playable 序列化字段不支持GameObject和Transform
    public GameObject         prefab;
    [NonSerialized] public Transform parent;
    [NonSerialized] public List<Transform> parents;
    public Vector3 offset;

    [NonSerialized] public List<ParticleSystemDriver> drivers;

    public override void OnGraphStart(Playable playable)
    {
        // A non-empty parents list wins over the single parent, so the bound Transform then gets
        // no effect of its own.
        if (parents != null && parents.Count > 0) {
            foreach (Transform t in parents) {
                ParticleSystemDriver driver = new ParticleSystemDriver(prefab);
                driver.Attach(t, offset);
                if (Application.isPlaying) {
                    // Only in play mode is the main duration stretched to the clip length here; in
                    // edit mode Simulate does it instead.
                    driver.PrepareParticleSystem((float)playable.GetDuration());
                }

                drivers.Add(driver);
            }
        } else if (parent != null) {
            ParticleSystemDriver driver = new ParticleSystemDriver(prefab);
            driver.Attach(parent, offset);
            if (Application.isPlaying) {
                driver.PrepareParticleSystem((float)playable.GetDuration());
            }

            drivers.Add(driver);
        }
    }

    public override void OnGraphStop(Playable playable)
    {
        foreach (ParticleSystemDriver it in drivers) {
            it.Destroy();
        }
        drivers.Clear();
    }

    public override void OnBehaviourPause(Playable playable, FrameData info)
    {
        //Playmode时在修改时间轴会把粒子系统清除
        foreach (ParticleSystemDriver it in drivers) {
            it.Clear();
        }
    }

    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        float time     = (float)playable.GetTime();
        float duration = (float)playable.GetDuration();
        foreach (ParticleSystemDriver driver in drivers) {
            driver.Simulate(time, duration);
        }
    }

    public override void OnBehaviourPlay(Playable playable, FrameData info)
    {
        foreach (ParticleSystemDriver driver in drivers) {
            driver.Play();
        }
    }
}
