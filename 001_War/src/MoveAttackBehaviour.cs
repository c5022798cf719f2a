/*
 * Flies a snapshot of the attacking actor from its own position to the target over a Timeline
 * clip. OnGraphStart records both positions, picks a move config by the target's layout position,
 * and takes a display snapshot of the source. ProcessFrame then samples that config's curves each
 * frame to move, rotate, scale, light and blur the snapshot, fade the source card, and bend the
 * snapshot mesh into a trapezoid. Stop puts the snapshot's transform and mesh back and restores
 * the card's alpha. Config.EnableMoveAttackBehaviour switches all of this off.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using War.Base;
using War.Battle;

[System.Serializable]
public class MoveAttackBehaviour : PlayableBehaviour
{
    // 移动过程配置
    [Tooltip("卡牌移动配置")]
    public MoveAttackConfig moveAttackConfig;

    // 卡牌移动过程
    // <summary>
    // source -> target 动画配置说明
    // 1. orgPos, 如果 source 有效, 则使用 source 的位置, 否则使用 Vector3.zero
    // 2. targetPos, 如果 dest 有效, 则使用 dest 的位置, 否则使用 Vector3.zero
    // </summary>
    [System.NonSerialized]
    public Transform parent;

    [System.NonSerialized]
    public BattleActorNode source;
    [System.NonSerialized]
    public BattleActorNode dest;
    [System.NonSerialized]
    public int destPosition = -1;
    // <summary>
    // Param: 动画施放者原位置
    // </summary>
    Vector3 orgPos;

    // <summary>
    // Param: 动画生成位置
    // </summary>
    Vector3 targetPos;

    /// <summary>
    /// Filled only by OnGraphStart; while it is null, ProcessFrame does nothing.
    /// </summary>
    NodeSnapshotManager.SnapshotInfo snapshotInfo;

    MaterialPropertyBlock snapshotMatProp;

    Renderer[] rendererSet;

    /// <summary>
    /// Vertex buffer reused across frames and reallocated only when the snapshot's vertex count
    /// changes.
    /// </summary>
    Vector3[] cachedDisplayPlaneVertices;

    /// <summary>
    /// The config actually used: moveAttackConfig, unless the source's own list supplies a match or
    /// a default.
    /// </summary>
    MoveAttackConfig realMoveAtkCfg; 
    public Vector3 OrgPos
    {
        get { return orgPos; }
        set { orgPos = value; }
    }

    public Vector3 TargetPos
    {
        get { return targetPos; }
        set { targetPos = value; }
    }

    public void SwapValue(ref float a, ref float b)
    {
        float t = a;
        a = b;
        b = t;
    }

    public void SwapValue(ref Vector3 a, ref Vector3 b)
    {
        Vector3 t = a;
        a = b;
        b = t;
    }

    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        if (source == null || dest == null ||
            snapshotInfo == null ||
            Config.EnableMoveAttackBehaviour == false)
            return;

        float norTime;
        float time = (float)(playable.GetTime());
        float dura = (float)(playable.GetDuration());
        norTime = time / dura;

        float t = realMoveAtkCfg.moveCurve.Evaluate(norTime);

        GameObject displayGO = snapshotInfo.displayGameObject;
        // LerpUnclamped lets the move curve overshoot: a curve value of 1.2 places the snapshot
        // 20% past the target.
        Vector3 curPos = Vector3.LerpUnclamped(orgPos, targetPos, t);

        displayGO.transform.position = curPos;
        displayGO.transform.localScale = snapshotInfo.localScale;

        if (rendererSet != null)
        {
            float intensity = realMoveAtkCfg.lightFrameIntensityCurve.Evaluate(norTime);
            float blur = realMoveAtkCfg.blurCurve.Evaluate(norTime);
            foreach (Renderer renderer in rendererSet)
            {
                // The block is read first, so values already on the renderer are kept; only the
                // two floats are overwritten.
                renderer.GetPropertyBlock(snapshotMatProp);
                snapshotMatProp.SetFloat("_LightIntensity", intensity);
                snapshotMatProp.SetFloat("_BlurFactor", blur);
                renderer.SetPropertyBlock(snapshotMatProp);
            }
        }

        // 旋转
        float rot = realMoveAtkCfg.rotateTargetCurve.Evaluate(norTime);
        // A rotation curve value of 0 keeps the source's facing and 1 turns fully toward the
        // target; the result is applied on top of the snapshot's own rotation.
        Vector3 dir = (targetPos - orgPos).normalized;
        Vector3 dirRot = Vector3.Lerp(source.torward, dir, rot);
        displayGO.transform.rotation =
            Quaternion.FromToRotation(source.torward, (dirRot)) *
            snapshotInfo.rotation;

        // 内框 & 外框移动
        float innerAlpha = realMoveAtkCfg.innerAlphaCurve.Evaluate(norTime);
        source.card.SetSpriteAlpha(innerAlpha, realMoveAtkCfg.cardAlphaLayer);

        // 角色拉伸

        var verticies = snapshotInfo.vertices;
        var normalizedPos = snapshotInfo.normalizedPos;
        Vector2 nPos;
        float topWPercent = realMoveAtkCfg.topWidthCurve.Evaluate(norTime), bottomWPercent = realMoveAtkCfg.bottomWidthCurve.Evaluate(norTime);
        float heightPercent = realMoveAtkCfg.heightCurve.Evaluate(norTime);

        Vector3 tlPoint = displayGO.transform.TransformPoint(snapshotInfo.tlPos);
        Vector3 trPoint = displayGO.transform.TransformPoint(snapshotInfo.trPos);
        Vector3 blPoint = displayGO.transform.TransformPoint(snapshotInfo.blPos);
        Vector3 brPoint = displayGO.transform.TransformPoint(snapshotInfo.brPos);

        // Exchange point position if needed
        if (tlPoint.x > trPoint.x)
        {
            SwapValue(ref tlPoint, ref trPoint);
            SwapValue(ref blPoint, ref brPoint);
        }
        if (tlPoint.y < blPoint.y)
        {
            SwapValue(ref tlPoint, ref blPoint);
            SwapValue(ref trPoint, ref brPoint);
        }

        // leftCenter is the midpoint of the top edge and rightCenter that of the bottom edge.
        // heightPercent pulls both toward the centre, so 0.5 halves the height.
        Vector3 leftCenter = (tlPoint + trPoint) / 2f;
        Vector3 rightCenter = (blPoint + brPoint) / 2f;
        Vector3 center = (leftCenter + rightCenter) / 2f;

        leftCenter = center + (leftCenter - center) * heightPercent;
        rightCenter = center + (rightCenter - center) * heightPercent;

        // When the source faces downward (negative y), the top and bottom width curves trade
        // places.
        if (source.torward.y < 0f)
        {
            SwapValue(ref topWPercent, ref bottomWPercent);
        }

        // Each edge is scaled about its own midpoint: a topWPercent of 0.6 shrinks the top edge to
        // 60% of its width.
        tlPoint = leftCenter + (tlPoint - leftCenter) * topWPercent;
        trPoint = leftCenter + (trPoint - leftCenter) * topWPercent;
        blPoint = rightCenter + (blPoint - rightCenter) * bottomWPercent;
        brPoint = rightCenter + (brPoint - rightCenter) * bottomWPercent;

        if (cachedDisplayPlaneVertices == null || cachedDisplayPlaneVertices.Length != verticies.Length)
        {
            cachedDisplayPlaneVertices = new Vector3[verticies.Length];
        }
        // Each vertex is mapped bilinearly into the new quad. For example, nPos (0.5, 0.25) lands
        // halfway across and a quarter of the way up from the bottom edge, because 1 - y blends
        // from the top edge toward the bottom.
        for (int i=0; i<verticies.Length; ++i)
        {
            nPos = normalizedPos[i];
            Vector3 a = Vector3.Lerp(tlPoint, trPoint, nPos.x);
            Vector3 b = Vector3.Lerp(blPoint, brPoint, nPos.x);
            Vector3 p = Vector3.Lerp(a, b, 1 - nPos.y);
            // Points are turned back into local space using the base scale, so the scale applied
            // below stretches the bent mesh as a whole.
            cachedDisplayPlaneVertices[i] = displayGO.transform.InverseTransformPoint(p);
        }
        snapshotInfo.mesh.vertices = cachedDisplayPlaneVertices;

        float mr = realMoveAtkCfg.scaleCurve.Evaluate(norTime);
        displayGO.transform.localScale = snapshotInfo.localScale * mr;

    }

    /// <summary>
    /// Must run before ProcessFrame can draw anything; without a source it stops early and takes no
    /// snapshot.
    /// </summary>
    public override void OnGraphStart(Playable playable)
    {
        realMoveAtkCfg = moveAttackConfig;

        // 获取 orgPos
        if (source)
        {
            orgPos = source.gameObject.transform.position;
        }
        else
        {
            orgPos = Vector3.zero;
            return;
        }

        // 获取 targetPos
        if (dest)
        {
            targetPos = dest.gameObject.transform.position;
        }
        else
        {
            targetPos = Vector3.zero;
        }

        // 获取配置
        if (source && dest)
        {
            // Example: destPosition 3 with entries for positions 1 and 3 picks the second entry.
            // With no match, defaultActorMoveAttackId picks an entry if it is a valid index;
            // otherwise moveAttackConfig stays.
            if (source.actorMoveAttackCfg.Count > 0)
            {
                bool findMatchCfg = false;
                var actorMoveAtkCfgList = source.actorMoveAttackCfg;
                for(int i=0; i<actorMoveAtkCfgList.Count; i++)
                {
                    if (actorMoveAtkCfgList[i].targetLayoutPos == destPosition)
                    {
                        realMoveAtkCfg = actorMoveAtkCfgList[i].moveAttackConfig;
                        findMatchCfg = true;
                        break;
                    }
                }

                // 使用默认配置
                int defaultConfigId = source.defaultActorMoveAttackId;
                if (!findMatchCfg && defaultConfigId >= 0 && defaultConfigId < actorMoveAtkCfgList.Count)
                {
                    realMoveAtkCfg = actorMoveAtkCfgList[defaultConfigId].moveAttackConfig;
                }

            }
        }

        // Stop drops the block, so a new one is created here when needed.
        if (snapshotMatProp != null)
        {
            snapshotMatProp.Clear();
        }
        else
        {
            snapshotMatProp = new MaterialPropertyBlock();
        }

        // 快照
        var ss = source.snapshotManager;
        if (ss == null || Config.EnableMoveAttackBehaviour == false)
            return;

        // The snapshot's display object is shown, and its renderers are collected for the
        // per-frame property updates and moved to the Jumpout sorting layer.
        snapshotInfo = ss.Snapshot(source, true);
        if (snapshotInfo != null && snapshotInfo.displayGameObject != null)
        {
            var GO = snapshotInfo.displayGameObject;
            GO.SetActive(true);
            rendererSet = GO.GetComponentsInChildren<Renderer>();
            foreach (var rendererIt in rendererSet)
            {
                rendererIt.sortingLayerName = "Jumpout";
            }
        }
    }


    public override void OnGraphStop(Playable playable)
    {
        Stop();
    }

    public override void OnBehaviourPause(Playable playable, FrameData info)
    {
    }

    /// <summary>
    /// Does nothing while the feature switch is off, which matches OnGraphStart taking no snapshot
    /// in that case.
    /// </summary>
    public void Stop()
    {
        if (Config.EnableMoveAttackBehaviour == false)
            return;

        if (snapshotInfo != null && snapshotInfo.displayGameObject != null)
        {
            // The transform and mesh go back to the values recorded in the snapshot, leaving the
            // display object as it was captured.
            var transform = snapshotInfo.displayGameObject.transform;
            transform.gameObject.SetActive(false);
            transform.localScale = snapshotInfo.localScale;
            transform.rotation = snapshotInfo.rotation;
            transform.position = snapshotInfo.position;
            snapshotInfo.mesh.vertices = snapshotInfo.vertices;
        }
        
        if (source)
        {
            // Alpha 1 undoes the fade that ProcessFrame applied through innerAlphaCurve.
            source.card.SetSpriteAlpha(1f, realMoveAtkCfg.cardAlphaLayer);
        }


        rendererSet = null;
        snapshotMatProp = null;
    }
}
