using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using TMPro;
using UnityEngine.EventSystems;
using System.Collections.Generic;

/// <summary>
/// Handles selection, drag-moving and deletion of a plot shape whose outline comes from the
/// LineGenerator on the same object. Every instance polls the mouse in Update, so every shape sees
/// each click, and the point-in-mesh test decides which one responds.
/// </summary>
public class MeshClickHandler : MonoBehaviour
{
    public LineGenerator lineGenerator;
    private GridManager grid;
    private CursorManager cursorManager;
    private PenCanvas penCanvas;
    private DrainageTool draintool;
    private ShapeTool shapeTool;
    private Toolbar toolbar;
    [HideInInspector]
    public ShapeEditorScript shape_editor;
    private SelectionManager selectionManager;
    private ObjectSelectManager objectSelectManager;
    private PlotTool plottool;
    private PanScript panScript;
    private DimensionTool dimTool;
    private SaveManager saveManager;
    private Vector3 initialCursorPos;
    private Vector3 previousPosition;
    public bool isDragging = false;
    private float dragTimer = 0f;
    public bool IsSelected = false;

    public bool islocked;

    public bool isAdjusting;

    private bool initialClickInsideMesh = false;

    private PlotManager plotmanager;

    private HelperTextScript HelperText;

    private void Start()
    {
        objectSelectManager = FindFirstObjectByType<ObjectSelectManager>();
        grid = FindFirstObjectByType<GridManager>();
        cursorManager = FindFirstObjectByType<CursorManager>();
        penCanvas = FindFirstObjectByType<PenCanvas>();
        draintool = FindFirstObjectByType<DrainageTool>();
        shapeTool = FindFirstObjectByType<ShapeTool>();
        toolbar = FindFirstObjectByType<Toolbar>();
        shape_editor = FindFirstObjectByType<ShapeEditorScript>();
        selectionManager = FindFirstObjectByType<SelectionManager>();
        plottool = FindFirstObjectByType<PlotTool>();
        panScript = FindFirstObjectByType<PanScript>();
        dimTool = FindFirstObjectByType<DimensionTool>();
        saveManager = FindFirstObjectByType<SaveManager>();
        plotmanager = FindFirstObjectByType<PlotManager>();

        lineGenerator = GetComponent<LineGenerator>();
        HelperText = FindFirstObjectByType<HelperTextScript>();

        penCanvas.OnPenCanvasLeftClickEvent += DeselectViaCanvasClick;
    }
    private float suppressDeselectUntil = 0f;

    public void MeshClick()
    {
        // Clicks are ignored while the edit prompt is open or when the pointer is not over the pen
        // canvas.
        if (toolbar.EditPrompt.activeSelf || !penCanvas.ishovering)
        {
            return;
        }

        // Block clicks that land on other UI (buttons, panels, toolbar…) or on
        // other interactive scene objects — otherwise clicking through a button
        // that sits on top of this mesh selects the shape AND fires the button.
        if (IsOverBlockingUIOrObject())
        {
            return;
        }

        if (selectionManager.is_selecttool && !plottool.isPlotToolActive && !plottool.PlotInteractOverride)
        {
            Vector3 mousePosition = GetWorldMousePosition();

            if(!plotmanager.IsPointInMesh(mousePosition, lineGenerator))
            {
                return;
            }

            // Swallow the PenCanvas deselect that goes off in parallel to this
            // same click, so it doesn't clear the selection we're about to set.
            suppressDeselectUntil = Time.time + 0.2f;

            if (objectSelectManager.Selected != null)
            {
                if (!objectSelectManager.Selected.activeInHierarchy)
                {
                    // Previously-selected shape's GameObject is inactive — drop
                    // the stale reference.
                    objectSelectManager.Selected = null;
                }
                else if (objectSelectManager.Selected == gameObject)
                {
                    // Clicking an already selected shape does nothing, so the setup below does not
                    // run twice.
                    return;
                }
            }

            if (objectSelectManager.Selected != null)
            {
                MeshClickHandler lastSelected = objectSelectManager.Selected.GetComponent<MeshClickHandler>();
                if (lastSelected != null)
                {
                    lastSelected.Deselect(false);
                }
                else
                {
                    // If the current selection is not a shape with this handler, it is left alone
                    // and this click selects nothing.
                    return;
                }
            }
            ShowLockPlot();

            initialClickInsideMesh = true;
            panScript.InteractingObj = gameObject;
            objectSelectManager.Selected = gameObject;
            IsSelected = true;
            // Now subscribe to PenCanvas event
            UnsubscribeFromPenCanvasEvent(); // Ensure no duplicate subscriptions
            penCanvas.OnPenCanvasLeftClickEvent += DeselectViaCanvasClick;

            StartCoroutine(showEditor());

            if(islocked == false)
            {
                //enable the points
                foreach (GameObject point in lineGenerator.Points)
                {
                    // Directly enable the Image component
                    PlotPointScript Curve_script = point.GetComponent<PlotPointScript>();
                    Image img = point.GetComponent<Image>();
                    if(img != null)
                    {
                        img.enabled = true;
                    }
                    //colour the curve points
                    if (Curve_script != null && Curve_script.IsCurvePoint)
                    {
                        Curve_script.SetCurvePointStyle();
                    }
                    else if(Curve_script != null)
                    {
                        Curve_script.SetDefaultStyle();
                    }
                }

                plotmanager.SetPromptUnlock();
                
                // The rotation control is offered only for shapes with at least three points.
                if(lineGenerator.Points.Count >= 3)
                {
                    lineGenerator.RotationButton?.SetActive(true);
                }

                if (HelperText != null && !isDragging)
                {
                    HelperText.AddHelpText(
                        new KeyValuePair<Sprite, string>(HelperText.DeleteKey, "[Delete]"),
                        new KeyValuePair<Sprite, string>(HelperText.Duplicate, "[Duplicate]")
                    );
                }
            }
            else
            {
                plotmanager.SetPromptLock();

                if(panScript.InteractingObj == gameObject)
                {
                    panScript.InteractingObj = null;
                }
                //allow for the duplication but not deletion
            }

            // Set for both locked and unlocked shapes.
            plotmanager.currentplot = this;
        }
    }

    private void ShowLockPlot()
    {
        // The option is placed only when it first appears, so later clicks during the same
        // selection do not move it.
        if(!plotmanager.LockPlotOption.activeSelf)
        {
            Vector3 newposition = lineGenerator.FindClosestPointToWorldMousePos();
            newposition.z = 0;
            plotmanager.LockPlotOption.SetActive(true);
            // z is flattened before converting to screen pixels for the UI element.
            plotmanager.LockPlotOption.transform.position = Camera.main.WorldToScreenPoint(newposition);
        }
    }

    private void HideLockPlot()
    {
        plotmanager.LockPlotOption.SetActive(false);
    }

    public IEnumerator showEditor()
    {
        yield return new WaitForEndOfFrame();
        // Checked again after the wait, because a deselect in the same frame cancels showing the
        // editor.
        if (IsSelected)
        {
            shape_editor.SendShape(gameObject);
        }
    }

    private void DeselectViaCanvasClick()
    {
        if (Time.time < suppressDeselectUntil)
        {
            return; // a fresh MeshClick() just selected us — honor it
        }
        Deselect(true);
    }

    public void Deselect(bool force = false)
    {
        // Blocks even a forced deselect.
        if (isAdjusting)
        {
            return;
        }

        // Normal path (click outside): if not selected or locked, skip.
        // Forced path (another shape/button took over): always tear down state.
        if (!force && !IsSelected) return;
        if (!force && islocked) return;

        // When force is false but we ARE currently selected: this is the
        // click-outside path firing first. Keep our state if the click is
        // still inside our mesh, so a click on a different overlapping shape
        // lets that shape's own MeshClick handle the transition without us
        // firing a redundant Deselect AFTER it (which would clear panScript
        // and let that shape's MeshClick late-select race and lose the click).
        if (!force && !isAdjusting && !dimTool.isDimensionTool)
        {
            Vector3 mousePosition = GetWorldMousePosition();
            if (plotmanager.IsPointInMesh(mousePosition, lineGenerator))
            {
                return;
            }
        }

        if (panScript?.InteractingObj == gameObject)
        {
            panScript.InteractingObj = null;
        }

        if(objectSelectManager?.Selected == gameObject)
        {
            objectSelectManager.Selected = null;
        }

        // Hide the point visuals and the rotation controls.
        foreach (GameObject point in lineGenerator.Points)
        {
            Image img = point.GetComponent<Image>();
            if (img != null) img.enabled = false;
        }
        lineGenerator.RotationButton?.SetActive(false);
        lineGenerator.RotationOrbit?.gameObject?.SetActive(false);

        IsSelected = false;
        HideLockPlot();
        HelperText?.ClearHelpTexts();
    }

    private Vector3 GetWorldMousePosition()
    {
        Vector3 mousepos = Input.mousePosition;
        // Sets the depth to the camera's distance from the z = 0 plane. For example, a camera at z
        // = -10 gives 10, so the world point lands on z = 0.
        mousepos.z = -Camera.main.transform.position.z;
        return Camera.main.ScreenToWorldPoint(mousepos);
    }

    public void Update()
    {
        if (isDragging)
        {
            // Update the position of the vertex to the mouse position
            Vector3 delta = grid.cursor.transform.localPosition - initialCursorPos;
            transform.localPosition = previousPosition + delta;
        }

        if (Input.GetMouseButtonDown(0))
        {
            MeshClick();
        }

        if (Input.GetMouseButton(0) && !isDragging)
        {
            dragTimer += Time.deltaTime;

            // Holding the button for 0.2 s counts as a drag. MeshDrag is retried every frame after
            // that until one of its checks passes.
            if (dragTimer >= 0.2f)
            {
                MeshDrag();
            }
        }

        if (Input.GetMouseButtonUp(0))
        {
            if (isDragging)
            {
                isDragging = false;
                // The mesh is rebuilt once, on release, not on every frame of the move.
                lineGenerator.GenerateMesh();

                cursorManager.Default();
                plottool.isPlotInteract = false;

                if(panScript.InteractingObj == gameObject)
                {
                    panScript.InteractingObj = null;
                }
            }
            // Reset on every release, so the next press starts timing again from zero.
            dragTimer = 0f;
            initialClickInsideMesh = false;
        }

        if (Input.GetKeyDown(KeyCode.Delete) && IsSelected && !islocked)
        {
            DeletePlotAction();
        }
    }

    private void MeshDrag()
    {
        if (toolbar.EditPrompt.activeSelf || !penCanvas.ishovering)
        {
            return;
        }

        if (!selectionManager.is_selecttool || plottool.isPlotToolActive)
        {
            return;
        }

        // A drag must start from a click inside this mesh unless the shape is already selected.
        if (islocked || (!initialClickInsideMesh && !IsSelected))
        {
            return;
        }

        // Dragging one of the shape's points takes priority over moving the whole shape. Every
        // point is expected to carry a PlotPointScript here.
        foreach (GameObject point in lineGenerator.Points)
        {
            PlotPointScript Curve_script = point.GetComponent<PlotPointScript>();
            if (Curve_script.isDragging)
            {
                return;
            }
        }

        Vector3 mousePosition = GetWorldMousePosition();

        if (!plotmanager.IsPointInMesh(mousePosition, lineGenerator))
        {
            return;
        }

        HideLockPlot();
        initialCursorPos = grid.cursor.transform.localPosition;
        previousPosition = transform.localPosition;
        isDragging = true;
        plottool.isPlotInteract = true;
        panScript.InteractingObj = gameObject;
        cursorManager.Move();

        HelperText.ClearHelpTexts();
    }

    public void DeletePlotAction()
    {
        toolbar.ExitMenu(false);

        if(panScript.InteractingObj == gameObject)
        {
            panScript.InteractingObj = null;
        }

        // Asks for confirmation through the plot manager rather than deleting directly.
        plotmanager.PlotDeletePrompt();
    }

    /// <summary>
    /// Returns true when the pointer is over UI or another interactive scene
    /// object that should own the click instead of this mesh (button, toolbar,
    /// side panel, dropdown, other shape). Without this check a click meant for
    /// a button floating over this shape ALSO fires the shape's selection.
    /// </summary>
    private bool IsOverBlockingUIOrObject()
    {
        // UI (world-space canvases included — the raycaster sees them).
        if (EventSystem.current != null)
        {
            var ped = new PointerEventData(EventSystem.current)
            {
                position = Input.mousePosition
            };
            var uiResults = new List<RaycastResult>();
            EventSystem.current.RaycastAll(ped, uiResults);
            foreach (var r in uiResults)
            {
                GameObject go = r.gameObject;
                // The pen canvas sits under everything and must not count as blocking.
                if (go.GetComponent<PenCanvas>() != null) continue;
                if (IsTaggedRoad(go)) continue;
                foreach (var t in _blockedTypes)
                {
                    // Ancestors are searched, so a child graphic of a button also blocks.
                    if (go.GetComponentInParent(t) != null) return true;
                }
            }
        }

        // Other clickable scene objects.
        Camera cam = Camera.main;
        if (cam != null)
        {
            RaycastHit2D[] hits = Physics2D.GetRayIntersectionAll(cam.ScreenPointToRay(Input.mousePosition));
            foreach (var hit in hits)
            {
                GameObject go = hit.collider.gameObject;
                // Objects tagged Road, and anything beneath them, never block the click.
                if (IsTaggedRoad(go)) continue;
                foreach (var t in _blockedTypes)
                {
                    if (go.GetComponentInParent(t) != null) return true;
                }
            }
        }

        return false;
    }

    private bool IsTaggedRoad(GameObject go)
    {
        // Walks from the object up to the root, so a tag on any ancestor counts.
        for (Transform t = go.transform; t != null; t = t.parent)
            if (t.gameObject.CompareTag("Road")) return true;
        return false;
    }

    private static readonly System.Type[] _blockedTypes =
    {
        typeof(Button), typeof(Slider), typeof(Toggle), typeof(InputField),
        typeof(ScrollRect), typeof(ShapeScript), typeof(TextBoxScript),
    };

    private void OnDestroy()
    {
        // Removes the handler so the canvas event no longer calls into a destroyed component.
        UnsubscribeFromPenCanvasEvent();
    }

    private void UnsubscribeFromPenCanvasEvent()
    {
        if (penCanvas != null)
        {
            penCanvas.OnPenCanvasLeftClickEvent -= DeselectViaCanvasClick;
        }
    }
}
