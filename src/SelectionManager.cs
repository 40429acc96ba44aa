/*
 * Runs the drawing's tool modes (single select, box select and zoom) and keeps the list of objects
 * currently picked. StartUpSequence looks up the shared scene objects and has to run before
 * Update, which reads pannelpannerscript every frame. In selection or zoom mode, Update turns a
 * left-button press, hold and release over the pen canvas into a rubber-band rectangle drawn with
 * the panel's zoomSelect object. On release, selection mode passes the rectangle's corners to
 * GetAllObjectsWithinBounds, which fills Selected from several tools' parent objects, while zoom
 * mode re-centres the panel and sets its zoom. Deselect and DeleteSelected empty Selected and undo
 * or destroy what it holds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SelectionManager : MonoBehaviour
{
    /// <summary>
    /// Scene references are looked up by StartUpSequence rather than assigned in the inspector; the
    /// tool objects further down are looked up again on every box selection.
    /// </summary>
    CursorManager cursorManager;
    PanScript pannelpannerscript;
    Grid grid;
    MessagePromptScript messagePromptScript;
    private HelperTextScript helptext;

    // Buttons

    [Header("Icons")]
    public Image SelectIcon;
    public Image SelectionModeIcon;
    public Image ZoomIcon;

    /// <summary>
    /// Tint for the icon of the active tool; DisabledColor tints the other two icons.
    /// </summary>
    [SerializeField] public Color SelectedColor;
    public Color DisabledColor;



    [Header("")]
    public bool is_selecttool;
    /// <summary>
    /// SelectTool, SelectionMode and ZoomTool each set all three flags together and leave exactly
    /// one of them true; Update checks isSelectionMode and is_zoomtool to decide which drag
    /// behaviour runs.
    /// </summary>
    public bool isSelectionMode;
    public bool is_zoomtool;

    [Header("")]
    public Sprite SelectSprite;
    /// <summary>
    /// SelectIcon shows SelectSprite normally and moveSprite once panning has started; see
    /// SetMoving.
    /// </summary>
    public Sprite moveSprite;

    // Object Selection Managment

    PenCanvas pencanvas;
    ShapeTool shapetool;
    DrainageTool drainTools;
    DimensionTool DimensionTool;
    AssetTool assetTool;


    /// <summary>
    /// Drag state is shared by selection mode and zoom mode. isDrawingSquare is true from a press
    /// inside the panel bounds until release, and squareStartPosition is the world point of the
    /// press. squareSize is the latest corner-to-corner vector; it keeps its value after the drag
    /// ends and Deselect reads it again.
    /// </summary>
    bool isDrawingSquare = false;
    private Vector2 squareStartPosition;
    Vector2 squareSize;

    /// <summary>
    /// Objects picked by the last box selection; each GameObject is added at most once because
    /// every add checks Contains first.
    /// </summary>
    [Header("Selected Objects")]
    public List<GameObject> Selected = new List<GameObject>(); // List to store selected objects


    /// <summary>
    /// Called from outside this class. The lookups here give Update and the tool methods their
    /// references, and the method ends in the plain select tool.
    /// </summary>
    public void StartUpSequence()
    {
        cursorManager = FindFirstObjectByType<CursorManager>();
        pannelpannerscript = FindFirstObjectByType<PanScript>();
        grid = FindFirstObjectByType<Grid>();
        messagePromptScript = FindFirstObjectByType<MessagePromptScript>();
        helptext = FindFirstObjectByType<HelperTextScript>();
        pencanvas = FindFirstObjectByType<PenCanvas>();

        SelectTool();
    }

    /// <summary>
    /// Default mode: highlights the select icon, puts SelectSprite back in place of moveSprite,
    /// stops panning and clears the other two mode flags. Deselect and DeleteSelected call it to
    /// leave the user in this mode.
    /// </summary>
    public void SelectTool()
    {
        cursorManager.Default();

        SelectIcon.color = SelectedColor;
        SelectionModeIcon.color = DisabledColor;
        ZoomIcon.color = DisabledColor;
        SelectIcon.sprite = SelectSprite;

        pannelpannerscript.isPanning = false;
        is_selecttool = true;   
        isSelectionMode = false;
        is_zoomtool = false;
    }

    /// <summary>
    /// Switches to box selection, so Update starts a drag on the next left press over the pen
    /// canvas; the help text lists only the hold-to-select action.
    /// </summary>
    public void SelectionMode()
    {
        SelectIcon.color = DisabledColor;
        SelectionModeIcon.color = SelectedColor;
        ZoomIcon.color = DisabledColor;

        is_selecttool = false;
        isSelectionMode = true;
        is_zoomtool = false;
        cursorManager.AddMode();

        // send prompt

        if (messagePromptScript != null)
        {
            messagePromptScript.SendPrompt("Selection Tool \n Drag an area to select multiple objects.", false, true);
        }

        // Show Help Text 

        if (helptext != null)
        {

            helptext.AddHelpText(new KeyValuePair<Sprite, string>[]
        {
            new KeyValuePair<Sprite, string>(helptext.LeftMouseButton, "[Hold] Select Area"),
        });
        }
    }

    /// <summary>
    /// Switches to the zoom rectangle. cursorManager is looked up again before use. Update then
    /// uses a left drag to zoom to an area and a right click to reset.
    /// </summary>
    public void ZoomTool()
    {
        cursorManager = FindFirstObjectByType<CursorManager>();
        cursorManager.Zoom();

        SelectIcon.color = DisabledColor;
        SelectionModeIcon.color = DisabledColor;
        ZoomIcon.color = SelectedColor;

        pannelpannerscript.isPanning = false;
        is_selecttool = false;
        isSelectionMode = false;
        is_zoomtool = true;

        // send prompt

        if (messagePromptScript != null)
        {
            messagePromptScript.SendPrompt("Zoom Select \n Drag an area to focus on.",false,true);
        }
        // Show Help Text 

        if (helptext != null)
        {
            helptext.AddHelpText(new KeyValuePair<Sprite, string>[]
        {
            new KeyValuePair<Sprite, string>(helptext.LeftMouseButton, "[Hold] Select Area"),
            new KeyValuePair<Sprite, string>(helptext.RightMouseButton, "[Reset Zoom]")
        });
        }
    }

    // Update is called once per frame
    public void Update()
    {
        // The left button has three exclusive phases per frame: the press frame starts the drag,
        // later held frames resize the rectangle, and the release frame finishes it. Because the
        // press is checked first, the hold branch never runs on the press frame.
        if (isSelectionMode && pencanvas.ishovering)
        {
            if (Input.GetMouseButtonDown(0))
            {
                    //drag stuff

                Vector2 worldMousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);

                // A press outside panelBounds leaves isDrawingSquare false, so the following hold
                // and release frames do nothing.
                if (pannelpannerscript.panelBounds.Contains(worldMousePosition))
                {
                        isDrawingSquare = true;
                        squareStartPosition = worldMousePosition;
                        pannelpannerscript.zoomSelect.SetActive(true);
                        // The rectangle is placed in world space at the press point, then its
                        // local z is zeroed so it sits on its parent's plane whatever depth the
                        // camera conversion produced.
                        pannelpannerscript.zoomSelect.transform.position = squareStartPosition;
                        Vector3 position = pannelpannerscript.zoomSelect.transform.localPosition;
                        position.z = 0;
                        pannelpannerscript.zoomSelect.transform.localPosition = position;
                }


            }
            else if (Input.GetMouseButton(0))
            {
                if (isDrawingSquare)
                {
                    Vector2 currentMousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                    // The rectangle is sized by absolute width and height and positioned by its
                    // centre, so dragging in any direction works. Example: start (2,3) and mouse
                    // (-1,5) give squareSize (-3,2), a size of 3 by 2 and a centre of (0.5,4).
                    squareSize = currentMousePosition - squareStartPosition;
                    float width = Mathf.Abs(squareSize.x);
                    float height = Mathf.Abs(squareSize.y);
                    Vector2 midpoint = squareStartPosition + 0.5f * squareSize;

                    RectTransform rectTransform = pannelpannerscript.zoomSelect.GetComponent<RectTransform>();
                    rectTransform.sizeDelta = new Vector2(width, height);
                    rectTransform.position = midpoint;

                    Vector3 position = pannelpannerscript.zoomSelect.transform.localPosition;
                    position.z = 0;
                    pannelpannerscript.zoomSelect.transform.localPosition = position;
                }
            }
            else if (Input.GetMouseButtonUp(0) && isDrawingSquare)
            {
                isDrawingSquare = false;

                // Calculate the squareEndPosition here
                Vector2 currentMousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                squareSize = currentMousePosition - squareStartPosition;

                // A release with no movement on either axis selects nothing. The rectangle is
                // still hidden and its size zeroed below, so the next drag starts from nothing.
                if (squareSize.x != 0 && squareSize.y != 0)
                {
                    // a is the press corner and b the release corner; they can lie in any order,
                    // and GetAllObjectsWithinBounds sorts them per axis.
                    Vector2 a = new Vector2(squareStartPosition.x, squareStartPosition.y);
                    Vector2 b = new Vector2(squareStartPosition.x + squareSize.x, squareStartPosition.y + squareSize.y);

                    GetAllObjectsWithinBounds(a, b);
                }
                

                pannelpannerscript.zoomSelect.SetActive(false);
                pannelpannerscript.zoomSelect.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
            }
        }

        // The Delete key and the panning state are checked every frame whatever the mode. Selected
        // is not cleared by switching tools, so a selection can still be deleted afterwards.
        if (Input.GetKeyDown(KeyCode.Delete))
        {
            // Call the DeleteSelected() function when the Delete key is pressed
            if (Selected.Count > 0)
            {
                DeleteSelected();
            }
        }

        if (pannelpannerscript.isPanning)
        {
            SetMoving();
        }


        // Zoom Stuff

        if (is_zoomtool && pencanvas.ishovering)
        {

            // Zoom mode repeats the selection-mode handling for press and hold; only the release
            // step and the right click differ.
            if (Input.GetMouseButtonDown(0))
            {
                //drag stuff

                Vector2 worldMousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);

                if (pannelpannerscript.panelBounds.Contains(worldMousePosition))
                {
                    isDrawingSquare = true;
                    squareStartPosition = worldMousePosition;
                    pannelpannerscript.zoomSelect.SetActive(true);
                    pannelpannerscript.zoomSelect.transform.position = squareStartPosition;
                    Vector3 position = pannelpannerscript.zoomSelect.transform.localPosition;
                    position.z = 0;
                    pannelpannerscript.zoomSelect.transform.localPosition = position;
                }


            }
            else if (Input.GetMouseButton(0))
            {
                if (isDrawingSquare)
                {
                    Vector2 currentMousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                    squareSize = currentMousePosition - squareStartPosition;
                    float width = Mathf.Abs(squareSize.x);
                    float height = Mathf.Abs(squareSize.y);
                    Vector2 midpoint = squareStartPosition + 0.5f * squareSize;

                    RectTransform rectTransform = pannelpannerscript.zoomSelect.GetComponent<RectTransform>();
                    rectTransform.sizeDelta = new Vector2(width, height);
                    rectTransform.position = midpoint;

                    Vector3 position = pannelpannerscript.zoomSelect.transform.localPosition;
                    position.z = 0;
                    pannelpannerscript.zoomSelect.transform.localPosition = position;
                }
            }
            else if (Input.GetMouseButtonUp(0) && isDrawingSquare)
            {
                // Calculate the squareEndPosition here
                Vector2 currentMousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                squareSize = currentMousePosition - squareStartPosition;

                isDrawingSquare = false;

                // A drag needs some width and some height to zoom. Only the width sets the zoom:
                // zoomScale is the drag width divided by desiredAspectRatio, so a drag 8 units
                // wide gives 4.5 whatever its height.
                if (Mathf.Abs(squareSize.x) > 0 && Mathf.Abs(squareSize.y) > 0)
                {
                    // Calculate the new midpoint of the rect

                    Vector2 newMidPoint = squareStartPosition + squareSize * 0.5f;

                    float zoomScale = Mathf.Abs(squareSize.x) / desiredAspectRatio;

                    // Calculate the world position of the screen centre

                    Vector2 screenCenter = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
                    // The panel is shifted by the gap between the rectangle's centre and the world
                    // point under the screen centre, which moves the dragged area's centre to the
                    // middle of the view. With a centre of (3,1) and a screen-centre point of
                    // (0,0), the panel moves by (-3,-1).
                    Vector2 screenCenterWorldPosition = Camera.main.ScreenToWorldPoint(screenCenter);

                    float moveX = newMidPoint.x - screenCenterWorldPosition.x;
                    float moveY = newMidPoint.y - screenCenterWorldPosition.y;
                    pannelpannerscript.gameObject.transform.position = (Vector2)pannelpannerscript.gameObject.transform.position - new Vector2(moveX, moveY);

                    pannelpannerscript.CurrentZoom = zoomScale;
                }

                pannelpannerscript.zoomSelect.SetActive(false);
                pannelpannerscript.zoomSelect.GetComponent<RectTransform>().sizeDelta = Vector2.zero;

            }

            // A right click in zoom mode sets CurrentZoom to 1000 and asks the panel to re-centre,
            // whether or not a drag is in progress.
            if (Input.GetMouseButtonDown(1))
            {
                pannelpannerscript.CurrentZoom = 1000;
                pannelpannerscript.Center();
            }
        }

    }

    /// <summary>
    /// Divisor that turns the zoom rectangle's width into the CurrentZoom value set on release.
    /// </summary>
    float desiredAspectRatio = 1.7777778f;

    /// <summary>
    /// Runs every frame while panning, but swaps only while the icon still shows SelectSprite;
    /// SelectTool is what restores it.
    /// </summary>
    void SetMoving()
    {
        if (SelectIcon.sprite == SelectSprite)
        {
            SelectIcon.sprite = moveSprite;
        }
    }

    /// <summary>
    /// Rebuilds Selected from every tool object whose position lies inside the rectangle spanned by
    /// the two corners. Each tool is looked up again and skipped when it is absent. The test uses
    /// only the x and y of each transform position and includes the edges, so an object counts by
    /// its pivot point, not by its extent.
    /// </summary>
    void GetAllObjectsWithinBounds(Vector2 SelectMin, Vector2 SelectMax)
    {
        pencanvas = FindFirstObjectByType<PenCanvas>();

        // Deselect all other objects before we start. 

        if (pencanvas != null)
        {
            // Removing before adding keeps this class from subscribing Deselect more than once,
            // however many box selections are made, so one left click on the pen canvas runs it
            // once.
            pencanvas.OnPenCanvasLeftClickEvent -= Deselect;
            pencanvas.OnPenCanvasLeftClickEvent += Deselect;
        }

        // Clears the previous selection first, so each box replaces the selection rather than
        // extending it. squareSize is non-zero on both axes here, so Deselect does not switch back
        // to SelectTool.
        Deselect();
        
        drainTools = FindFirstObjectByType<DrainageTool>();
        shapetool = FindFirstObjectByType<ShapeTool>();
        DimensionTool = FindFirstObjectByType<DimensionTool>();
        assetTool = FindFirstObjectByType<AssetTool>();




        if (drainTools != null)
        {
            // The corners are sorted per axis so the test works for drags in any direction:
            // a=(5,1) and b=(2,4) give a minimum of (2,1) and a maximum of (5,4). Each tool block
            // below repeats this.
            Vector2 minPoint = new Vector2(Mathf.Min(SelectMin.x, SelectMax.x), Mathf.Min(SelectMin.y, SelectMax.y));
            Vector2 maxPoint = new Vector2(Mathf.Max(SelectMin.x, SelectMax.x), Mathf.Max(SelectMin.y, SelectMax.y));

            // Chambers are searched anywhere under dotparent. Only chambers whose own GameObject
            // is active are taken, and only while dotparent is active in the hierarchy.
            foreach (var element in drainTools.dotparent.GetComponentsInChildren<ChamberProperties>())
            {
                if (element.gameObject.activeSelf && drainTools.dotparent.gameObject.activeInHierarchy)
                {
                    Vector3 elementPosition = element.transform.position;

                    if (elementPosition.x >= minPoint.x && elementPosition.x <= maxPoint.x &&
                        elementPosition.y >= minPoint.y && elementPosition.y <= maxPoint.y)
                    {

                        // An Aco-tagged chamber is highlighted by showing its parent drain's scale
                        // points; other chambers highlight themselves. Either way the chamber's
                        // own GameObject goes into Selected, which Deselect and DeleteSelected
                        // handle by tag.
                        if (element.gameObject.tag == "Aco")
                        {
                            element.transform.parent.gameObject.GetComponent<DrainScript>().ScalePoints.SetActive(true);

                        }
                        else
                        {
                            
                            element.ShowSelected();
                        }

                        // If not already selected, then add to selected

                        if (!Selected.Contains(element.gameObject))
                        {
                            Selected.Add(element.gameObject);
                        }
                    }
                }
            }

            // Direct children of DefectParent are added by position alone, with no active check
            // and no highlight.
            foreach (Transform element in drainTools.DefectParent.transform)
            {
                {
                    Vector3 elementPosition = element.transform.position;

                    if (elementPosition.x >= minPoint.x && elementPosition.x <= maxPoint.x &&
                        elementPosition.y >= minPoint.y && elementPosition.y <= maxPoint.y)
                    {

                        if (!Selected.Contains(element.gameObject))
                        {
                            Selected.Add(element.gameObject);
                        }
                    }
                }
            }

        }

        if (shapetool != null)
        {
            Vector2 minPoint = new Vector2(Mathf.Min(SelectMin.x, SelectMax.x), Mathf.Min(SelectMin.y, SelectMax.y));
            Vector2 maxPoint = new Vector2(Mathf.Max(SelectMin.x, SelectMax.x), Mathf.Max(SelectMin.y, SelectMax.y));

            // Squares, circles and text boxes follow one pattern: a child is taken when its parent
            // is active and the child's position is inside, and its scale points are shown as the
            // highlight.
            foreach (Transform element in shapetool.SquareParent.transform)
            {
                if (shapetool.SquareParent.gameObject.activeInHierarchy)
                {
                    Vector3 elementPosition = element.transform.position;

                    if (elementPosition.x >= minPoint.x && elementPosition.x <= maxPoint.x &&
                        elementPosition.y >= minPoint.y && elementPosition.y <= maxPoint.y)
                    {

                        element.gameObject.GetComponent<ShapeScript>().ScalePoints.SetActive(true);

                        if (!Selected.Contains(element.gameObject))
                        {
                            Selected.Add(element.gameObject);
                        }

                    }
                }
            }

            foreach (Transform element in shapetool.CircleParent.transform)
            {
                if (shapetool.CircleParent.gameObject.activeInHierarchy)
                {
                    Vector3 elementPosition = element.transform.position;

                    if (elementPosition.x >= minPoint.x && elementPosition.x <= maxPoint.x &&
                        elementPosition.y >= minPoint.y && elementPosition.y <= maxPoint.y)
                    {
                        element.gameObject.GetComponent<ShapeScript>().ScalePoints.SetActive(true);
                        if (!Selected.Contains(element.gameObject))
                        {
                            Selected.Add(element.gameObject); // Add to the list
                        }

                    }
                }
            }
            foreach (Transform element in shapetool.LineParent.transform)
            {

                if (shapetool.LineParent.gameObject.activeInHierarchy)
                {

                    // Lines are judged by their points rather than their own position. Each point
                    // inside the box is selected on its own, and the line joins Selected if at
                    // least one point was inside; this loop leaves points outside untouched.
                    var linecontroller = element.gameObject.GetComponent<LineDrawController>();

                    // we need to loop through all of the line points, and select those inside the selection area.

                    bool markedForSelect = false;

                    foreach (GameObject point in linecontroller.Points)
                    {
                        Vector3 elementPosition = point.transform.position;

                        if (elementPosition.x >= minPoint.x && elementPosition.x <= maxPoint.x &&
                            elementPosition.y >= minPoint.y && elementPosition.y <= maxPoint.y)
                        {
                            // enable point

                            point.gameObject.GetComponent<LinePointScript>().Select(false);

                            if(markedForSelect == false)
                            {
                                markedForSelect = true;
                            }

                        }
                    }

                    if (Selected.Contains(element.gameObject) == false){

                        if(markedForSelect == true)
                        {
                            Selected.Add(element.gameObject); // Add to the list
                        }
                    }
                }


            }

            foreach (Transform element in shapetool.TextParent.transform)
            {

                if (shapetool.TextParent.gameObject.activeInHierarchy)
                {
                    Vector3 elementPosition = element.transform.position;

                    if (elementPosition.x >= minPoint.x && elementPosition.x <= maxPoint.x &&
                        elementPosition.y >= minPoint.y && elementPosition.y <= maxPoint.y)
                    {
                        element.GetComponent<TextBoxScript>().ScalePoints.SetActive(true);

                        if (!Selected.Contains(element.gameObject))
                        {
                            Selected.Add(element.gameObject); // Add to the list
                        }

                    }
                }
            }

        }

        if (DimensionTool != null)
        { 
            Vector2 minPoint = new Vector2(Mathf.Min(SelectMin.x, SelectMax.x), Mathf.Min(SelectMin.y, SelectMax.y));
        Vector2 maxPoint = new Vector2(Mathf.Max(SelectMin.x, SelectMax.x), Mathf.Max(SelectMin.y, SelectMax.y));

        // Each dimension is a child of DimensionParent. It is added when any one of its own
        // children lies inside the box, and the dimension itself, not that child, goes into
        // Selected. There is no active check or highlight here.
        foreach (Transform dimension_element in DimensionTool.DimensionParent.transform) {

            foreach(Transform element in dimension_element.transform)
            {
            Vector3 elementPosition = element.transform.position;

                if (elementPosition.x >= minPoint.x && elementPosition.x <= maxPoint.x &&
                    elementPosition.y >= minPoint.y && elementPosition.y <= maxPoint.y)
                {
                    if (!Selected.Contains(dimension_element.gameObject))
                    {
                        Selected.Add(dimension_element.gameObject); // Add to the list
                    }

                }
            }
        }
            
        
        }

        if (assetTool != null)
        {
            Vector2 minPoint = new Vector2(Mathf.Min(SelectMin.x, SelectMax.x), Mathf.Min(SelectMin.y, SelectMax.y));
            Vector2 maxPoint = new Vector2(Mathf.Max(SelectMin.x, SelectMax.x), Mathf.Max(SelectMin.y, SelectMax.y));

            // Assets under foliageParent are taken by position with no active check and are
            // highlighted through their ShapeScript scale points.
            foreach (Transform Asset in assetTool.foliageParent.transform)
            {
                Vector3 elementPosition = Asset.transform.position;

                if (elementPosition.x >= minPoint.x && elementPosition.x <= maxPoint.x &&
                    elementPosition.y >= minPoint.y && elementPosition.y <= maxPoint.y)
                {
                    Asset.gameObject.GetComponent<ShapeScript>().ScalePoints.SetActive(true);
                    if (!Selected.Contains(Asset.gameObject))
                    {
                        Selected.Add(Asset.gameObject); // Add to the list
                    }

                }
            }
            
        }

        // The count prompt appears only when something was picked, while the help text below is
        // shown even for an empty result.
        if(messagePromptScript != null && Selected.Count>0)
        {
            messagePromptScript.SendPrompt("[" + Selected.Count + "] Selected",true,true);
        }

        // Show Help Text 

        if (helptext != null)
        {
            helptext.AddHelpText(new KeyValuePair<Sprite, string>[]
        {
            new KeyValuePair<Sprite, string>(helptext.LeftMouseButton, "[Deselect All]"),
            new KeyValuePair<Sprite, string>(helptext.DeleteKey, "[Delete All]")
        });
        }
    }

    /// <summary>
    /// Empties Selected and turns off each entry's highlight according to its tag. Runs before each
    /// box selection and, through the pen canvas left-click event, on each left click on the canvas
    /// after a box selection.
    /// </summary>
    void Deselect()
    {
        if (Selected.Count > 0)
        {
            // The count is captured before removal, so the prompt reports how many entries the
            // list held, null ones included.
            int DeselectCount = Selected.Count;

            // RemoveAt shifts later entries down, so i is stepped back to check the same index
            // again. The net effect removes non-null entries front to back, while null entries are
            // stepped over and stay in the list.
            for (int i = 0; i < Selected.Count; i++)
            {
                GameObject element = Selected[i];

                if (element != null)
                {
                    // Each tag gets the reverse of the highlight it received in
                    // GetAllObjectsWithinBounds; entries with any other tag are only removed from
                    // the list.
                    if (element.gameObject.tag == "Chamber")
                    {
                        element.gameObject.GetComponent<ChamberProperties>().StopSelected();
                    }
                    else if (element.gameObject.tag == "Aco")
                    {
                        element.transform.parent.gameObject.GetComponent<DrainScript>().ScalePoints.SetActive(false);
                    }
                    else if (element.gameObject.tag == "Shape" || element.gameObject.tag == "Asset")
                    {
                        element.gameObject.GetComponent<ShapeScript>().ScalePoints.SetActive(false);
                    }
                    else if (element.gameObject.tag == "LineShape")
                    {
                        // Line shapes switch off both their buttons and all their points, which
                        // also covers the points selected one by one during box selection.
                        LineDrawController lineController = element.gameObject.GetComponent<LineDrawController>();
                        lineController.SetAllButtons(false);
                        lineController.SetAllPoints(false, null);
                    }
                    else if (element.gameObject.tag == "TextBox")
                    {
                        element.gameObject.GetComponent<TextBoxScript>().ScalePoints.SetActive(false);
                    }

                    Selected.RemoveAt(i);
                    i--;
                }
            }

            if (messagePromptScript != null)
            {
                messagePromptScript.SendPrompt("[" + DeselectCount + "] Deselected",true,true);
            }

            // squareSize still holds the last drag, or zero before any drag. So this returns to
            // SelectTool only when that drag had no length on either axis, such as a click without
            // movement.
            if (squareSize.x == 0 && squareSize.y == 0)
            {
                SelectTool();
            }
        }
    }

    /// <summary>
    /// Removes every selected object from the scene, then empties Selected and returns to
    /// SelectTool. Destroy takes effect after the current frame's update, and the list itself is
    /// not changed inside the foreach.
    /// </summary>
    void DeleteSelected()
    {
        if (Selected.Count > 0)
        {
            foreach (var element in Selected)
            {
                if (element != null)
                {
                    // Chambers go through their own DeleteChamber instead of Destroy. For
                    // Aco-tagged ones, the parent drain object is destroyed as well.
                    if (element.gameObject.tag == "Chamber")
                    {
                        element.gameObject.GetComponent<ChamberProperties>().DeleteChamber(false);

                    }
                    else if (element.gameObject.tag == "Aco")
                    {
                        element.gameObject.GetComponent<ChamberProperties>().DeleteChamber(false);
                        Destroy(element.transform.parent.gameObject);
                    }
                    else if (element.gameObject.tag == "Shape")
                    {
                        Destroy(element.gameObject);
                    }
                    else if (element.gameObject.tag == "LineShape")
                    {
                        Destroy(element.gameObject);
                    }
                    else if (element.gameObject.tag == "TextBox")
                    {
                        Destroy(element.gameObject);
                    }
                    else
                    {
                        Destroy(element.gameObject);
                    }

                }

            }


            // The count is read before Clear, so it reports how many entries were in Selected,
            // including any null ones that were skipped.
            messagePromptScript.SendPrompt("Deleted [" + Selected.Count + "]",true,true);
            Selected.Clear();

            SelectTool();

        }
    }



}
