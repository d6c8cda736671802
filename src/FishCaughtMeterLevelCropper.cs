/*
 * Crops a UI graphic's texture vertically to match the target RectTransform's anchors: the quad's
 * UVs are rewritten so V runs from anchorMin.y to anchorMax.y while U spans the full 0–1 range.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class FishCaughtMeterLevelCropper : MonoBehaviour, IMeshModifier
{
    public RectTransform TargetTransform;

    void IMeshModifier.ModifyMesh(VertexHelper verts)
    {
        if (verts.currentVertCount < 4) return;

        float uvMin, uvMax;

        uvMin = TargetTransform.anchorMin.y;
        uvMax = TargetTransform.anchorMax.y;

        UIVertex vert = new UIVertex();
        verts.PopulateUIVertex(ref vert, 0);
        // Corners are written as bottom-left, top-left, top-right, bottom-right; anchors 0.2–0.6
        // give V 0.2 along the bottom edge and 0.6 along the top.
        vert.uv0 = new Vector2(0, uvMin);
        verts.SetUIVertex(vert, 0);

        verts.PopulateUIVertex(ref vert, 1);
        vert.uv0 = new Vector2(0, uvMax);
        verts.SetUIVertex(vert, 1);

        verts.PopulateUIVertex(ref vert, 2);
        vert.uv0 = new Vector2(1, uvMax);
        verts.SetUIVertex(vert, 2);

        verts.PopulateUIVertex(ref vert, 3);
        vert.uv0 = new Vector2(1, uvMin);
        verts.SetUIVertex(vert, 3);
    }

    void Start()
    {
        // Falls back to this object's own RectTransform when none is assigned.
        if (TargetTransform == null)
        {
            TargetTransform = GetComponent<RectTransform>();
        }

    }

    [System.Obsolete]
    public void ModifyMesh(Mesh mesh)
    {
    }
}
