/*
 * Handles selection, hover highlighting, dragging, deletion and point adding for one segment of a
 * drawn line, where the segment's parent groups sibling segments and the grandparent carries the
 * LineDrawController. Start looks up scene-wide managers and subscribes DeselectLine to the pen
 * canvas left-click event, and OnDestroy removes that subscription. Selecting marks this segment
 * as current on the controller, highlights all siblings and shows the line's points; deselecting
 * reverses this. Each frame, Update polls keys and the grid cursor to delete the whole line, enter
 * add mode, or translate every point during a drag.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class LineSegmentScript : MonoBehaviour
{
    private Transform parent;
    public Image Image;
    public Color highlightCol;
    ShapeEditorScript shapeEditor;
    ShapeTool shapetool;
    LineDrawController lineDrawController;
    PanScript panScript;
    ObjectSelectManager objectSelectionManager;
    GridManager gridmanager;
    HelperTextScript helpText;
    PenCanvas pencanvas;
    public bool isSelected;
    bool isDragging;
    SaveManager saveManager;
    MenuManager menuManager;

    public void Start()
    {
        shapetool = FindFirstObjectByType<ShapeTool>();
        shapeEditor = FindFirstObjectByType<ShapeEditorScript>();
        panScript = FindFirstObjectByType<PanScript>();
        objectSelectionManager = FindFirstObjectByType<ObjectSelectManager>();
        gridmanager = FindFirstObjectByType<GridManager>();
        helpText = FindFirstObjectByType<HelperTextScript>();
        pencanvas = FindFirstObjectByType<PenCanvas>();
        saveManager = FindFirstObjectByType<SaveManager>();
        menuManager = FindFirstObjectByType<MenuManager>();
        // Expects the segment to sit two levels below the object holding LineDrawController; if
        // that object lacks one, this stays null.
        lineDrawController = transform.parent.transform.parent.GetComponent<LineDrawController>();
        pencanvas.OnPenCanvasLeftClickEvent += DeselectLine;
        parent = gameObject.transform.parent;
    }
    public void SelectLine()
    {
        // && binds tighter than ||, so this returns when a present controller is in add mode, or
        // whenever the shape tool is in draw mode regardless of the controller.
        if (lineDrawController != null && lineDrawController.addMode || shapetool.DrawMode)
        {
            return;
        }

        if (menuManager != null)
        {
            panScript.InteractingObj = this.gameObject;
        }

        objectSelectionManager.SetTarget(this.gameObject);
        shapeEditor.SendShape(transform.parent.transform.parent.gameObject);
        lineDrawController.currentLineSegment = this;
        ToggleClicked(true);
        isSelected = true;
        lineDrawController.SetAllPoints(true);
        if(menuManager != null){
            menuManager.DeselectObjectsExcept(lineDrawController.gameObject);
        }
        helpText.AddHelpText(new KeyValuePair<Sprite, string>[]{new(helpText.DeleteKey, "Delete Line"), 
        new(helpText.Pkey, "Add Point")});
    }

    public void DeselectLine()
    {
        // Unity's overloaded equality makes a destroyed component compare equal to null, so an
        // event call that reaches a destroyed segment stops here.
        if (this == null)
        {
            return;
        }
        ToggleClicked(false);
        isSelected = false;

        if (lineDrawController.currentLineSegment == this)
        {
            lineDrawController.currentLineSegment = null;
        }

        if (panScript.InteractingObj == this.gameObject)
        {
            panScript.InteractingObj = null;
        }

        lineDrawController.SetAllPoints(false);
        helpText.ClearHelpTexts();
    }
    public void Hover()
    {
        if (lineDrawController != null && lineDrawController.addMode || shapetool.DrawMode)
        {
            return;
        }

        panScript.InteractingObj = this.gameObject;

        if (!isSelected)
        {
            helpText.AddHelpText(new KeyValuePair<Sprite, string>[]{new(helpText.LeftMouseButton, "Select Line / Move")});
        }
        else if (lineDrawController.addMode)
        {
            lineDrawController.currentLineSegment = this;
        }
        SetAllButtons(true);
    }
    public void HoverExit()
    {
        if (lineDrawController != null && lineDrawController.addMode)
        {
            return;
        }

        if (panScript.InteractingObj == this.gameObject)
        {
            panScript.InteractingObj = null;
        }

        // The highlight is kept while this segment is selected or while the controller still has a
        // current segment.
        if (!isSelected && lineDrawController.currentLineSegment == null)
        {
            SetAllButtons(false);
            helpText.ClearHelpTexts();
        }
    }
    public void BeginDrag()
    {
        if (shapetool.DrawMode)
        {
            return;
        }
        isDragging = true;
        // Snapping switches to square mode for the length of the drag and is restored in EndDrag.
        gridmanager.SnapToSquareMode();
        if (saveManager == null)
        {
            saveManager = FindFirstObjectByType<SaveManager>();
        }

        if (saveManager != null)
        {
            saveManager.hasUnsavedChanges = true;
        }
    }
    public void EndDrag()
    {
        isDragging = false;
        gridmanager.DefaultSnapMode();
        if (lineDrawController != null)
        {
            lineDrawController.UpdateLRButtons(0.1f);
        }
    }
    public void SetClicked()
    {
        // SetClicked and SetHighlight apply the same color, so selected and hovered segments look
        // alike.
        Image.color = highlightCol;
    }

    public void SetHighlight()
    {
        Image.color = highlightCol;
    }
    public void SetDefault()
    {
        Color col = Color.white;
        // Alpha 0 makes the image invisible while it still receives pointer raycasts.
        col.a = 0f;
        Image.color = col;
    }
    public void SetAllButtons(bool ishightlight)
    {
        // Every child of the parent must carry a LineSegmentScript, because seg is used without a
        // null check.
        foreach (Transform transf in transform.parent.transform)
        {
            LineSegmentScript seg = transf.gameObject.GetComponent<LineSegmentScript>();

            if (ishightlight)
            {
                seg.SetHighlight();
            }
            else
            {
                seg.SetDefault();
            }
        }
    }
    void ToggleClicked(bool ishightlight)
    {
        // Uses the parent cached in Start, which is the same transform that SetAllButtons reads
        // through transform.parent.
        foreach (Transform transf in parent.transform)
        {
            LineSegmentScript seg = transf.gameObject.GetComponent<LineSegmentScript>();

            if (ishightlight)
            {
                seg.SetClicked();
            }
            else
            {
                seg.SetDefault();
            }
        }
    }
    public void Update()
    {
        if (Input.GetKeyDown(KeyCode.Delete) && isSelected)
        {
            shapeEditor.HideShapeEditor();
            if (saveManager == null)
            {
                saveManager = FindFirstObjectByType<SaveManager>();
            }

            if (saveManager != null)
            {
                saveManager.hasUnsavedChanges = true;
            }

            if (panScript.InteractingObj == this.gameObject)
            {
                panScript.InteractingObj = null;
            }

            // Destroys the grandparent, which removes the whole line with all its segments;
            // Destroy is deferred, so the rest of this Update still runs this frame.
            Destroy(transform.parent.transform.parent.gameObject);
        }
        if (isDragging)
        {
            Vector3 cursorPos = gridmanager.cursor.transform.localPosition;

            Transform closestPoint = null;
            float closestDistance = Mathf.Infinity;

            foreach (GameObject point in lineDrawController.Points)
            {
                float distance = Vector3.Distance(point.transform.localPosition, cursorPos);

                if (distance < closestDistance)
                {
                    closestDistance = distance;
                    closestPoint = point.transform;
                }
            }
            if (closestPoint != null)
            {
                // Example: points at local (0,0) and (2,0) with the cursor at (2.5,1) pick (2,0)
                // as closest; the offset (0.5,1) moves the points to (0.5,1) and (2.5,1),
                // translating the line rigidly so its nearest point lands on the cursor.
                Vector3 offset = cursorPos - closestPoint.localPosition;

                foreach (GameObject point in lineDrawController.Points)
                {
                    Vector3 pointPosition = point.transform.localPosition;
                    pointPosition += offset;
                    point.transform.localPosition = pointPosition;
                }
            }
        }
        if (Input.GetKeyDown(KeyCode.P) && isSelected && lineDrawController != null)
        {
            // While addMode is set, SelectLine and Hover return early.
            lineDrawController.addMode = true;
            helpText.AddHelpText(new KeyValuePair<Sprite, string>[]{new(helpText.LeftMouseButton, "Place"), new(helpText.EnterKey, "Finish")});
        }
    }

    private void OnDestroy()
    {
        if (pencanvas != null)
        {
            // Unsubscribing keeps the event from calling into this destroyed segment.
            pencanvas.OnPenCanvasLeftClickEvent -= DeselectLine;
        }
    }
}
