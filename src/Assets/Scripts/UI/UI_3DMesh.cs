/*
 * Pushes a Mesh and its material list straight into the attached CanvasRenderer so the mesh draws
 * inside a UI canvas. This is redone on enable and on each inspector change, also in edit mode.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(CanvasRenderer))]
[ExecuteInEditMode]
public class UI3DMesh : MonoBehaviour
{

    public Mesh TheMesh;
    public List<Material> Materials;


    public void ResetData()
    {
        var canvR = GetComponent<CanvasRenderer>();
        canvR.SetMesh(TheMesh);
        canvR.materialCount = Materials.Count;
        for (int i = 0; i < Materials.Count; i++)
            canvR.SetMaterial(Materials[i], i);
    }

    void OnEnable()
    {
        ResetData();
    }

    void OnValidate()
    {
        ResetData();
    }

}
