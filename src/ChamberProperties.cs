/*
 * Represents one chamber on the drawing: its line memberships, its sewer type, its style type and
 * symbol, and the formatting of its reference and IL labels. Awake gives each instance a fresh
 * code and finds the scene's DrainageTool, Toolbar, SelectionManager and ChamberStyleManager,
 * which later calls rely on. The named style methods all call SetStyle, which sets the sprite,
 * size and attach points together. Colours and font styles are read and written as hex strings and
 * flags for saving. DeleteChamber edits each containing line's dot list before destroying the
 * chamber.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ChamberProperties : MonoBehaviour
{
    [Header("Parts")]
    public GameObject Chamber; // the symbol: Image (style sprite) and Button (colour)
    public GameObject ReferenceText; // the label (PropertiesScript)
    public TMP_InputField ReferenceInputField;
    public TMP_InputField ILInputField;
    public GameObject TextSelected; // the label highlight
    public GameObject Borders; // the label border, also shown while the chamber is selected
    public GameObject AttachPointA; // pipe inlet of tanks, interceptors, hydro-brakes and rectangular chambers
    public GameObject AttachPointB; // their outlet

    [Header("Line")]
    public int index;
    public string code; // identifies the chamber in a saved drawing
    public List<lineController> LineControllers = new List<lineController>();
    private lineController _line;

    [Header("Sewer")]
    public bool ChamberFoul;
    public bool ChamberStorm;
    public bool ChamberCombined;
    public bool ChamberBlind;
    public bool isBend;
    public bool Branchpoint;

    [Header("Style")]
    public string ChamberType = "None"; // as saved: "FMH.Circle", "Gully", "SepticTank", ...

    [Header("State")]
    public bool isPointA;
    public bool isPointB;
    public bool isdragging;
    public bool isSelected;

    private static readonly string[] PipedTypes = { "HydroBrake", "Interceptor", "SepticTank", "Soakaway", "FIC.Rect", "SIC.Rect" };

    private Vector2 defaultSize;
    private DrainageTool draintool;
    private Toolbar toolbar;
    private SelectionManager selectionManager;
    private ChamberStyleManager styleManager;

    public void Awake()
    {
        // Each instance gets a fresh 32-hex-digit code; SegmentName joins two of these to name a
        // segment label.
        code = System.Guid.NewGuid().ToString("N");
        // The size is recorded before any style is applied, so SetStyle can return Outfall- or
        // RectOpen-sized chambers to their first size.
        defaultSize = GetComponent<RectTransform>().sizeDelta;
        draintool = FindFirstObjectByType<DrainageTool>();
        toolbar = FindFirstObjectByType<Toolbar>();
        selectionManager = FindFirstObjectByType<SelectionManager>();
        styleManager = FindFirstObjectByType<ChamberStyleManager>();
    }

    // The line the chamber was last added to. A loaded chamber takes its sewer type from it.
    public lineController line
    {
        get => _line;
        // Sewer flags are copied only when none of Foul, Storm or Combined is set, so a Storm
        // chamber added to a foul line stays Storm. ChamberBlind plays no part in this check.
        set
        {
            _line = value;
            if (value != null && !ChamberFoul && !ChamberStorm && !ChamberCombined)
            {
                ChamberFoul = value.Foul;
                ChamberStorm = value.Storm;
                ChamberCombined = value.Combined;
            }
        }
    }

    public void SetLine(lineController lc)
    {
        // Drops destroyed lines and lines that no longer contain this chamber, but keeps lc even
        // before the chamber is in its dots; then adds lc once, without duplicating it.
        LineControllers.RemoveAll(l => l == null || (l != lc && !l.dots.Contains(this)));
        if (!LineControllers.Contains(lc))
        {
            LineControllers.Add(lc);
        }
        line = lc;
    }

    public int GetIndexOnLine()
    {
        // Gives -1 when the current line no longer holds this chamber; the stored index is used
        // only when there is no line.
        return line != null ? line.dots.IndexOf(this) : index;
    }

    public string GetSewerType()
    {
        // Flags are checked in this order, so a chamber with both Foul and Storm set reports Foul;
        // with none set the result is an empty string.
        if (ChamberFoul) return "Foul";
        if (ChamberStorm) return "Storm";
        if (ChamberCombined) return "Combined";
        return "";
    }

    #region Style
    public Image ChamberStyle => Chamber.GetComponent<Image>();

    public bool none_style => ChamberType == "None";
    public bool Point_Style => ChamberType == "Point";
    public bool FMH_Square_Style => ChamberType == "FMH.Square";
    public bool FMH_Triangle_Style => ChamberType == "FMH.Triangle";
    public bool FMH_Circle_Style => ChamberType == "FMH.Circle";
    public bool SMH_Square_Style => ChamberType == "SMH.Square";
    public bool SMH_Triangle_Style => ChamberType == "SMH.Triangle";
    public bool SMH_Circle_Style => ChamberType == "SMH.Circle";
    public bool FIC_Square_Style => ChamberType == "FIC.Square";
    public bool FIC_Circle_Style => ChamberType == "FIC.Circle";
    public bool FIC_Rect_Style => ChamberType == "FIC.Rect";
    public bool SIC_Square_Style => ChamberType == "SIC.Square";
    public bool SIC_Circle_Style => ChamberType == "SIC.Circle";
    public bool SIC_Rect_Style => ChamberType == "SIC.Rect";
    public bool SVP_Style => ChamberType == "SVP";
    public bool Node_Style => ChamberType == "Node";
    public bool RWP_Style => ChamberType == "RWP";
    public bool gully_style => ChamberType == "Gully";
    public bool SinkGully_Style => ChamberType == "SinkGully";
    public bool HydroBrake_Style => ChamberType == "HydroBrake";
    public bool SepticTank_Style => ChamberType == "SepticTank";
    public bool Interceptor_Style => ChamberType == "Interceptor";
    public bool Soakaway_Style => ChamberType == "Soakaway";
    /// <summary>
    /// These setters change only the type string, not the sprite or size. Clearing one resets to
    /// "None" only if it is the current type, so rect_open = false on a Gully leaves it a Gully.
    /// </summary>
    public bool outfall_style { get => ChamberType == "Outfall"; set => SetTypeFlag("Outfall", value); }
    public bool rect_open { get => ChamberType == "RectOpen"; set => SetTypeFlag("RectOpen", value); }

    private void SetTypeFlag(string type, bool on)
    {
        if (on)
        {
            ChamberType = type;
        }
        else if (ChamberType == type)
        {
            ChamberType = "None";
        }
    }

    public string GetChamberType()
    {
        return ChamberType;
    }

    // Gives the chamber a style: its type, sprite and size; tanks, interceptors, hydro-brakes and rectangular chambers
    // get their pipe attach points.
    public void SetStyle(string type)
    {
        ChamberType = type;
        ChamberStyle.sprite = styleManager.GetSprite(type);
        Vector2 size = defaultSize;
        // Outfall and RectOpen get fixed sizes of 300 by 300 and 400 by 400; every other type goes
        // back to the size recorded in Awake.
        if (type == "Outfall") size = new Vector2(300, 300);
        if (type == "RectOpen") size = new Vector2(400, 400);
        GetComponent<RectTransform>().sizeDelta = size;

        // Attach point objects are active only for the six piped types and are deactivated for
        // every other style.
        bool piped = System.Array.IndexOf(PipedTypes, type) >= 0;
        if (AttachPointA != null) AttachPointA.SetActive(piped);
        if (AttachPointB != null) AttachPointB.SetActive(piped);
    }

    public void NoneStyle() { SetStyle("None"); }
    public void Point() { SetStyle("Point"); }
    public void Node() { SetStyle("Node"); }
    public void FMH_Circle() { SetStyle("FMH.Circle"); }
    public void FMH_Square() { SetStyle("FMH.Square"); }
    public void FMH_Triangle() { SetStyle("FMH.Triangle"); }
    public void SMH_Circle() { SetStyle("SMH.Circle"); }
    public void SMH_Square() { SetStyle("SMH.Square"); }
    public void SMH_Triangle() { SetStyle("SMH.Triangle"); }
    public void FIC_Circle() { SetStyle("FIC.Circle"); }
    public void FIC_Square() { SetStyle("FIC.Square"); }
    public void FIC_Rect() { SetStyle("FIC.Rect"); }
    public void SIC_Circle() { SetStyle("SIC.Circle"); }
    public void SIC_Square() { SetStyle("SIC.Square"); }
    public void SIC_Rect() { SetStyle("SIC.Rect"); }
    public void gully() { SetStyle("Gully"); }
    public void RWP() { SetStyle("RWP"); }
    public void SVP() { SetStyle("SVP"); }
    public void SinkGully() { SetStyle("SinkGully"); }
    public void HydroBrake() { SetStyle("HydroBrake"); }
    public void Interceptor() { SetStyle("Interceptor"); }
    public void RoddingEye() { SetStyle("RE"); }
    public void DrainPointStlye() { SetStyle("DrainPoint"); }

    public void SepticTank(bool showAttachPoints)
    {
        SetStyle("SepticTank");
        // SetStyle has already activated the attach points; this call only shows or hides their
        // images.
        ShowAttachPoints(showAttachPoints);
    }

    public void Soakaway(bool showAttachPoints)
    {
        SetStyle("Soakaway");
        ShowAttachPoints(showAttachPoints);
    }

    public Vector3 GetAttachmentPointAPos()
    {
        // Returns the position relative to the attach point's parent, or zero when the chamber has
        // no such point.
        return AttachPointA != null ? AttachPointA.transform.localPosition : Vector3.zero;
    }

    public Vector3 GetAttachmentPointBPos()
    {
        return AttachPointB != null ? AttachPointB.transform.localPosition : Vector3.zero;
    }

    private void ShowAttachPoints(bool show)
    {
        // Only the Image is toggled; whether the point is active at all is set by SetStyle.
        if (AttachPointA != null) AttachPointA.GetComponent<Image>().enabled = show;
        if (AttachPointB != null) AttachPointB.GetComponent<Image>().enabled = show;
    }
    #endregion

    #region Colours
    public Color GetChamberColor()
    {
        // The fill colour is stored as the button's normal colour, not in the Image.
        return Chamber.GetComponent<Button>().colors.normalColor;
    }

    public void SetChamberColor(Color colour)
    {
        Button button = Chamber.GetComponent<Button>();
        ColorBlock colours = button.colors;
        colours.normalColor = colour;
        button.colors = colours;
    }

    public string GetChamberColorAsHexCode()
    {
        // Gives RGB only: opacity is dropped here and passed separately to SetChamberColorWithHex.
        return "#" + ColorUtility.ToHtmlStringRGB(GetChamberColor());
    }

    public void SetChamberColorWithHex(string hex, float opacity)
    {
        // An unparsable hex leaves the colour unchanged; the opacity argument replaces any alpha
        // given in the hex.
        if (ColorUtility.TryParseHtmlString(hex, out Color colour))
        {
            colour.a = opacity;
            SetChamberColor(colour);
        }
    }

    // Label text colours carry their opacity: #RRGGBBAA.
    public string GetRefColourAsHex()
    {
        return ToHexWithAlpha(ReferenceInputField.textComponent.color);
    }

    public string GetILColourAsHex()
    {
        return ToHexWithAlpha(ILInputField.textComponent.color);
    }

    public void SetRefColourFromHex(string hex) { SetColourFromHex(ReferenceInputField.textComponent, hex); }
    public void SetILColourFromHex(string hex) { SetColourFromHex(ILInputField.textComponent, hex); }

    private static string ToHexWithAlpha(Color colour)
    {
        // Alpha is scaled to 0-255 and rounded: white at 0.5 opacity gives 127.5, which rounds to
        // 128, so the result is "#FFFFFF80".
        return "#" + ColorUtility.ToHtmlStringRGB(colour) + Mathf.RoundToInt(colour.a * 255f).ToString("X2");
    }

    public bool isHighlight()
    {
        return TextSelected.activeSelf;
    }

    public string GethighlightColAsHex()
    {
        // Gives RGB only; the highlight's opacity is read separately through
        // GetHighlightColOpacity.
        return "#" + ColorUtility.ToHtmlStringRGB(TextSelected.GetComponent<Image>().color);
    }

    public float GetHighlightColOpacity()
    {
        return TextSelected.GetComponent<Image>().color.a;
    }

    public void SetHighlightColFromHex(string hex) { SetColourFromHex(TextSelected.GetComponent<Image>(), hex); }

    private static void SetColourFromHex(Graphic graphic, string hex)
    {
        // Accepts both #RRGGBB and #RRGGBBAA, so label colours written by ToHexWithAlpha keep
        // their opacity. A six-digit value sets full opacity, and an invalid one changes nothing.
        if (ColorUtility.TryParseHtmlString(hex, out Color colour))
        {
            graphic.color = colour;
        }
    }
    #endregion

    #region Label styles
    public bool IsRefBold() { return HasStyle(ReferenceInputField, FontStyles.Bold); }
    public bool IsILBold() { return HasStyle(ILInputField, FontStyles.Bold); }
    public bool IsRefItalic() { return HasStyle(ReferenceInputField, FontStyles.Italic); }
    public bool IsILItalic() { return HasStyle(ILInputField, FontStyles.Italic); }
    public bool IsRefUnderline() { return HasStyle(ReferenceInputField, FontStyles.Underline); }
    public bool IsILUnderline() { return HasStyle(ILInputField, FontStyles.Underline); }

    private static bool HasStyle(TMP_InputField field, FontStyles style)
    {
        // This is a bit test, so a label that is both bold and italic reports true for each.
        return (field.textComponent.fontStyle & style) != 0;
    }
    #endregion

    #region Pointer and selection
    // Pointer enter / exit on the symbol (event trigger): clicks then go to the chamber, not the canvas or a pipe.
    public void Hover()
    {
        draintool.ChamberHovering = true;
    }

    public void ExitHover()
    {
        draintool.ChamberHovering = false;
    }

    // Click on the symbol: while drawing, the line joins this chamber; in line mode, the next line continues from it;
    // otherwise the chamber is selected and its prompts shown.
    public void Click()
    {
        // The checks run in this order: an active drawing with a current line wins over line mode,
        // and selection needs the select tool; otherwise the click does nothing.
        if (draintool.Drawing && draintool.CurrentLine != null)
        {
            draintool.ConnectToChamber(this);
            return;
        }
        if (toolbar.linemode)
        {
            toolbar.ContinueLinePrompt(gameObject);
            return;
        }
        if (!selectionManager.is_selecttool)
        {
            return;
        }
        ShowSelected();
        FindFirstObjectByType<ObjectSelectManager>().SetTarget(gameObject);
        // Selecting also makes this chamber the drawing tool's current dot.
        draintool.currentDot = gameObject;
        toolbar.ChamberPrompts(gameObject, true);
    }

    public void ShowSelected() { SetSelected(true); }
    public void StopSelected() { SetSelected(false); }
    public void Deselect() { SetSelected(false); }

    private void SetSelected(bool selected)
    {
        isSelected = selected;
        // The border and the attach point images are toggled together; Deselect and StopSelected
        // behave the same way.
        Borders.SetActive(selected);
        ShowAttachPoints(selected);
    }

    // Takes the chamber out of its lines (a line left with one chamber goes) and removes it. The neighbours are joined,
    // or with splitLine the line is cut in two at the chamber.
    public void DeleteChamber(bool splitLine)
    {
        // The loop runs over a copy, so LineControllers can change during the loop without
        // disturbing it; lines that no longer hold the chamber are skipped.
        foreach (lineController lc in LineControllers.ToArray())
        {
            if (lc == null || !lc.dots.Contains(this))
            {
                continue;
            }
            int i = lc.dots.IndexOf(this);
            // This is captured before the removal. With dots A, B, C, D and B deleted (i = 1),
            // after is C, D and the line becomes A, C, D, which joins A to C.
            List<ChamberProperties> after = lc.dots.GetRange(i + 1, lc.dots.Count - i - 1);
            lc.dots.RemoveAt(i);
            if (splitLine)
            {
                // Cutting instead leaves A alone, and C, D form a new line; A's line, now with one
                // chamber, is dropped below. A single chamber left after the cut gets no line.
                lc.dots.RemoveRange(i, after.Count);
                if (after.Count > 1)
                {
                    draintool.CreateLineAfterDot(after, lc);
                }
            }
            if (lc.dots.Count < 2)
            {
                draintool.DropLine(lc);
            }
            else
            {
                // A line that survives redraws its overlays to match its new dots.
                lc.RebuildOverlays();
            }
        }
        // The deletion counts as an unsaved change before the object is destroyed.
        FindFirstObjectByType<SaveManager>().hasUnsavedChanges = true;
        Destroy(gameObject);
    }
    #endregion
}
