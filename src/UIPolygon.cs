/*
 * An Image that draws no mesh and accepts raycasts only inside the PolygonCollider2D on the same
 * object, which lets clickable UI regions take any polygon shape.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(PolygonCollider2D))]
public class UIPolygon : Image
{
    protected UIPolygon()
    {
        this.useLegacyMeshGeneration = true;
    }

    private PolygonCollider2D polygon
    {
        get
        {
            if (this._polygon == null)
            {
                this._polygon = base.GetComponent<PolygonCollider2D>();
            }
            return this._polygon;
        }
    }

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();
    }

    public override bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera)
    {
        // Without a camera, the raw screen point is tested against the collider.
        Vector2 point = eventCamera != null ? (Vector2)eventCamera.ScreenToWorldPoint(screenPoint) : screenPoint;
        return this.polygon.OverlapPoint(point);
    }

    private PolygonCollider2D _polygon;
}
