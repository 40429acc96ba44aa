/*
 * Manages a pipe reference label: the Size, Material and Length strings are joined into one TMP
 * input field, whose background box is sized to the text and shown only when there is text. Start
 * finds the scene managers and subscribes OnDeselect to the pen canvas's left-click event, which
 * OnDestroy removes. It then sizes the box and the area. When the selection tool is active, a
 * click opens the field for editing through the text editor. Hover shows a border and claims
 * PanScript's interacting object unless the field is being edited. Highlight and text colors can
 * be read or set as hex strings.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System;

public class ReferenceScript : MonoBehaviour
{
    [Header("")]
    public TMP_InputField PipeReference;

    [Header("Binded Dots")]
    public GameObject dot1;
    public GameObject dot2;

    [Header("References")]
    public string Size;
    public string Material;
    public string Length;
    TextEditorScript textscript;
    PanScript pannerscript;
    private DrainageTool draintool;
    public DragScriptWorld dragscript;
    private SelectionManager selectionmanager;

    public Transform Reference;
    public GameObject Area;
    public GameObject BindedOverlay;

    public GameObject Border;

    LinePropertiesManager linePropertiesmanger;

    private PenCanvas canvas;
    private SaveManager saveManager;
    /// <summary>
    /// Set by OnClick and cleared by the pen canvas left click through OnDeselect; while true,
    /// Hover and HoverExit do nothing, so the border stays.
    /// </summary>
    private bool isSelected;

   
    public void Start()
    {
        textscript = FindFirstObjectByType<TextEditorScript>();
        pannerscript = FindFirstObjectByType<PanScript>();
        linePropertiesmanger = FindFirstObjectByType<LinePropertiesManager>();
        draintool = FindFirstObjectByType<DrainageTool>();
        canvas = FindFirstObjectByType<PenCanvas>();
        selectionmanager = FindFirstObjectByType<SelectionManager>();

        saveManager = FindFirstObjectByType<SaveManager>();
        canvas.OnPenCanvasLeftClickEvent += OnDeselect;
        // An empty label takes no raycasts, so it can't be hovered or clicked.
        if (PipeReference.text == string.Empty) { Reference.gameObject.GetComponent<Image>().raycastTarget = false; }
        else { Reference.gameObject.GetComponent<Image>().raycastTarget = true; }
        ResizeRectTransform();
        SetAreaSize();
        
    }

    private void OnDestroy()
    {
        // Unsubscribes so the canvas event no longer calls into this destroyed label.
        if (canvas != null)
        {
            canvas.OnPenCanvasLeftClickEvent -= OnDeselect;
        }
    }
    /// <summary>
    /// Width follows the bound overlay's width, while height is fixed at 80 for both the Area and
    /// this object.
    /// </summary>
    public void SetAreaSize()
    {
        if (Area != null && BindedOverlay != null)
        {
           
 
            float width = BindedOverlay.gameObject.GetComponent<RectTransform>().sizeDelta.x;
            float height = 80;
            Area.GetComponent<RectTransform>().sizeDelta = new Vector2(width, height);
            this.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(width, 80);
        }
    }
    /// <summary>
    /// Pads the preferred text size by 7 across and 2 down; text measuring (50, 14) gives a (57,
    /// 16) box. Empty text keeps the previous size, and ToggleReference then hides the images.
    /// </summary>
    public void ResizeRectTransform()
    {

    if (PipeReference.text != string.Empty)
        {
            Vector2 preferredSize = PipeReference.textComponent.GetPreferredValues();

            float newWidth = preferredSize.x + 7;
            float newHeight = preferredSize.y + 2;

            Reference.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(newWidth, newHeight);
        }
        ToggleReference();
    }
    /// <summary>
    /// Works only under the selection tool and only once the text editor has been found; it enables
    /// and focuses the field and hands it to the editor.
    /// </summary>
    public void OnClick()
    {
        if (!selectionmanager.is_selecttool) { return; }
        if (textscript != null) 
        {
            isSelected = true;
            PipeReference.enabled = true;
            PipeReference.ActivateInputField();
            textscript.SendInputField(PipeReference);
        }
    }
    /// <summary>
    /// Acts only on a label that is being edited: it disables the field and hides its border.
    /// </summary>
    public void OnDeselect()
    {
        if (isSelected)
        {
            PipeReference.enabled = false;
            isSelected = false;
            Border.SetActive(false);
        }
    }
    public void UpdateOverlay()
    {
        this.gameObject.GetComponentInChildren<DragScriptWorld>().Area.gameObject.GetComponent<RectTransform>();
        ResizeRectTransform();
    }

    /// <summary>
    /// Shows the border and claims PanScript's interacting object only when there is text.
    /// </summary>
    public void Hover()
    {
        if (!selectionmanager.is_selecttool) { return; }
        if(isSelected) { return; }


        if (PipeReference.text != string.Empty) 
        {

            pannerscript.InteractingObj = this.gameObject;
            Border.SetActive(true);
        
        }
    }

    public void HoverExit()
    {
        if (isSelected == true) { return; }
        // Clears PanScript's InteractingObj whenever any object is set, then hides the border.
        if (pannerscript.InteractingObj)
        {
            pannerscript.InteractingObj = null;
        }
        
        Border.SetActive(false);
    }

    /// <summary>
    /// Joins the non-empty parts, each later one preceded by two spaces. Size "150", Material "PVC"
    /// and an empty Length give "150Ø  PVC"; if Size is empty, the result starts with the two
    /// spaces.
    /// </summary>
    public void UpdateReferences()
    {
        string references = "";
        if (!string.IsNullOrEmpty(Size))
        {
            references += Size + "Ø";
        }
        if (!string.IsNullOrEmpty(Material))
        {
            references += "  " + Material;
        }
        if (!String.IsNullOrEmpty(Length))
        {
            references += "  " + Length;
        }

        // The raycast target follows whether the joined text is empty, as it does in Start.
        if (references == string.Empty) { Reference.gameObject.GetComponent<Image>().raycastTarget = false; }
        else { Reference.gameObject.GetComponent<Image>().raycastTarget = true; }


        if (textscript == null) { textscript = FindFirstObjectByType<TextEditorScript>(); }
        PipeReference.text = references;
   
        ResizeRectTransform();
        if (textscript != null)
        {
            textscript.SendInputField(PipeReference);
        }
        // Any update marks the save manager as having unsaved changes, finding it first if needed.
        if (saveManager == null) { saveManager = FindFirstObjectByType<SaveManager>(); }
        if (saveManager != null) { saveManager.hasUnsavedChanges = true; }
        
    }

    /// <summary>
    /// Rounds to two decimals without storing anything; 3.14159 returns 3.14.
    /// </summary>
    public float SetLength(float length)
    {
        float newLength = Mathf.Round(length * 100f) / 100f;
        return newLength;
    }
    public void ToggleReference()
    {
        // Before the selection manager has been found the toggle still runs; once it exists,
        // images change only under the selection tool.
        if ((selectionmanager != null) && !selectionmanager.is_selecttool) { return; }

        if (PipeReference != null)
        {
            if (PipeReference.text != string.Empty)
            {
                Reference.gameObject.GetComponent<Image>().enabled = true;
                PipeReference.GetComponent<Image>().enabled = true;
            }
            else
            {
                Reference.gameObject.GetComponent<Image>().enabled= false;
                PipeReference.GetComponent<Image>().enabled = false;
            }
        }

        
    }
    /// <summary>
    /// True only when the field's background Image is enabled and its color alpha is not zero.
    /// </summary>
    public bool IsHighlight()
    {
        if (PipeReference.gameObject.GetComponent<Image>().enabled)
        {
            if (PipeReference.gameObject.GetComponent<Image>().color.a != 0f)
            {
                return true;
            }
            else { return false; }
            
        }
        
        return false;
    }

    /// <summary>
    /// ToHtmlStringRGB drops alpha, so the result is "#" followed by six hex digits.
    /// </summary>
    public string GetHighlightColAsHex()
    {
        Color col = PipeReference.gameObject.GetComponent<Image>().color;
        string hexcol = ColorUtility.ToHtmlStringRGB(col);
        return "#" + hexcol;
    }

    public string GetTextColAsHex()
    {
        Color col = PipeReference.textComponent.color;
        string hexcol = ColorUtility.ToHtmlStringRGB(col);
        return "#" + hexcol;
    }

    /// <summary>
    /// On a parse failure the error is logged and the current color is kept.
    /// </summary>
    public void SetHighlightColFromHex(string hexcol)
    {
        if (ColorUtility.TryParseHtmlString(hexcol, out Color color))
        {
            PipeReference.gameObject.GetComponent<Image>().color = color;
        }
        else
        {
            Debug.LogError("Failed to parse hex color: " + hexcol);
        }

    }


}
