/*
 * Draws a closed plot from its Points objects: GenerateMesh turns them into an outline through
 * LineCurveManager, gives it to LR, then cleans it into a local polygon and ear-clips that into
 * the fill mesh of the child MeshRenderer. Awake gives each plot its own fill material before
 * Start first builds the mesh. In add mode, a mouse release over the canvas inserts a point at the
 * snapped cursor and rebuilds, and Return ends add mode. The other methods read and set outline
 * visibility, style, width and colour and the fill colour, mostly as strings.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class LineGenerator : MonoBehaviour
{
    [Header("Plot")]
    public List<GameObject> Points = new List<GameObject>();
    public LineRenderer LR;
    // The triangulated fill, in this object's local space
    public Mesh mesh;
    public Material CurrentMaterial;
    /// <summary>
    /// When true, GenerateMesh puts CurrentMaterial back on the fill; when false, it takes the
    /// fill's material as CurrentMaterial. SetInfilColourAndOpacityFromHex sets it.
    /// </summary>
    public bool KeepMeshColour;
    public int sortingOrder;
    public bool addMode;
    public int curveSmoothness = 20;

    [Header("Outline Materials")]
    public Material DefaultLine;
    public Material DashedLine;
    public Material DottedLine;

    [Header("Rotation")]
    public GameObject RotationButton;
    public GameObject RotationOrbit;

    private GridManager grid;
    private PenCanvas pencanvas;
    private SaveManager saveManager;
    /// <summary>
    /// Only ever "Default", "Dashed" or "Dotted", as SetOutlineType turns any other name into
    /// "Default".
    /// </summary>
    private string outlineType = "Default";

    private MeshRenderer Fill
    {
        // Looked up on each use: the first MeshRenderer on this object or its children.
        get { return GetComponentInChildren<MeshRenderer>(); }
    }

    public void Awake()
    {
        // Each plot fills with its own material, so colouring one leaves the others alone
        CurrentMaterial = new Material(Fill.material);
        Fill.material = CurrentMaterial;
    }

    public void Start()
    {
        grid = FindFirstObjectByType<GridManager>();
        pencanvas = FindFirstObjectByType<PenCanvas>();
        saveManager = FindFirstObjectByType<SaveManager>();
        GenerateMesh();
    }

    public void Update()
    {
        if (!addMode)
        {
            return;
        }
        if (Input.GetMouseButtonUp(0) && pencanvas.ishovering)
        {
            InsertPoint(grid.cursor.transform.position);
        }
        if (Input.GetKeyDown(KeyCode.Return))
        {
            addMode = false;
        }
    }

    private bool IsCurvePoint(GameObject point)
    {
        return point.GetComponent<PlotPointScript>().IsCurvePoint;
    }

    public void GenerateMesh()
    {
        List<Vector3> outline = LineCurveManager.ProcessCurveLogic(Points, true, false, curveSmoothness, IsCurvePoint);
        LR.positionCount = outline.Count;
        LR.SetPositions(outline.ToArray());

        List<Vector3> polygon = CleanPolygon(outline);
        mesh = new Mesh();
        mesh.vertices = polygon.ToArray();
        // With fewer than three positions left there is no triangle, so the mesh gets an empty
        // index list.
        mesh.triangles = polygon.Count >= 3 ? Triangulate(polygon) : new int[0];
        Fill.GetComponent<MeshFilter>().mesh = mesh;

        if (KeepMeshColour)
        {
            Fill.material = CurrentMaterial;
        }
        else
        {
            CurrentMaterial = Fill.material;
        }
        // Needs a SortingGroup on this object.
        GetComponent<SortingGroup>().sortingOrder = sortingOrder;
    }

    public void GenerateMeshWithDelay(float delay)
    {
        StartCoroutine(GenerateAfter(delay));
    }

    private IEnumerator GenerateAfter(float delay)
    {
        yield return new WaitForSeconds(delay);
        GenerateMesh();
    }

    // Local outline without repeated and collinear positions
    private List<Vector3> CleanPolygon(List<Vector3> outline)
    {
        List<Vector3> polygon = new List<Vector3>();
        foreach (Vector3 position in outline)
        {
            Vector3 local = transform.InverseTransformPoint(position);
            local.z = 0;
            // Positions within 0.0001 of the previous one are dropped, such as a joint the curve
            // output repeats.
            if (polygon.Count == 0 || Vector3.Distance(local, polygon[polygon.Count - 1]) > 0.0001f)
            {
                polygon.Add(local);
            }
        }
        // A last position equal to the first is removed, since the indices wrap round to close the
        // polygon.
        if (polygon.Count > 1 && Vector3.Distance(polygon[0], polygon[polygon.Count - 1]) <= 0.0001f)
        {
            polygon.RemoveAt(polygon.Count - 1);
        }
        // Going backwards keeps the indices still to visit valid after RemoveAt, and the Count > 3
        // guard stops at a triangle. For (0,0), (1,0), (2,0), a and b are both (1,0) with cross 0,
        // so (1,0) goes.
        for (int i = polygon.Count - 1; i >= 0 && polygon.Count > 3; i--)
        {
            Vector3 prev = polygon[(i - 1 + polygon.Count) % polygon.Count];
            Vector3 next = polygon[(i + 1) % polygon.Count];
            Vector3 a = polygon[i] - prev;
            Vector3 b = next - polygon[i];
            if (Mathf.Abs(Cross(a, b)) <= 0.00001f * a.magnitude * b.magnitude)
            {
                polygon.RemoveAt(i);
            }
        }
        return polygon;
    }

    private static float Cross(Vector3 a, Vector3 b)
    {
        return a.x * b.y - a.y * b.x;
    }

    // Ear clipping; an outline that crosses itself keeps the ears found before it got stuck
    private static int[] Triangulate(List<Vector3> polygon)
    {
        // Shoelace sum, positive for counter-clockwise: the square (0,0), (1,0), (1,1), (0,1)
        // gives 0 + 1 + 1 + 0 = 2, so winding is 1, and the corner test below works for either
        // direction.
        float area = 0;
        for (int i = 0; i < polygon.Count; i++)
        {
            area += Cross(polygon[i], polygon[(i + 1) % polygon.Count]);
        }
        float winding = area > 0 ? 1f : -1f;

        List<int> remaining = new List<int>();
        for (int i = 0; i < polygon.Count; i++)
        {
            remaining.Add(i);
        }

        List<int> triangles = new List<int>();
        bool clipped = true;
        // Each pass clips at most one ear and starts over; a pass that finds none leaves clipped
        // false and ends the loop.
        while (remaining.Count > 3 && clipped)
        {
            clipped = false;
            for (int i = 0; i < remaining.Count; i++)
            {
                int a = remaining[(i - 1 + remaining.Count) % remaining.Count];
                int b = remaining[i];
                int c = remaining[(i + 1) % remaining.Count];
                // A reflex or straight corner at b cannot be an ear.
                if (Cross(polygon[b] - polygon[a], polygon[c] - polygon[b]) * winding <= 0)
                {
                    continue;
                }
                bool containsOther = false;
                foreach (int p in remaining)
                {
                    // InTriangle counts points on an edge as inside, so a vertex on the
                    // candidate's border blocks the ear too.
                    if (p != a && p != b && p != c && InTriangle(polygon[p], polygon[a], polygon[b], polygon[c]))
                    {
                        containsOther = true;
                        break;
                    }
                }
                if (containsOther)
                {
                    continue;
                }
                triangles.Add(a);
                triangles.Add(b);
                triangles.Add(c);
                remaining.RemoveAt(i);
                clipped = true;
                break;
            }
        }
        // If clipping stopped with more than three vertices left, they get no triangles.
        if (remaining.Count == 3)
        {
            triangles.AddRange(remaining);
        }
        return triangles.ToArray();
    }

    private static bool InTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
    {
        float d1 = Cross(b - a, p - a);
        float d2 = Cross(c - b, p - b);
        float d3 = Cross(a - c, p - c);
        bool hasNegative = d1 < 0 || d2 < 0 || d3 < 0;
        bool hasPositive = d1 > 0 || d2 > 0 || d3 > 0;
        // Inside or on an edge when the three edge tests never disagree in sign; a zero counts for
        // neither side.
        return !(hasNegative && hasPositive);
    }

    // Add mode: a click goes into the nearest edge of the plot
    private void InsertPoint(Vector3 position)
    {
        position.z = 0;
        int insertAt = LineDrawController.InsertIndex(Points, position, true);
        // The new point is a child of this plot and goes into Points at the index InsertIndex
        // gives.
        GameObject point = Instantiate(saveManager.PointPrefab, position, Quaternion.identity, transform);
        Points.Insert(insertAt, point);
        GenerateMesh();
        saveManager.hasUnsavedChanges = true;
    }

    public Vector3 FindClosestPointToWorldMousePos()
    {
        Vector3 mouse = Input.mousePosition;
        // Sets the screen point's depth to the camera's distance from z = 0, so the converted
        // point lies on the drawing's plane.
        mouse.z = -Camera.main.transform.position.z;
        mouse = Camera.main.ScreenToWorldPoint(mouse);
        mouse.z = 0;

        // Returned when LR has no positions.
        Vector3 closest = transform.position;
        float best = Mathf.Infinity;
        for (int i = 0; i < LR.positionCount; i++)
        {
            Vector3 position = LR.GetPosition(i);
            position.z = 0;
            float distance = Vector3.Distance(position, mouse);
            if (distance < best)
            {
                best = distance;
                closest = position;
            }
        }
        return closest;
    }

    // Outline
    public void SetOutLine(bool visible)
    {
        LR.enabled = visible;
    }

    public bool IsOutline()
    {
        return LR.enabled;
    }

    public void SetDefaultOutline()
    {
        SetOutlineType("Default");
    }

    public void SetDashedOutline()
    {
        SetOutlineType("Dashed");
    }

    public void SetDottedOutline()
    {
        SetOutlineType("Dotted");
    }

    private void SetOutlineType(string type)
    {
        LR.enabled = true;
        outlineType = type;
        if (type == "Dashed")
        {
            LR.material = DashedLine;
        }
        else if (type == "Dotted")
        {
            LR.material = DottedLine;
        }
        else
        {
            outlineType = "Default";
            LR.material = DefaultLine;
        }
    }

    public string[] GetOutlineType()
    {
        return new string[] { outlineType };
    }

    public void SetOutlineTypeFromData(string[] data)
    {
        // SetOutlineType always turns the outline on, so the visibility before loading is put
        // back.
        bool visible = LR.enabled;
        SetOutlineType(data[0]);
        LR.enabled = visible;
    }

    public float GetOutlineThickness()
    {
        return LR.startWidth;
    }

    public void SetOutlineThickness(float thickness)
    {
        LR.startWidth = thickness;
        LR.endWidth = thickness;
    }

    // The outline colour is saved as #RRGGBBAA, as its opacity is restored from the same string
    public string GetOutLineColour()
    {
        Color col = LR.startColor;
        // Half-opaque red: ToHtmlStringRGB gives FF0000, and 0.5 × 255 = 127.5 rounds to 128, hex
        // 80, so "#FF000080".
        return "#" + ColorUtility.ToHtmlStringRGB(col) + Mathf.RoundToInt(col.a * 255f).ToString("X2");
    }

    public void SetOutLineColourFromHex(string hex)
    {
        // Only "#RRGGBB" goes to the parser; alpha comes from the last two digits of a 9-character
        // string, otherwise the current alpha stays.
        if (ColorUtility.TryParseHtmlString(hex.Length > 7 ? hex.Substring(0, 7) : hex, out Color col))
        {
            col.a = LR.startColor.a;
            if (hex.Length == 9)
            {
                col.a = int.Parse(hex.Substring(7, 2), System.Globalization.NumberStyles.HexNumber) / 255f;
            }
            LR.startColor = col;
            LR.endColor = col;
        }
    }

    public string GetOutlineOpacity()
    {
        return LR.startColor.a.ToString();
    }

    // Infill
    public string GetInfilColour()
    {
        // Colour only, with no alpha; the opacity is read separately.
        return "#" + ColorUtility.ToHtmlStringRGB(Fill.material.color);
    }

    public string GetInfilOpacity()
    {
        return Fill.material.color.a.ToString();
    }

    public void SetInfilColourAndOpacityFromHex(string hex, float opacity)
    {
        if (ColorUtility.TryParseHtmlString(hex, out Color col))
        {
            col.a = opacity;
            // The fill's material here is the plot's own copy made in Awake, so only this plot
            // changes colour.
            CurrentMaterial = Fill.material;
            CurrentMaterial.color = col;
            KeepMeshColour = true;
        }
    }
}
