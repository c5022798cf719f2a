/*
 * Samples a transform-only animation clip onto a hidden scratch object each frame, then layers its
 * offset, rotation and scale onto a battle actor node and the node's mask and HUD overlays.
 * OnGraphStart saves each target's local transform as a baseline and creates the scratch object.
 * ProcessFrame rebuilds every target from that baseline plus the sampled values, so effects never
 * pile up across frames, and makes the scratch object again when the clip plays after a CleanUp.
 * CleanUp runs from a final playback pause or from OnGraphStop; it writes the baselines back and
 * destroys the scratch object. Every step is skipped while node is missing.
 */
using System;
using UnityEngine;
using UnityEngine.Timeline;
using UnityEngine.Playables;
using War.Battle;


/// <summary>
/// 用于动画片段对应的bahaviour
/// </summary>
[Serializable]
class TransformAnimationBehaviour : PlayableBehaviour
{
    public AnimationClip clip;
    public bool shouldDistinguishNodeFoward;
    public bool shouldInvertYAxis;

    /// <summary>
    /// Filled in by the owning clip when its playable is created; it is not saved with the asset.
    /// </summary>
    [NonSerialized] public BattleActorNode node;

    struct TransformSnapshot
    {
        public Vector3 pos;
        public Quaternion rotate;
        public Vector3 scale;
    }

    /// <summary>
    /// Scratch object that receives the sampled clip; its transform is only read as the per-frame
    /// delta.
    /// </summary>
    private GameObject dummy;
    private TransformSnapshot node_shot;
    private TransformSnapshot mask_shot;
    private TransformSnapshot hud_shot;

    public override void OnGraphStart(Playable playable)
    {
        if (node)
        {
            node_shot = TakeSnapshot(node.transform);
            if (node.Mask != null)
            {
                mask_shot = TakeSnapshot(node.Mask.transform);
            }
            if (node.Hud)
            {
                hud_shot = TakeSnapshot(node.Hud.transform);
            }
            if (dummy == null)
            {
                dummy = new GameObject("TransformAnimationDummy");
            }
        }
    }

    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        if (node && node.card)
        {
            if (dummy == null)
            {
                dummy = new GameObject("TransformAnimationDummy");
            }
            // Sampling at the clip's local time writes absolute curve values into the dummy, and
            // these are then applied as offsets from the saved snapshots.
            clip.SampleAnimation(dummy, (float)playable.GetTime());

            ApplyAnimation(node.transform, ref node_shot, dummy.transform);
            if (node.Mask)
            {
                ApplyAnimationRevert(node.Mask.transform, ref mask_shot, dummy.transform);
            }
            if (node.Hud)
            {
                ApplyAnimation(node.Hud.transform, ref hud_shot, dummy.transform);
            }
        }
    }

    public override void OnBehaviourPause(Playable playable, FrameData info)
    {
        switch (info.evaluationType)
        {
            case FrameData.EvaluationType.Evaluate:
                break;
            case FrameData.EvaluationType.Playback:
                // let OnGraphStop to do cleanup
                if (info.deltaTime != 0)
                {
                    // last pause
                    CleanUp();
                }
                break;
        }
    }

    public override void OnGraphStop(Playable playable)
    {
        CleanUp();
    }

    /// <summary>
    /// 把显示物体恢复到原本状态
    /// </summary>
    private void CleanUp()
    {
        if (node)
        {
            Restore(node.transform, ref node_shot);
            if (node.Mask)
            {
                Restore(node.Mask.transform, ref mask_shot);
            }
            if (node.Hud)
            {
                Restore(node.Hud.transform, ref hud_shot);
            }
            if (dummy)
            {
                // Destroy is deferred and used in play mode; in the editor DestroyImmediate is
                // used instead.
                if (Application.isPlaying)
                {
                    UnityEngine.Object.Destroy(dummy);
                }
                else
                {
                    UnityEngine.Object.DestroyImmediate(dummy);
                }
            }
        }
    }

    private TransformSnapshot TakeSnapshot(Transform transform)
    {
        var shot = new TransformSnapshot()
        {
            pos = transform.localPosition,
            rotate = transform.localRotation,
            scale = transform.localScale
        };
        return shot;
    }

    private void Restore(Transform transform, ref TransformSnapshot shot)
    {
        transform.localPosition = shot.pos;
        transform.localRotation = shot.rotate;
        transform.localScale = shot.scale;
    }

    /// <summary>
    /// The sign flips only when dir is exactly -1, so 0 and 1 leave the value as it is; for
    /// example, dir -1 turns 2.5 into -2.5.
    /// </summary>
    public void ApplySign(int dir, ref float value)
    {
        if (dir == -1)
        {
            value *= dir;
        }
    }

    /// <summary>
    /// Each component of dir is reduced to its sign. With shouldInvertYAxis, y flips only when
    /// dir.y is positive, because 1 becomes -1 while -1 becomes 1 and 0 stays 0.
    /// </summary>
    public void ApplySign(Vector3 dir, ref Vector3 value)
    {
        var sign = Math.Sign(dir.x);
        ApplySign(sign, ref value.x);
        sign = Math.Sign(dir.y);
        if (shouldInvertYAxis)
        {
            // y轴作镜像，可以用于英雄攻击时的朝向调整：靠近，冒烟，烟逐渐飘散；后撤，烟出现
            sign *= -1;
        }
        ApplySign(sign, ref value.y);
        sign = Math.Sign(dir.z);
        ApplySign(sign, ref value.z);
    }

    private void ApplyAnimation(Transform transform, ref TransformSnapshot shot, Transform animation)
    {
        var pos = animation.localPosition;
        if (shouldDistinguishNodeFoward)
        {
            ApplySign(node.torward, ref pos);
        }
        // Position is added to the baseline, rotation is composed after it, and scale is
        // multiplied per axis; for example, a baseline of (2,1,1) times a sampled (1.5,1,1) gives
        // (3,1,1).
        transform.localPosition = shot.pos + pos;

        transform.localRotation = shot.rotate * animation.localRotation;

        transform.localScale = Vector3.Scale(shot.scale, animation.localScale);
    }

    /// <summary>
    /// 基本上就是上面相同的逻辑，对pos的x反转
    /// 因为敌我两军对Mask的朝向是相反的，所以单独走了一套方法
    /// </summary>
    private void ApplyAnimationRevert(Transform transform, ref TransformSnapshot shot, Transform animation)
    {
        var pos = animation.localPosition;
        if (shouldDistinguishNodeFoward)
        {
            ApplySign(node.torward, ref pos);
        }
        // The mirror is applied after the facing sign, so the mask's x offset ends up opposite to
        // the node's.
        pos.x = -pos.x;
        transform.localPosition = shot.pos + pos;

        transform.localRotation = shot.rotate * animation.localRotation;

        transform.localScale = Vector3.Scale(shot.scale, animation.localScale);
    }
}
