using UnityEngine;

public class PanScript : MonoBehaviour
{
    [Header("Zoom")]
    public float CurrentZoom = 300f; // the camera's orthographic size
    public float MinZoom = 50f;
    public float MaxZoom = 2000f;
    public float ScrollSpeed = 1f; // the zoom is divided by e^(scroll x ScrollSpeed): 0.1 (one notch) is about 10%
    public float DrawingZoom = 300f; // base level drawing zoom

    [Header("State")]
    public bool isPanning;
    public bool isObjectDragging;
    public GameObject InteractingObj; // object under the pointer that owns the drag

    [Header("")]
    public GameObject zoomSelect; // rectangle shown while dragging a selection or zoom box

    private const float DragThreshold = 3f; // pixels the mouse must move before a press becomes a pan
    private PenCanvas penCanvas;
    private SelectionManager selectionManager;
    private ShapeTool shapeTool;
    private bool dragArmed;
    private Vector3 pressPosition;
    private Vector3 lastWorld;

    // World-space area of the drawing panel.
    public Rect panelBounds
    {
        get
        {
            Vector3[] corners = new Vector3[4];
            GetComponent<RectTransform>().GetWorldCorners(corners);
            return new Rect(corners[0].x, corners[0].y, corners[2].x - corners[0].x, corners[2].y - corners[0].y);
        }
    }

    void Start()
    {
        penCanvas = GetComponentInChildren<PenCanvas>();
        selectionManager = FindFirstObjectByType<SelectionManager>();
        shapeTool = GetComponentInChildren<ShapeTool>();
        zoomSelect.SetActive(false);
    }

    void Update()
    {
        Camera cam = Camera.main;

        // isPanning stays set through the release frame so tools can ignore that click.
        if (!Input.GetMouseButton(0) && !Input.GetMouseButtonUp(0))
        {
            isPanning = false;
        }

        if (Input.GetMouseButtonDown(0) && penCanvas.ishovering && InteractingObj == null && !isObjectDragging && ToolAllowsPan())
        {
            dragArmed = true;
            pressPosition = Input.mousePosition;
            lastWorld = cam.ScreenToWorldPoint(Input.mousePosition);
        }

        if (dragArmed && Input.GetMouseButton(0))
        {
            if (!isPanning && InteractingObj == null && (Input.mousePosition - pressPosition).magnitude > DragThreshold)
            {
                isPanning = true;
            }

            if (isPanning)
            {
                Vector3 world = cam.ScreenToWorldPoint(Input.mousePosition);
                Vector3 delta = world - lastWorld;
                delta.z = 0f;
                transform.position += delta;
                lastWorld = world;
            }
        }

        if (Input.GetMouseButtonUp(0))
        {
            dragArmed = false;
        }

        float scroll = Input.GetAxis("Mouse ScrollWheel");
        if (scroll != 0f && penCanvas.ishovering)
        {
            // Zoom about the pointer: the drawing point under it stays under it.
            Vector3 before = cam.ScreenToWorldPoint(Input.mousePosition);
            ZoomBy(scroll);
            Vector3 shift = cam.ScreenToWorldPoint(Input.mousePosition) - before;
            shift.z = 0f;
            transform.position += shift;
        }

        SetZoom(CurrentZoom);
    }

    // Select tool only, and not while a shape is being dragged out.
    private bool ToolAllowsPan()
    {
        return selectionManager.is_selecttool && !shapeTool.SquareTool && !shapeTool.CircleTool && !shapeTool.TextBox;
    }

    public void SetZoom(float zoom)
    {
        CurrentZoom = Mathf.Clamp(zoom, MinZoom, MaxZoom);
        Camera.main.orthographicSize = CurrentZoom;
    }

    // Zooms in for a positive wheel scroll, out for a negative one.
    public void ZoomBy(float scroll)
    {
        SetZoom(CurrentZoom * (float)System.Math.Exp(-scroll * ScrollSpeed));
    }

    // Puts the middle of the drawing in the middle of the view.
    public void Center()
    {
        transform.localPosition = new Vector3(0f, 0f, transform.localPosition.z);
    }

    // Moves the drawing so the given object sits in the middle of the view.
    public void FocusOn(GameObject target)
    {
        Vector3 shift = Camera.main.transform.position - target.transform.position;
        shift.z = 0f;
        transform.position += shift;
    }

    // Back to the base drawing view.
    public void FocusDrawing()
    {
        Center();
        SetZoom(DrawingZoom);
    }

    // Fits the whole canvas into the view.
    public void TargetCanvas()
    {
        Center();
        Rect bounds = panelBounds;
        SetZoom(Mathf.Max(bounds.height / 2f, bounds.width / (2f * Camera.main.aspect)));
    }
}
