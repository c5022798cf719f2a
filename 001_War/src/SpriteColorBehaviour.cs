/*
 * Tints the sprites of a battle node's card between two colours by a curve of the clip's
 * normalised time, limited by a layer mask. The card is left at the curve's end colour when
 * playback moves past the clip or the graph stops. The node and mask come from the clip, not from
 * the player data.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using War.Battle;

[Serializable]
public class SpriteColorBehaviour : PlayableBehaviour
{
    [NonSerialized] public BattleActorNode node;
    public Color sourceColor = Color.white;
    public Color destColor    = new Color(1f, 1f, 1f, 0f);
    public AnimationCurve curve = AnimationCurve.EaseInOut(0, 0, 1, 1);
    [NonSerialized] public LayerMask mask = -1;

    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        if (node && node.card) {
            float t = (float)playable.GetTime() / (float)playable.GetDuration();
            // With the default white-to-clear colours and ease-in-out curve, halfway through gives
            // a curve value of 0.5 and white at alpha 0.5.
            Color color = Color.Lerp(sourceColor, destColor, curve.Evaluate(t));
            node.card.SetSpriteColor(color, mask);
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
                if (info.deltaTime != 0) {
                    Cleanup();
                }
                break;
        }
    }
    
    public override void OnGraphStop(Playable playable)
    {
        Cleanup();
    }

    public void Cleanup()
    {
        if (node && node.card) {
            // The end colour is applied, not the start one, so with the defaults the sprites stay
            // fully transparent after the clip.
            Color color = Color.Lerp(sourceColor, destColor, curve.Evaluate(1f));
            node.card.SetSpriteColor(color, mask);
        }
    }
}
