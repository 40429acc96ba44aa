/*
 * A drawn shape on the canvas handles selection, dragging, locking, sort order, and outline and
 * infill styling. Select deselects other objects through MenuManager, shows ScalePoints and hands
 * the shape to ObjectSelectManager and ShapeEditorScript. A left click on the canvas runs
 * Deselect, which undoes this only where those managers still hold this shape. Drag stores the
 * offset from the grid cursor and claims PanScript.InteractingObj; Update then follows the cursor
 * until Drop releases the claim. The hex setters keep the current alpha and the opacity setters
 * keep the current RGB.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShapeScript : MonoBehaviour
{
    [Header("Save Data")]
    public string code;
    /// <summary>
    /// Mirrors the Canvas order. ApplySorting sets both, so changing it there keeps the two equal.
    /// </summary>
    public int sortingOrder;
    public bool isLocked;

    [Header("Parts")]
    public GameObject ScalePoints;
    public ShapeOutline outline;
    public GameObject Infil;

    private GridManager grid;
    private PanScript panscript;
    private PenCanvas pencanvas;
    private ShapeEditorScript shapeEditor;
    private ObjectSelectManager objectSelect;
    private MenuManager menuManager;
    private SaveManager saveManager;
    /// <summary>
    /// Lets Deselect ignore canvas clicks when this shape was not selected, so that unselected
    /// shapes never hide the editor.
    /// </summary>
    private bool isSelected;
    private bool isDragging;
    /// <summary>
    /// The shape's position minus the cursor's at the start of a drag. For example, a shape at
    /// (10,5) and the cursor at (12,4) give (-2,1), so the shape keeps its grab point and does not
    /// jump onto the cursor.
    /// </summary>
    private Vector3 dragOffset;

    public void Start()
    {
        grid = FindFirstObjectByType<GridManager>();
        panscript = FindFirstObjectByType<PanScript>();
        pencanvas = FindFirstObjectByType<PenCanvas>();
        shapeEditor = FindFirstObjectByType<ShapeEditorScript>();
        objectSelect = FindFirstObjectByType<ObjectSelectManager>();
        menuManager = FindFirstObjectByType<MenuManager>();
        saveManager = FindFirstObjectByType<SaveManager>();
        // The handles stay hidden until the shape is selected.
        if (ScalePoints != null)
        {
            ScalePoints.SetActive(false);
        }
        if (pencanvas != null)
        {
            pencanvas.OnPenCanvasLeftClickEvent += Deselect;
        }
    }

    private void OnDestroy()
    {
        if (pencanvas != null)
        {
            pencanvas.OnPenCanvasLeftClickEvent -= Deselect;
        }
    }

    public void Update()
    {
        if (isDragging)
        {
            // Both positions are local, so the offset keeps the grab point under the cursor only
            // while the shape and the cursor share a parent space.
            transform.localPosition = grid.cursor.transform.localPosition + dragOffset;
        }
    }

    // Clicked on the shape: show its handles and hand it to the style editor
    public void Select()
    {
        if (menuManager != null)
        {
            // Other objects are deselected first, so only this shape shows handles. Without a
            // MenuManager, selection still works.
            menuManager.DeselectObjectsExcept(gameObject);
        }
        isSelected = true;
        ScalePoints.SetActive(true);
        // Unlike Deselect, these calls have no null checks, so both managers must exist in the
        // scene.
        objectSelect.SetTarget(gameObject);
        shapeEditor.SendShape(gameObject);
    }

    public void Deselect()
    {
        if (!isSelected)
        {
            return;
        }
        isSelected = false;
        ScalePoints.SetActive(false);
        // References are cleared only when they point at this shape, so a selection that another
        // object has since taken is left alone.
        if (objectSelect != null && objectSelect.Selected == gameObject)
        {
            objectSelect.Selected = null;
        }
        if (shapeEditor != null && shapeEditor.CurrentShape == gameObject)
        {
            shapeEditor.HideShapeEditor();
        }
    }

    public void Drag()
    {
        // A locked shape ignores drag starts, and LockShape also stops a drag that is in progress.
        if (isLocked)
        {
            return;
        }
        isDragging = true;
        dragOffset = transform.localPosition - grid.cursor.transform.localPosition;
        panscript.InteractingObj = gameObject;
        // The drawing counts as changed as soon as a drag starts, even if the shape is never
        // moved.
        saveManager.hasUnsavedChanges = true;
    }

    public void Drop()
    {
        isDragging = false;
        // Releases only this shape's own hold, leaving another object's hold in place.
        if (panscript.InteractingObj == gameObject)
        {
            panscript.InteractingObj = null;
        }
    }

    public void LockShape()
    {
        isLocked = true;
        isDragging = false;
    }

    public void UnlockShape()
    {
        isLocked = false;
    }

    public void ApplySorting(int order)
    {
        sortingOrder = order;
        // Needs a Canvas component on the same object.
        GetComponent<Canvas>().sortingOrder = order;
    }

    // Outline
    public void SetOutLine(bool visible)
    {
        outline.OutlineVisible = visible;
    }

    public bool IsOutLine()
    {
        return outline.OutlineVisible;
    }

    public void SetOutLineColour(Color col)
    {
        outline.OutlineColor = col;
    }

    public Color GetOutLineColor()
    {
        return outline.OutlineColor;
    }

    public void SetOutlineThickness(float thickness)
    {
        outline.OutlineThickness = thickness;
    }

    public float GetOutlineThickness()
    {
        return outline.OutlineThickness;
    }

    public string GetOutLineColourAsHex()
    {
        // ToHtmlStringRGB drops alpha, giving six hex digits; for example, opaque or
        // half-transparent red both give "#FF0000".
        return "#" + ColorUtility.ToHtmlStringRGB(outline.OutlineColor);
    }

    public void SetOutLineColourFromHex(string hex)
    {
        if (ColorUtility.TryParseHtmlString(hex, out Color col))
        {
            // A six-digit hex parses with alpha 1, so the current alpha is copied back. For
            // example, "#00FF00" on a colour at 0.5 alpha gives (0,1,0,0.5).
            col.a = outline.OutlineColor.a;
            outline.OutlineColor = col;
        }
    }

    public string GetOutLineOpacity()
    {
        // ToString and the TryParse in SetOutLineOpacity both use the current culture, so the pair
        // reads back its own output.
        return outline.OutlineColor.a.ToString();
    }

    public void SetOutLineOpacity(string opacity)
    {
        // Unparsable text leaves the colour unchanged. The value is stored as parsed, without
        // clamping.
        if (float.TryParse(opacity, out float alpha))
        {
            Color col = outline.OutlineColor;
            col.a = alpha;
            outline.OutlineColor = col;
        }
    }

    // Infill
    public void SetInfilColor(Color col)
    {
        // The infill is the colour of the Image on Infil, fetched on each call.
        Infil.GetComponent<Image>().color = col;
    }

    public Color GetInfilColour()
    {
        return Infil.GetComponent<Image>().color;
    }

    public string GetInfilColourAsHex()
    {
        return "#" + ColorUtility.ToHtmlStringRGB(GetInfilColour());
    }

    public void SetInfilColourFromHex(string hex)
    {
        if (ColorUtility.TryParseHtmlString(hex, out Color col))
        {
            // As with the outline, a parsed hex takes the current infill alpha rather than its
            // own.
            col.a = GetInfilColour().a;
            SetInfilColor(col);
        }
    }

    public string GetInfilOpacity()
    {
        return GetInfilColour().a.ToString();
    }

    public void SetInfilOpacity(string opacity)
    {
        if (float.TryParse(opacity, out float alpha))
        {
            Color col = GetInfilColour();
            col.a = alpha;
            SetInfilColor(col);
        }
    }
}
