/*
 * Drives a draggable chamber label that holds two TMP input fields, a reference line and an IL
 * line, and keeps the panel sized to their text. Start finds the shared scene managers and routes
 * both fields' value-changed events into OnInputChange. That handler pushes the text on through
 * SentToPM and UpdateProperties and resizes the panel through a coroutine. The public select,
 * deselect, hover, click, drag and drop handlers switch the chamber borders, helper prompts and
 * PanScript's interacting object, and SetInteracting releases only this chamber's own claim.
 * Update moves the panel with the mouse while dragging, clamped to the Area's bounds, and
 * recomputes bounds when either RectTransform changes. On Tab or Return it moves focus between the
 * two fields through a delayed coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PropertiesScript : MonoBehaviour
{
    public TMP_InputField RefInputField;
    public TMP_InputField ILInputField;
    /// <summary>
    /// Chamber this panel labels. Its GameObject is the object claimed on PanScript, set as the
    /// drainage tool's current dot and renamed by SetChamberObjName, and its Borders object is
    /// shown or hidden by most handlers.
    /// </summary>
    public ChamberProperties cmproperties;

    public string CurrentReference;
    private Grid grid;

    /// <summary>
    /// Set by a Drag that starts inside the panel's bounds and cleared by Drop or a left mouse
    /// release in Update; while true, Update moves the panel each frame.
    /// </summary>
    public bool isDragging;
    public bool isHovering;

    /// <summary>
    /// Mirrors whether this panel holds PanScript's InteractingObj claim; SetInteracting is the
    /// only method that writes it.
    /// </summary>
    public bool isInteracting;


    public GameObject Area;

    public GameObject Selected;

    private CursorManager cursorManager;

    private RectTransform thisrect;
    private RectTransform areaRectTransform;

    /// <summary>
    /// Panel position minus mouse world position, captured in CalculateBounds, so a drag keeps the
    /// grabbed point under the cursor instead of snapping the panel's pivot to it.
    /// </summary>
    private Vector3 offset;
    /// <summary>
    /// Rect built by GetWorldBounds from the corners of this panel; Drag checks the mouse against
    /// it, and areaBounds limits where Update may move the panel.
    /// </summary>
    private Rect thisBounds;
    private Rect areaBounds;
    private Vector2 thisOffset;
    private Vector3 mousePos;
    private ShapeTool shapeTool;
    private TextEditorScript textscript;
    private ChamberPropertiesManager propertiesManager;
    private HelperTextScript helperTextScript;
    private DrainageTool dt;
    private ActionManager actionManager;
    private PanScript panScript;
    private PenCanvas penCanvas;
    private PlotTool plottool;

    private SelectionManager selectionManager;

    public string previousRef;
    public string previousIL;
    private Coroutine resizeCoroutine;
    /// <summary>
    /// Tracks which field was last selected. A second click on a field already marked selected
    /// places the caret instead of selecting all, and ExitHover keeps help texts while either flag
    /// is set.
    /// </summary>
    public bool isRefSelected;
    public bool isILSelected;
    /// <summary>
    /// Extra width added to the panel in ResizeCoroutine; UpdateProperties declares its own local
    /// with the same name and a different value.
    /// </summary>
    private float padding = 25f;
    private Coroutine tabCoroutine;
    /// <summary>
    /// True while SwitchInputFieldAfterDelay moves focus, so both deselect handlers return early
    /// and don't hide borders or drop the interaction claim mid-switch.
    /// </summary>
    private bool switchingInputField;

    public void Start()
    {
        cursorManager = FindFirstObjectByType<CursorManager>();
       
        shapeTool = FindFirstObjectByType<ShapeTool>();
        textscript = FindFirstObjectByType<TextEditorScript>();
        dt = FindFirstObjectByType<DrainageTool>();
        panScript = FindFirstObjectByType<PanScript>();
        penCanvas = FindFirstObjectByType<PenCanvas>();
        propertiesManager = FindFirstObjectByType<ChamberPropertiesManager>();
        grid = FindFirstObjectByType<Grid>();
        // Both RectTransforms must be cached before CalculateBounds runs, because it reads them.
        areaRectTransform = Area.GetComponent<RectTransform>();
        thisrect = GetComponent<RectTransform>();
        helperTextScript = FindFirstObjectByType<HelperTextScript>();
        actionManager = FindFirstObjectByType<ActionManager>();
        plottool = FindFirstObjectByType<PlotTool>();
        selectionManager = FindFirstObjectByType<SelectionManager>();

        

        //Recalculate bounds
        CalculateBounds();
        // Update hasn't run yet, so mousePos is still zero and the offset captured above equals
        // the panel's position. Forcing hasChanged makes the first Update recompute the bounds.
        areaRectTransform.hasChanged = true;

        // Both fields share one handler, so an edit to either one refreshes the properties and
        // resizes the panel.
        RefInputField.onValueChanged.AddListener(OnInputChange);
        ILInputField.onValueChanged.AddListener(OnInputChange);

        ResizeRectTransform();
    }

    //this method is just to ensure that the 'cutoff' is right, it was bugging me out.
    private void OnInputChange(string newText)
    {
        // While one field has focus, the other field's placeholder is hidden; ResizeRectTransform
        // turns the Ref placeholder back on once both fields are empty.
        if (RefInputField.isFocused) { ILInputField.placeholder.gameObject.SetActive(false); }
        if (ILInputField.isFocused) { RefInputField.placeholder.gameObject.SetActive(false); }

        SentToPM();
        ResizeRectTransform();
        actionManager.InputTextAction("test", cmproperties.gameObject);
    }
    /// <summary>
    /// Schedules a panel resize. With waitForEndOfFrame true, measuring is deferred to the end of
    /// the frame, which is how the tab switch calls it right after focusing a field.
    /// </summary>
    public void ResizeRectTransform(bool waitForEndOfFrame = false)
    {

        if (RefInputField == null || ILInputField == null)
        {
            Debug.LogWarning("ResizeRectTransform: RefInputField or ILInputField is not assigned.");
            return;
        }

        // While either field is inactive in the hierarchy nothing is measured, and the panel keeps
        // its previous size.
        if (!RefInputField.gameObject.activeInHierarchy || !ILInputField.gameObject.activeInHierarchy)
        {
            return;
        }

        if (string.IsNullOrEmpty(RefInputField.text) && string.IsNullOrEmpty(ILInputField.text))
        {
            RefInputField.placeholder.gameObject.SetActive(true);
        }

        // Cancels any pending resize, so only the latest request writes sizes.
        if (resizeCoroutine != null)
        {
            StopCoroutine(resizeCoroutine);
            resizeCoroutine = null;
           
        }

        resizeCoroutine = StartCoroutine(ResizeCoroutine(waitForEndOfFrame));
    }

    /// <summary>
    /// Measures both fields and fits the panel to them. Width is the larger of the Ref width plus 6
    /// and the IL width plus 4, then plus padding. Height is the Ref height, plus the IL height
    /// when IL has text or focus. For example, Ref (40, 20) with an empty, unfocused IL gives width
    /// max(46, 4) + 25 = 71 and height 20; with IL at (60, 18) the panel is 89 by 38.
    /// </summary>
    private IEnumerator ResizeCoroutine(bool waitForEndOfFrame)
    {
        if (waitForEndOfFrame)
        {
            yield return new WaitForEndOfFrame();
        }

        // The fields can be destroyed during the end-of-frame wait, so they are checked again
        // before use.
        if (RefInputField == null || ILInputField == null)
        {
            yield break;
        }

        // Forces a mesh rebuild so the preferred sizes reflect text changed this frame.
        RefInputField.textComponent.ForceMeshUpdate();
        ILInputField.textComponent.ForceMeshUpdate();

        // An empty Ref field is measured by its placeholder, so the panel stays wide enough to
        // show the hint.
        Vector2 refSize = string.IsNullOrEmpty(RefInputField.text)
            ? RefInputField.placeholder.GetComponent<TextMeshProUGUI>().GetPreferredValues()
            : RefInputField.textComponent.GetPreferredValues();

        // An empty IL field counts as zero unless it has focus, so its row collapses until the
        // user moves into it.
        Vector2 ilSize = (string.IsNullOrEmpty(ILInputField.text) && !ILInputField.isFocused)
            ? Vector2.zero
            : ILInputField.textComponent.GetPreferredValues();

        float width = Mathf.Max(refSize.x + 6, ilSize.x + 4) + padding;
        float height = 0f;

        if (string.IsNullOrEmpty(ILInputField.text) && !ILInputField.isFocused)
        {
            height += refSize.y;
        }
        else
        {
            height += refSize.y + ilSize.y;
        }

        RectTransform refRt = RefInputField.GetComponent<RectTransform>();
        refRt.sizeDelta = new Vector2(refRt.sizeDelta.x, refSize.y);

        RectTransform ilRt = ILInputField.GetComponent<RectTransform>();
        ilRt.sizeDelta = new Vector2(ilRt.sizeDelta.x, ilSize.y);

        Vector2 ilPos = ilRt.anchoredPosition;
        // Places the IL row directly below the Ref row. It falls back to 0 only when the total
        // height is not greater than the IL height, for example when both measure zero.
        ilPos.y = height > ilSize.y ? -refSize.y : 0f;
        ilRt.anchoredPosition = ilPos;

        this.GetComponent<RectTransform>().sizeDelta = new Vector2(width, height);

        // Stretches the Ref text area to fill its field exactly.
        RectTransform textRt = RefInputField.textComponent.GetComponent<RectTransform>();
        textRt.offsetMin = Vector2.zero;
        textRt.offsetMax = Vector2.zero;
        // Marks that no resize is pending any more.
        resizeCoroutine = null;
    }

    /// <summary>
    /// Ignored unless the selection tool is active. Marks Ref selected, hands it to the text
    /// editor, claims interaction, shows borders and sets this chamber as the drainage tool's
    /// current dot. It then hides the IL field's background after half a second.
    /// </summary>
    public void RefInputSelect()
    {
        if (!selectionManager.is_selecttool) { return; }


        bool wasAlreadySelected = isRefSelected;
        isRefSelected = true;
        textscript.SendInputField(RefInputField);
        SetInteracting(true);

        cmproperties.Borders.SetActive(true);
        helperTextScript.HighlightPrompt(helperTextScript.LeftMouseButton,true);

        if (dt != null)
        {
            dt.currentDot = cmproperties.gameObject;
        }
        StartCoroutine(DisableImageAfterDelay(ILInputField, 0.5f));
       
       
        
     
        // A repeated click on a field that is already selected and has text puts the caret under
        // the mouse; a first click selects all the text.
        if (wasAlreadySelected && RefInputField.textComponent != null && RefInputField.text.Length > 0)
        {
            RefInputField.onFocusSelectAll = false;
            SetCharacterCursor(RefInputField);
        }
        else
        {
            RefInputField.onFocusSelectAll = true;
        }

        if (helperTextScript != null && !cmproperties.isdragging)
        {
            helperTextScript.AddHelpText(new KeyValuePair<Sprite, string>(helperTextScript.tabKey, "Next Line"));
        }
        helperTextScript.active = false;
    }

    /// <summary>
    /// Borders stay on while the chamber itself is selected or the IL field has focus, so moving
    /// between the two fields keeps the outline visible.
    /// </summary>
    public void RefInputDeselect()
    {
        if (switchingInputField) { return; }

        isRefSelected = false;
        helperTextScript.active = true;
        if (cmproperties.Borders != null && !cmproperties.isSelected && !ILInputField.isFocused)
        {
            cmproperties.Borders.SetActive(false);
        }
       
        SetInteracting(false);
        StartCoroutine(EnableImageAfterDelay(ILInputField, 0.5f));
    }

    /// <summary>
    /// Same flow as RefInputSelect for the IL field. It also passes the field through
    /// SendTextToEditor and makes this chamber the properties manager's current chamber.
    /// </summary>
    public void ILInputSelect()
    {
        if (!selectionManager.is_selecttool) { return; }

        bool wasAlreadySelected = isILSelected;
        isILSelected = true;
        textscript.SendInputField(ILInputField);
        SetInteracting(true);

        cmproperties.Borders.SetActive(true);
        helperTextScript.HighlightPrompt(helperTextScript.LeftMouseButton, true);

        if (dt != null)
        {
            dt.currentDot = cmproperties.gameObject;
        }
        SendTextToEditor(ILInputField);
        StartCoroutine(DisableImageAfterDelay(RefInputField, 0.5f));
        propertiesManager.CurrentChamber = cmproperties.gameObject;
      
        if (wasAlreadySelected && ILInputField.textComponent != null && ILInputField.text.Length > 0)
        {
            ILInputField.onFocusSelectAll = false;
            SetCharacterCursor(ILInputField);
        }
        else
        {
            ILInputField.onFocusSelectAll = true;
        }

        if (helperTextScript != null && !cmproperties.isdragging)
        {
            helperTextScript.AddHelpText(new KeyValuePair<Sprite, string>(helperTextScript.tabKey, "Next Line"));
        }
        helperTextScript.active = false;
    }

    /// <summary>
    /// Mirror of RefInputDeselect; borders stay on while the Ref field has focus.
    /// </summary>
    public void ILInputDeselect() 
    {
        if (switchingInputField) { return; }
        isILSelected = false;
        helperTextScript.active = true;
        if (cmproperties.Borders != null && !cmproperties.isSelected && !RefInputField.isFocused)
        {
            cmproperties.Borders.SetActive(false);
        }
       
        SetInteracting(false);

        StartCoroutine(EnableImageAfterDelay(RefInputField, 0.5f));
    }

    private void SetCharacterCursor(TMP_InputField inputField)
    {
        if (inputField == null || inputField.textComponent == null)
        {
            return;
        }

        TMPro.TMP_Text textComponent = inputField.textComponent;

        textComponent.ForceMeshUpdate();

        // TMP's position-to-index lookup takes a null camera for Screen Space Overlay canvases and
        // the canvas's world camera otherwise.
        Camera cam = textComponent.canvas.renderMode == RenderMode.ScreenSpaceOverlay
        ? null
        : textComponent.canvas.worldCamera;

        int characterIndex = TMP_TextUtilities.GetCursorIndexFromPosition(textComponent, Input.mousePosition, cam);
        // Clamped to a valid caret index, from 0 to the text length.
        characterIndex = Mathf.Clamp(characterIndex, 0, inputField.text.Length);

        // Setting the caret and both selection ends to one index leaves no text selected.
        inputField.caretPosition = characterIndex;
        inputField.selectionAnchorPosition = characterIndex;
        inputField.selectionFocusPosition = characterIndex;

    }

    /// <summary>
    /// The select handlers call this on the other field to hide its background Image;
    /// EnableImageAfterDelay restores it on deselect after the same delay.
    /// </summary>
    private IEnumerator DisableImageAfterDelay(TMP_InputField inputField, float delay)
    {
        yield return new WaitForSeconds(delay);
        inputField.gameObject.GetComponent<Image>().enabled = false;
    }

    private IEnumerator EnableImageAfterDelay(TMP_InputField inputField, float delay)
    {
        yield return new WaitForSeconds(delay);
        inputField.gameObject.GetComponent<Image>().enabled = true;
    }

    /// <summary>
    /// Clicking the panel body claims interaction and sets the plot tool override. Borders show
    /// only when either field has text, so an empty label stays outlined-free.
    /// </summary>
    public void BoxClick()
    {
        if (!selectionManager.is_selecttool) { return; }

        plottool.PlotInteractOverride = true;
        SetInteracting(true);

        if (RefInputField.text != string.Empty || ILInputField.text != string.Empty)
        {
            cmproperties.Borders.SetActive(true);
        }
     
    }

    /// <summary>
    /// Releases the plot tool override and this chamber's interaction claim, hides borders and
    /// clears helper prompts.
    /// </summary>
    public void BoxDeselect()
    {
        plottool.PlotInteractOverride = false;
        SetInteracting(false);

        cmproperties.Borders.SetActive(false);

        helperTextScript.ClearHelpTexts();

        
        if (helperTextScript != null)
        {
            helperTextScript.ClearHelpTexts();
        }

    }

    /// <summary>
    /// Hover is ignored outside the selection tool. It shows borders only for a label with text.
    /// </summary>
    public void Hover()
    {
        if (!selectionManager.is_selecttool) { return; }
        isHovering = true;
        plottool.PlotInteractOverride = true;
        if (RefInputField.text != string.Empty || ILInputField.text != string.Empty)
        {
            cmproperties.Borders.SetActive(true);
        }
        if (helperTextScript != null)
        { 
      
            // The "Edit / Move" prompt is added only when nothing is being dragged, edited or
            // selected, so it doesn't pile onto the editing prompts.
            if (!cmproperties.isdragging && !isRefSelected && !isILSelected && !cmproperties.isSelected)
            {

                helperTextScript.AddHelpText(new KeyValuePair<Sprite, string>(helperTextScript.LeftMouseButton, "Edit / Move"));

            }
          
     
           
        }

    }

    public void ExitHover()
    {
        
        isHovering = false;

   
        // Borders stay on while either field is being edited.
        if (!RefInputField.isFocused && !ILInputField.isFocused)
        {
            cmproperties.Borders.SetActive(false);
        }

        // The plot tool override is kept during a drag, so leaving the panel mid-drag doesn't
        // release it.
        if (!isDragging)
        {
            plottool.PlotInteractOverride = false;
        }


        if (helperTextScript != null)
        {
            // An open field keeps its help texts.
            if (isRefSelected || isILSelected)
            {
                return;
            }

            // If the pointer has left the pen canvas too, prompts are cleared; otherwise the
            // canvas's own prompts come back unless the chamber is selected.
            if (!penCanvas.ishovering)
            {
                helperTextScript.ClearHelpTexts();
                return;
            }
            if (!cmproperties.isSelected) { penCanvas.SetHelpTexts(); }
        
            
        }
    }
    //Where we send the current input text to the PM script.
    public void UpdateProperties()
    {
        // CurrentReference holds the Ref text as last pushed through this method.
        string refCurrent = RefInputField.text;

        CurrentReference = refCurrent;
        string processedRef = refCurrent;

        RefInputField.text = processedRef;

        RectTransform containerRect = GetComponent<RectTransform>();
        float textWidth = RefInputField.textComponent.GetPreferredValues().x;
        float padding = 10; 
        Vector2 newSize = containerRect.sizeDelta;
        // Width is set to the text width times 10. ResizeRectTransform below then recomputes the
        // whole panel size from both fields when they are active.
        newSize.x = textWidth * padding;

        containerRect.sizeDelta = newSize;

        ResizeRectTransform();
    }

    public void SentToPM()
    {
        // Edits are pushed only while the selection tool is active and a properties manager was
        // found; pushing also makes the borders visible.
        if (!selectionManager.is_selecttool) { return; }

        if (propertiesManager != null)
        {
            //Update our strings.
            UpdateProperties();

            if (!cmproperties.Borders.activeSelf) { cmproperties.Borders.SetActive(true); }
        }
    }

    /// <summary>
    /// Finds the text editor again if the cached reference is missing, and hands over the field
    /// only when it has text.
    /// </summary>
    public void SendTextToEditor(TMP_InputField inputfield)
    {
        if (!selectionManager.is_selecttool) { return; }

        if (textscript == null)
        {
            textscript = FindFirstObjectByType<TextEditorScript>();
        }

        if (inputfield.text != string.Empty)
        {
            textscript.SendInputField(inputfield);
        }
    }

    /// <summary>
    /// Flags an object drag on PanScript before any movement is confirmed; Drop clears it.
    /// </summary>
    public void PotentialDragEvent()
    {
        panScript.isObjectDragging = true;

    }
    /// <summary>
    /// Starts a drag. It claims PanScript's interacting object, stops panning, resets the cursor
    /// and closes any open field, so typing and moving don't overlap.
    /// </summary>
    public void Drag()
    {
        if (!selectionManager.is_selecttool) { return; }

        panScript.InteractingObj = cmproperties.gameObject;
        
        panScript.isObjectDragging = true;   
        panScript.isPanning = false;
        cursorManager.Default();
        helperTextScript.HighlightPrompt(helperTextScript.LeftMouseButton, false);

        // Recomputing bounds here also captures the grab offset from the current mouse position.
        CalculateBounds();

        if (RefInputField.isFocused) { RefInputField.DeactivateInputField(); }
        if(ILInputField.isFocused) { ILInputField.DeactivateInputField(); }

        // The drag starts only if the mouse is inside the panel's bounds.
        if (thisBounds.Contains(mousePos))
        {
            isDragging = true;
        } 
        helperTextScript.ClearHelpTexts();
    }

    /// <summary>
    /// Ends a drag and clears PanScript's drag flag and the drainage tool's hover flag, closing any
    /// open field.
    /// </summary>
    public void Drop()
    {
      
        helperTextScript.UnHighlightAll();
        cursorManager.Default();
        isDragging = false;
        panScript.isObjectDragging = false;
        // Selected == false uses Unity's object-to-bool conversion, so it holds when Selected is
        // unassigned or destroyed.
        if ((Selected == false) && !isInteracting)
        {
           
            SetInteracting(false);
        }

        if (RefInputField.isFocused) { RefInputField.DeactivateInputField(); }
        if (ILInputField.isFocused) { ILInputField.DeactivateInputField(); }
        dt.ChamberHovering = false;
    }

    /// <summary>
    /// Makes both fields editable with their backgrounds hidden, then focuses the Ref field unless
    /// it already has focus.
    /// </summary>
    public void SelectReferences()
    {
        if (!selectionManager.is_selecttool) { return; }
        RefInputField.enabled = true;
        ILInputField.enabled = true;
      
        RefInputField.gameObject.GetComponent<Image>().enabled = false;
        ILInputField.gameObject.GetComponent<Image>().enabled = false;
        RefInputField.interactable = true;
        ILInputField.interactable = true;
        if (!RefInputField.isFocused)
        {
            RefInputField.ActivateInputField();
        }
   

    }
    


    public void Update()
    {
       

        // The mouse world position is refreshed every frame, before the drag and bounds code read
        // it.
        mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);

        if (isDragging)
        {
            // Leaving the selection tool mid-drag freezes the panel and skips the rest of this
            // frame, including bounds and key handling.
            if (!selectionManager.is_selecttool) { return; }
            //Mouse up detector shorthand. 
            if (Input.GetMouseButtonUp(0)) 
            {
                isDragging = false;
               
            }
            // The panel still moves on the frame the button is released. For example, mouse (5, 3)
            // plus offset (-1, 2) gives (4, 5), and then each axis is clamped to the Area's
            // bounds.
            Vector3 targetPosition = mousePos + offset;
            
            //Clamp object to the panners area rect transform.
            targetPosition.x = Mathf.Clamp(targetPosition.x, areaBounds.xMin, areaBounds.xMax);
            targetPosition.y = Mathf.Clamp(targetPosition.y,areaBounds.yMin, areaBounds.yMax);
         
            gameObject.transform.position = targetPosition;
        }

        // Bounds are recomputed only when either RectTransform reports a change; the flags are
        // reset so the next change is noticed.
        if (areaRectTransform.hasChanged || thisrect.hasChanged)
        {
            CalculateBounds();
            areaRectTransform.hasChanged = false;
            thisrect.hasChanged = false;
        }

        if (Input.GetKeyDown(KeyCode.Tab) || Input.GetKeyDown(KeyCode.Return))
        {
            helperTextScript.HighlightPrompt(helperTextScript.tabKey, true);
            if (RefInputField.isFocused)
            {
                // From Ref, focus moves to IL only when either field has text; from IL it always
                // returns to Ref.
                if (!string.IsNullOrEmpty(RefInputField.text) || !string.IsNullOrEmpty(ILInputField.text))
                {

                    // One switch runs at a time; a new key press cancels a pending one.
                    if (tabCoroutine != null)
                    {
                        StopCoroutine(tabCoroutine);
                    }
                    tabCoroutine = StartCoroutine(SwitchInputFieldAfterDelay(RefInputField, ILInputField));
                    isRefSelected = false;
                    isILSelected = true;
                    // Returning skips the IL check below for this key press.
                    return;
                }
              
            }

            if (ILInputField.isFocused)
            {

                if (tabCoroutine != null)
                {
                    StopCoroutine(tabCoroutine);
                }
                tabCoroutine = StartCoroutine(SwitchInputFieldAfterDelay(ILInputField, RefInputField));
                isRefSelected = true;
                isILSelected = false;
            }

        }
      
       
    }
    //Tab feature for properties panel.
    private IEnumerator SwitchInputFieldAfterDelay(TMP_InputField from, TMP_InputField to)
    {
        // The deactivation of the source field runs as soon as the coroutine starts, inside the
        // flag, so the deselect handlers it may trigger return early.
        switchingInputField = true;

        from.DeactivateInputField(false);

        // Waits two frames before the target field is enabled and focused.
        yield return null;
        yield return null;

        // Enable and focus 'to'
        to.interactable = true;
        to.enabled = true;
        to.ActivateInputField();

        // Measures at the end of the frame so a freshly focused, empty IL field is counted in the
        // height.
        ResizeRectTransform(true);
        switchingInputField = false;
        tabCoroutine = null;
        // After one more frame, shows borders, hands the new field to the text editor and adds the
        // tab prompt again.
        yield return null;
        cmproperties.Borders.SetActive(true);
        textscript.SendInputField(to);
        if (helperTextScript != null && !cmproperties.isdragging)
        {
            helperTextScript.AddHelpText(new KeyValuePair<Sprite, string>(helperTextScript.tabKey, "Next Line"));
        }


    }

    /// <summary>
    /// Renames the chamber's GameObject to the Ref text when that text is non-empty and differs
    /// from the current name.
    /// </summary>
    public void SetChamberObjName()
    {
        if (RefInputField.text != string.Empty)
        { 
            if (cmproperties.gameObject.name != RefInputField.text) { cmproperties.gameObject.name = RefInputField.text; }
        }
    }

    /// <summary>
    /// Refreshes both bounds rects and the drag offset from the latest mouse position.
    /// </summary>
    private void CalculateBounds()
    {
        thisBounds = GetWorldBounds(thisrect); // Get bounds for the object
        areaBounds = GetWorldBounds(areaRectTransform); // Get bounds for the area
        offset = gameObject.transform.position - mousePos;
    }

    /// <summary>
    /// GetWorldCorners fills the corners bottom-left, top-left, top-right, bottom-right, so corners
    /// 0 and 2 span the rect. Both are converted with a null camera before the Rect is built.
    /// </summary>
    Rect GetWorldBounds(RectTransform rectTransform)
    {
        Vector3[] corners = new Vector3[4];
        rectTransform.GetWorldCorners(corners); // Get world corners of the RectTransform
        Vector2 bottomLeft = RectTransformUtility.WorldToScreenPoint(null, corners[0]);
        Vector2 topRight = RectTransformUtility.WorldToScreenPoint(null, corners[2]);

        return new Rect(
            bottomLeft.x,
            bottomLeft.y,
            topRight.x - bottomLeft.x,
            topRight.y - bottomLeft.y
        );
    }

    /// <summary>
    /// Passing true always takes PanScript's InteractingObj for this chamber.
    /// </summary>
    private void SetInteracting(bool isInteracting)
    {

        if (isInteracting)
        {
            // This panel is claiming interaction
            panScript.InteractingObj = cmproperties.gameObject;
     
            this.isInteracting = true;
        }

        else
        {

            // Only this chamber's own claim is released. If another object has taken
            // InteractingObj, both it and isInteracting are left unchanged.
            if (panScript.InteractingObj == cmproperties.gameObject)
            {

                panScript.InteractingObj = null;
             

                this.isInteracting = false;
            }
          
          
        }
    }
}
