/*
 * Lets the user place rectangles, ellipses, multi-point lines and text boxes at the grid cursor,
 * using mouse input that Update polls every frame. Update acts only while AllowDraw is true, at
 * least one mode flag is set and the pen canvas reports hovering. The square, circle and text box
 * tools share initialPosition, DistanceX/DistanceY and isScaling. A press creates the object, a
 * held button stretches it between the press point and the cursor, and a release keeps or discards
 * it. A kept object goes to EndDraw, which records lastobject with the action manager and clears
 * AllowDraw, so the next Update resets every mode flag. The line tool adds one point per release
 * to a lazily created line base, and pressing Enter ends drawing through EnterKeyDown.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ShapeTool : MonoBehaviour
{
    /// <summary>
    /// These references are filled in Start by scene lookup; Update uses most of them without null
    /// checks.
    /// </summary>
    GridManager grid;
    Toolbar toolbar;
    [HideInInspector]public CursorManager cursorManager;
    HelperTextScript helperscript;
    PanScript panscript;
    PenCanvas pencanvas;
    ActionManager actionManager;
    MessagePromptScript messagePrompt;
    TextEditorScript textEditor;
    SaveManager saveManger;
    SortingManager sortingManager;
    [Header("Mode")]
    public bool SquareTool;
    public bool CircleTool;
    public bool LineTool;
    public bool splineMode;
    public bool Label;
    public bool TextBox = true;
    /// <summary>
    /// Objects being dragged out by the current press; each is overwritten on the next press of its
    /// tool.
    /// </summary>
    GameObject CurrentSquare;
    GameObject CurrentCircle;
    GameObject CurrentLine;
    GameObject CurrentTextBox;
    /// <summary>
    /// Container that new line points are parented to; only CreateLineBase assigns it.
    /// </summary>
    GameObject ThisLineBase;


    [Header("Bools")]
    bool isScaling;
    public bool DrawMode;
    public bool AllowDraw;
    //Square
    [Header("Square-Tool")]
    public Transform SquareParent;
    public GameObject SquarePrefab;

    //Circle
    [Header("Circle-Tool")]
    public Transform CircleParent;
    public GameObject CirclePrefab;

    //Line
    [Header("Line-Tool")]
    public Transform LineParent;
    public GameObject PointPrefab;
    public GameObject LineBasePrefab;
    /// <summary>
    /// Null means the next line click starts a new line base; EnterKeyDown resets it after a line
    /// is finished.
    /// </summary>
    [HideInInspector] public LineDrawController lineCurrentLine;
    public Color PointNormal;

    [Header("TextBox-Tool")]
    public Transform TextParent;
    public GameObject TextBoxPrefab;

    /// <summary>
    /// Press point and current drag point, both taken from the grid cursor's localPosition.
    /// </summary>
    Vector3 initialPosition;
    Vector3 oppositeCorner;

    /// <summary>
    /// Signed drag extent from the last held frame; a zero on either axis is read as a click
    /// without a drag.
    /// </summary>
    float DistanceX;
    float DistanceY;

    [HideInInspector]public float AnchorFloat;

    [Header("")]
    public bool ishovering = false;
    public bool isdragging = false;

    [Header("")]
    public GameObject lastobject;

    [Header("")]
    public Sprite Aim;
    public Sprite Add;




    /// <summary>
    /// FindFirstObjectByType returns null when no such component exists, so missing components only
    /// fail later when Update touches them.
    /// </summary>
    public void Start()
    {
        cursorManager = FindFirstObjectByType<CursorManager>();
        grid = FindFirstObjectByType<GridManager>();
        toolbar = FindFirstObjectByType<Toolbar>();
        helperscript = FindFirstObjectByType<HelperTextScript>();
        panscript = FindFirstObjectByType<PanScript>();
        pencanvas = FindFirstObjectByType<PenCanvas>();
        actionManager = FindFirstObjectByType<ActionManager>();
        messagePrompt = FindFirstObjectByType<MessagePromptScript>();
        textEditor = FindFirstObjectByType<TextEditorScript>();
        saveManger = FindFirstObjectByType<SaveManager>();
        sortingManager = FindFirstObjectByType<SortingManager>();
        
    }
    /// <summary>
    /// Spawns the line container at LineParent's position as its child and caches its
    /// LineDrawController, which later points are added to.
    /// </summary>
    public void CreateLineBase()
    {
        ThisLineBase = Instantiate(LineBasePrefab, LineParent.transform.position, Quaternion.identity, LineParent.transform);
        
        lineCurrentLine = ThisLineBase.GetComponent<LineDrawController>();
    }

    /// <summary>
    /// Passes lastobject with a null second argument to the action manager, then clears both draw
    /// flags; the !AllowDraw block in the next Update turns every tool off.
    /// </summary>
    public void EndDraw()
    {
        if (lastobject != null && actionManager != null)
        {
            actionManager.AddAction(lastobject.gameObject, null);
        }
        DrawMode = false;
        AllowDraw = false;
        toolbar.EditFocusExit();
    }

    /// <summary>
    /// Flips the Label flag; nothing else in this class reads it.
    /// </summary>
    public void AddLabel()
    {
        if (!Label)
        {
            Label = true;
        }
        else Label = false;
    }

    /// <summary>
    /// DrawMode is worked out again every frame, so setting it from outside lasts only until the
    /// next Update.
    /// </summary>
    public void Update()
    {
        if ((SquareTool || CircleTool || LineTool || TextBox) && AllowDraw)
        {
            DrawMode = true;

            // Only clicks over the pen canvas draw, but cursor visibility below is managed whether
            // or not the pointer is over it.
            if(pencanvas.ishovering)
            {


                if (SquareTool)
                {


                    if (Input.GetMouseButtonDown(0))
                    {
                        helperscript.HighlightPrompt(helperscript.LeftMouseButton, false);
                        initialPosition = grid.cursor.transform.localPosition;
                        CurrentSquare = Instantiate(SquarePrefab, initialPosition, Quaternion.identity, SquareParent.transform);
                        
                        // Takes the next sorting order from the sorting manager and stores it on
                        // the shape's ShapeScript if the prefab has one.
                        int newOrder = sortingManager.GetNextSortingOrder();
                        ShapeScript code = CurrentSquare.GetComponent<ShapeScript>();
                        if (code != null) { code.ApplySorting(newOrder); code.sortingOrder = newOrder; }
                        CurrentSquare.name = "Square";
                        isScaling = true;


                    }


                    // Keeps the shape centred between the press point and the cursor. For example,
                    // a press at (10,20) and a cursor at (50,-10) give a distance of (40,-30), a
                    // centre of (30,5) and a size of (40,30); Abs lets the drag go in any
                    // direction.
                    if (Input.GetMouseButton(0) && isScaling)
                    {
                        oppositeCorner = grid.cursor.transform.localPosition;
                        Vector3 dynamicDistance = oppositeCorner - initialPosition;

                        CurrentSquare.transform.localPosition = initialPosition + dynamicDistance / 2f;

                        CurrentSquare.GetComponent<RectTransform>().sizeDelta = new Vector2(Mathf.Abs(dynamicDistance.x), Mathf.Abs(dynamicDistance.y));
                        DistanceX = dynamicDistance.x;
                        DistanceY = dynamicDistance.y;

                    }
                    // A zero-extent release destroys the square but leaves SquareTool and
                    // AllowDraw set, so the user can press again right away.
                    if (Input.GetMouseButtonUp(0) && isScaling)
                    {
                        if (DistanceX == 0f || DistanceY == 0f)
                        {
                            helperscript.UnHighlightAll();
                            Destroy(CurrentSquare);
                        }

                        else
                        {
                            // A kept square becomes lastobject so EndDraw can record it, and the
                            // tool switches off after one shape.
                            lastobject = CurrentSquare;
                            isScaling = false;
                            grid.cursor.SetActive(false);
                            DrawMode = false;
                            SquareTool = false;
                            helperscript.UnHighlightAll();
                            EndDraw();
                        }
                    }

                }
                if (CircleTool)
                {
                    if (Input.GetMouseButtonDown(0))
                    {
                        helperscript.HighlightPrompt(helperscript.LeftMouseButton, false);
                        initialPosition = grid.cursor.transform.localPosition;
                        CurrentCircle = Instantiate(CirclePrefab, initialPosition, Quaternion.identity, CircleParent.transform);
                        
                        int newOrder = sortingManager.GetNextSortingOrder();
                        ShapeScript code = CurrentCircle.GetComponent<ShapeScript>();
                        if (code != null) { code.ApplySorting(newOrder); code.sortingOrder = newOrder; }
                        CurrentCircle.name = "Circle";
                        isScaling = true;
                    }
                    if (Input.GetMouseButton(0) && isScaling)
                    {
                        oppositeCorner = grid.cursor.transform.localPosition;
                        Vector3 dynamicDistance = oppositeCorner - initialPosition;

                        CurrentCircle.transform.localPosition = initialPosition + dynamicDistance / 2f;

                        CurrentCircle.GetComponent<RectTransform>().sizeDelta = new Vector2(Mathf.Abs(dynamicDistance.x), Mathf.Abs(dynamicDistance.y));
                        DistanceX = dynamicDistance.x;
                        DistanceY = dynamicDistance.y;
                    }
                    // Handles release the same way as the square tool, except lastobject is
                    // assigned before the size check.
                    if (Input.GetMouseButtonUp(0) && isScaling)
                    {
                        helperscript.UnHighlightAll();
                        lastobject = CurrentCircle;
                        if (DistanceX == 0f || DistanceY == 0f)
                        {
                            Destroy(CurrentCircle);
                            Debug.Log("DestroyedPlot");
                        }

                        else
                        {
                            helperscript.UnHighlightAll();
                            isScaling = false;
                            grid.cursor.SetActive(false);
                            DrawMode = false;
                            CircleTool = false;
                            EndDraw();
                        }

                    }
                }
                // The line tool acts on release rather than press and ignores releases that end a
                // pan; each qualifying release adds exactly one point.
                if (LineTool && Input.GetMouseButtonUp(0) && !panscript.isPanning)
                {
                    if (lineCurrentLine == null)
                    {
                        CreateLineBase();
                    }

                    // Ensure save flag is set early
                    if (saveManger == null) saveManger = FindFirstObjectByType<SaveManager>();
                    if (saveManger != null) saveManger.hasUnsavedChanges = true;

                    // Uses the cursor's world position with z forced to 0 so all points sit on one
                    // plane.
                    Vector3 placement = grid.cursor.transform.position;
                    placement.z = 0f;

                    GameObject newPoint = Instantiate(PointPrefab, placement, Quaternion.identity);
                    newPoint.name = "Point";

                    // worldPositionStays keeps the point where it was spawned; z is zeroed again
                    // after reparenting so it stays at 0.
                    newPoint.transform.SetParent(ThisLineBase.transform, true);

                    Vector3 pointPosition = newPoint.transform.position;
                    pointPosition.z = 0f;
                    newPoint.transform.position = pointPosition;

                    LinePointScript linePointScript = newPoint.GetComponent<LinePointScript>();
                    // Hides the line's button container while points are still being added.
                    lineCurrentLine.linebttnParent.gameObject.SetActive(false);

                    // In spline mode the point is styled and flagged as a curve point and the
                    // LineRenderer widths are set to zero; otherwise the line is switched back to
                    // plain mode on every added point.
                    if (splineMode)
                    {
                        
                        linePointScript.SetSplinePointStyle();
                        linePointScript.IsCurvePoint = true;
                        lineCurrentLine.splineMode = true;
                        lineCurrentLine.lr.startWidth = 0f;
                        lineCurrentLine.lr.endWidth = 0f;
                       
                    }
                    else { lineCurrentLine.splineMode = false; }

                    lineCurrentLine.AddPoint(newPoint);

                    if (helperscript != null)
                    {
                        helperscript.HighlightPrompt(helperscript.LeftMouseButton, true);
                    }
                    
                }

                // The text box tool has no sorting step, and unlike the shape tools it keeps the
                // result even for a zero-size drag.
                if (TextBox)
                {
                    if (Input.GetMouseButtonDown(0))
                    {
                        helperscript.HighlightPrompt(helperscript.LeftMouseButton, false);
                        initialPosition = grid.cursor.transform.localPosition;
                        CurrentTextBox = Instantiate(TextBoxPrefab, initialPosition, Quaternion.identity, TextParent.transform);
                        CurrentTextBox.name = "TextBox";
                        isScaling = true;
                    }
                    if (Input.GetMouseButton(0) && isScaling)
                    {
                        oppositeCorner = grid.cursor.transform.localPosition;
                        Vector3 dynamicDistance = oppositeCorner - initialPosition;

                        CurrentTextBox.transform.localPosition = initialPosition + dynamicDistance / 2f;

                        CurrentTextBox.GetComponent<RectTransform>().sizeDelta = new Vector2(Mathf.Abs(dynamicDistance.x), Mathf.Abs(dynamicDistance.y));
                        DistanceX = dynamicDistance.x;
                        DistanceY = dynamicDistance.y;

                        // Update the textbox script for text size adjustments
                        TextBoxScript tb = CurrentTextBox.GetComponent<TextBoxScript>();
                        tb.border.SetActive(true);
                        tb.PlaceHolderMargins();
                        int textPixelSize = Mathf.RoundToInt(((tb.TextBoxField.placeholder as TMPro.TextMeshProUGUI)?.fontSize) ?? 0f);
                        messagePrompt.SendPrompt("TextSize: " + textPixelSize.ToString() + "px", true, isBold: false);
                    }
                    // Every release keeps the text box; the tool and cursor are switched off
                    // before the size check.
                    if (Input.GetMouseButtonUp(0) && isScaling)
                    {
                        helperscript.UnHighlightAll();
                        isScaling = false;
                        grid.cursor.SetActive(false);
                        DrawMode = false;
                        TextBox = false;

                        TextBoxScript textboxscript = CurrentTextBox.GetComponent<TextBoxScript>();
                        
                        // If TextBox is too small (single click without drag), apply default size
                        if (DistanceX == 0f || DistanceY == 0f)
                        {
                            // A click without a drag gets a 100 by 50 box at the press point, with
                            // its text size taken from the text editor's global font size.
                            float defaultWidth = 100f;
                            float defaultHeight = 50f;
                            float defaultTextSize = textEditor.GetGlobalFontSize();
                            
                            // Apply default size
                            CurrentTextBox.transform.localPosition = initialPosition;
                            CurrentTextBox.GetComponent<RectTransform>().sizeDelta = new Vector2(defaultWidth, defaultHeight);
                            
                            // Temporarily disable auto-sizing so it doesn't override our font size
                            var placeholder = textboxscript.TextBoxField.placeholder as TMPro.TextMeshProUGUI;
                            if (placeholder != null)
                            {
                                placeholder.enableAutoSizing = false;
                                placeholder.fontSize = defaultTextSize;
                            }
                            textboxscript.TextBoxField.textComponent.fontSize = defaultTextSize;
                            
                            textboxscript.border.SetActive(true);
                            textboxscript.PlaceHolderMargins();
                            messagePrompt.SendPrompt("Default TextSize: 16px", true, isBold: false);
                            
                            Debug.Log("Applied default size to TextBox");
                            
                            // Re-enable auto-sizing AFTER setting the font size
                            if (placeholder != null)
                            {
                                placeholder.enableAutoSizing = true;
                            }
                        }
                        
                        // The font size is set after any default sizing, so it sees the final
                        // rect.
                        lastobject = CurrentTextBox;
                        textboxscript.SetTextFontsize(); // Set initial text size
                        // The text box's click handler is called at the end of the frame instead
                        // of right away.
                        StartCoroutine(activateTextbox(textboxscript));
                        
                        // Make button invisible
                        UnityEngine.UI.Button TBButton = CurrentTextBox.GetComponent<UnityEngine.UI.Button>();
                        // Makes the button's normal colour fully transparent so the box shows no
                        // button tint; other button states are left unchanged.
                        Color invisibleColor = Color.black;
                        invisibleColor.a = 0f;
                        UnityEngine.UI.ColorBlock colors = TBButton.colors;
                        colors.normalColor = invisibleColor;
                        TBButton.colors = colors;
                        
                        EndDraw();
                    }
                }
            }

            // While drawing is allowed the grid cursor is forced visible each frame, which also
            // brings it back after a tool hid it on release.
            if(!grid.cursor.activeSelf)
            {
                grid.cursor.SetActive(true);
            }
            

        }
        else
        {
            // With no tool or no permission to draw, the cursor is hidden and DrawMode cleared.
            DrawMode = false;
            if(grid.cursor.activeSelf)
            {
                grid.cursor.SetActive(false);
            }
        }

        // Clearing AllowDraw, for example through EndDraw, turns every tool off here at the end of
        // the same frame.
        if (!AllowDraw)
        {
            DrawMode = false;
            SquareTool = false;
            CircleTool = false;
            LineTool = false;
            splineMode = false;
            TextBox = false;
        }
        // Enter ends drawing only while DrawMode is true, which requires AllowDraw and a selected
        // tool in this frame.
        if (Input.GetKeyDown(KeyCode.Return) && DrawMode)
        {
            EnterKeyDown();
        }
    }
    /// <summary>
    /// EndDraw runs first but only clears AllowDraw, so LineTool is still set when checked below
    /// and an open line is still finished. Clearing lineCurrentLine makes the next line click
    /// create a new base.
    /// </summary>
    public void EnterKeyDown()
    {
        if (helperscript != null)
        {
            helperscript.ClearHelpTexts();
        }
        EndDraw();

        toolbar.EditFocusExit();
        if (LineTool)
        {
            helperscript.active = true;
            helperscript.ClearHelpTexts();
            if (lineCurrentLine != null)
            {
                lineCurrentLine.OnEditExit();
                lineCurrentLine = null;
            }
            LineTool = false;
            splineMode = false;
        }
    }

    /// <summary>
    /// Waits for WaitForEndOfFrame so the newly sized text box has gone through a frame before
    /// TextBoxClick is called.
    /// </summary>
    IEnumerator activateTextbox(TextBoxScript textboxscript)
    {
        yield return new WaitForEndOfFrame();
        textboxscript.TextBoxClick();
    }
    
}
