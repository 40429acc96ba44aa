/*
 * Drives a text-formatting panel that works in one of two modes, chosen by whether
 * CurrentInputField is null: it edits one selected TMP input field, or it edits the global
 * defaults that SetTextToGlobal later copies onto empty fields. SendInputField selects a field and
 * reads its size, style bits, color and highlight into the current-settings fields, then mirrors
 * them onto the panel buttons. The Bold, Italic, Underline and Highlight click handlers flip a
 * flag, and ApplyStyles rebuilds the field's font style from all three style flags. For color,
 * TextColorClick or HighlightColorClick opens the shared picker and sets which mode is active.
 * Update then copies the picker's color every frame, and RevertColor restores the color saved in
 * prevcol. Where a highlight is stored depends on the field's tag: ChamberText uses its
 * grandparent's PropertiesScript.Selected image, DefectLabel uses DefectScript.TextBoxFill, and
 * any other tag uses the field's own Image alpha.
 */
using UnityEngine;
using TMPro;
using Ookii.Dialogs;
using UnityEngine.UI;
using System.Globalization;

/// <summary>
/// SendInputField reads ShapeEditorScript with gameObject.GetComponent, so this component must sit
/// on the same GameObject as a ShapeEditorScript.
/// </summary>
public class TextEditorScript : MonoBehaviour
{
    /// <summary>
    /// Found by a scene search in Start and may be null, which is why OpenTextEditor checks it
    /// before hiding the shape editor.
    /// </summary>
    ShapeEditorScript shapeEditor;

    /// <summary>
    /// While toolbar.EditPrompt is active, OpenTextEditor and SendInputField both do nothing.
    /// </summary>
    Toolbar toolbar;

    /// <summary>
    /// May still be null after Start, so SendInputField searches for it again before marking
    /// unsaved changes.
    /// </summary>
    SaveManager saveManager;

    [Header("")]
    public GameObject TextEditor_;
    public CustomToggle TextTabToggle;

    /// <summary>
    /// One picker serves both text color and highlight color; textcoloractive and
    /// HighlightColorActive decide which one Update writes its colour to.
    /// </summary>
    public ColorSelector colorPicker;
    /// <summary>
    /// The active state of Content is the panel's open/closed test in ToggleTextEditor and
    /// CloseTab.
    /// </summary>
    public GameObject Content;
    [Header("Content")]
    public TMP_InputField TextSize;    
    public TextMeshProUGUI BoldOption;
    public TextMeshProUGUI ItalicOption;
    public TextMeshProUGUI UnderlineOption;
    public TextMeshProUGUI HighlightOption;
    public Image TextColorPreview;
    /// <summary>
    /// The Image on its first child is the highlight colour swatch, and SetOption shows or hides
    /// this object together with the highlight button's state.
    /// </summary>
    public GameObject Highlightcol;

    [Header("")]
    public TMP_InputField CurrentInputField;
    public TextMeshProUGUI tabText;

    /// <summary>
    /// Checked by OpenTextEditor and SendInputField; this class only ever sets it to true.
    /// </summary>
    public bool editorReady = true;
    [Header("Current Settings")]
    public float fontSize;
    public Color TextColor = new Color(0, 0, 0);
    public Color highlightColor = Color.yellow;
    public bool isBold;
    public bool isItalic;
    public bool isUnderline;
    public bool isHighlight;

    [Header("Global Settings")]
    public string globalFontSize = "10px";
    public Color globalTextColour = new Color(0, 0, 0);
    public Color globalHighlightColour = Color.yellow;
    public bool global_isBold;
    public bool global_isItalic;
    public bool global_isUnderline;
    public bool global_isHighlight;

    private PenCanvas pencanvas;
    /// <summary>
    /// Colour saved when a picker is opened for a selected field, and written back by RevertColor.
    /// </summary>
    private Color prevcol;
    /// <summary>
    /// After TextColorClick or HighlightColorClick, only one of these two flags is true; CloseTab
    /// and RevertColor clear them.
    /// </summary>
    private bool textcoloractive;
    private bool HighlightColorActive;

    /// <summary>
    /// Looks up the collaborators, then starts in global mode with the toggle off, the picker
    /// hidden and the editor root visible.
    /// </summary>
    public void Start()
    {
        pencanvas = FindFirstObjectByType<PenCanvas>();
        shapeEditor = FindFirstObjectByType<ShapeEditorScript>();
        toolbar = FindFirstObjectByType<Toolbar>();
        saveManager = FindFirstObjectByType<SaveManager>();
        TextTabToggle.isOn = false;
        // The toggle's arrow is refreshed by hand after isOn changes.
        TextTabToggle.UpdateArrowRotation();

        colorPicker.gameObject.transform.gameObject.SetActive(false);
        TextEditor_.SetActive(true);
        tabText.text = "Global Text";
        editorReady = true;
    }
    void OnDestroy()
    {
        StopAllCoroutines();
    }
    /// <summary>
    /// Drops the selection so later edits go to the globals, and collapses Content while leaving
    /// the editor root visible, because hideTab is false.
    /// </summary>
    public void OnDeselect()
    {
        if (CurrentInputField != null)
        {
            CurrentInputField = null; // Ensure no input field remains active
        }
        CloseTab(false);
    }
    /// <summary>
    /// Uses the visibility of Content as the current state; SetIsOnWithoutNotify changes the toggle
    /// without firing its value-changed listeners, so this handler is not re-entered.
    /// </summary>
    public void ToggleTextEditor()
    {
        Debug.Log("Toggle Text Editor!");
        // If the content is already open, close it and revert the toggle
        if (Content.gameObject.activeSelf)
        {
            CloseTab(false);
            TextTabToggle.SetIsOnWithoutNotify(false);
            TextTabToggle.UpdateArrowRotation();
        }
        else
        {
            OpenTextEditor(); // Call the function if the content isn't active
            TextTabToggle.SetIsOnWithoutNotify(true);
            TextTabToggle.UpdateArrowRotation();
        }
    }
    /// <summary>
    /// In global mode the panel controls are reset to the global values; with a field selected they
    /// are left alone, so SendInputField can fill them from that field.
    /// </summary>
    public void OpenTextEditor()
    {
        if (!toolbar.EditPrompt.activeSelf && editorReady)
        {
            StopAllCoroutines();
            TextEditor_.SetActive(true);
            if (shapeEditor != null)
            {
                shapeEditor.HideShapeEditor(); // Hide shape editor when opening text editor
            }
            Content.SetActive(true);
            TextTabToggle.SetIsOnWithoutNotify(true);
            TextTabToggle.UpdateArrowRotation();
            // Only update globals if no input field is selected
            if (CurrentInputField == null)
            {
                // Revert to intial values of default settings
                TextSize.text = globalFontSize;
                TextColorPreview.color = globalTextColour;
                SetOption(global_isBold, BoldOption.gameObject);
                SetOption(global_isItalic, ItalicOption.gameObject);
                SetOption(global_isUnderline, UnderlineOption.gameObject);
                SetOption(global_isHighlight, HighlightOption.gameObject);
            }
        }
    }
    /// <summary>
    /// With hideTab true it also hides the editor root, even when Content is already closed;
    /// otherwise it acts only while Content is open.
    /// </summary>
    public void CloseTab(bool hideTab)
    {
        if (Content.activeSelf || hideTab)
        {
            if (hideTab)
            {
                TextEditor_.SetActive(false);
            }
            colorPicker.transform.gameObject.SetActive(false);
            // Both color modes are cleared so Update stops pushing picker colors into a field.
            textcoloractive = false;
            HighlightColorActive = false;
            Content.SetActive(false);
            TextTabToggle.SetIsOnWithoutNotify(false);
            TextTabToggle.UpdateArrowRotation();
            tabText.text = "Global Text";
            // Reset so a later highlight uses the global color until UpdateHighlightColor reads a
            // field's own color.
            highlightColor = globalHighlightColour; 
        }
    }
    /// <summary>
    /// Entry point when a field gains focus. A field with text has its formatting read into the
    /// panel, while an empty field has the global defaults written into it.
    /// </summary>
    public void SendInputField(TMP_InputField inputField)
    {
        if (toolbar.EditPrompt.activeSelf)
        {
            return;
        }
        else if (!editorReady)
        {
            return;
        }
        // Set the current input field to the one passed in
        CurrentInputField = inputField;

        // Open the text editor if it's not already open
        OpenTextEditor();

        tabText.text = "Edit Text";

        // Hide shape editor when text is selected
        gameObject.GetComponent<ShapeEditorScript>().CurrentShape = null;

        // A null argument leaves the panel in global mode with the global values that
        // OpenTextEditor loaded, even though the tab label reads "Edit Text".
        if (CurrentInputField != null)
        {
            // Check if the text component is not empty
            if (CurrentInputField.text != string.Empty)
            {
                // Update the variables based on the current input field
                fontSize = CurrentInputField.textComponent.fontSize;
                // Each flag is one bit of the style mask: a field styled Bold|Underline gives
                // isBold and isUnderline true and isItalic false.
                isBold = (CurrentInputField.textComponent.fontStyle & FontStyles.Bold) != 0;
                isItalic = (CurrentInputField.textComponent.fontStyle & FontStyles.Italic) != 0;
                isUnderline = (CurrentInputField.textComponent.fontStyle & FontStyles.Underline) != 0;
                TextColor = CurrentInputField.textComponent.color;
                // Must run before isHighlight is used below, because it sets isHighlight and
                // highlightColor from wherever this field's tag stores the highlight.
                UpdateHighlightColor();  // Call this method after determining highlight state
                TextColorPreview.color = TextColor;

                if (colorPicker != null)
                {
                    colorPicker.SetColor(TextColor, true);
                }

                // UpdateHighlightColor does not set isHighlight for DefectLabel fields, so they
                // are always shown as highlighted here.
                if (CurrentInputField.gameObject.tag == "DefectLabel")
                {
                    isHighlight = true;
                }

                // Update UI elements
                UpdateBoldOption();
                UpdateItalicOption();
                UpdateUnderlineOption();
                SetOption(isHighlight, HighlightOption.gameObject);

                if (CurrentInputField.gameObject.CompareTag("ChamberText"))
                {
                    // ChamberText fonts are stored at ten times the shown size, and SetTextSize
                    // multiplies by 10 again: a stored 120 is shown as "12px".
                    fontSize /= 10f;
                }

                // Clamp font size to valid range and format it
                float FormatFontsize = Mathf.Clamp(fontSize, 1, 999);
                // Whole sizes show no decimal and fractional sizes show one: 12 gives "12px", 12.4
                // gives "12.4px", and 0.5 is clamped to "1px".
                TextSize.text = (FormatFontsize % 1 == 0) ? FormatFontsize.ToString("F0") + "px" : FormatFontsize.ToString("F1") + "px";
                if (saveManager == null)
                {
                    saveManager = FindFirstObjectByType<SaveManager>(); // Assign instance
                }
                // Selecting a non-empty field is counted as a change for the save manager.
                if (saveManager != null)
                {
                    saveManager.hasUnsavedChanges = true;   // Set to true if an object is changed / moved / added / removed
                }
            }
            else
            {
                // An empty field gets the global size, color, styles and highlight applied to it.
                SetTextToGlobal(CurrentInputField);
            }
        }
    }
    /// <summary>
    /// Sets isHighlight and highlightColor according to the field's tag. Selected being active on a
    /// ChamberText's grandparent counts as highlighted. For other tags except DefectLabel, an Image
    /// with nonzero alpha counts as highlighted; with no Image, isHighlight keeps its old value.
    /// For a DefectLabel only the color is read, from TextBoxFill.
    /// </summary>
    private void UpdateHighlightColor()
    {
        if (CurrentInputField.gameObject.CompareTag("ChamberText"))
        {
            // The null-conditional chain gives a null script, not an exception, when the parent or
            // grandparent is missing; that case counts as not highlighted.
            PropertiesScript propertiesScript = CurrentInputField.gameObject.transform.parent?.parent?.GetComponent<PropertiesScript>();
            if(propertiesScript != null)
            {
                if (propertiesScript.Selected.activeSelf)
                {
                    isHighlight = true;
                    highlightColor = propertiesScript.Selected.gameObject.GetComponent<Image>().color;
                    Highlightcol.transform.GetChild(0).GetComponent<Image>().color = highlightColor;
                }
                else
                {
                    isHighlight = false;
                }
            }
            else
            {
                isHighlight = false;
            }
        }


        else if (CurrentInputField.gameObject.tag != "DefectLabel")
        {
            Image imageComponent = CurrentInputField.gameObject.GetComponent<Image>();
            if (imageComponent != null)
            {
                Color imageColor = imageComponent.color;
                // SetHighlightStyle marks "off" with fully transparent black, so alpha 0 is the
                // test for no highlight.
                isHighlight = imageColor.a != 0;
                if (isHighlight)
                {
                    highlightColor = imageComponent.color;
                    Highlightcol.transform.GetChild(0).GetComponent<Image>().color = highlightColor;
                }
            }
        }
        else
        {
            Image imageComponent = CurrentInputField.transform.parent.gameObject.GetComponent<DefectScript>().TextBoxFill.GetComponent<Image>();
            highlightColor = imageComponent.color;
        }
           
    }
    /// <summary>
    /// The button label takes on the style itself as a visual cue, and SetOption adds the selected
    /// or unselected button colors.
    /// </summary>
    private void UpdateBoldOption()
    {
        BoldOption.fontStyle = isBold ? FontStyles.Bold : FontStyles.Normal;
        SetOption(isBold, BoldOption.gameObject);
    }

    private void UpdateItalicOption()
    {
        // Italic is shown by swapping the label text rather than changing its font style.
        ItalicOption.text = isItalic ? "/" : "I";
        SetOption(isItalic, ItalicOption.gameObject);
    }

    private void UpdateUnderlineOption()
    {
        UnderlineOption.fontStyle = isUnderline ? FontStyles.Underline : FontStyles.Normal;
        SetOption(isUnderline, UnderlineOption.gameObject);
    }

    /// <summary>
    /// Always reads the size from the panel's TextSize text, never from the input's own text, and
    /// normalises it to a single "px" suffix: "14 px" becomes "14" and then "14px". A null input
    /// makes the text the new global size.
    /// </summary>
    public void SetTextSize(TMP_InputField input)
    {
        if (TextSize != null)
        {
            string sanitizedInput = TextSize.text.Replace("px", "").Trim();
            // Written back before parsing, so even unparseable text ends up with the suffix.
            TextSize.text = sanitizedInput + "px"; // Normalize input field text

            if(input != null)
            {
                // Parses with the current culture, whereas GetGlobalFontSize parses invariantly.
                if (float.TryParse(sanitizedInput, out float parsedFontSize))
                {
                    if (input.gameObject.CompareTag("ChamberText"))
                    {

                        // Undoes the divide-by-10 shown in SendInputField: "12px" is applied as
                        // 120.
                        parsedFontSize *= 10f;

                        // The grandparent's PropertiesScript is resized here, before the new size
                        // is set, and again below, after it.
                        input.transform.parent.transform.parent
                             .GetComponent<PropertiesScript>()
                             .ResizeRectTransform(false);
                    }

                    input.textComponent.fontSize = parsedFontSize;
                    // Each tag's owner recalculates its layout after the size change. The tag
                    // checks are independent ifs, and each owner lookup except the first is
                    // null-checked.
                    if (input.gameObject.CompareTag("TextBox"))
                    {
                        var textBoxScript = input.gameObject.transform.parent.GetComponent<TextBoxScript>();
                        if(textBoxScript != null)
                        {
                            textBoxScript.UpdateSize();
                        }
                    }
                    if (input.gameObject.CompareTag("ChamberText"))
                    {
                        var propertiesScript = input.gameObject.transform.parent.parent.GetComponent<PropertiesScript>();
                        if (propertiesScript != null)
                        {
                            propertiesScript.ResizeRectTransform(false);
                        }
                    }
                    if (input.gameObject.CompareTag("LineText"))
                    {
                        // For LineText the owner is the grandparent's ReferenceScript, whose
                        // overlay is refreshed.
                        var referenceScript = input.gameObject.transform.parent.parent.GetComponent<ReferenceScript>();
                        if (referenceScript != null)
                        {
                            referenceScript.UpdateOverlay();
                        }

                    }
                    if (input.gameObject.CompareTag("DefectLabel"))
                    {
                        var defectScript = input.gameObject.transform.parent.GetComponent<DefectScript>();
                        if (defectScript != null)
                        {
                            defectScript.UpdateSize();
                        }
                    }
                    if (input.gameObject.CompareTag("Dimension"))
                    {
                        var textInputScript = input.gameObject.GetComponent<TextInputScript>();
                        if (textInputScript != null)
                        {
                            textInputScript.UpdateSize();
                        }
                    }
                }
                else
                {
                    // The field keeps its old size, though TextSize has already been rewritten
                    // with "px".
                    Debug.LogError("Failed to parse font size from TextSize.text.");
                }
            }
            else
            {
                // Stored with its "px" suffix, in the same form the panel shows.
                globalFontSize = TextSize.text;
            }
        }
    }

    /// <summary>
    /// Panel callback for typed sizes; in global mode CurrentInputField is null, so SetTextSize
    /// updates globalFontSize.
    /// </summary>
    public void OnSizeTextInput()
    {
        SetTextSize(CurrentInputField);
    }
    /// <summary>
    /// Steps up by 2 to the next even size. "12px" gives 14; "11px" gives 13, which RoundToEven
    /// makes 14; "12.6px" rounds to 13, plus 2 is 15, and that becomes 16.
    /// </summary>
    public void IncreaseSize()
    {
        // Text that is not a number leaves everything unchanged.
        if (!float.TryParse(TextSize.text.Replace("px", "").Trim(), out float fontSizeValue)) { return; }
        int roundedTo2 = RoundToEven(Mathf.Round(fontSizeValue) + 2);
        TextSize.text = roundedTo2.ToString() + "px";

        if (CurrentInputField != null)
            SetTextSize(CurrentInputField);
        else
            globalFontSize = TextSize.text;
    }


    /// <summary>
    /// Steps down by 2 to an even size, never below 0. "12px" gives 10; "11px" gives 9, which
    /// becomes 10; "1px" gives -1, which RoundToEven makes 0.
    /// </summary>
    public void DecreaseSize()
    {
        if (!float.TryParse(TextSize.text.Replace("px", "").Trim(), out float fontSizeValue)) { return; }
        int roundedDown = RoundToEven(Mathf.Round(fontSizeValue) - 2);
        // "0px" would give -2 without this clamp.
        roundedDown = Mathf.Max(roundedDown, 0); // Clamps to at least 0

        TextSize.text = roundedDown.ToString() + "px";

        if (CurrentInputField != null)
            SetTextSize(CurrentInputField);
        else
            globalFontSize = TextSize.text;
    }


    /// <summary>
    /// An odd rounded value moves by one toward the original value. Callers pass whole numbers, so
    /// for them odd values always move up: 13 becomes 14. A fractional 2.6 rounds to 3, and since 3
    /// &gt; 2.6 it becomes 2.
    /// </summary>
    private int RoundToEven(float value)
    {
        int rounded = Mathf.RoundToInt(value);
        if (rounded % 2 != 0)
        {
            rounded += (rounded > value) ? -1 : 1;
        }
        return rounded;
    }

    /// <summary>
    /// Switches to text-color mode and toggles the picker: it opens if hidden and closes if shown.
    /// With a field selected, that field's current color is saved for RevertColor and the picker
    /// opens at the colour preview. In global mode it opens at the origin without saving prevcol.
    /// </summary>
    public void TextColorClick()
    {
        HighlightColorActive = false;
        textcoloractive = true;
        if (CurrentInputField != null)
        {
            Color colorpalette = CurrentInputField.textComponent.color;
            prevcol = colorpalette;
            Vector3 screenPosition = Camera.main.WorldToScreenPoint(CurrentInputField.transform.position);
            screenPosition.z = 0;

            if (!colorPicker.gameObject.activeSelf)
            {
                Vector3 textcolouroption = TextColorPreview.transform.position;
                colorPicker.OpenColorPicker(textcolouroption, colorpalette, false);
            }
            else
            {
                colorPicker.gameObject.SetActive(false);
            }
        }
        else
        {
            Color colorpalette = TextColorPreview.color;
            if (!colorPicker.gameObject.activeSelf)
            {
                colorPicker.OpenColorPicker(Vector3.zero, colorpalette, false);
            }
            else
            {
                colorPicker.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Switches to highlight mode and toggles the picker. With a field selected, highlightColor is
    /// saved for RevertColor and the picker opens at the field's screen position. In global mode it
    /// opens at the highlight button's local position, starting from the global highlight colour.
    /// </summary>
    public void HighlightColorClick()
    {
        HighlightColorActive = true;
        textcoloractive = false;

        if (CurrentInputField != null)
        {
            prevcol = highlightColor;
            Vector3 screenPosition = Camera.main.WorldToScreenPoint(CurrentInputField.transform.position);
            // Only x and y matter for placing the picker, so depth is dropped.
            screenPosition.z = 0;
            // The swatch is updated to the current highlight before the picker starts changing it.
            Highlightcol.transform.GetChild(0).GetComponent<Image>().color = highlightColor;

            if (!colorPicker.gameObject.activeSelf)
            {
                colorPicker.OpenColorPicker(screenPosition, highlightColor, false);
            }
            else
            {
                colorPicker.gameObject.SetActive(false);
            }

        }
        else
        {
            Highlightcol.transform.GetChild(0).GetComponent<Image>().color = globalHighlightColour;
            if (!colorPicker.gameObject.activeSelf)
            {
                colorPicker.OpenColorPicker(HighlightOption.gameObject.transform.localPosition, globalHighlightColour, false);
            }
            else
            {
                colorPicker.gameObject.SetActive(false);
            }
        }

    }

    /// <summary>
    /// Undoes whichever color mode is active by writing prevcol back to every place Update changed,
    /// and clears that mode so Update stops overwriting it.
    /// </summary>
    public void RevertColor()
    {
        if (textcoloractive)
        {
            textcoloractive = false;
            if (CurrentInputField != null)
            {
                CurrentInputField.textComponent.color = prevcol;
            }
            TextColor = prevcol;
            TextColorPreview.color = prevcol;
        }
        if (HighlightColorActive)
        {
            HighlightColorActive = false;
            if (CurrentInputField != null)
            {
                // Clear the 'Selected' state for PropertiesScript
                if (CurrentInputField.gameObject.tag == "ChamberText")
                {
                    // For ChamberText the highlight lives on the grandparent's Selected image, so
                    // that image is shown again with the saved color.
                    PropertiesScript propertiesScript = CurrentInputField.gameObject.transform.parent.transform.parent.gameObject.GetComponent<PropertiesScript>();
                    if (propertiesScript != null)
                    {
                        propertiesScript.Selected.SetActive(true);
                        propertiesScript.Selected.GetComponent<Image>().color = prevcol;
                    }
                }
                else if (CurrentInputField.gameObject.tag == "DefectLabel")
                {
                    CurrentInputField.transform.parent.gameObject.GetComponent<DefectScript>().TextBoxFill.transform.gameObject.GetComponent<Image>().color = prevcol;
                }
                else
                {
                    CurrentInputField.gameObject.GetComponent<Image>().color = prevcol;
                }
            }
            Highlightcol.transform.GetChild(0).GetComponent<Image>().color = prevcol;
        }
    }

    /// <summary>
    /// While the picker is visible, its selectedCol is copied into the target every frame. In text
    /// mode that is the preview plus either the field or the global text colour. In highlight mode
    /// it is the swatch plus either the tag-specific highlight store or the global highlight
    /// colour.
    /// </summary>
    public void Update()
    {
        if (textcoloractive && colorPicker.transform.gameObject.activeSelf && colorPicker != null)
        {
            Color SelectedTextCol = colorPicker.selectedCol;
            TextColorPreview.color = SelectedTextCol;
            if (CurrentInputField != null)
            {
                TextColor = SelectedTextCol;
                CurrentInputField.textComponent.color = SelectedTextCol;
            }
            else
            {
                globalTextColour = SelectedTextCol;
            }
        }
        if (HighlightColorActive && colorPicker.transform.gameObject.activeSelf && colorPicker != null)
        {
            Color SelectedHighlightCol = colorPicker.selectedCol;
            Highlightcol.transform.GetChild(0).GetComponent<Image>().color = SelectedHighlightCol;
            if (CurrentInputField != null)
            {
                highlightColor = SelectedHighlightCol;
                // ChamberText and DefectLabel keep their highlight on another object, and every
                // other tag uses the field's own Image.
                if (CurrentInputField.gameObject.tag == "ChamberText" || CurrentInputField.gameObject.tag == "DefectLabel")
                {
                    if (CurrentInputField.gameObject.tag == "ChamberText")
                    {
                        PropertiesScript propertiesScript = CurrentInputField.gameObject.transform.parent.transform.parent.gameObject.GetComponent<PropertiesScript>();
                        if (propertiesScript != null)
                        {
                            propertiesScript.Selected.SetActive(true);
                            propertiesScript.Selected.GetComponent<Image>().color = SelectedHighlightCol;
                        }
                    }
                    else if (CurrentInputField.gameObject.tag == "DefectLabel")
                    {
                        CurrentInputField.transform.parent.gameObject.GetComponent<DefectScript>().TextBoxFill.transform.gameObject.GetComponent<Image>().color = SelectedHighlightCol;

                    }
                }
                else
                {
                    CurrentInputField.gameObject.GetComponent<Image>().color = SelectedHighlightCol;
                }
            }
            else
            {
                globalHighlightColour = SelectedHighlightCol;
            }
            
        }
    }

    /// <summary>
    /// With a field selected the bold flag is toggled and applied to it. Otherwise only the global
    /// flag changes, and it reaches fields later through SetTextToGlobal.
    /// </summary>
    public void BoldClick()
    {
        if (CurrentInputField != null)
        {
            ToggleStyle(ref isBold, BoldOption.gameObject, SetBold, SetNormal);
        }
        else
        {
            global_isBold = !global_isBold;
            SetOption(global_isBold, BoldOption.gameObject);
        }
    }

    public void ItalicClick()
    {
        if (CurrentInputField != null)
        {
            ToggleStyle(ref isItalic, ItalicOption.gameObject, SetItalic, UnsetItalic);
        }
        else
        {
            global_isItalic = !global_isItalic;
            SetOption(global_isItalic, ItalicOption.gameObject);
        }
    }

    public void UnderlineClick()
    {
        if (CurrentInputField != null)
        {
            ToggleStyle(ref isUnderline, UnderlineOption.gameObject, SetUnderline, UnsetUnderline);
        }
        else
        {
            global_isUnderline = !global_isUnderline;
            SetOption(global_isUnderline, UnderlineOption.gameObject);
        }
    }

    /// <summary>
    /// The swatch is synced first so that, if the highlight turns on, it shows the color about to
    /// be applied.
    /// </summary>
    public void HighlightClick()
    {
        if (CurrentInputField != null)
        {
            Highlightcol.transform.GetChild(0).GetComponent<Image>().color = highlightColor;
            ToggleStyle(ref isHighlight, HighlightOption.gameObject, SetHighlight, UnsetHighlight);
        }
        else
        {
            Highlightcol.transform.GetChild(0).GetComponent<Image>().color = globalHighlightColour;
            global_isHighlight = !global_isHighlight;
            SetOption(global_isHighlight, HighlightOption.gameObject);
        }
    }

    /// <summary>
    /// styleFlag is only read to choose the action. The apply and remove actions write the matching
    /// field themselves, and SetOption then recolors the button to the new state.
    /// </summary>
    private void ToggleStyle(ref bool styleFlag, GameObject option, System.Action applyStyle, System.Action removeStyle)
    {
        if (styleFlag)
        {
            removeStyle();
            SetOption(false, option);
        }
        else
        {
            applyStyle();
            SetOption(true, option);
        }
    }

    private void SetBold() => SetFontStyle(ref isBold, FontStyles.Bold);
    private void SetNormal() => UnsetFontStyle(ref isBold, FontStyles.Bold);

    private void SetItalic() => SetFontStyle(ref isItalic, FontStyles.Italic);
    private void UnsetItalic() => UnsetFontStyle(ref isItalic, FontStyles.Italic);

    private void SetUnderline() => SetFontStyle(ref isUnderline, FontStyles.Underline);
    private void UnsetUnderline() => UnsetFontStyle(ref isUnderline, FontStyles.Underline);

    private void SetHighlight() => SetHighlightStyle(true, CurrentInputField);
    private void UnsetHighlight() => SetHighlightStyle(false, CurrentInputField);

    /// <summary>
    /// After the flag is set, ApplyStyles rebuilds the field's whole style mask from the three
    /// flags.
    /// </summary>
    private void SetFontStyle(ref bool styleFlag, FontStyles style)
    {
        styleFlag = true;
        ApplyStyles(CurrentInputField);
    }

    private void UnsetFontStyle(ref bool styleFlag, FontStyles style)
    {
        styleFlag = false;
        ApplyStyles(CurrentInputField);
    }

    /// <summary>
    /// For ChamberText, highlighting shows or hides the grandparent's Selected object, colored with
    /// highlightColor. For any other tag, including DefectLabel, the field's own Image is enabled
    /// and colored, or set to transparent black to turn it off. Styles are reapplied at the end.
    /// </summary>
    private void SetHighlightStyle(bool active, TMP_InputField input)
    {
        isHighlight = active;

        // Fetched up front but used only in the branches for tags other than ChamberText.
        var imageComponent = input.gameObject.GetComponent<Image>();

        if (active)
        {
            if (input.gameObject.tag == "ChamberText")
            {
                PropertiesScript propertiesScript = input.gameObject.transform.parent?.parent?.GetComponent<PropertiesScript>();
                if (propertiesScript != null)
                {
                    propertiesScript.Selected.SetActive(true);
                    propertiesScript.Selected.GetComponent<Image>().color = highlightColor;
                }
            }
            else
            {
                imageComponent.enabled = true;
                imageComponent.color = highlightColor;
            }
        }
        else
        {
            if (input.gameObject.tag == "ChamberText")
            {
                PropertiesScript propertiesScript = input.gameObject.transform.parent?.parent?.GetComponent<PropertiesScript>();
                if (propertiesScript != null)
                {
                    propertiesScript.Selected.SetActive(false);
                }
            }
            else
            {
                Color clearColor = Color.black;
                clearColor.a = 0f;
                imageComponent.color = clearColor;
            }
        }
        ApplyStyles(input);
    }

    /// <summary>
    /// Rebuilds the style from the flags rather than toggling single bits: isBold and isUnderline
    /// give Bold|Underline, and Normal adds nothing. Then the panel labels are refreshed and a
    /// parent TextBoxScript, if present, is resized.
    /// </summary>
    private void ApplyStyles(TMP_InputField input)
    {
        var fontstyle = FontStyles.Normal;

        fontstyle |= isBold ? FontStyles.Bold : FontStyles.Normal;
        fontstyle |= isItalic ? FontStyles.Italic : FontStyles.Normal;
        fontstyle |= isUnderline ? FontStyles.Underline : FontStyles.Normal;

        input.textComponent.fontStyle = fontstyle;

        UpdateFormattingUI();
        var textBoxScript = input.transform.parent.GetComponent<TextBoxScript>();
        if (textBoxScript != null)
        {
            textBoxScript.UpdateSize();
        }
    }

    private void UpdateFormattingUI()
    {
        BoldOption.fontStyle = isBold ? FontStyles.Bold : FontStyles.Normal;
        ItalicOption.text = isItalic ? "/" : "I";
        UnderlineOption.fontStyle = isUnderline ? FontStyles.Underline : FontStyles.Normal;
    }

    /// <summary>
    /// Makes the field current and copies every global setting onto it. TextBox fields keep their
    /// own size.
    /// </summary>
    public void SetTextToGlobal(TMP_InputField inputfield)
    {
        CurrentInputField = inputfield;

        if (inputfield != null)
        {
            if (inputfield.gameObject.tag != "TextBox")
            {
                // SetTextSize reads the panel text, not its argument, so the global size must be
                // placed there first.
                TextSize.text = globalFontSize;
                SetTextSize(inputfield);
            }

            // Reset character style
            TextColorPreview.color = globalTextColour;
            inputfield.textComponent.color = globalTextColour;
            isBold = global_isBold;
            isItalic = global_isItalic;
            isUnderline = global_isUnderline;
            isHighlight = global_isHighlight;
            ApplyStyles(inputfield);
            // Runs after ApplyStyles and calls it again, so the field ends with both the style
            // mask and the highlight applied.
            SetHighlightStyle(isHighlight, inputfield);
        }
    }
    /// <summary>
    /// Restyles the option's parent Button to show on or off. On gives dark grey with a white
    /// label, and a half-transparent grey on hover. Off gives transparent with a black label, and
    /// 80% white on hover. For the highlight option it also shows or hides the colour swatch.
    /// </summary>
    private void SetOption(bool isSelected, GameObject option)
    {

        if (option == null)
        {
            Debug.LogError("Option GameObject is null");
            return;
        }

        Button optionbutton = option.transform.parent.gameObject.GetComponent<Button>();
        if (optionbutton == null)
        {
            Debug.LogError("Button component not found in parent of option GameObject");
            return;
        }

        // ColorBlock is a struct, so these edits are local until the copy is assigned back at the
        // end.
        ColorBlock colors = optionbutton.colors;
        TextMeshProUGUI childText = option.GetComponentInChildren<TextMeshProUGUI>();

        if (isSelected)
        {
            Color normalColor = new Color(0.2f, 0.2f, 0.2f, 1);
            colors.normalColor = normalColor;
            colors.selectedColor = normalColor;
            // The same grey at half alpha becomes the hover color.
            normalColor.a = 0.5f;
            colors.highlightedColor = normalColor;
            if (childText != null)
            {
                childText.color = Color.white;
            }

            // Adjust for highlight option
            if (HighlightOption != null)
            {
                if (option.gameObject == HighlightOption.gameObject)
                {
                    if (Highlightcol != null)
                    {
                        Highlightcol.SetActive(true);
                    }
                    else
                    {
                        Debug.LogError("Highlightcol GameObject is null");
                    }
                }
            }
        }
        else
        {
            Color normalColor = new Color(1, 1, 1, 0);
            Color highlightColornotClicked = new Color(1, 1, 1, 0.8f);

            colors.normalColor = normalColor;
            colors.selectedColor = normalColor;
            colors.highlightedColor = highlightColornotClicked;

            if (childText != null)
            {
                childText.color = Color.black;
            }

            if (HighlightOption != null)
            {
                if (option.gameObject == HighlightOption.gameObject)
                {
                    if (Highlightcol != null)
                    {
                        Highlightcol.SetActive(false);
                    }
                    else
                    {
                        Debug.LogError("Highlightcol GameObject is null");
                    }
                }
            }
        }

        optionbutton.colors = colors;
    }

    /// <summary>
    /// " 14PX " is trimmed and lowercased to "14px", then stripped to "14", which parses as 14.
    /// Parsing is invariant, so "12.5" always uses a dot. Empty or unparseable text falls back to
    /// 16.
    /// </summary>
    public float GetGlobalFontSize()
    {
        if (string.IsNullOrWhiteSpace(globalFontSize))
        {
            Debug.LogWarning("globalFontSize is empty");
            return 16f; // fallback default
        }

        string sanitized = globalFontSize
            .Trim()
            .ToLower()
            .Replace("px", "")
            .Trim();

        if (float.TryParse(sanitized, NumberStyles.Float, CultureInfo.InvariantCulture, out float result))
        {
            return result;
        }

        Debug.LogWarning($"Failed to parse font size from '{globalFontSize}', returning default");
        return 16f;
    }
}
