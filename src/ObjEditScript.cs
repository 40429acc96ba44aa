/*
 * Lets a placed object be selected, moved with the grid cursor, resized and deleted. Start
 * subscribes Deselect to the pen canvas left-click event and hides the scale handles. Select shows
 * the handles only while the select tool is on and the asset tool's isbush flag is off. Drag
 * records the cursor and object positions so Update can add the cursor's movement, and ScaleDrag
 * switches Update into resizing. PanScript.InteractingObj is claimed on hover and drag and
 * released on hover exit or drop.
 */
using UnityEngine;
using UnityEngine.UI;

public class ObjEditScript : MonoBehaviour
{
    public GameObject ScalePoints;
    private bool iselected;

    private bool isDragging = false;
    private bool isScaling = false;
    private GridManager grid;
    private CursorManager cursorManager;
    private PenCanvas pencanvas;
    private AssetTool assettool;
    private SelectionManager selectionManager;
    private ObjectSelectManager objectSelectManager;
    private PanScript panScript;

    private Vector3 initialCursorPos;
    private Vector2 initialSizeDelta;
    Vector2 originalPivot;
    private Vector3 previousPosition;

    // Start is called before the first frame update
    void Start()
    {
        objectSelectManager = FindFirstObjectByType<ObjectSelectManager>();
        grid = FindFirstObjectByType<GridManager>();
        cursorManager = FindFirstObjectByType<CursorManager>();
        pencanvas = FindFirstObjectByType<PenCanvas>();
        assettool = FindFirstObjectByType<AssetTool>();
        selectionManager = FindFirstObjectByType<SelectionManager>();
        panScript = FindFirstObjectByType<PanScript>();
        pencanvas.OnPenCanvasLeftClickEvent += Deselect;

        initialSizeDelta = GetComponent<RectTransform>().sizeDelta;
        originalPivot = GetComponent<RectTransform>().pivot;

        if (ScalePoints != null)
        {
            ScalePoints.SetActive(false);
        }

        
        iselected = false;
    }

    public void Select()
    {
        if (!assettool.isbush && selectionManager.is_selecttool)
        {
            iselected = true;
            objectSelectManager.Selected = this.gameObject;

            if(ScalePoints != null)
            {
                ScalePoints.SetActive(true);
            }
        }

    }

    public void Deselect()
    {
        if (iselected)
        {
            iselected = false;

            if (objectSelectManager.Selected == this.gameObject)
            {
                objectSelectManager.Selected = null;
            }

            if (ScalePoints != null)
            {
                ScalePoints.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Nothing happens unless the select tool is on, so a later Drop can run without a matching
    /// drag.
    /// </summary>
    public void Drag()
    {
        if (selectionManager.is_selecttool)
        {
            panScript.InteractingObj = this.gameObject;
            isDragging = true;
            cursorManager.Move();
            initialCursorPos = grid.cursor.transform.localPosition;
            previousPosition = transform.localPosition;
        }
    }

    public void Drop()
    {
        if (panScript.InteractingObj == this.gameObject)
        {
            panScript.InteractingObj = null;
        }
        isDragging = false;
        cursorManager.Default();
    }

    public void ScaleDrag()
    {
        isScaling = true;
        initialCursorPos = grid.cursor.transform.localPosition;
    }
    public void ScaleDrop()
    {
        isScaling = false;
    }

    public void Hover()
    {
        panScript.InteractingObj = this.gameObject;
    }

    public void HoverExit()
    {
        if (panScript.InteractingObj == this.gameObject && !isDragging)
        {
            panScript.InteractingObj = null;
        }
    }

        // Update is called once per frame
    public void Update()
    {
        if (iselected)
        {
            if (Input.GetKeyDown(KeyCode.Delete))
            {
                if (gameObject.name == "Button") // Specific rotatebutton of lineGenerator
                {
                    Destroy(gameObject.transform.parent.gameObject);
                    
                }
                else
                {
                    Destroy(gameObject);
                }
            }

        }


        if (isDragging)
        {
            // The movement is measured from the cursor's local position at drag start and added to
            // the position stored at that time.
            Vector3 cursorMovement = grid.cursor.transform.localPosition - initialCursorPos;
            transform.localPosition = previousPosition + cursorMovement; // Update position by added cursor movement

            if (transform.parent.gameObject.GetComponent<LineGenerator>() != null)
            {
                // Under a LineGenerator, each frame that moves the object rebases both the stored
                // position and the cursor start, so movement builds up in steps and the mesh is
                // rebuilt only when the position changes. Without one, both bases keep their
                // drag-start values.
                if (transform.localPosition != previousPosition)
                {
                    transform.parent.gameObject.GetComponent<LineGenerator>().GenerateMesh();
                    previousPosition = transform.localPosition;
                    initialCursorPos = grid.cursor.transform.localPosition;
                }
            }
        }

        if (isScaling)
        {
            
            Vector3 distance = grid.cursor.transform.position - transform.position;
            float cursorDistance = distance.magnitude;
            // A cursor distance of 0 to 250 world units maps linearly onto a size of 5 to 1000,
            // and Lerp clamps beyond that range; a distance of 125 gives 502.5.
            float targetSize = Mathf.Lerp(5f, 1000, cursorDistance / 250);

            Vector2 currentSize = GetComponent<RectTransform>().sizeDelta;
            // The factor makes the larger side equal half of targetSize while keeping the aspect
            // ratio. A 100 by 50 size with target 502.5 gives a factor of 2.5125, so the new size
            // is 251.25 by 125.625.
            float aspectRatio = targetSize / (2 * Mathf.Max(currentSize.x, currentSize.y));

            Vector2 newSize = currentSize * aspectRatio;
            // Each side is clamped to 5 to 1000 on its own, so at the limits the aspect ratio can
            // change.
            newSize = new Vector2(Mathf.Clamp(newSize.x, 5f, 1000f), Mathf.Clamp(newSize.y, 5f, 1000f));

            GetComponent<RectTransform>().sizeDelta = newSize;

            initialCursorPos = grid.cursor.transform.position;
        }

    }

    private void OnDestroy()
    {
        // Unsubscribe to avoid memory leaks
        UnsubscribeFromPenCanvasEvent();
    }

    /// <summary>
    /// In C#, removing a handler that is not subscribed has no effect, so this is harmless if Start
    /// never subscribed.
    /// </summary>
    private void UnsubscribeFromPenCanvasEvent()
    {
        if (pencanvas != null)
        {
            pencanvas.OnPenCanvasLeftClickEvent -= Deselect;
        }
    }
}
