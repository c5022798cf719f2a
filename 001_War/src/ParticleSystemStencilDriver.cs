/*
 * Extends the particle driver with stencil control. InitStencilData records, per renderer and per
 * material slot, whether the material has the stencil properties and what their original values
 * are. SetStencil pushes new settings to every recorded renderer, and clearing or destroying the
 * driver first writes the recorded originals back. InitStencilData must run before SetStencil, or
 * there is nothing to change.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class ParticleSystemStencilDriver:ParticleSystemDriver
{
    public ParticleSystemDriver particleSystemDriver;
    public readonly Dictionary<Renderer, StencilRenderer> rendererStencilSet = new Dictionary<Renderer, StencilRenderer>();

    public ParticleSystemStencilDriver(GameObject prefab) : base(prefab)
    {
        
    }

    public bool IsMaterialSupportStencil(Material material)
    {
        if (!material) {
            return false;
        }
        if (!material.HasProperty(StencilParameter.StencilID_Name)
            || !material.HasProperty(StencilParameter.CompareFunction_Name)
            || !material.HasProperty(StencilParameter.StencilOp_Name)) {
            return false;
        }
        return true;
    }

    public void InitStencilData()
    {
        // Earlier records are restored and dropped first, so calling this twice never stacks
        // snapshots.
        ClearStencilData();
        if (instance == null) {
            return;
        }

        // particle system
        Renderer[] renderers = instance.GetComponentsInChildren<Renderer>();
        foreach (Renderer renderer in renderers) {
            StencilRenderer data = new StencilRenderer {
                renderer        = renderer,
                stencilParameters = new List<StencilParameter>()
            };
            Material[] materials = renderer.sharedMaterials;
            foreach (Material mat in materials) {
                StencilParameter stencilProperty = new StencilParameter {
                    isSupportStencil = IsMaterialSupportStencil(mat),
                };
                // Unsupported materials still get an entry, which keeps the list index equal to
                // the material slot index that StencilRenderer relies on.
                if (stencilProperty.isSupportStencil) {
                    stencilProperty.orgStencilID       = mat.GetInt(StencilParameter.StencilID_Name);
                    stencilProperty.orgCompareFunction = (CompareFunction)mat.GetInt(StencilParameter.CompareFunction_Name);
                    stencilProperty.orgStencilOp       = (StencilOp)mat.GetInt(StencilParameter.StencilOp_Name);
                }
                data.stencilParameters.Add(stencilProperty);
            }
            // Original values are read from sharedMaterials, while StencilRenderer later writes to
            // renderer.materials.
            rendererStencilSet[renderer] = data;
        }
    }

    public void SetStencil(int stencilID, CompareFunction compareFunction, StencilOp stencilOp = StencilOp.Keep)
    {
        foreach (var pair in rendererStencilSet) {
            var data = pair.Value;
            data.SetStencil(stencilID, compareFunction, stencilOp);
        }
    }

    public void ClearStencilData()
    {
        if (rendererStencilSet.Count == 0) {
            return;
        }

        foreach (var pair in rendererStencilSet) {
            var data = pair.Value;
            data.Clear();
        }
        rendererStencilSet.Clear();
    }

    public override void Destroy()
    {
        // Originals are written back before the instance returns to the pool, so it leaves with
        // its recorded stencil values.
        ClearStencilData();
        base.Destroy();
    }

    public override void Clear()
    {
        ClearStencilData();
        base.Clear();
    }
}
