/*
 * Drives one draggable vertex button of a line owned by the parent's LineDrawController. Start
 * caches the scene tools, and public handlers (Select, Hover, Exit, Drag, Drop, DeletePoint)
 * change selection, dragging and curve state. While a drag is active, Update moves the point to
 * the grid cursor; for a curve point it also draws a three-point preview through its neighbours on
 * its own LineRenderer. Drop clears that preview and has the controller rebuild its buttons.
 * Right-click in Select toggles curve state through SetBezierCurve or RemoveBezierCurve, which
 * restyle the button and refresh the controller after the frame ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LinePointScript : MonoBehaviour
{
    // References
    private GridManager grid;
    private PenCanvas penCanvas;
    private DimensionTool dimensiontool;
    private ShapeEditorScript shapeEditor;
    private HelperTextScript helperTextScript;
    private ShapeTool shapetool;
    /// <summary>
    /// Taken from the parent in Start rather than searched for, so this point must sit directly
    /// under its line object.
    /// </summary>
    private LineDrawController linedrawscript;
    private PanScript panScript;
    private Toolbar tb;
    private MessagePromptScript messagePromptScript;
    private SaveManager saveManager;

    /// <summary>
    /// Set by Select and cleared by Deselect; Update deletes this point on the Delete key only
    /// while it is true.
    /// </summary>
    public bool isSelected;  // Flag for selection state
    /// <summary>
    /// Decides whether a drag draws a neighbour preview and which curve label the helper text
    /// offers.
    /// </summary>
    public bool IsCurvePoint;  // Flag for curve point state
    /// <summary>
    /// Set by Drag and cleared by Drop; while true Update follows the cursor and Exit keeps
    /// panScript.InteractingObj pointing here.
    /// </summary>
    private bool isdragging;
    [Header("")]
    public Color selected;

    [Header("")]
    public Button bttn;
    /// <summary>
    /// These three ColorBlocks are assigned wholesale to bttn.colors by the matching Set...Style
    /// methods.
    /// </summary>
    public ColorBlock CurvePointColours;
    public ColorBlock normalPointColours;
    public ColorBlock splinePointColours;

    [Header("Sprites")]
    public Sprite Default;
    public Sprite curvePoint;
    public Sprite splinePoint;

    [Header("LR")]
    public LineRenderer lineRenderer;
    public float Influence = 0.5f;

    public void Start()
    {
        // Find references to objects in the scene
        grid = FindFirstObjectByType<GridManager>();
        penCanvas = FindFirstObjectByType<PenCanvas>();
        dimensiontool = FindFirstObjectByType<DimensionTool>();
        shapeEditor = FindFirstObjectByType<ShapeEditorScript>();
        helperTextScript = FindFirstObjectByType<HelperTextScript>();
        shapetool = FindFirstObjectByType<ShapeTool>();
        panScript = FindFirstObjectByType<PanScript>();
        tb = FindFirstObjectByType<Toolbar>();
        messagePromptScript = FindFirstObjectByType<MessagePromptScript>();
        saveManager = FindFirstObjectByType<SaveManager>();
        // Every other lookup takes the first instance found in the scene, but the controller must
        // be this point's own line.
        linedrawscript = transform.parent.GetComponent<LineDrawController>();

        if (gameObject != null)
        {
            // Any left click on the canvas calls Deselect on every point subscribed this way.
            penCanvas.OnPenCanvasLeftClickEvent += Deselect;
        }

        // A zero count hides the preview line until a curve point is dragged.
        lineRenderer.positionCount = 0;

    }

    public void Update()
    {
        if (isdragging)
        {
            // Update the position of the vertex to the mouse position
            Vector3 mousePos = grid.cursor.transform.position;
            gameObject.transform.position = mousePos;

            if (IsCurvePoint)
            {
                List<GameObject> points = linedrawscript.Points;
                int currentIndex = points.IndexOf(gameObject);

                // With points A, B, C and B dragged, the preview is A, B, C. For an end point such
                // as the first of B, C, the missing neighbour is replaced by the point itself,
                // giving B, B, C.
                Vector3[] linePoints = new Vector3[3];
                if (currentIndex > 0)
                {
                    linePoints[0] = points[currentIndex - 1].transform.position; //previouspoint
                }
                else
                {
                    linePoints[0] = transform.position;
                }
                linePoints[1] = transform.position;

                if (currentIndex < points.Count - 1)
                {
                    linePoints[2] = points[currentIndex + 1].transform.position; //nextPoint
                }
                else
                {
                    linePoints[2] = transform.position;
                }

                lineRenderer.positionCount = 3;
                lineRenderer.SetPositions(linePoints);
            }
        }

        // Each selected point checks this on its own, so every selected point is deleted on the
        // same key press.
        if (Input.GetKeyDown(KeyCode.Delete) && isSelected)
        {
            DeletePoint();
        }
    }

    /// <summary>
    /// In add mode or spline mode this returns at once. A right-click toggles curve state without
    /// touching selection; any other click selects the point.
    /// </summary>
    public void Select(bool deselect_others = true)
    {
        if(linedrawscript != null && linedrawscript.addMode)
        {
            return;
        }
        
        if(linedrawscript.splineMode)
        {
            return;
        }

        if (Input.GetMouseButtonDown(1))
        {
            if(IsCurvePoint)
            {
                RemoveBezierCurve();
            }
            else
            {
                SetBezierCurve();
            }
            // Ensure saveManager is available
            if (saveManager == null)
            {
                saveManager = FindFirstObjectByType<SaveManager>();
            }
            if (saveManager != null)
            {
                saveManager.hasUnsavedChanges = true;
            }
        }
        else
        {
            isSelected = true;

            if(deselect_others)
            {
                // With deselect_others, all buttons are turned off, every point except this one is
                // reset, and segment selection flags are cleared. Otherwise all buttons are turned
                // back on.
                linedrawscript.SetAllButtons(false);

                linedrawscript.SetAllPoints(false, gameObject);

                DeselectButtons();
            }
            else
            {
                linedrawscript.SetAllButtons(true);
            }


            // The point is tinted green at 0.8 alpha for both normal and selected states, then
            // handed to the dimension tool.
            if (dimensiontool.isDimensionTool == true) // if dimension tool is enabled
            {
                Color dimensioncolor = Color.green;
                dimensioncolor.a = 0.8f;

                // ColorBlock is a struct, so each change is made on a copy and assigned back to
                // the Button.
                ColorBlock cb = gameObject.GetComponent<Button>().colors;
                cb.normalColor = dimensioncolor;
                gameObject.GetComponent<Button>().colors = cb;

                ColorBlock cb2 = gameObject.GetComponent<Button>().colors;
                cb2.selectedColor = dimensioncolor;
                gameObject.GetComponent<Button>().colors = cb2;

                dimensiontool.AddDimension(gameObject);
            }

            if (helperTextScript != null && isSelected)
            {
                string CurveDesc = "";
                if(IsCurvePoint)
                {
                    CurveDesc = "Remove Curve'";
                }
                else
                {
                    CurveDesc = "Create Curve";
                }

                // The right-click label matches the current curve state, so it reads Remove when
                // the point is already a curve.
                helperTextScript.AddHelpText(new KeyValuePair<Sprite, string>(helperTextScript.DeleteKey, "Delete Point"),
                                             new KeyValuePair<Sprite, string>(helperTextScript.RightMouseButton, CurveDesc));
            }

            shapeEditor.SendShape(gameObject);
        }
    }

    /// <summary>
    /// Help texts are cleared only if this point was selected, so other points' hover text is not
    /// wiped on every canvas click.
    /// </summary>
    public void Deselect()
    {
        if(helperTextScript != null && isSelected)
        {
            helperTextScript.ClearHelpTexts();
        }

        isSelected = false;

        if(linedrawscript != null)
        {
            linedrawscript.SetAllPoints(false, null);
        }
    }

    private void DeselectButtons()
    {
        if (linedrawscript != null)
        {
            // Children without a LineSegmentScript are skipped.
            foreach (Transform child in linedrawscript.linebttnParent.transform)
            {
                LineSegmentScript lineSegment = child.gameObject.GetComponent<LineSegmentScript>();
                if (lineSegment != null)
                {
                    lineSegment.isSelected = false;
                }
            }
        }
    }

    public void Hover()
    {
        if (linedrawscript != null && linedrawscript.addMode)
        {
            return;
        }


        // Claims the pan script's interaction object on hover.
        panScript.InteractingObj = gameObject;

        // A selected point already shows its own help text from Select, so hover adds text only
        // when unselected.
        if (helperTextScript != null && !isSelected)
        {
            string CurveDesc = "";
            if(IsCurvePoint)
            {
                CurveDesc = "Remove Curve'";
            }
            else
            {
                CurveDesc = "Create Curve";
            }

            helperTextScript.AddHelpText(
                new KeyValuePair<Sprite, string>(helperTextScript.LeftMouseButton, "Select Point / [Hold] Move"),
                new KeyValuePair<Sprite, string>(helperTextScript.RightMouseButton, CurveDesc)
            );
        }
    }

    public void Exit()
    {
        if (linedrawscript != null && linedrawscript.addMode)
        {
            return;
        }

        // Ownership is released only if it still points here and no drag is active, so sliding the
        // cursor off the button mid-drag keeps it.
        if (panScript.InteractingObj == gameObject && !isdragging)
        {
            panScript.InteractingObj = null;
        }

        if (helperTextScript != null && !isSelected)
        {
            helperTextScript.ClearHelpTexts();
        }
    }

    public void Drag()
    {
        panScript.InteractingObj = gameObject;

        isdragging = true;
        if (linedrawscript != null)
        {
            // Segments are disabled and all points are switched on while one point is being moved.
            linedrawscript.SetLineSegments(false);

            linedrawscript.SetAllPoints(true, null);
        }
        // Ensure saveManager is available
        if (saveManager == null)
        {
            saveManager = FindFirstObjectByType<SaveManager>();
        }
        if (saveManager != null)
        {
            saveManager.hasUnsavedChanges = true;
        }
    }

    public void Drop()
    {
        if (panScript.InteractingObj == gameObject)
        {
            panScript.InteractingObj = null;
        }

        isdragging = false;
        if(linedrawscript != null)
        {
            // Segments come back, and the controller rebuilds its buttons from the line renderer
            // to match the new position.
            linedrawscript.SetLineSegments(true);

            linedrawscript.UpdateButtonsToLineRenderer();
        }
        lineRenderer.positionCount = 0;
    }

    public void DeletePoint()
    {
        if (panScript.InteractingObj == gameObject)
        {
            panScript.InteractingObj = null;
        }
        // Ensure saveManager is available
        if (saveManager == null)
        {
            saveManager = FindFirstObjectByType<SaveManager>();
        }
        if (saveManager != null)
        {
            saveManager.hasUnsavedChanges = true;
        }

        // Found by walking up the parents, not from the cached field.
        LineDrawController controller = gameObject.GetComponentInParent<LineDrawController>();
        // With 3 points, one is removed, the line renderer shrinks to 2 positions and the buttons
        // are rebuilt. With 2 points, the whole line object is destroyed along with this point.
        if(controller.Points.Count > 2)
        {
            controller.Points.Remove(gameObject);
            controller.lr.positionCount = controller.Points.Count;
            controller.UpdateLRButtons(0.2f);
            Destroy(gameObject);
        }
        else
        {
            Destroy(gameObject);
            Destroy(controller.gameObject);
        }
    }

    public void RemoveBezierCurve()
    {
        IsCurvePoint = false;
        SetDefaultStyle();

        // The controller refresh runs at the end of the frame rather than immediately.
        StartCoroutine(updateButtonsWait());

        helperTextScript.ClearHelpTexts();
        helperTextScript.AddHelpText(new KeyValuePair<Sprite, string>(helperTextScript.RightMouseButton, "Create Curve"));
    }

    public void SetBezierCurve()
    {
        //check if creating a bezier curve would fuck with other points in a loop
        if (setBezierCheck())
        {
            // In spline mode the point gets the spline look, otherwise the curve look; without a
            // controller only the flag changes.
            IsCurvePoint = true;
            if(linedrawscript != null)
            {
                if (linedrawscript.splineMode)
                {
                    SetSplinePointStyle();
                }
                else
                {
                    SetCurvePointStyle();
                }
            }

            StartCoroutine(updateButtonsWait());

            helperTextScript.ClearHelpTexts();
            helperTextScript.AddHelpText(new KeyValuePair<Sprite, string>(helperTextScript.RightMouseButton, "Remove Curve"));
        }
        else
        {
            //prompt user with error message
            messagePromptScript.SendPrompt("Unable to create a curve for this point...", true, true);
        }
    }

    /// <summary>
    /// Without a controller this refuses. Only closed loops of more than 3 points are restricted:
    /// the first two or last two list entries cannot both be curve points. In a 5-point loop, index
    /// 4 is refused when index 3 is a curve point, while index 2 is never restricted.
    /// </summary>
    public bool setBezierCheck()
    {
        bool isClear = false;
        if (linedrawscript == null)
        {
            return isClear;
        }
        if (linedrawscript.islooped == true && linedrawscript.Points.Count > 3)
        {
            int currentIndex = linedrawscript.Points.IndexOf(gameObject);
            int lastpointIndex = linedrawscript.Points.Count - 1;
            bool FirstPointCheck = linedrawscript.Points[0].GetComponent<LinePointScript>().IsCurvePoint;
            bool LastPointCheck = linedrawscript.Points[lastpointIndex].GetComponent<LinePointScript>().IsCurvePoint;
            if (currentIndex == 0 && linedrawscript.Points[1].GetComponent<LinePointScript>().IsCurvePoint)
            {
                return false;
            }
            else if (currentIndex == 1 && FirstPointCheck)
            {
                return false;
            }
            else if (currentIndex == lastpointIndex && linedrawscript.Points[lastpointIndex - 1].GetComponent<LinePointScript>().IsCurvePoint)
            {
                return false;
            }
            else if (currentIndex == lastpointIndex - 1 && LastPointCheck)
            {
                return false;
            }
            isClear = true;
        }
        else
        {
            isClear = true;
        }

        return isClear;
    }

    /// <summary>
    /// Waits for the end of the current frame, then has the controller resync its buttons to the
    /// line renderer.
    /// </summary>
    IEnumerator updateButtonsWait()
    {
        yield return new WaitForEndOfFrame();
        linedrawscript.UpdateButtonsToLineRenderer();
    }

    public void SetCurvePointStyle()
    {
        //SET COLOURS
        bttn.colors = CurvePointColours;
        //set sprite swapping
        transform.GetComponent<Image>().sprite = curvePoint;
    }

    /// <summary>
    /// Unlike the other two style setters, this one also marks the point as a curve point.
    /// </summary>
    public void SetSplinePointStyle()
    {
        IsCurvePoint = true;
        //SET COLOURS
        bttn.colors = splinePointColours;
        //set sprite swapping
        transform.GetComponent<Image>().sprite = splinePoint;
        
    }

    public void SetDefaultStyle()
    {
        //SET COLOURS
        bttn.colors = normalPointColours;
        //set sprite swapping
        transform.GetComponent<Image>().sprite = Default;
    }
}
