/*
 * Draws one line from a list of point objects, rebuilding its LineRenderer from them every frame
 * through LineCurveManager, which also draws the preview line while ShapeTool is drawing this line
 * or add mode is on. While drawing, a right click closes the line into a loop and ends the drawing
 * through ShapeTool. In add mode, each click inserts a point into the nearest segment until Return
 * is pressed. OnEditExit then hides the points and lays clickable segment buttons over each piece
 * of the drawn line. Colour sits in the LineRenderer colours, and for Dashed and Dotted also in
 * each line's own material emission.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LineDrawController : MonoBehaviour
{
    [Header("Line")]
    public List<GameObject> Points = new List<GameObject>();
    public LineRenderer lr;
    public LineRenderer previewLine;
    public bool islooped;
    public bool splineMode;
    public bool addMode;
    public int curveSmoothness = 20;

    [Header("Line Materials")]
    public Material DefaultMaterial;
    public Material DashedMaterial;
    public Material DottedMaterial;

    [Header("Segment Buttons")]
    public GameObject linebttnParent;
    public GameObject SegmentPrefab;
    [HideInInspector] public LineSegmentScript currentLineSegment;

    private GridManager grid;
    private ShapeTool shapetool;
    private PenCanvas pencanvas;
    private SaveManager saveManager;
    private float lineWidth;
    private string lineType = "Default";

    // The prefab's width: ShapeTool hides a spline's line (width 0) while the preview draws it
    public void Awake()
    {
        // OnEditExit puts this width back on a spline line that was left at width 0.
        lineWidth = lr.startWidth;
    }

    public void Start()
    {
        grid = FindFirstObjectByType<GridManager>();
        shapetool = FindFirstObjectByType<ShapeTool>();
        pencanvas = FindFirstObjectByType<PenCanvas>();
        saveManager = FindFirstObjectByType<SaveManager>();
    }

    public void Update()
    {
        // Rebuilt every frame, so any change to Points or to the points' positions shows without a
        // separate call.
        RedrawLine();

        // True only while the line tool is on and this object is the line ShapeTool is drawing;
        // the preview is also drawn in add mode.
        bool drawing = shapetool.LineTool && shapetool.lineCurrentLine == this;
        LineCurveManager.GeneratePreviewLine(Points, drawing || addMode, grid, previewLine, splineMode, curveSmoothness, addMode, IsCurvePoint);

        // Right click while drawing closes the line into a loop
        if (drawing && Input.GetMouseButtonDown(1) && pencanvas.ishovering && Points.Count >= 3)
        {
            // Set before EnterKeyDown so the ending sees a looped line; the count check keeps a
            // loop from having fewer than three points.
            islooped = true;
            shapetool.EnterKeyDown();
        }

        if (addMode)
        {
            if (Input.GetMouseButtonUp(0) && pencanvas.ishovering)
            {
                // The grid cursor is used, so the new point lands on a snap point when grid
                // snapping is on.
                InsertPoint(grid.cursor.transform.position);
            }
            if (Input.GetKeyDown(KeyCode.Return))
            {
                addMode = false;
                // Leaving add mode clears the preview and rebuilds the segment buttons for the
                // changed shape.
                previewLine.positionCount = 0;
                UpdateButtonsToLineRenderer();
            }
        }
    }

    private bool IsCurvePoint(GameObject point)
    {
        // Every point is expected to carry a LinePointScript.
        return point.GetComponent<LinePointScript>().IsCurvePoint;
    }

    // Lays the LineRenderer through the points (curves and loop included)
    private void RedrawLine()
    {
        List<Vector3> positions = LineCurveManager.ProcessCurveLogic(Points, islooped, splineMode, curveSmoothness, IsCurvePoint);
        // The count is set first so SetPositions fills exactly the positions the curve logic
        // returned, which can differ from Points.Count.
        lr.positionCount = positions.Count;
        lr.SetPositions(positions.ToArray());
    }

    public void AddPoint(GameObject point)
    {
        Points.Add(point);
        RedrawLine();
    }

    // Drawing finished: a line needs two points; its points hide and its segments become clickable
    public void OnEditExit()
    {
        if (Points.Count < 2)
        {
            // Too short to keep: the whole line object goes, and the return stops the rest from
            // running on it.
            Destroy(gameObject);
            return;
        }
        addMode = false;
        previewLine.positionCount = 0;
        // A spline line at width 0 gets its width back so the finished line shows.
        if (splineMode && lr.startWidth == 0)
        {
            lr.startWidth = lineWidth;
            lr.endWidth = lineWidth;
        }
        // No keep argument, so every point is hidden and deselected.
        SetAllPoints(false);
        linebttnParent.SetActive(true);
        UpdateButtonsToLineRenderer();
        saveManager.hasUnsavedChanges = true;
    }

    // Add mode: the click goes where InsertIndex puts it
    private void InsertPoint(Vector3 position)
    {
        position.z = 0;
        // Worked out before the new point exists, so it is not part of the search.
        int insertAt = InsertIndex(Points, position, islooped);
        GameObject point = Instantiate(shapetool.PointPrefab, position, Quaternion.identity, transform);
        point.name = "Point";
        Points.Insert(insertAt, point);
        if (splineMode)
        {
            // Inserted points take the spline look the other points of a spline line have.
            point.GetComponent<LinePointScript>().SetSplinePointStyle();
        }
        RedrawLine();
        saveManager.hasUnsavedChanges = true;
    }

    // Where a point at position goes among points: into the nearest segment, or past the end point of an open line it lies beyond
    public static int InsertIndex(List<GameObject> points, Vector3 position, bool looped)
    {
        // With fewer than two points (one for a loop) there are no segments and the point is
        // appended.
        int insertAt = points.Count;
        float best = Mathf.Infinity;
        int segmentCount = looped ? points.Count : points.Count - 1;
        for (int i = 0; i < segmentCount; i++)
        {
            Vector3 a = points[i].transform.position;
            // The modulo makes a loop's last segment run from the last point back to the first.
            Vector3 b = points[(i + 1) % points.Count].transform.position;
            a.z = 0;
            b.z = 0;
            Vector3 ab = b - a;
            // t is where the click projects onto the segment (0 at a, 1 at b); a zero-length
            // segment gives 0 rather than dividing by zero.
            float t = ab.magnitude > 0 ? Vector3.Dot(position - a, ab) / (ab.magnitude * ab.magnitude) : 0;
            // Distance to the nearest point on the segment; e.g. points (0,0),(10,0),(10,10) and
            // click (5,1): segment 0 gives t 0.5, distance 1; segment 1 gives distance 5, so
            // insertAt is 1.
            float distance = Vector3.Distance(position, a + ab * Mathf.Clamp(t, 0, 1));
            // Strict comparison: on a tie the earlier segment wins.
            if (distance < best)
            {
                best = distance;
                insertAt = i + 1;
                // Click (-3,0) with the same points: segment 0 gives t -0.3, distance 3, the best,
                // so it goes before the first point, index 0.
                if (!looped && i == 0 && t < 0)
                {
                    insertAt = 0;
                }
                if (!looped && i == segmentCount - 1 && t > 1)
                {
                    // For a loop, the closing segment already gives i + 1 == Count, appending
                    // between the last and first points.
                    insertAt = points.Count;
                }
            }
        }
        return insertAt;
    }

    // Shows the points (active), or hides all but the one kept; hidden points are no longer selected
    public void SetAllPoints(bool active, GameObject keep = null)
    {
        foreach (GameObject point in Points)
        {
            bool visible = active || point == keep;
            Image image = point.GetComponent<Image>();
            image.enabled = visible;
            // Turning raycastTarget off as well keeps hidden points from taking clicks.
            image.raycastTarget = visible;
            if (!visible)
            {
                point.GetComponent<LinePointScript>().isSelected = false;
            }
        }
    }

    public void SetAllButtons(bool highlight)
    {
        foreach (Transform child in linebttnParent.transform)
        {
            LineSegmentScript segment = child.GetComponent<LineSegmentScript>();
            if (highlight)
            {
                // Highlighting leaves selection alone; only clearing it deselects every segment
                // and forgets currentLineSegment.
                segment.SetHighlight();
            }
            else
            {
                segment.SetDefault();
                segment.isSelected = false;
            }
        }
        if (!highlight)
        {
            currentLineSegment = null;
        }
    }

    public void SetLineSegments(bool active)
    {
        linebttnParent.SetActive(active);
    }

    public void UpdateLRButtons(float delay)
    {
        StartCoroutine(UpdateButtonsAfter(delay));
    }

    private IEnumerator UpdateButtonsAfter(float delay)
    {
        // Buttons are rebuilt only after the delay, from the line as it then is.
        yield return new WaitForSeconds(delay);
        UpdateButtonsToLineRenderer();
    }

    // One segment button over each piece of the drawn line; spare buttons are switched off
    public void UpdateButtonsToLineRenderer()
    {
        RedrawLine();
        // One button per piece between consecutive drawn positions: 4 positions give 3 buttons;
        // none for fewer than 2.
        int needed = Mathf.Max(lr.positionCount - 1, 0);
        for (int i = linebttnParent.transform.childCount; i < needed; i++)
        {
            // Buttons are only ever added; with 5 existing and 3 needed, none are made and the
            // last 2 are switched off below.
            Instantiate(SegmentPrefab, linebttnParent.transform).name = "Segment";
        }

        for (int i = 0; i < linebttnParent.transform.childCount; i++)
        {
            GameObject segment = linebttnParent.transform.GetChild(i).gameObject;
            segment.SetActive(i < needed);
            if (i >= needed)
            {
                continue;
            }
            Vector3 start = lr.GetPosition(i);
            Vector3 end = lr.GetPosition(i + 1);
            Vector3 direction = end - start;
            // Example: start (0,0), end (0,10) puts the button at (0,5), turned 90 degrees, 10
            // long and as high as the line's start width.
            segment.transform.position = start + direction / 2f;
            segment.transform.rotation = Quaternion.Euler(0, 0, Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg);
            segment.GetComponent<RectTransform>().sizeDelta = new Vector2(direction.magnitude, lr.startWidth);
        }
    }

    public void RebuildLineButtons()
    {
        UpdateButtonsToLineRenderer();
    }

    // Line type: "Default" draws in the LineRenderer colour, "Dashed" and "Dotted" colour their material's emission
    public string GetLineType()
    {
        return lineType;
    }

    public void SetLineType(string type)
    {
        Color col = GetColor();
        // The colour is read before lineType changes because GetColor looks where the old type
        // keeps it.
        lineType = type;
        if (type == "Dashed")
        {
            // A new material per line, so setting its emission colour does not touch the shared
            // material asset or other lines.
            lr.material = new Material(DashedMaterial);
        }
        else if (type == "Dotted")
        {
            lr.material = new Material(DottedMaterial);
        }
        else
        {
            // Any other name falls back to Default and the shared DefaultMaterial.
            lineType = "Default";
            lr.material = DefaultMaterial;
        }
        SetColor(col);
    }

    private Color GetColor()
    {
        if (lineType == "Default")
        {
            return lr.startColor;
        }
        return lr.material.GetColor("_EmissionColor");
    }

    private void SetColor(Color col)
    {
        // Start and end colours are set for every type, so GetOpacity reads the alpha whichever
        // material is in use.
        lr.startColor = col;
        lr.endColor = col;
        if (lineType != "Default")
        {
            lr.material.SetColor("_EmissionColor", col);
            lr.material.EnableKeyword("_EMISSION");
        }
    }

    public string GetColAsHex()
    {
        // ToHtmlStringRGB leaves out alpha, so the hex holds colour only.
        return "#" + ColorUtility.ToHtmlStringRGB(GetColor());
    }

    public void SetColFromHex(string hex)
    {
        if (ColorUtility.TryParseHtmlString(hex, out Color col))
        {
            // The current opacity is kept; a string that does not parse leaves the colour as it
            // was.
            col.a = GetOpacity();
            SetColor(col);
        }
    }

    public float GetOpacity()
    {
        return lr.startColor.a;
    }

    public void SetOpacity(float opacity)
    {
        Color col = GetColor();
        col.a = opacity;
        SetColor(col);
    }
}
