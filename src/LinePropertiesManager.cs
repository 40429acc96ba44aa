/*
 * Drives a floating properties panel for one drainage line segment, picked through its overlay
 * object. InitLineProperties binds the overlay, its line renderer and its reference segment,
 * places the panel near it on screen, and fills the size, material and length fields, the colour
 * button, the arrow state and the line type. Field edits go straight back to the segment's
 * ReferenceScript through the listeners. Colour, direction and type changes replace the segment
 * with a new one between the same two chamber dots. A delayed coroutine then copies the saved
 * field text onto the new reference and rebinds the selection. Update also slides a pending defect
 * marker along the line, cycles Tab focus between the fields and applies live colour picks.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LinePropertiesManager : MonoBehaviour
{
    [Header("Current")]
    public GameObject CurrentOverlay;
    public GameObject CurrentRefSegment;
    public LineRenderer CurrentLineRenderer;
    /// <summary>
    /// Found in Start. Its hasUnsavedChanges flag is raised after each edit that changes the
    /// drawing.
    /// </summary>
    private SaveManager saveManager;
    [Header("Line Properties")]
    public GameObject LineProperiesUI;
    public GameObject Symbol;
    public Button LineColorButton;
    public ColorSelector colorSelector;
    public GameObject arrowPreview;
    [Header("Toggle Arrow")]
    public Image arrowIcon;
    public Sprite hideArrowIcon;
    public Sprite showArrowIcon;
    [Header("Text References")]
    public TMP_InputField SizeField;
    public TMP_InputField MaterialField;
    public TMP_InputField LengthField;
    /// <summary>
    /// Indices of the two consecutive line positions around the polyline piece nearest the mouse.
    /// FindClosest refreshes them every frame while a defect is being placed.
    /// </summary>
    private int nearestPointIndex1;
    private int nearestPointIndex2;
    /// <summary>
    /// Set by ChangeLineColor. While it is true and the colour selector is open, Update applies the
    /// selector's colour to the line every frame.
    /// </summary>
    public bool linecolorMode = false;
    private Color currentColor;
    private DrainageTool draintool;
    private TextEditorScript texteditor;
    public LineTypeScript linetypescript;
    private HelperTextScript helptext;
    private PanScript Panner;
    private Toolbar tb;
    private ChamberPropertiesManager CPmanager;
    [Header("")]
    public GameObject DefectPrefab;
    public GameObject CurrentDefect;
    /// <summary>
    /// Taken from the drainage tool in AddLineDefect, but only when a segment is selected.
    /// Otherwise it keeps the value from an earlier call.
    /// </summary>
    private Transform DefectParent;
    public bool defectactive = false;
    /// <summary>
    /// Chamber objects at the two ends of the selected segment. They are captured before the
    /// segment is removed, so the replacement can be drawn between them and FindReference can find
    /// its reference afterwards.
    /// </summary>
    private GameObject  dot1;
    private GameObject  dot2;
    /// <summary>
    /// Snapshot of the three fields, taken just before a segment is replaced. FindReference copies
    /// these onto the new segment's reference, so they must be set before it runs.
    /// </summary>
    private string size = "size";
    private string Material = "material";
    private string Length = "length";

    public void Start()
    {
        // Hides the size symbol if the field starts empty; OnSizeChange keeps it in step
        // afterwards.
        if(SizeField.text == string.Empty)
        {
            Symbol.SetActive(false);
        }
        // Scene objects are looked up once here, and the methods below use them without further
        // lookup.
        draintool = FindFirstObjectByType<DrainageTool>();
        Panner = FindFirstObjectByType<PanScript>();
        tb = FindFirstObjectByType<Toolbar>();
        texteditor = FindFirstObjectByType<TextEditorScript>();
        helptext = FindFirstObjectByType<HelperTextScript>();
        CPmanager = FindFirstObjectByType<ChamberPropertiesManager>();
        saveManager = FindFirstObjectByType<SaveManager>();
        // The panel stays hidden until InitLineProperties opens it for a chosen overlay.
        LineProperiesUI.SetActive(false);
        // Setting a TMP_InputField's text also raises onValueChanged. So these listeners run both
        // for typing and when SetReferenceFields loads values, and each run writes the value back
        // to the current reference segment.
        SizeField.onValueChanged.AddListener(OnSizeChange);
        MaterialField.onValueChanged.AddListener(OnMaterialChange);
        LengthField.onValueChanged.AddListener(OnLengthChange);
    }

    public void Update()
    {
        if(defectactive)
        {
            if(CurrentDefect != null && CurrentLineRenderer != null)
            {
                // FindClosest already moves the marker and updates the two indices. The lines
                // below repeat the same projection on that piece. Example: points (0,0) and (10,0)
                // with the mouse at (4,3) give direction (1,0) and projection 4, so the marker
                // goes to (4,0). With the mouse at (-2,1) the projection is -2, which clamps to 0,
                // so the marker goes to (0,0).
                FindClosest();

                Vector3 linePoint1 = CurrentLineRenderer.GetPosition(nearestPointIndex1);
                Vector3 linePoint2 = CurrentLineRenderer.GetPosition(nearestPointIndex2);

                Vector3 lineDir = (linePoint2 - linePoint1).normalized;

                float projectionLength = Vector3.Dot(GetMousePosition() - linePoint1, lineDir);

                float lineLength = Vector3.Distance(linePoint1, linePoint2);
                float clampedLength = Mathf.Clamp(projectionLength, 0, lineLength);

                Vector3 defectPosition = linePoint1 + lineDir * clampedLength;

                CurrentDefect.transform.position = defectPosition;
                // A left click fixes the marker in place, unless the view is being panned.
                // PlaceDefect only drops the reference, so the marker stays where it was last put.
                if(Input.GetMouseButtonDown(0))
                {
                    if(!Panner.isPanning)
                    {
                        PlaceDefect();
                        tb.EditFocusExit();
                        helptext.ClearHelpTexts();
                    }
                    
                }

                

                // Return cancels placement: the pending marker is destroyed and edit focus and
                // helper texts are cleared.
                if (Input.GetKey(KeyCode.Return))
                {
                    defectactive = false;
                    Destroy(CurrentDefect);
                    tb.EditFocusExit();
                    helptext.ClearHelpTexts();
                }
            }
        }
        // Tab moves focus forward through Size, Material, Length and back to Size. Shift+Tab moves
        // the other way.
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            if(Input.GetKey(KeyCode.LeftShift))
            {
                if (SizeField.isFocused)
                {
                    SizeField.DeactivateInputField();
                    LengthField.ActivateInputField();
                }
                if (MaterialField.isFocused)
                {
                    MaterialField.DeactivateInputField();
                    SizeField.ActivateInputField();
                }
                if (LengthField.isFocused)
                {
                    LengthField.DeactivateInputField();
                    MaterialField.ActivateInputField();
                }
            }
            else
            {
                if (SizeField.isFocused)
                {
                    SizeField.DeactivateInputField();
                    MaterialField.ActivateInputField();
                }
                if (MaterialField.isFocused)
                {
                    MaterialField.DeactivateInputField();
                    LengthField.ActivateInputField();
                }
                if (LengthField.isFocused)
                {
                    LengthField.DeactivateInputField();
                    SizeField.ActivateInputField();
                }
            }
            
        }
        // Live colour mode: the picker's selected colour goes to the button tints, the line type
        // preview and the line itself.
        if(colorSelector.gameObject.activeSelf && linecolorMode)
        {
            if(CurrentLineRenderer != null)
            {
                // The button states share one hue with different alpha: normal keeps the picked
                // alpha, highlighted uses 0.8, pressed and selected use 1.0, and disabled uses
                // 0.3. transColor keeps the picked alpha, for the line.
                var col = colorSelector.selectedCol;
                var transColor = colorSelector.selectedCol;
                var line = LineColorButton.colors;
                line.normalColor = col;
                col.a = 0.8f;
                line.highlightedColor = col;
                col.a = 1.0f;
                line.pressedColor = col;
                line.selectedColor = col;
                col.a = 0.3f;
                line.disabledColor = col;
                LineColorButton.colors = line;

                linetypescript.CurrentLineType.color = transColor;

                SetLineColour(CurrentLineRenderer, transColor);
            }
            
        }
    }
    public void CloseAll()
    {
        CloseLineProperties();
    }

    /// <summary>
    /// Re-fetches only the drainage tool, panner and toolbar; the other references found in Start
    /// are left as they are.
    /// </summary>
    public void GetAllComponents()
    {
        draintool = FindFirstObjectByType<DrainageTool>();
        Panner = FindFirstObjectByType<PanScript>();
        tb = FindFirstObjectByType<Toolbar>();
    }
    public void CloseLineProperties()
    {
        // The unhighlight and the colour picker close happen only when an overlay is bound. The
        // panel itself is hidden in every case.
        if(CurrentOverlay != null)
        {
            CurrentOverlay.GetComponent<OverlayLine>().Unhighlight();
            if(colorSelector.gameObject.activeSelf)
            {
                colorSelector.gameObject.SetActive(false);
                //colur selector set off
            }
        }

        LineProperiesUI.SetActive(false);
    }

    /// <summary>
    /// Removes the selected segment through its line controller, then clears the overlay and
    /// renderer selection so later edits do nothing until a new overlay is picked.
    /// </summary>
    public void DeleteLine()
    {
        if(CurrentOverlay != null && CurrentLineRenderer != null)
        {
            LineProperiesUI.gameObject.SetActive(false);
            CurrentLineRenderer.gameObject.GetComponent<lineController>().RemoveLineSegment(CurrentOverlay.gameObject);
            CurrentLineRenderer = null;
            CurrentOverlay = null;
        }
    }

    /// <summary>
    /// Entry point when an overlay is picked. It first closes the chamber panel, so that panel is
    /// never left open alongside this one.
    /// </summary>
    public void InitLineProperties(GameObject overlay)
    {
        if(CPmanager != null)
        {
            if (CPmanager.ChamberPropertiesUI.activeSelf)
            {
                CPmanager.CloseChamberProperties();
            }
        }
        colorSelector.gameObject.SetActive(false);
        // CurrentOverlay, CurrentRefSegment and CurrentLineRenderer must be bound before
        // SetReferenceFields, SetupLineColorButton and ConfigureLineType run, because those
        // methods read them.
        CurrentLineRenderer = overlay.transform.parent.parent.GetComponent<LineRenderer>();
        CurrentOverlay = overlay;
        Vector3 targetPosition = CalculatePosition(overlay);
        var ol = overlay.GetComponent<OverlayLine>();
        CurrentRefSegment = ol.BindedRef.gameObject;
        CurrentOverlay = overlay.gameObject;
        CurrentLineRenderer = ol.Line;
        ol.SetHighlighted();
        LineProperiesUI.SetActive(true);
        LineProperiesUI.transform.position = targetPosition;
        SetReferenceFields();
        SetupLineColorButton();
        ConfigureLineType();

    }

    /// <summary>
    /// Places the panel beside the overlay in screen space. It offsets toward the screen centre,
    /// clamps to the screen, then pushes further if the panel would cover the object. Example on a
    /// 1920x1080 screen with a 400x200 panel (half sizes 200 and 100) and the object at (300,900):
    /// x = 300+100 = 400, within [200,1720]; y = 900-15 = 885. Since |400-300| &lt; 300, x becomes
    /// 700. Since |885-900| &lt; 115, y becomes 770.
    /// </summary>
    private Vector3 CalculatePosition(GameObject overlay)
    {
        float screenWidth = Screen.width;
        float screenHeight = Screen.height;
        float horizontalOffset = 100f;
        float verticalOffset = 15f;
        Vector3 objectScreenPos = Camera.main.WorldToScreenPoint(overlay.transform.position);
        objectScreenPos.z = 0;
        Vector3 targetPos = objectScreenPos;
        // Half sizes, because the panel is positioned by its centre.
        float panelWidth = LineProperiesUI.GetComponent<RectTransform>().rect.width / 2;
        float panelHeight = LineProperiesUI.GetComponent<RectTransform>().rect.height / 2;
        if (objectScreenPos.x < screenWidth / 2)
        {
            targetPos.x = Mathf.Clamp(objectScreenPos.x + horizontalOffset, panelWidth, screenWidth - panelWidth);
        }
        else
        {
            targetPos.x = Mathf.Clamp(objectScreenPos.x - horizontalOffset, panelWidth, screenWidth - panelWidth);
        }
        if (objectScreenPos.y < screenHeight / 2)
        {
            targetPos.y = Mathf.Clamp(objectScreenPos.y + verticalOffset, panelHeight, screenHeight - panelHeight);
        }
        else
        {
            targetPos.y = Mathf.Clamp(objectScreenPos.y - verticalOffset, panelHeight, screenHeight - panelHeight);
        }
        if (Mathf.Abs(targetPos.x - objectScreenPos.x) < (panelWidth + horizontalOffset))
        {
            targetPos.x += (objectScreenPos.x < screenWidth / 2) ? (panelWidth + horizontalOffset) : -(panelWidth + horizontalOffset);
        }
        if (Mathf.Abs(targetPos.y - objectScreenPos.y) < (panelHeight + verticalOffset))
        {
            targetPos.y += (objectScreenPos.y < screenHeight / 2) ? (panelHeight + verticalOffset) : -(panelHeight + verticalOffset);
        }
        return targetPos;
    }

    /// <summary>
    /// Loads the reference's size, material and length into the fields and focuses the size field.
    /// It also passes the pipe reference text to the text editor.
    /// </summary>
    private void SetReferenceFields()
    {
        var _ref = CurrentRefSegment.GetComponentInChildren<ReferenceScript>();
        SizeField.text = string.IsNullOrEmpty(_ref.Size) ? string.Empty : _ref.Size;
        MaterialField.text = string.IsNullOrEmpty(_ref.Material) ? string.Empty : _ref.Material;
        LengthField.text = string.IsNullOrEmpty(_ref.Length) ? string.Empty : _ref.Length;
        SizeField.ActivateInputField();
        texteditor.SendInputField(_ref.PipeReference);
    }

    /// <summary>
    /// Tints the colour button from the line's start colour. The arrow preview is turned 180
    /// degrees when flipDirection is set. When arrows exist, the icon shows hideArrowIcon, because
    /// ToggleArrows reads that sprite to mean the arrows are currently shown.
    /// </summary>
    private void SetupLineColorButton()
    {
        if (CurrentLineRenderer != null)
        {
            Color startCol = CurrentLineRenderer.startColor;
            var line = LineColorButton.colors;
            line.normalColor = startCol;
            startCol.a = 0.8f;
            line.highlightedColor = startCol;
            startCol.a = 1.0f;
            line.pressedColor = startCol;
            line.selectedColor = startCol;
            startCol.a = 0.3f;
            line.disabledColor = startCol;
            LineColorButton.colors = line;
            currentColor = startCol;
            var temp = CurrentLineRenderer.gameObject.GetComponent<lineController>();

            if (temp != null)
            {
                if (temp.arrowlinerenderer.flipDirection == true)
                {
                    arrowPreview.transform.rotation = Quaternion.Euler(0, 0, 180);
                }
                else
                {
                    arrowPreview.transform.rotation = Quaternion.Euler(0, 0, 0);
                }

                if (temp.arrowlinerenderer.isCreate)
                {
                    arrowIcon.sprite = hideArrowIcon;
                    arrowPreview.SetActive(true);
                }
                else
                {
                    arrowIcon.sprite = showArrowIcon;
                    arrowPreview.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Matches the line type picker to this line's colour and type, and collapses its scroll list
    /// if it has one.
    /// </summary>
    private void ConfigureLineType()
    {
        if (linetypescript != null && CurrentLineRenderer != null)
        {
            var temp = CurrentLineRenderer.GetComponent<lineController>();
            linetypescript.CurrentLineType.color = CurrentLineRenderer.startColor;
            linetypescript.GetLineType(temp);
            ScrollRect scrollRect = linetypescript.GetComponentInChildren<ScrollRect>();
            if(scrollRect != null)
            {
                scrollRect.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Needs CurrentRefSegment bound, as InitLineProperties does. The new value is written into the
    /// reference, then UpdateReferences refreshes it.
    /// </summary>
    public void UpdateSizeReference(string size) 
    {
        var temp = CurrentRefSegment.GetComponentInChildren<ReferenceScript>();
        temp.GetComponentInChildren<ReferenceScript>().Size = size;
        temp.UpdateReferences();
    }

    public void UpdateMaterialReference(string material)
    {
        var temp = CurrentRefSegment.GetComponentInChildren<ReferenceScript>();
        temp.GetComponentInChildren<ReferenceScript>().Material = material;
        temp.UpdateReferences();
    }

    public void UpdateLengthReference(string length)
    {
        var temp = CurrentRefSegment.GetComponentInChildren<ReferenceScript>();
        temp.GetComponentInChildren<ReferenceScript>().Length = length;
        temp.UpdateReferences();
    }

    /// <summary>
    /// The size symbol is shown only while the size text is not empty.
    /// </summary>
    private void OnSizeChange(string value)
    {
        SizeField.text = value;
        if (value == string.Empty)
        {
            Symbol.SetActive(false);
        }
        else
        {
            Symbol.SetActive(true);
        }
        
        UpdateSizeReference(value);
    }

    private void OnMaterialChange(string material) 
    {
        MaterialField.text= material;
        UpdateMaterialReference(material);
    }

    private void OnLengthChange(string length)
    {
        LengthField.text = length;
        UpdateLengthReference(length);
    }

    /// <summary>
    /// Hides the panel and spawns the defect prefab at the mouse under the drainage tool's defect
    /// parent, linked to the current line. It then enters placement mode, which Update runs. If no
    /// parent is known, no marker is created, and Update's placement block does nothing while
    /// CurrentDefect is null.
    /// </summary>
    public void AddLineDefect()
    {
        LineProperiesUI.SetActive(false);
        if (CurrentLineRenderer != null && CurrentOverlay != null)
        {
            DefectParent = draintool.DefectParent.transform;
        }

        if (DefectParent != null)
        {
            
            GameObject obj = Instantiate(DefectPrefab, GetMousePosition(), Quaternion.identity, DefectParent.transform);
            CurrentDefect = obj;
            var temp = obj.gameObject.GetComponent<DefectScript>();
            if (temp != null)
            {
                temp.Drainline = CurrentLineRenderer;
            }
        }
        defectactive = true;
        tb.EditFocus();
        helptext.AddHelpText(new KeyValuePair<Sprite, string>(helptext.LeftMouseButton, "[Place Label]")
            , new KeyValuePair<Sprite, string>(helptext.EnterKey, "[Finish / Cancel]"));
        saveManager.hasUnsavedChanges = true;
    }

    /// <summary>
    /// Snapshots the fields and rebuilds the segment in its own colour; isolateLineSegment copies
    /// the old flip onto the new segment. The flip is then inverted on the new segment, the arrow
    /// preview turned to match, and its overlays rebuilt.
    /// </summary>
    public void ChangeLineDirection()
    {
        if (CurrentLineRenderer != null)
        {
            var temp = CurrentLineRenderer.GetComponent<lineController>();
            var col = temp.ThisLineRenderer.startColor;
            size = SizeField.text;
            Material = MaterialField.text;
            Length = LengthField.text;
            var line = isolateLineSegment(temp, col);
            if (line != null)
            {
                arrowPreview.SetActive(true);
                arrowIcon.sprite = hideArrowIcon;
                if (line.arrowlinerenderer.flipDirection == true)
                {
                    line.arrowlinerenderer.flipDirection = false;
                    arrowPreview.transform.rotation = Quaternion.Euler(0, 0, 0);
                }
                else
                {
                    line.arrowlinerenderer.flipDirection = true;
                    arrowPreview.transform.rotation = Quaternion.Euler(0, 0, 180);
                }
                line.RebuildOverlays();
            }
            saveManager.hasUnsavedChanges = true;
        }
    }

    /// <summary>
    /// Opens the picker at the panel with the line's current colour. The segment is rebuilt at once
    /// using the selector's selectedCol as it stands at that moment. Setting linecolorMode then
    /// lets Update push later picks to the line.
    /// </summary>
    public void ChangeLineColor() 
    {
        if(colorSelector != null && CurrentLineRenderer != null)
        {
            colorSelector.OpenColorPicker(LineProperiesUI.transform.position, CurrentLineRenderer.startColor, false);
            var col = CurrentLineRenderer.startColor;
            var line = LineColorButton.colors;
            line.normalColor = col;
            col.a = 0.8f;
            line.highlightedColor = col;
            col.a = 1.0f;
            line.pressedColor = col;
            line.selectedColor = col;
            col.a = 0.3f;
            line.disabledColor = col;
            LineColorButton.colors = line;
            var targetCol = colorSelector.selectedCol;
            currentColor = CurrentLineRenderer.startColor;
            if (linetypescript != null)
            {
                linetypescript.CurrentLineType.color = targetCol;
            }
            var temp = CurrentLineRenderer.GetComponent<lineController>();
            size = SizeField.text;
            Material = MaterialField.text;
            Length = LengthField.text;
            isolateLineSegment(temp, targetCol);
            linecolorMode = true;
            saveManager.hasUnsavedChanges = true;
        }
    }

    /// <summary>
    /// A null line is ignored. Otherwise the colour is applied through the line's lineController.
    /// </summary>
    public void SetLineColour(LineRenderer line, Color targetColor)
    {
        if(line != null)
        {
            line.gameObject.GetComponent<lineController>().SetColor(targetColor);
            saveManager.hasUnsavedChanges = true;
        }
    }

    /// <summary>
    /// Replaces the overlay's segment with a new one in the given colour. It reads the two end
    /// chambers with FindNearByDotsByPoint at 0 and 1, removes the old segment, draws a new one
    /// between the chambers, copies the flip and restores the old line style. It returns the new
    /// controller, or null when lc is null.
    /// </summary>
    private lineController isolateLineSegment(lineController lc, Color _newCol)
    {
        lineController newlc = null;
        var drainLineTypeString = lc.GetLineStyleType();
        if (lc != null)
        {
            // The end chambers are read first, while the overlay still belongs to lc. If a lookup
            // check fails, dot1 or dot2 keeps its earlier value.
            if(lc.FindNearByDotsByPoint(CurrentOverlay.gameObject, 0).gameObject != null)
            {
                dot1 = lc.FindNearByDotsByPoint(CurrentOverlay.gameObject, 0).GetComponent<ChamberProperties>().gameObject;
            }

            if (lc.FindNearByDotsByPoint(CurrentOverlay.gameObject, 1).gameObject != null)
            {
                dot2 = lc.FindNearByDotsByPoint(CurrentOverlay.gameObject, 1).GetComponent<ChamberProperties>().gameObject;
            }
            lc.RemoveLineSegment(CurrentOverlay);
            newlc = draintool.LineSegment(dot1.gameObject.GetComponent<ChamberProperties>(),
                                  dot2.gameObject.GetComponent<ChamberProperties>(), _newCol);
            if (lc.arrowlinerenderer.flipDirection)
            {
                newlc.arrowlinerenderer.flipDirection = true;
            }
            else
            {
                newlc.arrowlinerenderer.flipDirection = false;
            }
            Debug.Log("Created New Line Segment Between: " + dot1.gameObject.name + " : " + dot2.gameObject.name );

            // The rebind starts now but runs 0.2 seconds later, after the style and overlays below
            // have been rebuilt in this frame.
            StartCoroutine(FindReference(newlc));
            newlc.SetLineTypeByString(drainLineTypeString, newlc);
            newlc.RebuildOverlays();

        }
        return newlc;
    }

    /// <summary>
    /// After a 0.2 second wait in scaled time, it binds the new segment's renderer and the
    /// reference between dot1 and dot2. It writes the size, material and length snapshot into that
    /// reference and moves CurrentOverlay to the overlay bound to it. Because dot1, dot2 and the
    /// snapshot are read after the wait, a replacement started during the wait changes what this
    /// copy uses.
    /// </summary>
    IEnumerator FindReference(lineController currentLine)
    {
        yield return new WaitForSeconds(0.2f);
        CurrentLineRenderer = currentLine.GetComponent<LineRenderer>();
        CurrentRefSegment = currentLine.FindReferenceBetweenDots(dot1.gameObject, dot2.gameObject);
        if (CurrentRefSegment != null)
        {
            var temp = CurrentRefSegment.GetComponent<ReferenceScript>();
            if (temp != null)
            {
                temp.Size = size;
                temp.Material = Material;
                temp.Length = Length;
                temp.UpdateReferences();
                CurrentOverlay = temp.BindedOverlay;
            }
        }
    }

    /// <summary>
    /// Unity cannot start a coroutine on an inactive object, so the sequence runs only while this
    /// object is active.
    /// </summary>
    public void ChangeLineSegmentType()
    {
        if (this.gameObject != null)
        {
            if (this.gameObject.activeSelf)
            {
                StartCoroutine(LineSegmentSequence());
            }
        }
    }

    /// <summary>
    /// Breaks the segment, then waits for FindReference to rebind the reference before applying the
    /// chosen line type to the new controller. Cleanup of the old controller's overlays is
    /// scheduled one second later, and the new overlays are rebuilt.
    /// </summary>
    public IEnumerator LineSegmentSequence() 
    { 
        
        if(CurrentLineRenderer != null && CurrentOverlay != null && linetypescript != null)
        {

            var temppos = CurrentOverlay.transform.position;
            GameObject tempTarget = new GameObject("TempTargetPoint");
            tempTarget.transform.position = temppos;

            var lc = CurrentLineRenderer.GetComponent<lineController>();

            var newlc = BreakSegment(lc);
            CurrentLineRenderer = newlc.GetComponent<LineRenderer>();

                yield return StartCoroutine(FindReference(newlc));
            
                linetypescript.ChangeLineType(newlc);

            StartCoroutine(CleanUpOverlays(lc));

            newlc.RebuildOverlays();
            saveManager.hasUnsavedChanges = true;
            Destroy(tempTarget);
        }

    }

    /// <summary>
    /// Like isolateLineSegment, but it keeps the old start colour, does not restore the line style,
    /// and sets CurrentLineRenderer straight away. It returns null when no controller is given.
    /// </summary>
    private lineController BreakSegment(lineController linecontroller)
    {
        var col = linecontroller.ThisLineRenderer.startColor;

        size = SizeField.text;
        Material = MaterialField.text;
        Length = LengthField.text;
        if (linecontroller != null)
        {

            if(linecontroller.FindNearByDotsByPoint(CurrentOverlay.gameObject, 0).gameObject != null)
            {
                dot1 = linecontroller.FindNearByDotsByPoint(CurrentOverlay.gameObject, 0).GetComponent<ChamberProperties>().gameObject;
            }
            if(linecontroller.FindNearByDotsByPoint(CurrentOverlay.gameObject, 1).gameObject != null)
            {
                dot2 = linecontroller.FindNearByDotsByPoint(CurrentOverlay.gameObject, 1).GetComponent<ChamberProperties>().gameObject;
            }

            linecontroller.RemoveLineSegment(CurrentOverlay);

            lineController newline = draintool.LineSegment(dot1.gameObject.GetComponent<ChamberProperties>(),
                                  dot2.gameObject.GetComponent<ChamberProperties>(), col
                                  );

            if(linecontroller.arrowlinerenderer.flipDirection)
            {
                newline.arrowlinerenderer.flipDirection = true;
            }
            else
            {
                newline.arrowlinerenderer.flipDirection = false;
            }
            CurrentLineRenderer = newline.gameObject.GetComponent<LineRenderer>();
            Debug.Log("Created New Line Segment Between: " + dot1.gameObject.name + " : " + dot2.gameObject.name);
            return newline;
        }
        return null;
    }

    /// <summary>
    /// Waits one second before asking the old controller's overlay script to clean up.
    /// </summary>
    IEnumerator CleanUpOverlays(lineController lc)
    {
        yield return new WaitForSeconds(1.0f);
        lc.AddOverlaysScript.CleanUp();
        Debug.Log("CleanUp Overlays!");
    }

    /// <summary>
    /// Resets the colour to the drainage tool's default for the line's kind. The three checks are
    /// independent, so if more than one flag is set, the last match wins: Combined over Storm over
    /// Foul.
    /// </summary>
    public void SetDefaultLineCol()
    {
        if(CurrentLineRenderer != null && colorSelector != null && draintool != null)
        {
            var temp = CurrentLineRenderer.GetComponent<lineController>();

            if (temp.Foul)
            {
                temp.SetColor(draintool.FoulColour);
                var col = draintool.FoulColour;
                var line = LineColorButton.colors;
                line.normalColor = col;
                col.a = 0.8f;
                line.highlightedColor = col;
                col.a = 1.0f;
                line.pressedColor = col;
                line.selectedColor = col;
                col.a = 0.3f;
                line.disabledColor = col;
                LineColorButton.colors = line;
            }

            if (temp.Storm)
            {
                temp.SetColor(draintool.StormColour);
                var col = draintool.StormColour;
                var line = LineColorButton.colors;
                line.normalColor = col;
                col.a = 0.8f;
                line.highlightedColor = col;
                col.a = 1.0f;
                line.pressedColor = col;
                line.selectedColor = col;
                col.a = 0.3f;
                line.disabledColor = col;
                LineColorButton.colors = line;
            }

            if (temp.Combined)
            {
                temp.SetColor(draintool.CombinedColour);
                var col = draintool.CombinedColour;
                var line = LineColorButton.colors;
                line.normalColor = col;
                col.a = 0.8f;
                line.highlightedColor = col;
                col.a = 1.0f;
                line.pressedColor = col;
                line.selectedColor = col;
                col.a = 0.3f;
                line.disabledColor = col;
                LineColorButton.colors = line;
            }
            saveManager.hasUnsavedChanges = true;
        }
    }

    /// <summary>
    /// Releasing the reference leaves the marker where Update last placed it and ends placement
    /// mode.
    /// </summary>
    public void PlaceDefect()
    {
        CurrentDefect = null;
        defectactive = false;
    }

    /// <summary>
    /// The icon sprite serves as the state: hideArrowIcon means arrows are shown now, so a click
    /// clears them. Any other sprite means they are hidden, so a click recreates them.
    /// </summary>
    public void ToggleArrows()
    {
        if(CurrentLineRenderer != null)
        {
            var temp = CurrentLineRenderer.GetComponent<lineController>();

            if(arrowIcon.sprite == hideArrowIcon)
            { 
                temp.arrowlinerenderer.isCreate = false;
                temp.arrowlinerenderer.ClearArrows();
                arrowIcon.sprite = showArrowIcon;
                arrowPreview.SetActive(false);
            }
            else
            {
                temp.arrowlinerenderer.isCreate = true;
                temp.arrowlinerenderer.UpdateArrows();
                arrowIcon.sprite = hideArrowIcon;
                arrowPreview.SetActive(true);
            }
            saveManager.hasUnsavedChanges = true;
        }
    }

    /// <summary>
    /// z is set to 0 so the mouse point lies on the same plane as the line positions it is measured
    /// against.
    /// </summary>
    private Vector3 GetMousePosition()
    {
        Vector3 mousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        mousePosition.z = 0;
        return mousePosition;
    }

    /// <summary>
    /// Checks each consecutive pair of positions and keeps the first pair with the smallest
    /// distance to the mouse. It then snaps the marker onto that piece. It needs CurrentDefect set
    /// and at least two positions, because it reads index closestIndex + 1.
    /// </summary>
    public void FindClosest()
    {
        float closestDistance = float.MaxValue;
        int closestIndex = 0;

        for (int i = 0; i < CurrentLineRenderer.positionCount - 1; i++)
        {
            Vector3 linePoint1 = CurrentLineRenderer.GetPosition(i);
            Vector3 linePoint2 = CurrentLineRenderer.GetPosition(i + 1);

            float distance = DistanceToLineSegment(GetMousePosition(), linePoint1, linePoint2);

            if (distance < closestDistance)
            {
                closestDistance = distance;
                closestIndex = i;
            }
        }

        Vector3 linePointA = CurrentLineRenderer.GetPosition(closestIndex);
        Vector3 linePointB = CurrentLineRenderer.GetPosition(closestIndex + 1);
        Vector3 lineDir = (linePointB - linePointA).normalized;
        float projectionLength = Vector3.Dot(GetMousePosition() - linePointA, lineDir);
        float lineLength = Vector3.Distance(linePointA, linePointB);
        float clampedLength = Mathf.Clamp(projectionLength, 0, lineLength);
        Vector3 defectPosition = linePointA + lineDir * clampedLength;
        CurrentDefect.transform.position = defectPosition;

        nearestPointIndex1 = closestIndex;
        nearestPointIndex2 = closestIndex + 1;
    }

    /// <summary>
    /// Projects the point onto the segment. A projection at or before the start, or at or past the
    /// end, uses the distance to that endpoint. Example: segment (0,0)-(10,0) and point (12,5) give
    /// projection 12, which is at least 10, so the result is the distance to (10,0), about 5.39.
    /// </summary>
    private float DistanceToLineSegment(Vector3 point, Vector3 linePoint1, Vector3 linePoint2)
    {
        Vector3 lineDir = linePoint2 - linePoint1;
        float lineLength = lineDir.magnitude;
        Vector3 lineDirNormalized = lineDir / lineLength;

        float projectionLength = Vector3.Dot(point - linePoint1, lineDirNormalized);

        if (projectionLength <= 0)
        {
            return Vector3.Distance(point, linePoint1);
        }
        else if (projectionLength >= lineLength)
        {
            return Vector3.Distance(point, linePoint2);
        }

        Vector3 projectedPoint = linePoint1 + projectionLength * lineDirNormalized;
        return Vector3.Distance(point, projectedPoint);
    }
}
