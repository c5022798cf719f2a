/*
 * Keeps, for each material slot of a renderer, the material's original stencil reference,
 * comparison and operation, along with the values last written. It applies new or original values
 * to the renderer's materials. StencilRenderer walks the materials by index against its parameter
 * list, and each StencilParameter writes only the properties that changed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class StencilParameter
{
    /// <summary>
    /// Shader property names read and written for the stencil reference, comparison and operation.
    /// </summary>
    public static string StencilID_Name    = "_Stencil";
    public static string CompareFunction_Name = "_StencilComp";
    public static string StencilOp_Name    = "_StencilOp";

    public bool          isSupportStencil;
    public int           orgStencilID;
    /// <summary>
    /// The written-value cache starts at 0, Always and the default StencilOp, and
    /// SetMaterialStencil writes a property only when the new value differs from it.
    /// </summary>
    public CompareFunction orgCompareFunction = CompareFunction.Always;
    public StencilOp       orgStencilOp;
    public int           stencilID;
    public CompareFunction compareFunction    = CompareFunction.Always;
    public StencilOp       stencilOp;

    public void SetMaterialStencil(Material material, int stencilID,
        CompareFunction compareFunction, StencilOp stencilOp = StencilOp.Keep)
    {
        // Materials without the stencil properties are skipped entirely.
        if (material == null || !isSupportStencil) {
            return;
        }

        if (this.stencilID != stencilID) {
            this.stencilID = stencilID;
            material.SetInt(StencilID_Name, stencilID);
        }
        if (this.compareFunction != compareFunction) {
            this.compareFunction = compareFunction;
            material.SetInt(CompareFunction_Name, (int)compareFunction);
        }
        if (this.stencilOp != stencilOp) {
            this.stencilOp = stencilOp;
            material.SetInt(StencilOp_Name, (int)stencilOp);
        }
    }
}

public class StencilRenderer
{
    public Renderer          renderer;
    public List<StencilParameter> stencilParameters;

    public void SetStencil(int stencilID, CompareFunction compareFunction, StencilOp stencilOp = StencilOp.Keep)
    {
        if (renderer == null) {
            return;
        }
        // renderer.materials gives the renderer's own material instances, so the shared material
        // assets are not changed.
        SetMaterialStencil(renderer.materials, stencilID, compareFunction, stencilOp);
    }

    void SetMaterialStencil(Material[] materials, int stencilID, CompareFunction compareFunction, StencilOp stencilOp = StencilOp.Keep)
    {
        if (materials == null) {
            return;
        }
        int materialCount = materials.Length;
        for (int i = 0; i < materialCount; ++i) {
            // Expects stencilParameters to hold an entry for every material index, in the same
            // order, as InitStencilData builds it.
            StencilParameter stencilProperty = stencilParameters[i];
            stencilProperty.SetMaterialStencil(materials[i], stencilID, compareFunction, stencilOp);
        }
    }

    public void ResetStencil()
    {
        if (renderer == null) {
            return;
        }
        Material[] materials = renderer.materials;
        if (materials == null) {
            return;
        }
        int materialCount = materials.Length;
        for (int i = 0; i < materialCount; ++i) {
            StencilParameter stencilProperty = stencilParameters[i];
            // The recorded originals go through the same cache, so only properties that differ
            // from the last written values are touched.
            stencilProperty.SetMaterialStencil(materials[i], stencilProperty.orgStencilID, stencilProperty.orgCompareFunction, stencilProperty.orgStencilOp);
        }
    }

    public void Clear()
    {
        ResetStencil();
        renderer = null;
        // After Clear the object holds no renderer and no entries, so later SetStencil or
        // ResetStencil calls return at once.
        stencilParameters.Clear();
    }
}
