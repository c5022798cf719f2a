/*
 * Plays a jump-out effect for a battle actor on a Timeline clip. When the graph starts, a copy of
 * the actor's card is placed on a node taken from the jump-out manager; the copy is either
 * instantiated directly or fetched asynchronously from the character pool. Each frame,
 * ProcessFrame drives alpha and scale curves on both the original card (inner) and the copy
 * (outter), keeps the copy inside the scene bounds, and fires each animator trigger once its delay
 * is reached. OnGraphStop returns the copy to where it came from and gives the node back to the
 * manager. JumpoutTrack feeds the bound actor into every clip before its behaviour is made.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using War.Base;
using War.Battle;

[Serializable]
public class JumpoutBehaviour : PlayableBehaviour
{
    /// <summary>
    /// Settings for one card. Alpha and scale curves are sampled at normalized clip time, so 0 is
    /// the clip start and 1 its end.
    /// </summary>
    [Serializable]
    public struct Param
    {
        public AnimationCurve alphaCurve;
        public LayerMask alphaLayer;
        public AnimationCurve scaleCurve;
        public float scaleFactor;
        public string animatorTrigger;
        /// <summary>
        /// This is a fraction of clip length, not seconds: 0.5 fires the trigger halfway through
        /// the clip.
        /// </summary>
        public float animationDelay;
    }
    public Param inner;
    public Param outter;
    public LayerMask jumpoutLayer;

    [NonSerialized]
    public BattleActorNode node;
    [NonSerialized]
    public Card jumperCard;

    /// <summary>
    /// These flags keep each trigger from firing more than once; ProcessFrame sets them right after
    /// its SetTrigger call.
    /// </summary>
    bool innerAnimated = false;
    bool outterAnimated = false;

    /// <summary>
    /// World position the jump-out node was placed at; ProcessFrame moves the copy's parent back to
    /// it every frame.
    /// </summary>
    Vector3 pos;

    Transform jumpout;

    /// <summary>
    /// Set by OnGraphStop so that a pooled object arriving after the graph stopped is handed
    /// straight back to the pool.
    /// </summary>
    bool bDisposed = false;

    /// <summary>
    /// Chooses between a pooled copy and a directly instantiated one; OnGraphStop picks its cleanup
    /// path from the same flag.
    /// </summary>
    bool bUseCache = false;

    public override void OnGraphStart(Playable playable)
    {
        bDisposed = false;
        // Pooling is used in a player build or in editor play mode, and only when the node has a
        // role to supply the resource; editing outside play mode instantiates instead.
        bUseCache = (!Application.isEditor || Application.isPlaying) &&
                     (node && node.role != null);

        GameObject jumpActor = null;
        if (node && node.card && node.manager.hub.jumpoutManager)
        {
            BattleJumpoutManager manager = node.manager.hub.jumpoutManager;
            jumpout = manager.AllocJumpoutNode().transform;
            jumpout.transform.position = node.transform.position;
            pos = jumpout.transform.position;

            if (!bUseCache)
            {
                jumpActor = GameObject.Instantiate(node.card.gameObject);
                InitJumperCard(jumpActor, manager);
            }
            else
            {
                // The copy may arrive on a later frame; until it does, jumperCard stays null and
                // ProcessFrame does nothing.
                GameObjectPool.GetAsyncWithCache(CachedGameObjectPool.Cached_Type_Character, node.role.res, null,
                    (obj) =>
                    {
                        if (obj == null)
                            return;

                        if (bDisposed)
                        {
                            GameObjectPool.ReleaseWithCache(CachedGameObjectPool.Cached_Type_Character, obj);
                            return;
                        }

                        jumpActor = obj as GameObject;
                        InitJumperCard(jumpActor, manager);
                    }, false);
            }
        }
    }

    /// <summary>
    /// Wires a new copy into the effect: it becomes the node card's avatar, moves to the jump-out
    /// layer, stencil and sorting layer, and starts at alpha 0 on the outter alpha layer until
    /// ProcessFrame applies the curve.
    /// </summary>
    private void InitJumperCard(GameObject jumpActor, BattleJumpoutManager manager)
    {
        if (null == jumpActor)
            return;

        jumperCard = jumpActor.GetComponent<Card>();
        if (jumperCard)
        {
            if (!Application.isPlaying)
            {
                jumperCard.Initialize();
            }

            jumperCard.SetupTransform(manager.GetJumpBounds(node), jumpout);
            node.card.avatar = jumperCard;
            jumperCard.SetupLayer(jumpoutLayer);
            jumperCard.SetupStencil(1, 0);
            jumperCard.SetupSortingLayerName("Jumpout");
            jumperCard.SetSpriteAlpha(0f, outter.alphaLayer);

        }
    }

    public override void OnBehaviourPlay(Playable playable, FrameData info)
    {
    }

    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        if (jumperCard)
        {
            // Example: 0.3 s into a 1.2 s clip gives 0.25, the value that every curve and delay
            // below is compared against.
            float normalizedTime = (float)(playable.GetTime() / playable.GetDuration());

            // Moving the parent back to the stored position before AdjustCard runs means the
            // bounds correction is recomputed from scratch each frame instead of piling up.
            jumperCard.transform.parent.position = pos;

            // Scale is applied here, before AdjustCard, so the bounds check sees this frame's
            // size.
            if (node)
                ProcessCard(node.card, ref inner, normalizedTime);
            ProcessCard(jumperCard, ref outter, normalizedTime);

            if (node && node.manager)
            {
                AdjustCard(jumperCard, node.manager.sceneBounds);
            }

            // Fires once, on the first frame whose normalized time reaches the delay.
            if (outter.animatorTrigger != null && outter.animatorTrigger != string.Empty &&
                jumperCard && normalizedTime >= outter.animationDelay && !outterAnimated)
            {
                jumperCard.animator.SetTrigger(outter.animatorTrigger);
                outterAnimated = true;
            }

            if (inner.animatorTrigger != null && inner.animatorTrigger != string.Empty &&
                node && normalizedTime >= inner.animationDelay && !innerAnimated)
            {
                node.card.animator.SetTrigger(inner.animatorTrigger);
                innerAnimated = true;
            }
        }
    }

    /// <summary>
    /// Example: a scale curve value of 0.8 with scaleFactor 1.5 gives a uniform scale of 1.2 on the
    /// card's parent; the card's own transform is left alone.
    /// </summary>
    public void ProcessCard(Card card, ref Param param, float normalizedTime)
    {
        float alpha = param.alphaCurve.Evaluate(normalizedTime);
        float scale = param.scaleCurve.Evaluate(normalizedTime) * param.scaleFactor;
        card.SetSpriteAlpha(alpha, param.alphaLayer);
        card.transform.parent.localScale = new Vector3(scale, scale, scale);
    }

    /// <summary>
    /// Shifts the card's parent so the sprite rectangle, built from card.config center and size,
    /// stays within the scene bounds. Both rectangles are compared in the space of the card's
    /// grandparent.
    /// </summary>
    public void AdjustCard(Card card, Bounds scene)
    {
        Transform offset = card.transform.parent;
        Matrix4x4 mCard = Matrix4x4.TRS(card.transform.localPosition,
                                        card.transform.localRotation,
                                        card.transform.localScale);
        Matrix4x4 mOffset = Matrix4x4.TRS(offset.localPosition,
                                          offset.localRotation,
                                          offset.localScale);

        // イメージ座標を jumpout 座標に変換する行列
        Matrix4x4 mImgToJout = mOffset * mCard;
        // スプライトの左下、右上のジャンプアウト座標
        Vector3 minInJOut = mImgToJout.MultiplyPoint(card.config.center - card.config.size * 0.5f);
        Vector3 maxInJOut = mImgToJout.MultiplyPoint(card.config.center + card.config.size * 0.5f);

        // scene bounds をジャンプアウト座標に変換
        Vector3 sceneMin = card.transform.parent.parent.worldToLocalMatrix.MultiplyPoint(scene.min);
        Vector3 sceneMax = card.transform.parent.parent.worldToLocalMatrix.MultiplyPoint(scene.max);

        // Example: a sprite min x of -5.5 against a scene min x of -5 gives adjust.x 0.5. The max
        // checks run after the min checks, so when the sprite is wider or taller than the scene,
        // the max side wins.
        Vector3 adjust = Vector3.zero;

        if (minInJOut.x < sceneMin.x)
        {
            adjust.x = sceneMin.x - minInJOut.x;
        }

        if (maxInJOut.x > sceneMax.x)
        {
            adjust.x = sceneMax.x - maxInJOut.x;
        }

        if (minInJOut.y < sceneMin.y)
        {
            adjust.y = sceneMin.y - minInJOut.y;
        }

        if (maxInJOut.y > sceneMax.y)
        {
            adjust.y = sceneMax.y - maxInJOut.y;
        }

        offset.transform.localPosition += adjust;
    }

    public override void OnGraphStop(Playable playable)
    {
        // Set first so that an asynchronous load still in flight is returned to the pool when it
        // arrives.
        bDisposed = true;

        if (jumperCard)
        {
            if (bUseCache)
            {
                ReleaseCardWithCache(jumperCard);
            }
            else
            {
                UnityEngine.Object.DestroyImmediate(jumperCard.gameObject);
            }

            if (node && node.card)
            {
                node.card.avatar = null;
            }
        }

        // The node is released whether or not a copy ever arrived.
        if (node && jumpout)
        {
            BattleJumpoutManager manager = node.manager.hub.jumpoutManager;
            manager.ReleaseJumpoutNode(jumpout);
            jumpout = null;
        }
    }

    /// <summary>
    /// Resets the sprite and animator state that the effect changed, then puts the copy back in the
    /// character pool.
    /// </summary>
    void ReleaseCardWithCache(Card card)
    {
        card.MarkResetting(CardResetting.Sprite);
        card.MarkResetting(CardResetting.Animator);
        card.Reset();
        GameObjectPool.ReleaseWithCache(CachedGameObjectPool.Cached_Type_Character, card.gameObject);
    }
}

[TrackColor(0.528f, 0.965f, 0.425f)]
[TrackClipType(typeof(JumpoutClip))]
[TrackBindingType(typeof(BattleActorNode))]
public class JumpoutTrack : TrackAsset
{
    /// <summary>
    /// Resolves the actor bound to this track and stores it on every JumpoutClip so that
    /// CreatePlayable can pass it to its behaviour; the mixer returned is a plain
    /// DefaultMixerBehaviour.
    /// </summary>
    public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
    {
        var director = go.GetComponent<PlayableDirector>();
        var node = director.GetGenericBinding(this) as BattleActorNode;

        var clips = GetClips();
        foreach (var timelineClip in clips)
        {
            var jClip = timelineClip.asset as JumpoutClip;
            if (jClip)
            {
                jClip.node = node;
            }
        }

        return ScriptPlayable<DefaultMixerBehaviour>.Create(graph, inputCount);
    }

    public override void GatherProperties(PlayableDirector director, IPropertyCollector driver)
    {
        base.GatherProperties(director, driver);
    }
}
