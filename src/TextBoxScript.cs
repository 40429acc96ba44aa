/*
 * A text box on the canvas handles selection, typing, growing to fit its text, and the format
 * values saved with a drawing. Awake finds the managers and hooks text changes to UpdateSize and
 * canvas left clicks to Deselect. TextBoxClick deselects other objects, shows the border and
 * handles, focuses the field and sends it to TextEditorScript; Deselect reverses this. The Has and
 * Get methods read style, colour, size and highlight for saving, and SetHighlightColFromHex
 * restores the highlight.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TextBoxScript : MonoBehaviour
{
    public string code;
    public TMP_InputField TextBoxField;
    public GameObject border;
    public GameObject ScalePoints;

    private TextEditorScript texteditor;
    private PenCanvas pencanvas;
    private MenuManager menuManager;
    private ObjectSelectManager objectSelect;
    private bool isSelected;

    /// <summary>
    /// Hooks are set in Awake, which runs as soon as the box is instantiated, so text changes and
    /// canvas clicks reach a box before its first Start.
    /// </summary>
    public void Awake()
    {
        texteditor = FindFirstObjectByType<TextEditorScript>();
        pencanvas = FindFirstObjectByType<PenCanvas>();
        menuManager = FindFirstObjectByType<MenuManager>();
        objectSelect = FindFirstObjectByType<ObjectSelectManager>();
        TextBoxField.onValueChanged.AddListener(OnTextChanged);
        // Unlike the check in OnDestroy, this line needs a PenCanvas in the scene.
        pencanvas.OnPenCanvasLeftClickEvent += Deselect;
    }

    public void Start()
    {
        // TextBoxClick can run between Awake and Start, for a box selected right after it is
        // drawn. So border and handles are hidden here only when the box is still unselected.
        if (!isSelected)
        {
            border.SetActive(false);
            ScalePoints.SetActive(false);
        }
    }

    private void OnDestroy()
    {
        if (pencanvas != null)
        {
            pencanvas.OnPenCanvasLeftClickEvent -= Deselect;
        }
    }

    private void OnTextChanged(string text)
    {
        // Opening a drawing sets the text before the font size, then sizes the box itself.
        if (!FindFirstObjectByType<SaveManager>().isLoading)
        {
            UpdateSize();
        }
    }

    // Clicked (or just drawn): select the box, start typing and show its format in the text editor
    public void TextBoxClick()
    {
        if (menuManager != null)
        {
            menuManager.DeselectObjectsExcept(gameObject);
        }
        isSelected = true;
        border.SetActive(true);
        ScalePoints.SetActive(true);
        objectSelect.SetTarget(gameObject);
        TextBoxField.ActivateInputField();
        SendToEditor();
    }

    public void Deselect()
    {
        if (!isSelected)
        {
            return;
        }
        isSelected = false;
        border.SetActive(false);
        ScalePoints.SetActive(false);
        // Deselecting also drops keyboard focus from the field.
        TextBoxField.DeactivateInputField();
        // Clears the selection only when it still points at this box.
        if (objectSelect != null && objectSelect.Selected == gameObject)
        {
            objectSelect.Selected = null;
        }
    }

    public void SendToEditor()
    {
        texteditor.SendInputField(TextBoxField);
    }

    // Text and placeholder share one font size: an empty box takes the placeholder's, a filled one gives its own
    public void SetTextFontsize()
    {
        TMP_Text placeholder = TextBoxField.placeholder as TMP_Text;
        if (placeholder == null)
        {
            return;
        }
        // For example, an empty box whose placeholder is at size 24 makes the text 24. Once text
        // typed at size 30 is present, the placeholder becomes 30.
        if (TextBoxField.text == string.Empty)
        {
            TextBoxField.textComponent.fontSize = placeholder.fontSize;
        }
        else
        {
            placeholder.fontSize = TextBoxField.textComponent.fontSize;
        }
    }

    public void PlaceHolderMargins()
    {
        TMP_Text placeholder = TextBoxField.placeholder as TMP_Text;
        if (placeholder != null)
        {
            // Padding is a sixth of the font size; for example, size 36 gives 6 units on the left
            // and right.
            float padding = placeholder.fontSize / 6f;
            placeholder.margin = new Vector4(padding, 0f, padding, 0f);
        }
    }

    // The box grows to hold its text; it never shrinks below the size it was drawn at
    public void UpdateSize()
    {
        TMP_Text text = TextBoxField.textComponent;
        float padding = text.fontSize / 6f;
        text.margin = new Vector4(padding, 0f, padding, 0f);
        // The margins are set first, because the measurement is taken with the current font size
        // and margins.
        Vector2 preferred = text.GetPreferredValues();
        RectTransform rect = GetComponent<RectTransform>();
        // For example, a 200×50 box at size 36 (padding 6) with a preferred size of 230×40 becomes
        // max(200,242)=242 wide and max(50,40)=50 high. Deleting text never makes it smaller.
        rect.sizeDelta = new Vector2(Mathf.Max(rect.sizeDelta.x, preferred.x + 2f * padding), Mathf.Max(rect.sizeDelta.y, preferred.y));
    }

    // Saved state
    public bool HasBold()
    {
        // fontStyle is a set of flags, so this is true whenever Bold is among them, as in
        // Bold|Italic.
        return (TextBoxField.textComponent.fontStyle & FontStyles.Bold) != 0;
    }

    public bool HasItalic()
    {
        return (TextBoxField.textComponent.fontStyle & FontStyles.Italic) != 0;
    }

    public bool HasUnderline()
    {
        return (TextBoxField.textComponent.fontStyle & FontStyles.Underline) != 0;
    }

    public bool HasHighlight()
    {
        // The highlight is the field's own Image. It counts only when its alpha is above zero,
        // whether or not the Image is enabled.
        return Highlight().color.a != 0;
    }

    public string GetHighlightColasHex()
    {
        // Six digits with no alpha; for example, yellow gives "#FFFF00".
        return "#" + ColorUtility.ToHtmlStringRGB(Highlight().color);
    }

    public void SetHighlightColFromHex(string hex)
    {
        if (ColorUtility.TryParseHtmlString(hex, out Color col))
        {
            // Enables the Image and takes the parsed colour with its alpha, so "#RRGGBB" gives an
            // opaque highlight. Text that fails to parse changes nothing.
            Highlight().enabled = true;
            Highlight().color = col;
        }
    }

    public string GetHexColor()
    {
        return "#" + ColorUtility.ToHtmlStringRGB(TextBoxField.textComponent.color);
    }

    public float GetTextAlpha()
    {
        // Alpha is read separately because GetHexColor leaves it out.
        return TextBoxField.textComponent.color.a;
    }

    public float GetFontSize()
    {
        return TextBoxField.textComponent.fontSize;
    }

    private Image Highlight()
    {
        return TextBoxField.GetComponent<Image>();
    }
}
