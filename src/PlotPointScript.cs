/*
 * One draggable vertex of a plot outline whose LineGenerator sits on this object's parent. Awake
 * caches the scene's managers and subscribes to the pen canvas left-click, and OnDestroy
 * unsubscribes. Drag sets isDragging, and Update then snaps the point to the grid cursor and
 * rebuilds the mesh every frame, plus a guide line for curve points. Drop clears that state,
 * rebuilds once more and restyles the outline. A right-click through SelectPoint toggles the curve
 * flag, and setBezierCheck bars adjacent curve points at either end of the list. In dimension-tool
 * mode, selection feeds the point to the dimension tool instead.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System; // Required for Action

public class PlotPointScript : MonoBehaviour
{
    /// <summary>
    /// Marks this vertex as a curve control point. It drives the styling, the guide line and the
    /// end-of-list rule in setBezierCheck.
    /// </summary>
    public bool IsCurvePoint;
    public bool isSelected;
    public bool isDragging;

    [Header("UI & Colors")]
    public Button bttn;
    public ColorBlock CurvePointColours;
    public ColorBlock normalPointColours;
    
    [Header("Sprites")]
    public Sprite Default;
    public Sprite curvePoint;

    [Header("LineRenderer")]
    public LineRenderer lineRenderer;

    [Header("References (auto-assigned)")]
    public LineGenerator linegen;
    /// <summary>
    /// Colours read from the button in Start.
    /// </summary>
    private ColorBlock defaultColors;
    private GridManager grid;
    private DimensionTool dimensionTool;
    private PlotTool plotTool;
    private PanScript panScript;
    private SaveManager saveManager;
    private ObjectSelectManager objManager;
    private PenCanvas penCanvas;
    private HelperTextScript helperText;
    private MessagePromptScript promptScript;
    private ShapeEditorScript shapeEditor;
    private MeshClickHandler meshHandler;
    private PlotManager plotManager;

    private void Awake()
    {
        // Find all managers in the scene
        grid = FindFirstObjectByType<GridManager>();
        dimensionTool = FindFirstObjectByType<DimensionTool>();
        plotTool = FindFirstObjectByType<PlotTool>();
        panScript = FindFirstObjectByType<PanScript>();
        saveManager = FindFirstObjectByType<SaveManager>();
        objManager = FindFirstObjectByType<ObjectSelectManager>();
        penCanvas = FindFirstObjectByType<PenCanvas>();
        helperText = FindFirstObjectByType<HelperTextScript>();
        promptScript = FindFirstObjectByType<MessagePromptScript>();
        shapeEditor = FindFirstObjectByType<ShapeEditorScript>();
        plotManager = FindFirstObjectByType<PlotManager>();

        // Find components on this object and parents
        meshHandler = GetComponentInParent<MeshClickHandler>();
        // The parent must carry the LineGenerator, because Update, Drag, Drop and DeletePoint use
        // linegen without a null check.
        linegen = transform.parent.GetComponent<LineGenerator>();

        if (penCanvas != null)
        {
            penCanvas.OnPenCanvasLeftClickEvent += OnCanvasClick;
        }
    }

    private void Start()
    {
        // Clears any guide line so none shows before the first drag.
        lineRenderer.positionCount = 0;
        isSelected = false;
        defaultColors = bttn.colors;
    }

    private void OnDestroy()
    {
        if (penCanvas != null)
        {
            penCanvas.OnPenCanvasLeftClickEvent -= OnCanvasClick;
        }
    }

    /// <summary>
    /// Runs every frame. Dragging moves the point and rebuilds the mesh, a dragged curve point gets
    /// its guide line, and a selected point is removed on Delete.
    /// </summary>
    private void Update()
    {
        if (isDragging)
        {
            // Move the point to the cursor's position
            transform.position = grid.cursor.transform.position;
            // Regenerate the plot shape while dragging
            linegen.GenerateMesh();
        }

        // Draw a line to the neighbouring points while dragging a curve point
        if (IsCurvePoint && isDragging)
        {
            // The guide line joins the previous point, this point and the next point in list
            // order. At either end the missing neighbour becomes this point, so for index 0 the
            // first two positions coincide. It does not wrap from the last point to the first.
            var points = linegen.Points;
            int index = points.IndexOf(gameObject);
            Vector3[] positions = new Vector3[3];
            positions[0] = index > 0 ? points[index - 1].transform.position : transform.position;
            positions[1] = transform.position;
            positions[2] = index < points.Count - 1 ? points[index + 1].transform.position : transform.position;
            lineRenderer.positionCount = 3;
            lineRenderer.SetPositions(positions);
        }

        // Remove point on delete key press
        if (isSelected && Input.GetKeyDown(KeyCode.Delete))
        {
            DeletePoint();
        }
    }

    /// <summary>
    /// How the click is handled depends on the mode. With the dimension tool active, the point
    /// turns translucent green (alpha 0.8) in every button state and goes to the dimension tool.
    /// With the right mouse button held, the curve flag toggles. Otherwise the point is selected.
    /// </summary>
    public void SelectPoint()
    {
        if (dimensionTool.isDimensionTool)
        {
            Color startcol = Color.green;
            startcol.a = 0.8f;
            ColorBlock colors = bttn.colors;
            colors.normalColor = startcol;
            colors.selectedColor = startcol;
            colors.pressedColor = startcol;
            colors.highlightedColor = startcol;
            bttn.colors = colors;
            dimensionTool.AddDimension(this.gameObject);
            return;
        }

        if (Input.GetMouseButton(1)) // Right-click
        {
            if (IsCurvePoint)
            {
                RemoveBezierCurve();
            }
            else
            {
                SetBezierCurve();
            }
            saveManager.hasUnsavedChanges = true;
            // Both toggle branches mark unsaved changes and ask for a rebuild after 0.1 seconds,
            // even when SetBezierCheck refused the curve.
            linegen.GenerateMeshWithDelay(0.1f);
            return;
        }

        // Normal selection marks the owning mesh as selected and hands it to the object selector
        // and shape editor. It then shows every vertex and adds a Delete-key hint.
        isSelected = true;
        meshHandler?.Deselect(false);
        meshHandler.IsSelected = true;
        objManager.Selected = meshHandler.gameObject;
        shapeEditor?.SendShape(gameObject);
        ShowAllPoints();

        helperText.AddHelpText(new System.Collections.Generic.KeyValuePair<Sprite, string>(helperText.DeleteKey, "[Delete]"));
        return;
    }

    /// <summary>
    /// Nothing happens while the plot tool is active, so points cannot be moved during plot
    /// drawing. Otherwise the point is registered as the pan script's interacting object, and
    /// Update starts following the cursor.
    /// </summary>
    public void Drag()
    {
        if (plotTool.isPlotToolActive)
        {
            return;
        }
        isDragging = true;
        meshHandler.isAdjusting = true;
        panScript.InteractingObj = this.gameObject;
        saveManager.hasUnsavedChanges = true;

        // When the mesh itself is not selected, the lock option and rotation button are hidden so
        // they do not show during a bare point drag.
        if (!meshHandler.IsSelected)
        {
            plotManager.LockPlotOption?.SetActive(false);
            linegen.RotationButton?.SetActive(false);
        }
        
        helperText.ClearHelpTexts();
        
        if (IsCurvePoint)
        {
            SetCurvePointStyle();
        }

        ShowAllPoints();
    }

    /// <summary>
    /// Ends a drag by clearing the guide line, marking unsaved changes and rebuilding the mesh
    /// once. If the mesh is selected, every point is restyled by its curve flag.
    /// </summary>
    public void Drop()
    {
        isDragging = false;

        // Only reset if this point is still the one being dragged
        if (panScript.InteractingObj == this.gameObject)
        {
            panScript.InteractingObj = null;
        }
        
        meshHandler.isAdjusting = false;
        lineRenderer.positionCount = 0; 
        saveManager.hasUnsavedChanges = true;
        linegen.GenerateMesh();
        
        if (meshHandler.IsSelected)
        {
            foreach (GameObject point in linegen.Points)
            {
                PlotPointScript sc = point.GetComponent<PlotPointScript>();
                Image image = point.GetComponent<Image>();
                
                if (image) image.enabled = true;

                if (sc.IsCurvePoint)
                {
                    sc.SetCurvePointStyle();
                }
                else
                {
                    sc.SetDefaultStyle();
                }
            }

            // Only show rotation button if a valid polygon exists (3+ vertices)
            if (linegen.Points.Count >= 3)
            {
                linegen.RotationButton?.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Claiming InteractingObj on hover marks this point as the interacting object. The help hint
    /// names the right-click action that SelectPoint would take.
    /// </summary>
    public void Hover()
    {
        panScript.InteractingObj = this.gameObject;

        if (!isSelected)
        {
            helperText.AddHelpText(new System.Collections.Generic.KeyValuePair<Sprite, string>(helperText.LeftMouseButton, "Select / Move"),
                new System.Collections.Generic.KeyValuePair<Sprite, string>(helperText.RightMouseButton, IsCurvePoint ? "Remove Curve" : "Create Curve"));
        }
    }

    /// <summary>
    /// During a drag the cursor can leave the point's bounds, so the claim and hints are kept until
    /// Drop.
    /// </summary>
    public void Exit()
    {
        if (!isDragging)
        {
            panScript.InteractingObj = null;
            helperText.ClearHelpTexts();
        }
    }
    
    public void RemoveBezierCurve()
    {
        IsCurvePoint = false;
        SetDefaultStyle();
        helperText.ClearHelpTexts();
        helperText.AddHelpText(new System.Collections.Generic.KeyValuePair<Sprite, string>(helperText.RightMouseButton, "Create Curve"));
    }

    public void SetBezierCurve()
    {
        if (!setBezierCheck())
        {
            promptScript.SendPrompt("Unable to create a curve for this point...", true, true);
            return;
        }
        
        IsCurvePoint = true;
        SetCurvePointStyle();
        helperText.ClearHelpTexts();
        helperText.AddHelpText(new System.Collections.Generic.KeyValuePair<Sprite, string>(helperText.RightMouseButton, "Remove Curve"));
    }

    /// <summary>
    /// With more than 3 points, the first two points cannot both be curves, and neither can the
    /// last two. For example, with 5 points and point 1 already curved, index 0 gives false. With 3
    /// or fewer points every request passes. The first point and the last point are not checked
    /// against each other.
    /// </summary>
    public bool setBezierCheck()
    {
        if (linegen == null) return false;
        var points = linegen.Points;
        int index = points.IndexOf(this.gameObject);
        int last = points.Count - 1;

        if (points.Count > 3) // Perform checks only if there are more than 3 points
        {
            bool firstPointIsCurve = points[0].GetComponent<PlotPointScript>().IsCurvePoint;
            bool secondPointIsCurve = points[1].GetComponent<PlotPointScript>().IsCurvePoint;
            bool secondLastPointIsCurve = points[last - 1].GetComponent<PlotPointScript>().IsCurvePoint;
            bool lastPointIsCurve = points[last].GetComponent<PlotPointScript>().IsCurvePoint;

            if (index == 0 && secondPointIsCurve) return false;
            if (index == 1 && firstPointIsCurve) return false;
            if (index == last - 1 && lastPointIsCurve) return false;
            if (index == last && secondLastPointIsCurve) return false;
        }

        return true;
    }

    /// <summary>
    /// Curve points show the curve sprite and use orange (1, 0.5, 0) for every button state, so
    /// they look the same whatever the interaction state.
    /// </summary>
    public void SetCurvePointStyle()
    {
        var image = GetComponent<Image>();
        if (image != null)
        {
            image.sprite = curvePoint;
            image.enabled = true;
            image.color = Color.white;
        }

        var colors = bttn.colors;
        Color orange = new Color(1f, 0.5f, 0f);
        colors.normalColor = orange;
        colors.highlightedColor = orange;
        colors.pressedColor = orange;
        colors.selectedColor = orange;
        bttn.colors = colors;
    }

    public void SetDefaultStyle()
    {
        var image = GetComponent<Image>();
        if (image != null)
        {
            image.sprite = Default;
            image.enabled = true;
            image.color = Color.white;
        }

        bttn.colors = normalPointColours;
    }

    /// <summary>
    /// The point is removed from the list and the LineRenderer count is shrunk before GenerateMesh,
    /// so the rebuilt mesh no longer includes it. Unity's Destroy then takes effect at the end of
    /// the frame.
    /// </summary>
    private void DeletePoint()
    {
        linegen.Points.Remove(gameObject);
        linegen.LR.positionCount--;
        linegen.GenerateMesh();
        saveManager.hasUnsavedChanges = true;
        Destroy(gameObject);
    }
    
    /// <summary>
    /// Each point subscribes in Awake, so one left-click on the pen canvas deselects every point
    /// and clears the owning mesh's adjusting flag.
    /// </summary>
    private void OnCanvasClick()
    {
        isSelected = false;
        helperText.ClearHelpTexts();
        meshHandler.isAdjusting = false;
    }
    
    /// <summary>
    /// Null entries in the point list are skipped. Every other point is shown and restyled by its
    /// curve flag. The rotation button appears only when there are at least 3 points.
    /// </summary>
    public void ShowAllPoints()
    {
        if (linegen == null || linegen.Points == null) return;

        foreach (GameObject point in linegen.Points)
        {
            if (point == null) continue;

            // Ensure visual state
            var image = point.GetComponent<Image>();
            if (image != null) image.enabled = true;

            var ppScript = point.GetComponent<PlotPointScript>();
            if (ppScript != null)
            {
                if (ppScript.IsCurvePoint)
                {
                    ppScript.SetCurvePointStyle();
                }
                else
                {
                    ppScript.SetDefaultStyle();
                }
            }
        }

        if (linegen.Points.Count >= 3)
        {
            linegen.RotationButton?.SetActive(true);
        }
    }
}
