/*
 * Makes a UI point of a line-built shape draggable, selectable and deletable. While dragging,
 * Update moves the point onto the grid cursor's world position each frame and asks the parent
 * LineGenerator to rebuild its mesh. Selected counts clicks: a second call within half a second
 * selects every point of the shape and its parent MeshClickHandler, and Delete then destroys the
 * parent object; otherwise Delete removes just this point. Most methods claim or release
 * PanScript.InteractingObj. Each point subscribes DeselectAll to the pen canvas left-click event
 * in Awake and unsubscribes when deleted or destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MoveWithGridScript : MonoBehaviour
{
    GridManager grid;
    DimensionTool dimensiontool;
    PlotTool plottool;
    PanScript panScript;
    private SaveManager saveManager;
    private ObjectSelectManager objManager;

    public bool isDragging = false;
    Vector3 DragPoint;
    RectTransform recttransform;
    Vector2 OriginalPivot;
    private Vector3 previousPosition;

    public bool isSelected;
    public bool allselected;
    public Color selected;

    private PenCanvas pencanvas;
    private MeshClickHandler meshhandler;
    private Toolbar tb;
    private HelperTextScript HelperText;

    private bool isClicking;
    private Vector3 initialLocalPosition;
    private Vector3 initialDragPoint;
    /// <summary>
    /// Seconds during which a first Selected call stays armed; a second call made before
    /// ResetClickState clears isClicking counts as a double click.
    /// </summary>
    private float doubleClickTimeThreshold = 0.5f;

    void Awake()
    {
        grid = FindFirstObjectByType<GridManager>();
        dimensiontool = FindFirstObjectByType<DimensionTool>();
        pencanvas = FindFirstObjectByType<PenCanvas>();
        plottool = FindFirstObjectByType<PlotTool>();
        HelperText = FindAnyObjectByType<HelperTextScript>();
        panScript = FindFirstObjectByType<PanScript>();
        saveManager = FindFirstObjectByType<SaveManager>();
        objManager = FindFirstObjectByType<ObjectSelectManager>();
        
        // Only subscribe if gameObject is not null
        if (gameObject != null)
        {
            // Every point subscribes, but DeselectAll does nothing unless allselected is set on
            // that point, so a canvas click only affects the point that performed the double
            // click.
            pencanvas.OnPenCanvasLeftClickEvent += DeselectAll;
        }

        recttransform = gameObject.GetComponent<RectTransform>();
        // Drop writes this stored pivot back.
        OriginalPivot = recttransform.pivot;
        // This needs a parent, and only the direct parent is checked here; Drop and Deselect
        // search the ancestors again when this is null.
        meshhandler = transform.parent.gameObject.GetComponent<MeshClickHandler>();
        tb = FindFirstObjectByType<Toolbar>();
    }



    /// <summary>
    /// Starts a drag. It claims the pan script's interacting object, records the starting
    /// positions, marks unsaved changes, and sets the parent mesh handler to adjusting rather than
    /// dragging, so Update moves only this point.
    /// </summary>
    public void Drag()
    {
        if (panScript != null)
        {
            panScript.InteractingObj = this.gameObject;
        }

        isDragging = true;
        initialLocalPosition = transform.localPosition; // Use localPosition
        // InverseTransformPoint is called on this point's own transform, so the value is in this
        // point's local space.
        initialDragPoint = transform.InverseTransformPoint(grid.cursor.transform.position); // Store initial drag point in parent's local space
        previousPosition = transform.localPosition;

        // The lookup is repeated here in case Awake ran before any SaveManager existed.
        if (saveManager == null)
        {
            saveManager = FindFirstObjectByType<SaveManager>();
        }

        if (saveManager != null)
        {
            saveManager.hasUnsavedChanges = true;
        }
        if (meshhandler != null)
        {
            meshhandler.Deselect(false);
            meshhandler.isDragging = false;
            meshhandler.isAdjusting = true;
        }

        plottool.isPlotInteract = true;
        HelperText.ClearHelpTexts();
    }
    /// <summary>
    /// Ends a drag. It releases the pan claim and the object selection only when they refer to this
    /// point or its parent, unselects the mesh handler, restores the pivot and returns the handler
    /// to idle through UpdateMesh.
    /// </summary>
    public void Drop()
    {
        isDragging = false;

        if (panScript != null && panScript.InteractingObj == this.gameObject)
        {
            panScript.InteractingObj = null;
        }

        if (objManager != null && objManager.Selected == this.transform.parent.gameObject)
        {
            objManager.Selected = null;
        }

        if (meshhandler == null)
        {
            meshhandler = gameObject.GetComponentInParent<MeshClickHandler>();
        }
        if (meshhandler != null)
        {
            meshhandler.IsSelected = false;
        }

        recttransform.pivot = OriginalPivot; // Reset to the original pivot      
        UpdateMesh();
        plottool.isPlotInteract = false;
    }

    /// <summary>
    /// Handles a click on the point. The click counting here decides between a single and a double
    /// click, and when the dimension tool is active the point is also passed to that tool.
    /// </summary>
    public void Selected()
    {
        if (panScript != null)
        {
            panScript.InteractingObj = this.gameObject;
        }

        isSelected = true;

        if (!plottool.isPlotToolActive)
        {
            HelperText.AddHelpText(new KeyValuePair<Sprite, string>(HelperText.DeleteKey, "[Delete]"));
        }

        MeshClickHandler mch = gameObject.GetComponentInParent<MeshClickHandler>();
        if (mch != null)
        {
            mch.IsSelected = false; // This triggers the Deselect() in MeshClickHandler and resets the isAdjusting to false
        }
        
        if (isClicking)
        {
            // Second click detected within the threshold, treat as a double-click
            DoubleClickAction();
            isClicking = false; // Reset the click state after handling the double-click
        }
        else
        {
            // First click detected, start single-click action and set a timer for double-click detection
            isClicking = true;
            // For example, two clicks 0.3 s apart run DoubleClickAction, while clicks 0.6 s apart
            // are both treated as first clicks because the coroutine has already cleared the flag.
            StartCoroutine(ResetClickState());
        }

        if (dimensiontool.isDimensionTool)
        {
            // The button is painted solid red in every state, so it stays red whether it is
            // hovered, pressed or disabled.
            Color currentColor = Color.red; // Set initial color
            currentColor.a = 1f;

            ColorBlock colors = gameObject.GetComponent<Button>().colors;
            colors.normalColor = currentColor;
            colors.selectedColor = currentColor;
            colors.pressedColor = currentColor;
            colors.highlightedColor = currentColor;
            colors.disabledColor = currentColor;
            gameObject.GetComponent<Button>().colors = colors;

            dimensiontool.AddDimension(this.gameObject);
        }
    }

    private IEnumerator ResetClickState()
    {
        // Wait for the double click time threshold
        yield return new WaitForSeconds(doubleClickTimeThreshold);
        isClicking = false;
    }

    /// <summary>
    /// Selects the whole shape: shows every point's image and marks each point selected. Only this
    /// point gets allselected, which Update checks for Delete and DeselectAll checks on a canvas
    /// click. If the point has no LineGenerator or no MeshClickHandler ancestor, only the help text
    /// is added.
    /// </summary>
    private void DoubleClickAction()
    {
        Debug.Log("DoubleClick");

        HelperText.AddHelpText(new KeyValuePair<Sprite, string>(HelperText.DeleteKey, "[Delete Plot]"));

        LineGenerator linegen = gameObject.GetComponentInParent<LineGenerator>();
        MeshClickHandler meshClickHandler = gameObject.GetComponentInParent<MeshClickHandler>();

        if (linegen != null && meshClickHandler != null)
        {
            foreach (GameObject points in linegen.Points)
            {
                points.GetComponent<Image>().enabled = true;
                points.GetComponent<MoveWithGridScript>().isSelected = true;
            }

            allselected = true;

            meshClickHandler.IsSelected = true;
        }
    }


    /// <summary>
    /// Reverses DoubleClickAction, hiding all point images and unselecting the mesh. The
    /// allselected guard limits this to the point that did the double click.
    /// </summary>
    public void DeselectAll()
    {
        if (gameObject != null && allselected)
        {
            if (panScript != null && panScript.InteractingObj == gameObject)
            {
                panScript.InteractingObj = null;
            }

            MeshClickHandler meshClickHandler = gameObject.GetComponentInParent<MeshClickHandler>();
            LineGenerator linegen = gameObject.GetComponentInParent<LineGenerator>();
            foreach (GameObject points in linegen.Points)
            {
                points.GetComponent<Image>().enabled = false;
                points.GetComponent<MoveWithGridScript>().isSelected = false;
            }

            allselected = false;
            meshClickHandler.IsSelected = false;
        }
    }

    /// <summary>
    /// Clears every selection this point holds. Point images and the rotation button are hidden
    /// only when the direct parent has a LineGenerator and this point is not being dragged, and the
    /// toolbar menu and help texts are always cleared.
    /// </summary>
    public void Deselect()
    {
        if (panScript != null && panScript.InteractingObj == this.gameObject)
        {
            panScript.InteractingObj = null;
        }
        if (objManager != null && objManager.Selected == this.transform.parent.gameObject)
        {
            objManager.Selected = null;
        }
        if (meshhandler == null)
        {
            meshhandler = gameObject.GetComponentInParent<MeshClickHandler>();
        }
        if (meshhandler != null)
        {
            meshhandler.IsSelected = false; // This triggers the Deselect() in MeshClickHandler
        }

        isSelected = false;
        LineGenerator linegen = gameObject.transform.parent.gameObject.GetComponent<LineGenerator>();
        if (linegen != null && !isDragging)
        {
            foreach (GameObject points in linegen.Points)
            {
                points.GetComponent<Image>().enabled = false;
            }
            linegen.RotationButton.SetActive(false);
        }

        tb.ExitMenu(false);

        HelperText.ClearHelpTexts();
    }
    
    /// <summary>
    /// Returns the parent mesh handler to idle: it deselects the handler with false and clears both
    /// its dragging and adjusting flags.
    /// </summary>
    public void UpdateMesh()
    {
        if (meshhandler != null)
        {
            meshhandler.Deselect(false);
            meshhandler.isDragging = false;
            meshhandler.isAdjusting = false;
        }
    }

    /// <summary>
    /// Claims the pan script's interacting object and puts the plot tool and mesh handler into
    /// interaction mode. The move hint is shown only when the point is not dragging and the plot
    /// tool is not active.
    /// </summary>
    public void Hover()
    {
        if (panScript != null)
        {
            panScript.InteractingObj = this.gameObject;
        }

        if (plottool != null)
        {
            plottool.isPlotInteract = true;
        }

        if (meshhandler != null)
        {
            meshhandler.isAdjusting = true;
        }

        if (!isDragging && !plottool.isPlotToolActive)
        {
            HelperText.AddHelpText(new KeyValuePair<Sprite, string>(HelperText.LeftMouseButton, "[Select / Move]"));
        }
    }

    /// <summary>
    /// Interaction state is released only when the point is not dragging, so leaving the point
    /// mid-drag keeps the claim until Drop.
    /// </summary>
    public void HoverExit()
    {
        if (!isDragging)
        {
            if (plottool != null)
            {
                plottool.isPlotInteract = false;
            }

            if (meshhandler != null)
            {
                meshhandler.isAdjusting = false;
            }

            if (panScript != null && panScript.InteractingObj == this.gameObject)
            {
                panScript.InteractingObj = null;
            }
        }

        if (!isSelected && !plottool.isPlotToolActive)
        {
            HelperText.ClearHelpTexts();
        }
    }

    /// <summary>
    /// Runs the per-frame work: following the cursor while dragging, and handling the Delete key
    /// for either one point or the whole shape.
    /// </summary>
    public void Update()
    {
        if (isDragging)
        {
            // Update local position based on grid's world position
            transform.position = grid.cursor.transform.position;

            // The mesh is rebuilt on every dragging frame, even when the cursor has not moved.
            LineGenerator linegen = transform.parent.GetComponent<LineGenerator>();
            if (linegen != null)
            {
                linegen.GenerateMesh();
            }
        }

        if (isSelected)
        {
            if (Input.GetKeyDown(KeyCode.Delete))
            {
                if (!allselected)
                {
                    DeletePoint();
                }
            }
        }

        // Every point is unsubscribed from the canvas event before the parent object is destroyed.
        if (allselected && Input.GetKeyDown(KeyCode.Delete))
        {
            foreach (GameObject points in transform.parent.GetComponent<LineGenerator>().Points)
            {
                points.GetComponent<MoveWithGridScript>().UnsubscribeFromPenCanvasEvent();
            }

            Destroy(transform.parent.gameObject);
        }
    }

    /// <summary>
    /// Removes this point from the parent LineGenerator. It shortens the LineRenderer by one
    /// position, rebuilds the mesh, destroys the shape when fewer than 2 points remain, marks
    /// unsaved changes and destroys this point. Nothing happens if the direct parent has no
    /// LineGenerator.
    /// </summary>
    public void DeletePoint()
    {
        if (panScript != null && panScript.InteractingObj == this.gameObject)
        {
            panScript.InteractingObj = null;
        }

        if (transform.parent.gameObject.GetComponent<LineGenerator>() != null)
        {
            LineGenerator linegen = transform.parent.gameObject.GetComponent<LineGenerator>();

            // The count is read before Remove, so this runs when 3 points are about to remain.
            if (linegen.Points.Count == 4)
            {
                Destroy(linegen.mesh);
            }

            linegen.Points.Remove(gameObject);
            linegen.LR.positionCount -= 1;
            linegen.GenerateMesh();

            // For example, 2 points before removal leave 1, and the whole shape object is
            // destroyed.
            if (linegen.Points.Count < 2)
            {
                Destroy(linegen.gameObject);
            }

            pencanvas.OnPenCanvasLeftClickEvent -= DeselectAll;
            isSelected = false;

            if (saveManager == null)
            {
                saveManager = FindFirstObjectByType<SaveManager>();
            }

            if (saveManager != null)
            {
                saveManager.hasUnsavedChanges = true;
            }

            Destroy(this.gameObject);
        }
    }

    private void OnDestroy()
    {
        // Unsubscribe to avoid memory leaks
        UnsubscribeFromPenCanvasEvent();
    }

    /// <summary>
    /// In C#, removing a handler that is not subscribed has no effect, so this can run after
    /// DeletePoint has already unsubscribed.
    /// </summary>
    private void UnsubscribeFromPenCanvasEvent()
    {
        if (pencanvas != null)
        {
            pencanvas.OnPenCanvasLeftClickEvent -= DeselectAll;
        }
    }
}
