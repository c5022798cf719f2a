/*
 * Scales the bound battle node by a curve sampled at the clip's normalised time, using either the
 * clip's own curve or one of two built-in shapes. The node is taken from the track binding on the
 * first processed frame and then kept. Its scale is set back to 1 when playback leaves the clip or
 * the graph stops.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using War.Battle;

[System.Serializable]
public class ShrinkBehaviour : PlayableBehaviour
{
    public enum ShrinkType
    {
        custom,
        attack,
        suffer
    }

    public ShrinkType shrink;
    public AnimationCurve animation;
    BattleActorNode node;

    /// <summary>
    /// Both built-in curves start and end at 1, so the node is back at normal size when the clip
    /// ends. Attack dips twice to about 0.89 and once to about 0.86; suffer shrinks to about 0.77
    /// and overshoots to about 1.09.
    /// </summary>
    public static AnimationCurve attackCurve = new AnimationCurve(
        new Keyframe(0, 1, 0, 0), 
        new Keyframe(0.078125000f, 0.8925696f, 0, 0), 
        new Keyframe(0.156250000f, 1, 0, 0),
        new Keyframe(0.234375000f, 0.8925696f, 0, 0),
        new Keyframe(0.312500000f, 1, 0, 0),
        new Keyframe(0.6875f, 1, 0, 0),
        new Keyframe(0.734375000f, 0.8629180f, 0, 0), 
        new Keyframe(1, 1, 0, 0));

    public static AnimationCurve sufferCurve = new AnimationCurve(
        new Keyframe(0, 1, 0, 0), 
        new Keyframe(0.128205140f, 0.7747200f, 0, 0), 
        new Keyframe(0.33333334f, 1.0887800f, 0, 0), 
        new Keyframe(0.564102600f, 0.8535700f, 0, 0), 
        new Keyframe(1, 1, 0, 0));

    public override void OnGraphStart(Playable playable)
    {
        if (Mathf.Approximately((float)playable.GetDuration(), 0.0f)) {
            // A zero duration would make the normalised time in ProcessFrame a division by zero,
            // so it is rejected before any frame runs.
            throw new UnityException("A TransformTween cannot have a duration of zero.");
        }
        switch (shrink) {
            case ShrinkType.custom: {
                //none
                break;
            }
            case ShrinkType.attack: {
                animation = attackCurve;
                break;
            }
            case ShrinkType.suffer: {
                animation = sufferCurve;
                break;
            }
        }
    }

    public override void OnBehaviourPause(Playable playable, FrameData info)
    {
        switch (info.evaluationType) {
            case FrameData.EvaluationType.Evaluate: // eg: set timeline progress
                if (info.weight == 0) {
                }
                break;
            case FrameData.EvaluationType.Playback: // eg: natural play timeline
                // Only real playback resets the scale; scrubbing, and pausing with zero delta
                // time, leave the last evaluated scale on the node.
                if (info.deltaTime != 0 && node != null) {
                    node.SetScale(1f);
                }
                break;
        }
    }

    public override void OnGraphStop(Playable playable)
    {
        if (node != null) {
            node.SetScale(1f);
        }
    }

    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        if (node == null) {
            node = playerData as BattleActorNode;
        }
        if (node != null) {
            // For a 0.5 s clip at 0.25 s, t is 0.5.
            float t     = (float)(playable.GetTime() / playable.GetDuration());
            float value = animation.Evaluate(t);
            node.SetScale(value);
        }
    }
}
