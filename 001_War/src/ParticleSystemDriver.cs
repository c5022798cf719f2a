/*
 * Wraps one pooled effect instance: the constructor takes it from the pool and holds it still,
 * Attach places it, and Play starts particles and animators. Simulate scrubs particles to a
 * timeline time in edit mode, and Destroy returns the instance to the pool. A null prefab or a
 * missing ParticleSystem turns most calls into no-ops.
 */
using UnityEngine;
using War.Base;
using War.Battle;
using War.Script;

public class ParticleSystemDriver
{
    public ParticleSystem particleSystem;
    public GameObject     instance;
    public AnimatorHub    animatorHub;

    public ParticleSystemDriver(GameObject prefab)
    {
        if (prefab == null) {
            return;
        }
        instance = GameObjectPool.GetPrefabPoolGameObject(prefab);
        if (instance == null) {
            return;
        }
        particleSystem = instance.GetComponent<ParticleSystem>();
        if (particleSystem) {
            // The system is stopped and its ParticleConfig reset at once, with animators held at
            // speed 0, so nothing shows until Play or Simulate drives it.
            particleSystem.Stop();

            ParticleConfig config = particleSystem.GetComponent<ParticleConfig>();
            if (config) {
                config.Reset();
            }
        }

        animatorHub = instance.GetComponent<AnimatorHub>();
        if (animatorHub) {
            animatorHub.SetSpeed(0.0f);
        }
    }

    public void PrepareParticleSystem(float duration)
    {
        if (particleSystem != null) {
            var main = particleSystem.main;
            // Only lengthens the main duration: a 1.5 s effect on a 3 s clip is stretched to 3 s,
            // while a 5 s effect keeps its 5 s.
            if (main.duration < duration) {
                main.duration = duration;
            }
        }
    }

    public void Attach(Transform transform, Vector3 offset)
    {
        if (particleSystem && transform && instance) {
            // worldPositionStays false makes offset a local position under the target, and the
            // scale reset drops any scale the pooled object carried.
            particleSystem.transform.SetParent(transform, false);
            particleSystem.transform.localPosition = offset;
            particleSystem.transform.localScale    = Vector3.one;
            particleSystem.Stop();
            instance.SetLayer(transform.gameObject.layer);
        }
    }

    public void Attach(BattleActorNode source, BattleActorNode dest, bool isMain)
    {
        if (particleSystem) {
            ParticleConfig conf = particleSystem.GetComponent<ParticleConfig>();
            if (conf) {
                conf.Initialize(isMain);
                conf.Tweak(source,dest);
            }
        }
    }

    public void Attach(BattleActorNode node)
    {
        if (instance && node) {
            instance.transform.SetParent(node.transform, false);
            instance.transform.localPosition = Vector3.zero;
            instance.transform.localRotation = Quaternion.identity;
            instance.transform.localScale    = Vector3.one;
            ParticleUtility.ReplaceMeshForNode(instance, node);
        }
    }

    public virtual void Destroy()
    {
        if (instance) {
            // Returned as a particle pool object; nulling instance makes a second Destroy do
            // nothing.
            GameObjectPool.ReleasePrefabPoolGameObject(PoolType.Particle, instance);
        }

        instance = null;
    }

    public virtual void Clear()
    {
        if (particleSystem) {
            particleSystem.Clear();
        }
    }

    public void Simulate(float time, float duration)
    {
        //simulate的使用请参照官方文档 https://docs.unity3d.com/ScriptReference/ParticleSystem.Simulate.html

        if (particleSystem == null) {
            return;
        }
        //playmode下 需要确保粒子在修改时间轴后能生效
        if (!Application.isPlaying && !particleSystem.isPlaying) {
            PrepareParticleSystem(duration);
        }

        // In play mode the particles run on their own after Play, so the scrubbing below is
        // skipped.
        if (Application.isPlaying) {
            return;
        }

        //以下是外编情况下 无Playmode的时间轴粒子预览处理
        const float frame = 1f / 240;

        //必须非0
        float fixedDeltaTime = Mathf.Max(0.1f, Time.fixedDeltaTime * 2); 
        const float maxCurrDeltaTime = 0.2f;
        // Moving backwards, or more than 0.2 s ahead of the particles, rebuilds the state from a
        // restart; with particles at 1.0 s, a head at 0.9 s or 1.3 s lands here.
        if (time < particleSystem.time || time >  particleSystem.time + maxCurrDeltaTime) {
            ResetSimulation(time);

        // 当前时间与粒子当前时间差大于fixedUpdate频率（0.02s），用fixedUpdate测试播放速度， 默认为0.1（一般设20，60，120）
        } else if (time > particleSystem.time + fixedDeltaTime) {
            // With Time.fixedDeltaTime at 0.02 this threshold is 0.1 s, so a head at 1.15 s
            // advances 0.15 s in fixed steps without restarting.
            particleSystem.Simulate(time - particleSystem.time, true, false);

        // 当前时间与粒子当前时间差大于最小值（1/240），由playable控制
        } else if (time > particleSystem.time + frame) {
            // A head at 1.05 s advances exactly 0.05 s without fixed steps; gaps under 1/240 s are
            // left alone.
            particleSystem.Simulate(time - particleSystem.time, true, false, false);
        }
    }

    // 时间在粒子系统里的表现
    //    * (totalTime-simulateTime) => deconstructTime => simulateTime
    //          在 totalTime - simulateTime 的时间区域里，有新粒子产生
    //    * simulateTime => deconstructTime
    //          在 simulateTime - deconstructTime 时间区域里，无新粒子产生
    //    * deconstructTime => totalTime
    //          在 deconstructTime - totalTime 时间区域里，消亡的粒子结束生命周期。
    //    当播放头指向 totalTime - simulateTime 区域时，需要追前totalTime - simulateTime的时间 ，然后特殊处理才能正确表现粒子效果
    const float deconstructTime = 40.0f / 60f;
    /// <summary>
    /// Rebuilds from a restart. Before about 0.667 s one Simulate call is enough. At 2.0 s it
    /// restarts and runs 1.333 s without fixed steps, then runs the last 0.667 s in fixed steps
    /// without restarting. It does not check particleSystem for null, so callers must.
    /// </summary>
    public void ResetSimulation(float time)
    {
        if (time < deconstructTime) {
            particleSystem.Simulate(time);
        } else {
            particleSystem.Simulate(time - deconstructTime, true, true, false);
            particleSystem.Simulate(deconstructTime, true, false, true);
        }
    }

    public void Play()
    {
        if (particleSystem) {
            particleSystem.Play();
        }

        if (animatorHub) {
            animatorHub.SetSpeed(1f);
        }
    }
}
