/*
 * Builds dimension annotations between two picked points of lines or plots. AddDimension remembers
 * a first point and, on a second different point, creates a "Dimension" object under
 * DimensionParent with two brackets, a line, a length label and a hidden move area, then resets
 * both points' colours. ShowAllPoints and HideAllPoints make every line and plot point pickable or
 * hidden, clearing any half-made pick. Prefabs for the parts come from SaveManager.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DimensionTool : MonoBehaviour
{
    public GameObject DimensionParent;
    public bool isDimensionTool;

    private const float LineThickness = 2f;
    private const float BracketLength = 12f;
    private const float AreaHeight = 40f;

    private GameObject firstPoint;
    private ShapeTool shapetool;
    private PlotTool plottool;
    private SaveManager saveManager;
    private Toolbar toolbar;

    public void Start()
    {
        shapetool = FindFirstObjectByType<ShapeTool>();
        plottool = FindFirstObjectByType<PlotTool>();
        saveManager = FindFirstObjectByType<SaveManager>();
        toolbar = FindFirstObjectByType<Toolbar>();
    }

    public void Update()
    {
        // Return, or Edit Mode left another way (the Enter button), turns the tool off and leaves Edit Mode
        if (isDimensionTool && (Input.GetKeyDown(KeyCode.Return) || !toolbar.EditPrompt.activeSelf))
        {
            toolbar.DimensionTool();
        }
    }

    public void AddDimension(GameObject point)
    {
        // A line point's selection hides the line's other points: keep them all pickable
        ShowAllPoints();
        // Nothing is drawn until a second point is picked.
        if (firstPoint == null)
        {
            firstPoint = point;
            return;
        }
        // Picking the first point again is ignored and it stays the first point.
        if (point == firstPoint)
        {
            return;
        }
        CreateDimension(firstPoint.transform.position, point.transform.position);
        ResetPointStyle(firstPoint);
        ResetPointStyle(point);
        firstPoint = null;
    }

    public void ShowAllPoints()
    {
        foreach (GameObject point in AllPoints())
        {
            Image image = point.GetComponent<Image>();
            image.enabled = true;
            // The image must receive raycasts for clicks on hidden line points to reach them.
            image.raycastTarget = true;
        }
    }

    public void HideAllPoints()
    {
        // Clears the first point so a pick started before hiding does not pair with a later one.
        firstPoint = null;
        foreach (GameObject point in AllPoints())
        {
            ResetPointStyle(point);
            point.GetComponent<Image>().enabled = false;
        }
    }

    private List<GameObject> AllPoints()
    {
        List<GameObject> points = new List<GameObject>();
        // Each child of LineParent and of ParentPlots is read for its Points list.
        foreach (Transform line in shapetool.LineParent)
        {
            points.AddRange(line.GetComponent<LineDrawController>().Points);
        }
        foreach (Transform plot in plottool.ParentPlots.transform)
        {
            points.AddRange(plot.GetComponent<LineGenerator>().Points);
        }
        return points;
    }

    // Gives a point back the colours it had before it was picked (green)
    private void ResetPointStyle(GameObject point)
    {
        LinePointScript linePoint = point.GetComponent<LinePointScript>();
        if (linePoint != null)
        {
            // A line in spline mode takes the spline style even for its curve points.
            if (point.transform.parent.GetComponent<LineDrawController>().splineMode)
            {
                linePoint.SetSplinePointStyle();
            }
            else if (linePoint.IsCurvePoint)
            {
                linePoint.SetCurvePointStyle();
            }
            else
            {
                linePoint.SetDefaultStyle();
            }
        }
        // Checked on its own, so a point with both scripts gets both resets in turn.
        PlotPointScript plotPoint = point.GetComponent<PlotPointScript>();
        if (plotPoint != null)
        {
            if (plotPoint.IsCurvePoint)
            {
                plotPoint.SetCurvePointStyle();
            }
            else
            {
                plotPoint.SetDefaultStyle();
            }
        }
    }

    // The same parts SaveManager saves and loads: B1, B2, Line, Text and Area under a "Dimension" object
    private void CreateDimension(Vector3 start, Vector3 end)
    {
        Transform parent = DimensionParent.transform;
        // Both ends go into DimensionParent's space with z dropped; for a=(0,0) and b=(30,40),
        // middle is (15,20), length 50 and angle about 53.13°.
        Vector3 a = parent.InverseTransformPoint(start);
        Vector3 b = parent.InverseTransformPoint(end);
        a.z = 0;
        b.z = 0;
        Vector3 middle = (a + b) / 2f;
        Vector3 direction = b - a;
        float length = direction.magnitude;
        float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;

        GameObject dimension = new GameObject("Dimension");
        dimension.AddComponent<RectTransform>();
        dimension.transform.SetParent(parent);
        dimension.transform.localPosition = middle;
        DimensionScript dims = dimension.AddComponent<DimensionScript>();

        // Brackets sit at the ends relative to the middle, here (-15,-20) and (15,20), across the
        // line.
        dims.B1 = AddPart(saveManager.BracketPrefab, "B1", dimension, a - middle, angle);
        dims.B1.GetComponent<RectTransform>().sizeDelta = new Vector2(LineThickness, BracketLength);
        dims.B2 = AddPart(saveManager.BracketPrefab, "B2", dimension, b - middle, angle);
        dims.B2.GetComponent<RectTransform>().sizeDelta = new Vector2(LineThickness, BracketLength);
        dims.Line = AddPart(saveManager.BracketPrefab, "Line", dimension, Vector3.zero, angle);
        // Width equals the length, so the rotated line spans exactly from a to b.
        dims.Line.GetComponent<RectTransform>().sizeDelta = new Vector2(length, LineThickness);

        // Keep the label upright
        float textAngle = angle > 90f || angle < -90f ? angle + 180f : angle;
        // An angle of 120° gives 300° and -135° gives 45°, turning text that would read upside
        // down.
        dims.Text = AddPart(saveManager.TextPrefab_Dim, "Text", dimension, Vector3.zero, textAngle);
        TextInputScript label = dims.Text.GetComponent<TextInputScript>();
        // The "0.##" format drops trailing zeros: 50 gives "50", 12.3456 gives "12.35".
        label.SetText(length.ToString("0.##"));
        label.UpdateSize();

        dims.Area = AddPart(saveManager.BracketPrefab, "Area", dimension, Vector3.zero, angle);
        dims.Area.GetComponent<RectTransform>().sizeDelta = new Vector2(length, AreaHeight);
        // Stays hidden until DimensionScript.Select enables it.
        dims.Area.GetComponent<Image>().enabled = false;
        // A MoveObject on any part, if present, is given the Area it is moved in.
        MoveObject moveObject = dimension.GetComponentInChildren<MoveObject>();
        if (moveObject != null)
        {
            moveObject.Area = dims.Area;
        }

        saveManager.hasUnsavedChanges = true;
    }

    private GameObject AddPart(GameObject prefab, string partName, GameObject dimension, Vector3 localPosition, float angle)
    {
        GameObject part = Instantiate(prefab, dimension.transform);
        part.name = partName;
        part.transform.localPosition = localPosition;
        // Rotation is set in world space, while the position is local to the dimension.
        part.transform.rotation = Quaternion.Euler(0, 0, angle);
        return part;
    }
}
