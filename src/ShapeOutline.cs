/*
 * Draws an ellipse or rectangle outline as a canvas mesh and fires onClick when a click lands on
 * the drawn band. OnPopulateMesh builds the mesh with DrawOvalRing or DrawBoxOutline, and every
 * property setter marks the vertices dirty so the mesh is rebuilt. The outline mode places the
 * band inside, across or outside the rect. IsRaycastLocationValid repeats the band geometry, so
 * raycasts hit only the band.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

[RequireComponent(typeof(CanvasRenderer))]
public class ShapeOutline : MaskableGraphic, IPointerClickHandler, ICanvasRaycastFilter
{
    public enum Shape { Circle, Square }
    public enum OutlineMode { Inward, Center, Outward }

    /// <summary>
    /// Inspector values bypass the property setters, so segments is not clamped there, and zero or
    /// fewer segments draws no circle.
    /// </summary>
    [SerializeField] private Shape shape = Shape.Circle;
    [SerializeField] private float thickness = 4f;
    [SerializeField] private int segments = 64;
    [SerializeField] private bool outlineVisible = true;
    [SerializeField] private Color outlineColor = Color.black;
    [SerializeField] private OutlineMode outlineMode = OutlineMode.Center;

    [SerializeField] private UnityEvent onClick = new UnityEvent();
    public UnityEvent OnClick => onClick;

    public Shape OutlineShape
    {
        get => shape;
        set
        {
            shape = value;
            // Marking vertices dirty makes the canvas call OnPopulateMesh again, and each setter
            // below does the same after storing its value.
            SetVerticesDirty();
        }
    }

    public float OutlineThickness
    {
        get => thickness;
        set
        {
            thickness = value;
            SetVerticesDirty();
        }
    }

    public int OutlineSegments
    {
        get => segments;
        set
        {
            // The setter clamps to a minimum of three segments, e.g. 2 becomes 3.
            segments = Mathf.Max(3, value);
            SetVerticesDirty();
        }
    }

    public bool OutlineVisible
    {
        get => outlineVisible;
        set
        {
            outlineVisible = value;
            SetVerticesDirty();
        }
    }

    public Color OutlineColor
    {
        get => outlineColor;
        set
        {
            outlineColor = value;
            SetVerticesDirty();
        }
    }

    public OutlineMode OutlineDrawMode
    {
        get => outlineMode;
        set
        {
            outlineMode = value;
            SetVerticesDirty();
        }
    }

    protected override void Awake()
    {
        // The vertices take their colour from outlineColor, so this transparent Graphic color does
        // not hide the outline. raycastTarget is needed for the raycast filter and click handler
        // to receive pointer events.
        color = new Color(0f, 0f, 0f, 0f);
        raycastTarget = true;
        useLegacyMeshGeneration = false;
    }

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        // Clearing first means a hidden or zero-thickness outline leaves an empty mesh.
        vh.Clear();

        if (!outlineVisible || thickness <= 0f)
            return;

        switch (shape)
        {
            case Shape.Circle:
                DrawOvalRing(vh);
                break;

            case Shape.Square:
                DrawBoxOutline(vh);
                break;
        }
    }

    private void DrawOvalRing(VertexHelper vh)
    {
        Rect rect = GetPixelAdjustedRect();
        Vector2 center = rect.center;

        float innerRx, innerRy, outerRx, outerRy;

        // For a 100 by 60 rect with thickness 4, Inward gives outer radii 50/30 and inner 46/26,
        // Outward gives inner 50/30 and outer 54/34, and Center gives outer 52/32 and inner 48/28.
        // Inner radii are floored at zero, so a thick ring fills to the middle.
        switch (outlineMode)
        {
            case OutlineMode.Inward:
                outerRx = rect.width * 0.5f;
                outerRy = rect.height * 0.5f;
                innerRx = Mathf.Max(outerRx - thickness, 0f);
                innerRy = Mathf.Max(outerRy - thickness, 0f);
                break;

            case OutlineMode.Outward:
                innerRx = rect.width * 0.5f;
                innerRy = rect.height * 0.5f;
                outerRx = innerRx + thickness;
                outerRy = innerRy + thickness;
                break;

            case OutlineMode.Center:
              default:
                float half = thickness * 0.5f;
                outerRx = rect.width * 0.5f + half;
                outerRy = rect.height * 0.5f + half;
                innerRx = Mathf.Max(outerRx - thickness, 0f);
                innerRy = Mathf.Max(outerRy - thickness, 0f);
                break;
        }

        // With 64 segments each step is about 0.098 radians, and the last step ends at 2π, which
        // closes the ring.
        float angleStep = 2f * Mathf.PI / segments;

        for (int i = 0; i < segments; i++)
        {
            float angle0 = i * angleStep;
            float angle1 = (i + 1) * angleStep;

            Vector2 outer0 = center + new Vector2(Mathf.Cos(angle0) * outerRx, Mathf.Sin(angle0) * outerRy);
            Vector2 outer1 = center + new Vector2(Mathf.Cos(angle1) * outerRx, Mathf.Sin(angle1) * outerRy);
            Vector2 inner0 = center + new Vector2(Mathf.Cos(angle0) * innerRx, Mathf.Sin(angle0) * innerRy);
            Vector2 inner1 = center + new Vector2(Mathf.Cos(angle1) * innerRx, Mathf.Sin(angle1) * innerRy);

            // Indices are offset by the current vertex count so this segment's triangles use its
            // own four vertices. The two triangles split the inner0, outer0, outer1, inner1 quad
            // along the inner0–outer1 diagonal.
            int vi = vh.currentVertCount;

            vh.AddVert(inner0, outlineColor, Vector2.zero);
            vh.AddVert(outer0, outlineColor, Vector2.zero);
            vh.AddVert(outer1, outlineColor, Vector2.zero);
            vh.AddVert(inner1, outlineColor, Vector2.zero);

            vh.AddTriangle(vi, vi + 1, vi + 2);
            vh.AddTriangle(vi + 2, vi + 3, vi);
        }
    }

    private void DrawBoxOutline(VertexHelper vh)
    {
        Rect rect = GetPixelAdjustedRect();

        float t = thickness;
        float expand = 0f;

        switch (outlineMode)
        {
            case OutlineMode.Inward:
                expand = 0f;
                break;

            case OutlineMode.Center:
                expand = t * 0.5f;
                break;

            case OutlineMode.Outward:
              default:
                expand = t;
                break;
        }

        Vector2 topLeft = new Vector2(rect.xMin - expand, rect.yMax + expand);
        Vector2 topRight = new Vector2(rect.xMax + expand, rect.yMax + expand);
        Vector2 bottomLeft = new Vector2(rect.xMin - expand, rect.yMin - expand);
        Vector2 bottomRight = new Vector2(rect.xMax + expand, rect.yMin - expand);

        // innerExpand is negative when the band reaches into the rect. For example, Center with
        // thickness 4 gives expand 2 and innerExpand -2, so the band runs from 2 outside each edge
        // to 2 inside it.
        float innerExpand = expand - t;

        Vector2 topLeftInner = new Vector2(rect.xMin - innerExpand, rect.yMax + innerExpand);
        Vector2 topRightInner = new Vector2(rect.xMax + innerExpand, rect.yMax + innerExpand);
        Vector2 bottomLeftInner = new Vector2(rect.xMin - innerExpand, rect.yMin - innerExpand);
        Vector2 bottomRightInner = new Vector2(rect.xMax + innerExpand, rect.yMin - innerExpand);

        // Color with the shape colour
        Color color = outlineColor;

        // Top and bottom span the full outer width, while left and right run only between them, so
        // the four quads meet at the corners without overlapping.
        AddQuad(vh, topLeft, new Vector2(topRight.x, topRightInner.y), color);          // Top
        AddQuad(vh, new Vector2(bottomLeft.x, bottomLeftInner.y), bottomRight, color);  // Bottom
        AddQuad(vh, new Vector2(topLeft.x, topLeftInner.y), bottomLeftInner, color);    // Left
        AddQuad(vh, topRightInner, new Vector2(bottomRight.x, bottomRightInner.y), color); // Right
    }

    /// <summary>
    /// Builds an axis-aligned quad from two opposite corners, adding vertices top-left, top-right,
    /// bottom-right, bottom-left and splitting the quad along its top-left to bottom-right
    /// diagonal.
    /// </summary>
    private void AddQuad(VertexHelper vh, Vector2 topLeft, Vector2 bottomRight, Color color)
    {
        int vi = vh.currentVertCount;

        vh.AddVert(new Vector3(topLeft.x, topLeft.y), color, Vector2.zero);
        vh.AddVert(new Vector3(bottomRight.x, topLeft.y), color, Vector2.zero);
        vh.AddVert(new Vector3(bottomRight.x, bottomRight.y), color, Vector2.zero);
        vh.AddVert(new Vector3(topLeft.x, bottomRight.y), color, Vector2.zero);

        vh.AddTriangle(vi, vi + 1, vi + 2);
        vh.AddTriangle(vi + 2, vi + 3, vi);
    }

    public bool IsRaycastLocationValid(Vector2 sp, Camera cam)
    {
        // A hidden outline rejects every point, so the graphic is not hit and pointer events go to
        // whatever lies behind it.
        if (!outlineVisible) return false;

        Vector2 localPoint;
        // The point is moved into the rect's local space, then made relative to the rect's centre
        // to match the mesh coordinates.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, sp, cam, out localPoint);

        Rect rect = GetPixelAdjustedRect();
        Vector2 center = rect.center;
        Vector2 local = localPoint - center;

        float innerRx, innerRy, outerRx, outerRy;

        // These repeat DrawOvalRing's radii. The square test also uses outerRx and outerRy as
        // outer half-extents, and these equal the box's expanded half-size in every mode.
        switch (outlineMode)
        {
            case OutlineMode.Inward:
                outerRx = rect.width * 0.5f;
                outerRy = rect.height * 0.5f;
                innerRx = Mathf.Max(outerRx - thickness, 0f);
                innerRy = Mathf.Max(outerRy - thickness, 0f);
                break;

            case OutlineMode.Outward:
                innerRx = rect.width * 0.5f;
                innerRy = rect.height * 0.5f;
                outerRx = innerRx + thickness;
                outerRy = innerRy + thickness;
                break;
              default:
                float half = thickness * 0.5f;
                outerRx = rect.width * 0.5f + half;
                outerRy = rect.height * 0.5f + half;
                innerRx = Mathf.Max(outerRx - thickness, 0f);
                innerRy = Mathf.Max(outerRy - thickness, 0f);
                break;
        }

        switch (shape)
        {
            case Shape.Circle:
                // Dividing by the radii turns each ellipse into a unit circle, so a hit lies
                // inside the outer one and on or outside the inner one.
                float normX = local.x / outerRx;
                float normY = local.y / outerRy;
                bool insideOuter = normX * normX + normY * normY <= 1f;

                normX = local.x / innerRx;
                normY = local.y / innerRy;
                bool outsideInner = normX * normX + normY * normY >= 1f;

                return insideOuter && outsideInner;

            case Shape.Square:
                float halfWidth = rect.width * 0.5f;
                float halfHeight = rect.height * 0.5f;

                // For a 100 by 60 rect in Center mode with thickness 4, the inner half-extents
                // become 48 and 28. A point hits unless |x| < 48 and |y| < 28, and it must also
                // satisfy |x| <= 52 and |y| <= 32.
                float innerHalfWidth = halfWidth - thickness;
                float innerHalfHeight = halfHeight - thickness;

                if (outlineMode == OutlineMode.Center)
                {
                    innerHalfWidth += thickness * 0.5f;
                    innerHalfHeight += thickness * 0.5f;
                }
                else if (outlineMode == OutlineMode.Outward)
                {
                    innerHalfWidth = halfWidth;
                    innerHalfHeight = halfHeight;
                }

                bool insideInnerRect = Mathf.Abs(local.x) < innerHalfWidth && Mathf.Abs(local.y) < innerHalfHeight;

                return !insideInnerRect && Mathf.Abs(local.x) <= outerRx && Mathf.Abs(local.y) <= outerRy;
            default:
                return false;
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // The event position is checked against the band again, with the press camera, before
        // onClick is invoked.
        if (IsRaycastLocationValid(eventData.position, eventData.pressEventCamera))
        {
            onClick?.Invoke();
        }
    }
}
