/*
 * Drives the property panel for whatever object is selected in the scene: a plot, a shape, a line,
 * or a point on a plot or line, told apart by GameObject tag. SendShape is the entry point; it
 * resets the panel, stores the object in CurrentShape, caches the component that draws it
 * (LineGenerator, ShapeScript or LineDrawController) and copies its colours, thickness, line type,
 * lock and loop state into swatches and buttons. Button handlers then write changes back to that
 * component and set SaveManager.hasUnsavedChanges. Colour edits have two phases: SetOutLineColour
 * or SetInfilColour records prevcol, picks a target flag and opens ColourPicker, after which
 * Update copies the picker colour every frame until HideColorPicker, while RevertColor restores
 * prevcol. RescaleShapeStyleTab stacks the visible fields and places the tabs below them.
 */
using Ookii.Dialogs;
using System.Collections;   
using System.Collections.Generic;


using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;
using System.Runtime.CompilerServices;
/// <summary>
/// Needs a StyleEditor on the same GameObject, which Start reads with GetComponent, and a
/// TextEditorScript there too, which SendShape reads the same way.
/// </summary>
public class ShapeEditorScript : MonoBehaviour
{
    //Stuff for debugging and design of Class
    [Header("")]
    public GameObject CurrentShape;
    /// <summary>
    /// SelectedColour and Deselected become the normalColor of option buttons through
    /// SetLineTypeOptionCol, marking which line type and which thickness is current.
    /// </summary>
    [Header("Colour Presets")]
    public Color SelectedColour;
    public Color Deselected;

    [Header("Style_Content")]
    public ColorSelector ColourPicker;
    /// <summary>
    /// These four fields are stacked top to bottom in this order by RescaleShapeStyleTab, and any
    /// that is inactive takes no vertical space.
    /// </summary>
    public GameObject InfilColourField;
    public GameObject OutlineColField;
    public GameObject LineTypeField;
    public GameObject LineWeightField;

    /// <summary>
    /// HideShapeEditor only closes the picker, dropdowns and style editor while this object is
    /// active.
    /// </summary>
    public GameObject PropertiesEditor;
    /// <summary>
    /// LineType_Options and LineWeight_Options are kept mutually exclusive by LineTypeToggle and
    /// WeightOptionToggle; the parent of each must carry a CustomToggle, which those methods read.
    /// </summary>
    [Header("DropDown_Options")]
    public GameObject LineType_Options;
    public GameObject LineWeight_Options;

    [Header("Text")]
    public TextMeshProUGUI Tab_Text;
    public TextMeshProUGUI NoLineText;
    /// <summary>
    /// Shows the current thickness with one decimal place, as written by SetLineThicknessInfo.
    /// </summary>
    public TextMeshProUGUI line_thickness_Prev;
    /// <summary>
    /// Shows the action the loop button will take next, so it reads "Loop Off" while the line is
    /// looped.
    /// </summary>
    public TextMeshProUGUI SetLoopedText;

    /// <summary>
    /// The parents of these images, and of NoLineText, are the line-type option buttons; the code
    /// reaches each Button through transform.parent, so each must stay a direct child of its
    /// button.
    /// </summary>
    [Header("LineType Icons")]
    public Image DefaultLineImage;
    public Image DashedImage;
    public Image DottedImage;

    [Header("Line Materials")]
    public Material DefaultLine;
    public Material DashedLine;
    public Material DottedLine;

    /// <summary>
    /// ShowAllFields turns all four back on for every new selection; a line selection then hides
    /// no_Line_type again.
    /// </summary>
    [Header("LineTypeOptions")]
    public GameObject no_Line_type;
    public GameObject default_line_type;
    public GameObject dashed_line_type;
    public GameObject dotted_line_type;
    /// <summary>
    /// Each child of lineThicknessOptions must be named with a number, such as "1.5", and carry a
    /// Button, because SetLineThicknessInfo parses child names with float.Parse to decide which one
    /// is highlighted.
    /// </summary>
    [Header("")]
    public Transform lineThicknessOptions;

    /// <summary>
    /// LoopOn is shown while the line is not looped and LoopOff while it is, matching the text in
    /// SetLoopedText.
    /// </summary>
    [Header("Line Loop Option")]
    public Image LoopIcon;
    public Sprite LoopOn;
    public Sprite LoopOff;

    /// <summary>
    /// The parent of shapeStylesTab switches the whole style column on or off; RescaleShapeStyleTab
    /// places LinePropertiesTab and TransformTab directly below the height it computes for that
    /// column.
    /// </summary>
    [Header("Tabs")]
    public GameObject LineOptionsTab;
    public GameObject TransformTab;
    public Transform Point_properties;
    public RectTransform shapeStylesTab;
    public RectTransform LinePropertiesTab;
    /// <summary>
    /// Shown only for plots, through Activate_Transform_Tab(true), which also makes the transform
    /// tab taller.
    /// </summary>
    public GameObject Plot_AddPoint_Button;

    /// <summary>
    /// Swatches that mirror the selected object's current outline and infill colours; Update and
    /// RevertColor keep them in step with the object.
    /// </summary>
    [Header("")]
    public Image OutLineColour;
    public Image InfilColour; 

    /// <summary>
    /// Used as a pair of exclusive choices; SendShape and the SetPointCurve handlers change them
    /// with SetIsOnWithoutNotify.
    /// </summary>
    [Header("Point_Properties")]
    public  CustomToggle NoneCurveToggle;
    public  CustomToggle BezierCurveToggle;

    /// <summary>
    /// The lock button shows the action it will perform next: UnlockIcon and "Unlock Pos" while the
    /// object is locked, LockIcon and "Lock Position" while it is free.
    /// </summary>
    [Header("Lock Position")]
    public UnityEngine.UI.Button LockPositionButton;
    public UnityEngine.UI.Image LockPosGraphic;
    public TextMeshProUGUI lockPlotText;
    public Sprite UnlockIcon;
    public Sprite LockIcon;

    //Stuff for calculations
    private Color prevcol;
    /// <summary>
    /// Set by SendShape and by each line handler when the selection is tagged LineShape; Update,
    /// RevertColor and SetLooped_LineShape read the cached value without fetching it again.
    /// </summary>
    private LineDrawController linedrawcontrol;
    /// <summary>
    /// Set by SendShape and the plot handlers for a Plot selection; Update and RevertColor only
    /// touch the plot while this is not null.
    /// </summary>
    private LineGenerator linegen;
    /// <summary>
    /// SendShape does not set this; it is assigned when a shape handler such as SetOutLineColour or
    /// SetInfilColour runs, and that assignment is what lets Update push picker colours to the
    /// shape.
    /// </summary>
    private ShapeScript shapeScript;
    /// <summary>
    /// Names the part the open colour picker edits. After SetOutLineColour or SetInfilColour at
    /// most one of the two is true, and HideColorPicker clears both.
    /// </summary>
    private bool isSetOutline;
    private bool isSetInfil;
    private TextEditorScript textEditor; //Get reference for text editor functionality
    private ActionManager ActionManager; //Get reference to check the Edit Prompt
    private Toolbar toolbar;
    /// <summary>
    /// Material instance of the plot's first child MeshRenderer, captured by SendShape; Update and
    /// RevertColor write infill colours into it.
    /// </summary>
    private Material currentMaterial;
    private StyleEditor styleEditor;
    /// <summary>
    /// Found in Start and found again by each handler if still null, because every edit sets
    /// hasUnsavedChanges on it.
    /// </summary>
    private SaveManager saveManager;
    /// <summary>
    /// Caches scene objects and hides the colour picker, both dropdowns, the style editor and the
    /// line options tab. ColourPicker and the dropdown fields must be assigned, and a StyleEditor
    /// must be present, or these calls throw.
    /// </summary>
    public void Start()
    {
        //assign any default values
        textEditor = GameObject.FindFirstObjectByType<TextEditorScript>();
        ActionManager= GameObject.FindFirstObjectByType<ActionManager>();
        toolbar = GameObject.FindFirstObjectByType<Toolbar>();
        styleEditor = this.GetComponent<StyleEditor>();
        saveManager = GameObject.FindFirstObjectByType<SaveManager>();
        // Update only pushes colours while the picker is shown, so hiding it here means no colour
        // changes happen until an edit starts.
        ColourPicker.transform.gameObject.SetActive(false);
        LineWeight_Options.SetActive(false);
        LineType_Options.SetActive(false);
        styleEditor.ExitStyleEditor();
        LineOptionsTab.SetActive(false); //Turn off line ops by default
    }
    /// <summary>
    /// Live colour preview: while the picker is shown and something is selected, the picker's
    /// selectedCol is copied every frame to the part named by isSetOutline or isSetInfil. With both
    /// flags false nothing changes, and the branch taken depends on the selection's tag.
    /// </summary>
    public void Update()
    {
    if (ColourPicker.transform.gameObject.activeSelf && CurrentShape != null)
    {
        Color newCol = ColourPicker.selectedCol;

        // ========================
        // PLOT
        // ========================
        if (CurrentShape.gameObject.tag == "Plot" && linegen != null) //If current object selected is a plot
        {
            // Outline colour goes to both ends of the plot's LineRenderer, so the outline is one
            // flat colour.
            if (isSetOutline)
            {
                linegen.LR.startColor = newCol;
                linegen.LR.endColor = newCol;
                OutLineColour.color= newCol; 
            }
            // Infill goes into currentMaterial, the instance captured by SendShape, not into a
            // material read from the renderer again here.
            if (isSetInfil)
            {
                currentMaterial.color = newCol;
                InfilColour.color = newCol;
            }
        }

        // ========================
        // SHAPE
        // ========================
        if (CurrentShape.gameObject.tag == "Shape" && shapeScript != null) //If current object selected is a shape
        {
            // Shapes take colours through their own setters; shapeScript is only non-null here
            // after a shape colour handler cached it.
            if (isSetOutline)
            {
                shapeScript.SetOutLineColour(newCol);
                OutLineColour.color = newCol;
            }
            if (isSetInfil)
            {
                shapeScript.SetInfilColor(newCol);
                InfilColour.color = newCol;
            }
        }

        // ========================
        // LINE
        // ========================
        if (CurrentShape.gameObject.tag == "LineShape" && isSetOutline)
        {
            // Default lines are coloured through the LineRenderer's start and end colours, while
            // dotted and dashed lines keep their colour in the material's _EmissionColor, so the
            // picker writes to whichever one the line type uses.
            if (linedrawcontrol.GetLineType() == "Default")
            {
                linedrawcontrol.lr.startColor = newCol;
                linedrawcontrol.lr.endColor = newCol;
            }
            else if (linedrawcontrol.GetLineType() == "Dotted" || linedrawcontrol.GetLineType() == "Dashed")
            {
                Material dottedOrDashedMaterial = linedrawcontrol.lr.material;
                Color color = newCol;
                // Shaders that follow the Unity Standard shader convention only apply
                // _EmissionColor while the _EMISSION keyword is enabled.
                dottedOrDashedMaterial.SetColor("_EmissionColor", color);
                dottedOrDashedMaterial.EnableKeyword("_EMISSION");
            }
            // The picker's alpha is passed to SetOpacity for every line type, including a type
            // matched by neither branch above.
            linedrawcontrol.SetOpacity(newCol.a);
            OutLineColour.color = newCol;
        }
    }
    }

    /// <summary>
    /// Called when an object is selected. Resets the panel, shows every field, then sets the title,
    /// tabs, swatches and option highlights by tag. A tag other than the five handled keeps the
    /// "Style Editor" title with every field visible. shape must not be null, because its name is
    /// logged before any check.
    /// </summary>
    public void SendShape(GameObject shape)
    { 

        Debug.Log("Received Shape: " + shape.gameObject.name); //DEBUGGING
        // Clears the text editor's current input field before switching to shape editing; this
        // needs a TextEditorScript on this same GameObject.
        this.gameObject.GetComponent<TextEditorScript>().CurrentInputField = null;
        // ResetUI and ShowShapeEditor run before CurrentShape changes, and ShowAllFields restores
        // fields that a previous selection hid, so each tag branch below only has to switch things
        // off.
        ResetUI();
        ShowShapeEditor();
        CurrentShape = shape.gameObject;
        ShowAllFields(); //Show all fields by default
        // Title for any tag not matched below; each matched branch overwrites it.
        Tab_Text.text = "Style Editor";
        if (CurrentShape != null)
        {
            if (CurrentShape.gameObject.tag == "Plot")
            {
                Tab_Text.text = "Edit Plot";
                // Plots get the transform tab with the add-point button.
                Activate_Transform_Tab(true);
                linegen = CurrentShape.GetComponent<LineGenerator>();
                //sets the "Current" material references so the chosen material options can be set based on material
                //using the same material chooser script for plot, shape, and line editing
                MeshRenderer mr = CurrentShape.GetComponentInChildren<MeshRenderer>(); //Should only need 1 because of LOD Groups??
                if (mr != null)
                {
                    // Reading .material gives the renderer its own material instance, and that
                    // instance is kept in currentMaterial so later infill edits change only this
                    // plot.
                    currentMaterial = mr.material; //If the plot is supposed to have a material, then apply on selection
                    mr.material = currentMaterial;

                }
                // Shows the dashed and dotted buttons again, since the Shape branch hides them.
                DashedImage.transform.parent.gameObject.SetActive(true);
                DottedImage.transform.parent.gameObject.SetActive(true);

                if (linegen != null) //line generator exists
                {

                    OutLineColour.color = linegen.LR.startColor; //initialise the outline colour to that of the current plot
                    InfilColour.color = currentMaterial.color; //Set infil colour to current material color on select
                    //Set reset values of the position lock for the plot
                    MeshClickHandler plotlock = CurrentShape.GetComponent<MeshClickHandler>();
                    if (plotlock != null)
                    {
                        // A locked plot shows the unlock action, and a free plot shows the lock
                        // action.
                        if (plotlock.islocked)
                        {
                            LockPosGraphic.sprite = UnlockIcon;
                            lockPlotText.text = "Unlock Pos";
                        }
                        else
                        {
                            LockPosGraphic.sprite = LockIcon;
                            lockPlotText.text = "Lock Position";
                        }
                    }

                    // A disabled LineRenderer means the plot's line type is None, because
                    // SetNoLine disables it.
                    if (linegen.LR.enabled) //Handle showing the outline attribute properly based on currently selected object
                    {
                        float plotThickness = linegen.LR.startWidth;
                        SetLineThicknessInfo(plotThickness); //Handle setting values of line option buttons and displaying selected one
                        // The line type is recognised by exact material name: "DeafultLine",
                        // "DashedLine" or "DottedLine". Any other name leaves the type buttons
                        // with the colours they already had.
                        if (linegen.LR.material.name == "DeafultLine") //Disable all options except the One that belongs to the type of line the shape has
                        {
                            SetLineTypeOptionCol(NoLineText.transform.parent.GetComponent<Button>(), false);
                            SetLineTypeOptionCol(DefaultLineImage.transform.parent.GetComponent<Button>(), true);
                            SetLineTypeOptionCol(DashedImage.transform.parent.GetComponent<Button>(), false);
                            SetLineTypeOptionCol(DottedImage.transform.parent.GetComponent<Button>(), false);
                        }
                        if (linegen.LR.material.name == "DashedLine")
                        {
                            SetLineTypeOptionCol(NoLineText.transform.parent.GetComponent<Button>(), false);
                            SetLineTypeOptionCol(DefaultLineImage.transform.parent.GetComponent<Button>(), false);
                            SetLineTypeOptionCol(DashedImage.transform.parent.GetComponent<Button>(), true);
                            SetLineTypeOptionCol(DottedImage.transform.parent.GetComponent<Button>(), false);
                        }
                        if (linegen.LR.material.name == "DottedLine")
                        {
                            SetLineTypeOptionCol(NoLineText.transform.parent.GetComponent<Button>(), false);
                            SetLineTypeOptionCol(DefaultLineImage.transform.parent.GetComponent<Button>(), false);
                            SetLineTypeOptionCol(DashedImage.transform.parent.GetComponent<Button>(), false);
                            SetLineTypeOptionCol(DottedImage.transform.parent.GetComponent<Button>(), true);
                        }
                    }
                    else //Line type is none
                    {
                        //Disable all the others
                        SetLineTypeOptionCol(NoLineText.transform.parent.GetComponent<Button>(), true);
                        SetLineTypeOptionCol(DefaultLineImage.transform.parent.GetComponent<Button>(), false);
                        SetLineTypeOptionCol(DashedImage.transform.parent.GetComponent<Button>(), false);
                        SetLineTypeOptionCol(DottedImage.transform.parent.GetComponent<Button>(), false);
                    }
                }
            }

            // Shapes get the transform tab without the add-point button. The ShapeScript found
            // here is used locally and is not stored in shapeScript.
            if (CurrentShape.gameObject.tag == "Shape")
            {
                Tab_Text.text = "Edit Shape";
                Activate_Transform_Tab();
                ShapeScript sc = CurrentShape.GetComponent<ShapeScript>();
                if (sc != null) //if the hit object has the shape script
                {
                    OutLineColour.color = sc.GetOutLineColor(); //set color to display in image to prev color so we have a base to revert to
                    InfilColour.color = sc.GetInfilColour(); //get infill colour property
                    if (sc.isLocked)
                    {
                        LockPosGraphic.sprite = UnlockIcon;
                        lockPlotText.text = "Unlock Pos";
                    }
                    else
                    {
                        LockPosGraphic.sprite = LockIcon;
                        lockPlotText.text = "Lock Position";
                    }
                    // With an outline present, only None and the default type are offered: the
                    // dashed and dotted buttons are hidden in this branch.
                    if (sc.IsOutLine()) //if shape has outline, mark boolean as true, Using this awkward setup because if we set colour to clear, it cant be undone.
                    {
                        SetLineThicknessInfo(sc.GetOutlineThickness());

                        //set correct radio button stuff
                        SetLineTypeOptionCol(NoLineText.transform.parent.GetComponent<Button>(), false);
                        SetLineTypeOptionCol(DefaultLineImage.transform.parent.GetComponent<Button>(), true);
                        SetLineTypeOptionCol(DashedImage.transform.parent.GetComponent<Button>(), false);
                        SetLineTypeOptionCol(DottedImage.transform.parent.GetComponent<Button>(), false);

                        DashedImage.transform.parent.gameObject.SetActive(false);
                        DottedImage.transform.parent.gameObject.SetActive(false);
                    }
                    else
                    {
                        //set correct radio button stuff
                        SetLineTypeOptionCol(NoLineText.transform.parent.GetComponent<Button>(), true);
                        SetLineTypeOptionCol(DefaultLineImage.transform.parent.GetComponent<Button>(), false);
                        SetLineTypeOptionCol(DashedImage.transform.parent.GetComponent<Button>(), false);
                        SetLineTypeOptionCol(DottedImage.transform.parent.GetComponent<Button>(), false);
                    }
                }
            }

            // Lines open the line options tab; they never show the infill field or the None type.
            if (CurrentShape.gameObject.tag == "LineShape")
            {
                LineOptionsTab.SetActive(true);
                Tab_Text.text = "Edit Line";
                DashedImage.transform.parent.gameObject.SetActive(true);
                DottedImage.transform.parent.gameObject.SetActive(true);
                linedrawcontrol = CurrentShape.gameObject.GetComponent<LineDrawController>();
                if (linedrawcontrol != null)//if we found the line shape controller
                {
                    // The loop button text and icon show the opposite of the current state, which
                    // is the action a press will take.
                    if (linedrawcontrol.islooped)
                    {
                        SetLoopedText.text = "Loop Off";
                        LoopIcon.sprite = LoopOff;
                    }
                    else //if we found the line shape controller
                    {
                        SetLoopedText.text = "Loop On";
                        LoopIcon.sprite = LoopOn;
                    }

                    // The outline swatch is read from the same place Update writes to: vertex
                    // colour for Default, _EmissionColor for Dotted or Dashed.
                    if (linedrawcontrol.GetLineType() == "Default")
                    {
                        OutLineColour.color = linedrawcontrol.lr.startColor; //initialise the outline colour to that of the current plot
                    }
                    else if (linedrawcontrol.GetLineType() == "Dotted" || linedrawcontrol.GetLineType() == "Dashed")
                    {
                        Material dottedmat = linedrawcontrol.lr.material;
                        Color emissionColor = dottedmat.GetColor("_EmissionColor");
                        OutLineColour.color = emissionColor; //initialise the outline colour to that of the current plot
                    }

                    // With the LineRenderer enabled, the thickness and matching type are
                    // highlighted; a disabled renderer is shown as the None type.
                    if (linedrawcontrol.lr.enabled)//not sure if its needed
                    {
                        SetLineThicknessInfo(linedrawcontrol.lr.startWidth);

                        if (linedrawcontrol.GetLineType() == "Default") //Disable all options except the One that belongs to the type of line the shape has
                        {
                            SetLineTypeOptionCol(NoLineText.transform.parent.GetComponent<Button>(), false);
                            SetLineTypeOptionCol(DefaultLineImage.transform.parent.GetComponent<Button>(), true);
                            SetLineTypeOptionCol(DashedImage.transform.parent.GetComponent<Button>(), false);
                            SetLineTypeOptionCol(DottedImage.transform.parent.GetComponent<Button>(), false);
                        }
                        else if (linedrawcontrol.GetLineType() == "Dashed")
                        {
                            SetLineTypeOptionCol(NoLineText.transform.parent.GetComponent<Button>(), false);
                            SetLineTypeOptionCol(DefaultLineImage.transform.parent.GetComponent<Button>(), false);
                            SetLineTypeOptionCol(DashedImage.transform.parent.GetComponent<Button>(), true);
                            SetLineTypeOptionCol(DottedImage.transform.parent.GetComponent<Button>(), false);
                        }
                        else if (linedrawcontrol.GetLineType() == "Dotted")
                        {
                            SetLineTypeOptionCol(NoLineText.transform.parent.GetComponent<Button>(), false);
                            SetLineTypeOptionCol(DefaultLineImage.transform.parent.GetComponent<Button>(), false);
                            SetLineTypeOptionCol(DashedImage.transform.parent.GetComponent<Button>(), false);
                            SetLineTypeOptionCol(DottedImage.transform.parent.GetComponent<Button>(), true);
                        }
                    }
                    else //Line type is "None"
                    {
                        SetLineTypeOptionCol(NoLineText.transform.parent.GetComponent<Button>(), true);
                        SetLineTypeOptionCol(DefaultLineImage.transform.parent.GetComponent<Button>(), false);
                        SetLineTypeOptionCol(DashedImage.transform.parent.GetComponent<Button>(), false);
                        SetLineTypeOptionCol(DottedImage.transform.parent.GetComponent<Button>(), false);
                    }

                }

                //Specific properties that are disabled for lineshapes
                InfilColourField.SetActive(false); //Disable Infil colour
                no_Line_type.SetActive(false); //Lineshapes can NEVER have none type
            }

            // Points replace the style and line property panels with the point properties panel
            // and set the curve toggles from IsCurvePoint.
            if (CurrentShape.gameObject.tag == "LineShapePoint")
            {
                Tab_Text.text = "Edit Point";
                LinePointScript ls = CurrentShape.gameObject.GetComponent<LinePointScript>();
                if (ls != null)
                {
                    styleEditor.LineProperties_Content.SetActive(false);
                    styleEditor.Style_Content.SetActive(false);
                    Point_properties.gameObject.SetActive(true);
                    // Moved to the panel origin, since the style panels that would sit above it
                    // are hidden.
                    Point_properties.transform.localPosition = new Vector3(0, 0, 0);
                    if (ls.IsCurvePoint)
                    {
                        NoneCurveToggle.SetIsOnWithoutNotify(false);
                        BezierCurveToggle.SetIsOnWithoutNotify(true);
                    }
                    else
                    {
                        NoneCurveToggle.SetIsOnWithoutNotify(true);
                        BezierCurveToggle.SetIsOnWithoutNotify(false);
                    }
                }
            }

            // Same handling as line points, using PlotPointScript.
            if (CurrentShape.gameObject.tag == "PlotPoint")
            {
                Tab_Text.text = "Edit Point";
                PlotPointScript ps = CurrentShape.gameObject.GetComponent<PlotPointScript>();
                if (ps != null)
                {
                    styleEditor.LineProperties_Content.SetActive(false);
                    styleEditor.Style_Content.SetActive(false);
                    Point_properties.gameObject.SetActive(true);
                    Point_properties.transform.localPosition = new Vector3(0, 0, 0);
                    if (ps.IsCurvePoint)
                    {
                        NoneCurveToggle.SetIsOnWithoutNotify(false);
                        BezierCurveToggle.SetIsOnWithoutNotify(true);
                    }
                    else
                    {
                        NoneCurveToggle.SetIsOnWithoutNotify(true);
                        BezierCurveToggle.SetIsOnWithoutNotify(false);
                    }

                }
            }



        }
        // Run after every branch, so the stacked layout matches the fields just shown or hidden.
        RescaleShapeStyleTab();
    }
    /// <summary>
    /// Puts the panels in the state every selection starts from: style column shown; line options,
    /// point properties, transform tab and add-point button hidden. SendShape then turns on what
    /// the tag needs.
    /// </summary>
    public void ResetUI()
    {
        shapeStylesTab.transform.parent.gameObject.SetActive(true);
        LineOptionsTab.SetActive(false);
        Point_properties.gameObject.SetActive(false);
        TransformTab.SetActive(false);
        Plot_AddPoint_Button.SetActive(false);
    }
    /// <summary>
    /// Undoes per-tag hiding, such as a line's hidden infill field and None option, so every
    /// selection starts with all fields visible.
    /// </summary>
    private void ShowAllFields()
    {
        InfilColourField.SetActive(true);
        OutlineColField.SetActive(true);
        LineTypeField.SetActive(true);
        LineWeightField.SetActive(true);
        no_Line_type.SetActive(true);
        default_line_type.SetActive(true);
        dashed_line_type.SetActive(true);
        dotted_line_type.SetActive(true);
    }

    /// <summary>
    /// Stacks the four style fields: each active field is placed at -dy, then dy grows by its
    /// height plus, if its CustomToggle is open, the heights of the active children of its
    /// StackSorter content. Example: fields 40 high with the second open over two 30-high children,
    /// and LineWeightField inactive, land at 0, -40 and -140, and the tab height becomes 180.
    /// </summary>
    public void RescaleShapeStyleTab()
    {
        float dy = 0;
        float width = shapeStylesTab.sizeDelta.x;
        if (shapeStylesTab.transform.parent.gameObject.activeSelf)//if parent is active
        {
            //offset get pushed down
            foreach (GameObject options in new GameObject[] { InfilColourField, OutlineColField, LineTypeField, LineWeightField })//for each field
            {
                if (options.activeSelf)//if field is active
                {
                    options.transform.localPosition = new Vector3(0, -dy, 0); //Push down based off height, we need to do that first so sizedelta changes in the included toggles get recognised properly
                    dy += options.GetComponent<RectTransform>().sizeDelta.y; // get height
                    CustomToggle toggle = options.GetComponent<CustomToggle>();
                    if (toggle != null) //get custom toggle
                    {
                        if (toggle.isOn) //If its open
                        {
                            // A field with a CustomToggle must also have a StackSorter, because
                            // its ContentParent is read here while the toggle is open.
                            foreach (Transform child in toggle.GetComponent<StackSorter>().ContentParent.transform) // go through the children contents, only selectable shape styles are allowed
                            {
                                {
                                    if (child.gameObject.activeSelf)
                                    {
                                        dy += child.GetComponent<RectTransform>().sizeDelta.y; //adjust height accordingly
                                    }
                                }
                            }
                        }
                    }

                }
            }
            //based on dy, update parent height
            shapeStylesTab.sizeDelta = new Vector2(width, dy);
            //Get correct value for point properties
            float offsety = -dy;
            // Both tabs are placed right under the computed style height, at the same offset.
            LinePropertiesTab.transform.localPosition = new Vector3(0, offsety, 0);
            TransformTab.transform.localPosition = new Vector3(0, offsety, 0);
        }
        else //Shape styles are disabled, the thing to flow under should be where the start is instead
        {
            // With the style column hidden, the line properties tab moves up to the top;
            // TransformTab keeps the position it had.
            if (LinePropertiesTab.gameObject.activeSelf)
            {
                LinePropertiesTab.transform.localPosition = new Vector3(0, 0, 0);
            }
        }

    }

    /// <summary>
    /// Updates the thickness label and highlights the option whose name parses to exactly this
    /// value. The comparison is exact float equality, so 1.5 highlights a child named "1.5", while
    /// a value like 1.49 highlights none yet still shows "1.5" in the label.
    /// </summary>
    private void SetLineThicknessInfo(float thickness)
    {
        //This method handles all the side effects of setting the thickness in the UI
        line_thickness_Prev.text = thickness.ToString("F1"); //make sure the selected thickness displays at the wanted decimal place
        foreach (Transform t in lineThicknessOptions.transform)
        {
            // float.Parse throws on a child name that is not a number, which ends the loop there.
            float textInt = float.Parse(t.gameObject.name.ToString()); //Get the float value of the line thickness option
            bool Isselected = false; //Assume its not
            if (textInt == thickness) //If its the one selected
            {
                //Set for when the menu gets up next how it is since we change defaults
                Isselected = true;//mark as selected so we can set background colour accordingly
            }
            SetLineTypeOptionCol(t.gameObject.GetComponent<Button>(), Isselected);
        }

    }

    /// <summary>
    /// Marks a button as selected or not by changing only its normal colour. ColorBlock is a
    /// struct, so it is copied, edited and assigned back for the change to take effect.
    /// </summary>
    private void SetLineTypeOptionCol(Button bttn, bool isSelected)
    {
        ColorBlock colors = bttn.colors;
        if (isSelected)
        {
            colors.normalColor = SelectedColour;
        }
        else
        {
            colors.normalColor = Deselected;
        }
        bttn.colors = colors;
    }

    /// <summary>
    /// Skipped entirely while the toolbar's edit prompt is showing. Otherwise it closes the text
    /// tab, sets up the shape styles through StyleEditor unless told not to, and hides the colour
    /// picker so Update stops writing colours.
    /// </summary>
    public void ShowShapeEditor(bool initiateShapeStyles = true)
    {
        //If the edit prompt is active, don't close input
        if (!toolbar.EditPrompt.activeSelf)
        {
            textEditor.CloseTab(true); //Setting to NULL also closes the editor functionality
            if (initiateShapeStyles)
            {
                styleEditor.InitiateShapeStyles();
            }
            ColourPicker.gameObject.SetActive(false);
        }

    }


    public void HideShapeEditor()
    {
        if (this.gameObject == null) //This is to prevent clean up issues on close
        {
            return;
        }
        // Everything below runs only while the properties panel is showing; when it is hidden,
        // this method does nothing.
        if (PropertiesEditor.gameObject.activeSelf) //Hide just stuff on right of screen
        {
            //hide dropdown and colour picker too
            if (this.gameObject.activeInHierarchy)
            {
                // StartCoroutine fails on an inactive GameObject, hence the check. The coroutine
                // later clears isSetOutline and isSetInfil.
                StartCoroutine(HideColorPicker());
            }
            // The picker is hidden at once as well, so Update stops writing colours before the
            // delayed coroutine runs.
            ColourPicker.transform.gameObject.SetActive(false);
            LineWeight_Options.SetActive(false);
            LineType_Options.SetActive(false);

            styleEditor.ExitStyleEditor();

            //hide editing options
            if (!toolbar.EditPrompt.activeSelf && textEditor != null && textEditor.TextEditor_ != null)
            {
                textEditor.TextEditor_?.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Waits 0.1 seconds of scaled time, then hides the picker and clears both colour target flags;
    /// after that, RevertColor restores nothing until a new colour edit starts.
    /// </summary>
    private IEnumerator HideColorPicker()
    {
        yield return new WaitForSeconds(0.1f);
        //This is a superhack, but it forces the changes to update
        //Skip a frame so we have time for stuff to update
        ColourPicker.transform.gameObject.SetActive(false);
        //Reset bool set indication
        isSetOutline = false;
        isSetInfil = false;
    }

    //Button Dropdown options
    public void LineTypeToggle(Toggle toggle)
    {
        // Opening the line type list closes the weight list and sets its parent CustomToggle off
        // without notification, then refreshes that toggle's arrow. Closing only hides this list.
        if (toggle.isOn)
        {
            LineType_Options.SetActive(true);
            LineWeight_Options.SetActive(false);


            //ensure the other toggle is closed, we DONT want notifs!
            CustomToggle other = LineWeight_Options.gameObject.transform.parent.GetComponent<CustomToggle>();
            other.SetIsOnWithoutNotify(false);
            other.UpdateArrowRotation(); //Since the above line doenst transfer when set, also update like that for good measure
        }
        else
        {
            LineType_Options.SetActive(false);

        }
    }
    /// <summary>
    /// Mirrors LineTypeToggle: opening the weight list closes the type list and turns its toggle
    /// off.
    /// </summary>
    public void WeightOptionToggle(Toggle toggle)
    {
        if (toggle.isOn)
        {
            LineWeight_Options.SetActive(true);
            LineType_Options.SetActive(false);
            CustomToggle other = LineType_Options.gameObject.transform.parent.GetComponent<CustomToggle>();
            other.SetIsOnWithoutNotify(false);
            other.UpdateArrowRotation(); //Since the above line doenst transfer when set, also update like that for good measure

        }
        else
        {
            LineWeight_Options.SetActive(false);

        }
    }

    //Color Selection

    public void SetOutLineColour()
    {
        // Starts an outline colour edit: sets the outline as the target, records the current
        // colour in prevcol for RevertColor, caches the drawing component for Update, and opens
        // the picker at the object's screen position. Other tags only set the flags and the
        // unsaved marker.
        if (CurrentShape != null)
        {
            isSetOutline = true;
            isSetInfil = false;
            if (saveManager == null)
            {
                saveManager = GameObject.FindFirstObjectByType<SaveManager>();
            }
            if (saveManager != null)
            {
                // The scene is flagged as unsaved as soon as an edit starts, even if the colour is
                // later reverted or left unchanged.
                saveManager.hasUnsavedChanges = true;
            }
            if (CurrentShape.gameObject.tag == "Plot")
            {
                linegen = CurrentShape.GetComponent<LineGenerator>();
                if (linegen != null)
                {
                    prevcol = linegen.LR.startColor; //set color to display in image to prev color so we have a base to revert to
                                                     //Open the colour selection tool now next to property editor menu as the position
                    Vector3 position = Camera.main.WorldToScreenPoint(CurrentShape.transform.position);
                    // Set z to 0 or a valid UI depth
                    position.z = 0;
                    // Camera.main must exist to convert the object's world position; z is zeroed
                    // so the position suits a UI element.
                    ColourPicker.OpenColorPicker(position, linegen.LR.startColor, false);
                }
            }
            if (CurrentShape.gameObject.tag == "Shape")
            {
                shapeScript = CurrentShape.GetComponent<ShapeScript>();
                if (shapeScript != null)
                {
                    prevcol = shapeScript.GetOutLineColor(); //set color to display in image to prev color so we have a base to revert to
                                                             //Open the colour selection tool
                    Vector3 position = Camera.main.WorldToScreenPoint(CurrentShape.transform.position);
                    // Set z to 0 or a valid UI depth
                    position.z = 0;
                    ColourPicker.OpenColorPicker(position, shapeScript.GetOutLineColor(), false);
                }
            }

            if (CurrentShape.gameObject.tag == "LineShape")
            {
                linedrawcontrol = CurrentShape.GetComponent<LineDrawController>();
                if (linedrawcontrol != null)
                {
                    //Set base color, same system might be used for line colours as well if we need it
                    Color baseCol = Color.white;
                    // The picker starts from white, so a line type other than Default, Dotted or
                    // Dashed still opens it with a defined colour, though prevcol then keeps its
                    // last value.
                    if (linedrawcontrol.GetLineType() == "Default")
                    {
                        prevcol = linedrawcontrol.lr.startColor;
                        baseCol = linedrawcontrol.lr.startColor;
                    }
                    else if (linedrawcontrol.GetLineType() == "Dotted" || linedrawcontrol.GetLineType() == "Dashed")
                    {
                        Material dottedmat = linedrawcontrol.lr.material;
                        prevcol = dottedmat.GetColor("_EmissionColor");
                        baseCol = prevcol;
                    }

                    //Open the colour selection tool
                    Vector3 position = Camera.main.WorldToScreenPoint(CurrentShape.transform.position);
                    // Set z to 0 or a valid UI depth
                    position.z = 0;
                    ColourPicker.OpenColorPicker(position, baseCol, false);
                }
            }
        }
    }
    /// <summary>
    /// Starts an infill colour edit like SetOutLineColour, for plots through the first child
    /// MeshRenderer's material and for shapes; lines have no infill. CurrentShape must be set
    /// before calling, because its tag is read without a check.
    /// </summary>
    public void SetInfilColour()
    {
        isSetOutline = false;
        isSetInfil = true;
        if (saveManager == null)
        {
            saveManager = GameObject.FindFirstObjectByType<SaveManager>();
        }
        if (saveManager != null)
        {
            saveManager.hasUnsavedChanges = true;
        }
        if (CurrentShape.gameObject.tag == "Plot")
        {
            linegen = CurrentShape.GetComponent<LineGenerator>();
            if (linegen != null)
            {
                // Set even if no MeshRenderer is found below, in which case the picker does not
                // open.
                linegen.KeepMeshColour = true;
                MeshRenderer plotMesh = CurrentShape.GetComponentInChildren<MeshRenderer>(); //Should only need 1 because of LOD Groups??
                if (plotMesh != null)
                {
                    prevcol = plotMesh.material.color;
                    //Open the colour selection tool
                    Vector3 position = Camera.main.WorldToScreenPoint(CurrentShape.transform.position);
                    // Set z to 0 or a valid UI depth
                    position.z = 0;
                    ColourPicker.OpenColorPicker(position, plotMesh.material.color, false);
                }
            }
            else //Safe-guard for the material exceptions with plot line generator not being found
            {
                // Without a LineGenerator both flags are cleared, so Update and RevertColor leave
                // the plot alone.
                isSetInfil = false;
                isSetOutline = false;
            }
        }
        if (CurrentShape.gameObject.tag == "Shape")
        {
            shapeScript = CurrentShape.GetComponent<ShapeScript>();
            if (shapeScript != null)
            {
                prevcol = shapeScript.GetInfilColour(); //set color to display in image to prev color so we have a base to revert to
                                                        //Open the colour selection tool
                Vector3 position = Camera.main.WorldToScreenPoint(CurrentShape.transform.position);
                // Set z to 0 or a valid UI depth
                position.z = 0;
                ColourPicker.OpenColorPicker(position, shapeScript.GetInfilColour(), false);
            }
        }
    }

    /// <summary>
    /// Selects the None type: highlights its button and hides the outline. Plots and lines disable
    /// their LineRenderer; shapes hide their Image and either the outline used by SetOutLine(false)
    /// or the Outline component on Infil. The plot and line branches need their component to be
    /// present.
    /// </summary>
    public void SetNoLine()
    {
        SetLineTypeOptionCol(NoLineText.transform.parent.GetComponent<Button>(), true);
        SetLineTypeOptionCol(DefaultLineImage.transform.parent.GetComponent<Button>(), false);
        SetLineTypeOptionCol(DashedImage.transform.parent.GetComponent<Button>(), false);
        SetLineTypeOptionCol(DottedImage.transform.parent.GetComponent<Button>(), false);

        if (saveManager == null)
        {
            saveManager = GameObject.FindFirstObjectByType<SaveManager>();
        }
        if (saveManager != null)
        {
            saveManager.hasUnsavedChanges = true;
        }

        if (CurrentShape != null)
        {

            if (CurrentShape.gameObject.tag == "Plot")
            {
                linegen = CurrentShape.GetComponent<LineGenerator>();

                linegen.LR.enabled = false;
            }
            if (CurrentShape.gameObject.tag == "Shape")
            {
                shapeScript = CurrentShape.GetComponent<ShapeScript>();


                if (shapeScript.gameObject.GetComponent<Image>() != null) //hide image outline
                {
                    shapeScript.gameObject.GetComponent<Image>().enabled = false;
                }
                if (shapeScript.outline != null) //if using the old hierarchy, hide the outline
                {
                    shapeScript.SetOutLine(false);
                }
                else //check new hierarchy if outline is not null
                {
                    shapeScript.Infil.GetComponent<Outline>().enabled = false;
                }
            }
            if (CurrentShape.gameObject.tag == "LineShape")
            {
                linedrawcontrol = CurrentShape.GetComponent<LineDrawController>();

                linedrawcontrol.lr.enabled = false;

            }
        }

    }
    /// <summary>
    /// Selects the default type. Plots call SetDefaultOutline; shapes turn back on what SetNoLine
    /// hid; lines enable their LineRenderer again and switch to "Default".
    /// </summary>
    public void SetDefaultLine()
    {
        SetLineTypeOptionCol(NoLineText.transform.parent.GetComponent<Button>(), false);
        SetLineTypeOptionCol(DefaultLineImage.transform.parent.GetComponent<Button>(), true);
        SetLineTypeOptionCol(DashedImage.transform.parent.GetComponent<Button>(), false);
        SetLineTypeOptionCol(DottedImage.transform.parent.GetComponent<Button>(), false);

        if (saveManager == null)
        {
            saveManager = GameObject.FindFirstObjectByType<SaveManager>();
        }
        if (saveManager != null)
        {
            saveManager.hasUnsavedChanges = true;
        }

        if (CurrentShape != null)
        {
            if (CurrentShape.gameObject.tag == "Plot")
            {
                linegen = CurrentShape.GetComponent<LineGenerator>();

                linegen.SetDefaultOutline();
            }
            if (CurrentShape.gameObject.tag == "Shape")
            {
                shapeScript = CurrentShape.GetComponent<ShapeScript>();

                if (shapeScript.gameObject.GetComponent<Image>()) //if the sprite hasnt been deleted by none line option, just set it to enabled
                {
                    shapeScript.gameObject.GetComponent<Image>().enabled = true; //show image outline
                }
                if (shapeScript.outline != null) //check if using deprecated outline system
                {
                    shapeScript.SetOutLine(true);
                }
                else //new hierarchy
                {
                    shapeScript.Infil.GetComponent<Outline>().enabled = true;

                }
            }
            if (CurrentShape.gameObject.tag == "LineShape")
            {
                linedrawcontrol = CurrentShape.GetComponent<LineDrawController>();

                // The LineRenderer is enabled again because SetNoLine may have disabled it, which
                // would otherwise leave the new type invisible.
                linedrawcontrol.lr.enabled = true;
                linedrawcontrol.SetLineType("Default");
            }
        }
    }
    /// <summary>
    /// Dashed outlines apply to plots and lines only; for a shape, only the button colours change.
    /// </summary>
    public void SetDashedLine()
    {
        SetLineTypeOptionCol(NoLineText.transform.parent.GetComponent<Button>(), false);
        SetLineTypeOptionCol(DefaultLineImage.transform.parent.GetComponent<Button>(), false);
        SetLineTypeOptionCol(DashedImage.transform.parent.GetComponent<Button>(), true);
        SetLineTypeOptionCol(DottedImage.transform.parent.GetComponent<Button>(), false);

        if (saveManager == null)
        {
            saveManager = GameObject.FindFirstObjectByType<SaveManager>();
        }
        if (saveManager != null)
        {
            saveManager.hasUnsavedChanges = true;
        }

        if (CurrentShape != null)
        {
            if (CurrentShape.gameObject.tag == "Plot")
            {
                linegen = CurrentShape.GetComponent<LineGenerator>();

                linegen.SetDashedOutline();
            }
            if (CurrentShape.gameObject.tag == "LineShape")
            {
                linedrawcontrol = CurrentShape.GetComponent<LineDrawController>();


                linedrawcontrol.lr.enabled = true;
                linedrawcontrol.SetLineType("Dashed");
            }
        }
    }
    /// <summary>
    /// Same as SetDashedLine, for the dotted type.
    /// </summary>
    public void SetDottedLine()
    {
        SetLineTypeOptionCol(NoLineText.transform.parent.GetComponent<Button>(), false);
        SetLineTypeOptionCol(DefaultLineImage.transform.parent.GetComponent<Button>(), false);
        SetLineTypeOptionCol(DashedImage.transform.parent.GetComponent<Button>(), false);
        SetLineTypeOptionCol(DottedImage.transform.parent.GetComponent<Button>(), true);
        if (saveManager == null)
        {
            saveManager = GameObject.FindFirstObjectByType<SaveManager>();
        }
        if (saveManager != null)
        {
            saveManager.hasUnsavedChanges = true;
        }

        if (CurrentShape != null)
        {
            if (CurrentShape.gameObject.tag == "Plot")
            {
                linegen = CurrentShape.GetComponent<LineGenerator>();

                linegen.SetDottedOutline();

            }
            if (CurrentShape.gameObject.tag == "LineShape")
            {
                linedrawcontrol = CurrentShape.GetComponent<LineDrawController>();

                linedrawcontrol.lr.enabled = true;
                linedrawcontrol.SetLineType("Dotted");
            }
        }
    }

    /// <summary>
    /// Restores prevcol to the part named by the current colour edit, undoing the picker's live
    /// changes. It acts only while isSetOutline or isSetInfil is set, so after HideColorPicker
    /// clears them it only marks unsaved changes.
    /// </summary>
    public void RevertColor()
    {
        Color prev = prevcol;
        if (CurrentShape != null)
        {
            if (saveManager == null)
            {
                saveManager = GameObject.FindFirstObjectByType<SaveManager>();
            }
            if (saveManager != null)
            {
                saveManager.hasUnsavedChanges = true;
            }
            if (CurrentShape.gameObject.tag == "Plot" && linegen != null)
            {
                if (isSetOutline)
                {
                    linegen.LR.startColor = prev;
                    linegen.LR.endColor = prev;
                    OutLineColour.color = prev;
                }
                if (isSetInfil)
                {
                    currentMaterial.color = prev;
                    InfilColour.color = prev;
                }
            }
            if (CurrentShape.gameObject.tag == "Shape" && shapeScript != null)
            {
                if (isSetOutline)
                {
                    shapeScript.SetOutLineColour(prev);
                    OutLineColour.color = prev;
                }
                if (isSetInfil)
                {
                    shapeScript.SetInfilColor(prev);
                    InfilColour.color = prev;
                }
            }
            // For lines the start and end colours are restored for every type, and dotted or
            // dashed lines also get prev back in _EmissionColor.
            if (CurrentShape.gameObject.tag == "LineShape" && isSetOutline)
            {
                linedrawcontrol.lr.startColor = prev;
                linedrawcontrol.lr.endColor = prev;
                if (linedrawcontrol.GetLineType() == "Dotted" || linedrawcontrol.GetLineType() == "Dashed")
                {
                    linedrawcontrol.lr.material.SetColor("_EmissionColor", prev);
                }
                OutLineColour.color = prev;
            }
        }
    }

    /// <summary>
    /// Applies a thickness picked from the weight list. The highlighted option changes first; then
    /// plots and lines get the value at both LineRenderer ends, with the renderer enabled so
    /// picking a weight while the type is None shows the line again. Shapes pass the value to
    /// SetOutlineThickness.
    /// </summary>
    public void SetOutLineThickness(float value)
    {
        SetLineThicknessInfo(value); //Do all the stuff associated with changing the line thickness through this method.
        if (saveManager == null)
        {
            saveManager = GameObject.FindFirstObjectByType<SaveManager>();
        }
        if (saveManager != null)
        {
            saveManager.hasUnsavedChanges = true;
        }
        if (CurrentShape != null)
        {
            if (CurrentShape.gameObject.tag == "Plot")
            {
                linegen = CurrentShape.GetComponent<LineGenerator>();
                linegen.LR.enabled = true;
                linegen.LR.startWidth = value;
                linegen.LR.endWidth = value;
            }
            if (CurrentShape.gameObject.tag == "Shape")
            {
                shapeScript = CurrentShape.GetComponent<ShapeScript>();
                shapeScript.SetOutlineThickness(value);
            }
            if (CurrentShape.gameObject.tag == "LineShape")
            {
                linedrawcontrol = CurrentShape.GetComponent<LineDrawController>();
                linedrawcontrol.lr.enabled = true;
                linedrawcontrol.lr.startWidth = value;
                linedrawcontrol.lr.endWidth = value;
            }
        }
    }

    /// <summary>
    /// Handler for the Bezier toggle: acts only when that toggle is now on, clears the None toggle
    /// and converts the selected point. Unsaved changes are flagged even when the toggle was just
    /// turned off.
    /// </summary>
    public void SetPointCurve_On()
    {
        if (saveManager == null)
        {
            saveManager = GameObject.FindFirstObjectByType<SaveManager>();
        }
        if (saveManager != null)
        {
            saveManager.hasUnsavedChanges = true;
        }

        if (BezierCurveToggle.isOn && CurrentShape != null)
        {
            NoneCurveToggle.SetIsOnWithoutNotify(false);
            if (CurrentShape.gameObject.tag == "PlotPoint")
            {
                PlotPointScript plotpoint = CurrentShape.gameObject.GetComponent<PlotPointScript>();
                if (plotpoint != null)
                {
                    //First set if its safe
                    //Assumes safe to start with, if ISNT then statement gets triggered in here
                    plotpoint.SetBezierCurve();
                    // The curve is applied first and checked afterwards with setBezierCheck; a
                    // failed check closes the editor. Plot points also rebuild their plot mesh
                    // after 0.1 seconds.
                    plotpoint.linegen.GenerateMeshWithDelay(0.1f);
                    if (!plotpoint.setBezierCheck())
                    {
                        HideShapeEditor();
                    }


                }
            }
            else if (CurrentShape.gameObject.tag == "LineShapePoint")
            {
                LinePointScript linepoint = CurrentShape.gameObject.GetComponent<LinePointScript>();
                if (linepoint != null)
                {
                    //First set if its safe
                    //Assumes safe to start with, if ISNT then statement gets triggered in here
                    linepoint.SetBezierCurve();
                    // Line points are checked the same way, but no mesh rebuild is requested here.
                    if (!linepoint.setBezierCheck())
                    {
                        HideShapeEditor();
                    }
                }
            }

        }
    }
    /// <summary>
    /// Handler for the None toggle: acts only when it is now on, clears the Bezier toggle and
    /// removes the curve; plot points also rebuild their plot mesh after 0.1 seconds.
    /// </summary>
    public void SetPointCurve_None()
    {
        if (saveManager == null)
        {
            saveManager = GameObject.FindFirstObjectByType<SaveManager>();
        }
        if (saveManager != null)
        {
            saveManager.hasUnsavedChanges = true;
        }

        if(NoneCurveToggle.isOn && CurrentShape != null)
        {
            BezierCurveToggle.SetIsOnWithoutNotify(false);
            if (CurrentShape.gameObject.tag == "PlotPoint")
            {
                PlotPointScript plotpoint = CurrentShape.gameObject.GetComponent<PlotPointScript>();
                if (plotpoint != null)
                {
                    plotpoint.RemoveBezierCurve();
                    plotpoint.linegen.GenerateMeshWithDelay(0.1f);
                }
            }
            else if(CurrentShape.gameObject.tag == "LineShapePoint")
            {
                LinePointScript linepoint = CurrentShape.gameObject.GetComponent<LinePointScript>();
                if( linepoint != null) 
                {
                    linepoint.RemoveBezierCurve();
                }
            }

        }

    }


    /// <summary>
    /// Deletes the selected point through MoveWithGridScript for plot points or LinePointScript for
    /// line points, then closes the editor. Other tags skip the deletion but still flag unsaved
    /// changes and close.
    /// </summary>
    public void DeleteLinePoint()
    {
        if (CurrentShape != null)
        {
            if (CurrentShape.gameObject.tag == "PlotPoint")
            {
                CurrentShape.gameObject.GetComponent<MoveWithGridScript>().DeletePoint();
            }
            else if (CurrentShape.gameObject.tag == "LineShapePoint")
            {
                CurrentShape.gameObject.GetComponent<LinePointScript>().DeletePoint();
            }
            if (saveManager == null)
            {
                saveManager = GameObject.FindFirstObjectByType<SaveManager>();
            }
            if (saveManager != null)
            {
                saveManager.hasUnsavedChanges = true;
            }
            HideShapeEditor();
        }
    }
    /// <summary>
    /// Sets addMode on the selected line and closes the editor, but only when the selection has a
    /// LineDrawController; the unsaved marker is set whenever something is selected.
    /// </summary>
    public void AddPoint_LineShape()
    {
        if (CurrentShape != null)
        {
                LineDrawController line = CurrentShape.gameObject.GetComponent<LineDrawController>();
                if (line != null)
                {
                    line.addMode = true;
                    HideShapeEditor();
                }
            if (saveManager == null)
            {
                saveManager = GameObject.FindFirstObjectByType<SaveManager>();
            }
            if (saveManager != null)
            {
                saveManager.hasUnsavedChanges = true;
            }

        }
    }

    /// <summary>
    /// Flips islooped on the selected line and swaps the button text and icon to the opposite
    /// action. The refresh goes through the cached linedrawcontrol, so it relies on SendShape
    /// having cached this same line.
    /// </summary>
    public void SetLooped_LineShape()
    {
        if (CurrentShape != null)
        {
            LineDrawController line = CurrentShape.gameObject.GetComponent<LineDrawController>();

            if(line != null)
            {
                if(line.islooped)
                {
                    line.islooped = false;
                    SetLoopedText.text = "Loop On";
                    LoopIcon.sprite = LoopOn;
                    linedrawcontrol.UpdateLRButtons(0.1f);
                }
                else
                {
                    line.islooped = true;
                    SetLoopedText.text = "Loop Off";
                    LoopIcon.sprite = LoopOff;
                    linedrawcontrol.UpdateLRButtons(0.1f);
                }
            }
            if (saveManager == null)
            {
                saveManager = GameObject.FindFirstObjectByType<SaveManager>();
            }
            if (saveManager != null)
            {
                saveManager.hasUnsavedChanges = true;
            }
        }
    }
    /// <summary>
    /// Destroys the whole line GameObject and closes the editor. Destroy takes effect at the end of
    /// the frame, so CurrentShape still refers to the line while HideShapeEditor runs.
    /// </summary>
    public void DeleteLine_LineShape()
    {
        if (CurrentShape != null)
        {
            LineDrawController line = CurrentShape.gameObject.GetComponent<LineDrawController>();
            if (line != null)
            {
                Destroy(line.gameObject);
                HideShapeEditor();
            }
        }
        if (saveManager == null)
        {
            saveManager = GameObject.FindFirstObjectByType<SaveManager>();
        }
        if (saveManager != null)
        {
            saveManager.hasUnsavedChanges = true;
        }
    }

    /// <summary>
    /// Plots lock through PlotManager.LockPlot, which is not given the selection, and this method
    /// does not change the button for plots. Shapes switch between LockShape and UnlockShape here,
    /// and the button shows the next action.
    /// </summary>
    public void ToggleLockPosition()
    {
        if (CurrentShape != null)
        {
            if (CurrentShape.gameObject.tag == "Plot")
            {
                PlotManager pm = GameObject.FindFirstObjectByType<PlotManager>();
                if (pm != null)
                {
                    pm.LockPlot();
                }
            }
            else if (CurrentShape.gameObject.tag == "Shape")
            {
                shapeScript = CurrentShape.GetComponent<ShapeScript>();
                if (shapeScript != null)
                {
                    if (shapeScript.isLocked)
                    {
                        LockPosGraphic.sprite = LockIcon;
                        lockPlotText.text = "Lock Position";
                        shapeScript.UnlockShape();
                    }
                    else
                    {
                        LockPosGraphic.sprite = UnlockIcon;
                        lockPlotText.text = "Unlock Pos";
                        shapeScript.LockShape();
                    }
                }
            }
            if (saveManager == null)
            {
                saveManager = GameObject.FindFirstObjectByType<SaveManager>();
            }
            if (saveManager != null)
            {
                saveManager.hasUnsavedChanges = true;
            }
        }
    }

    /// <summary>
    /// Duplication is left to ObjectSelectManager.DuplicateObject, which is not passed
    /// CurrentShape; the unsaved marker is set even with nothing selected.
    /// </summary>
    public void DuplicateShape()
    {
        if (CurrentShape != null)
        {
           ObjectSelectManager osm = GameObject.FindFirstObjectByType<ObjectSelectManager>();
            if (osm != null)
            { 
                osm.DuplicateObject();
            }
        }
        if (saveManager == null)
        {
            saveManager = GameObject.FindFirstObjectByType<SaveManager>();
        }
        if (saveManager != null)
        {
            saveManager.hasUnsavedChanges = true;
        }
    }
    /// <summary>
    /// Plots are deleted through MeshClickHandler.DeletePlotAction and shapes are destroyed
    /// directly; other tags are left alone, but the unsaved marker is set in every case.
    /// </summary>
    public void DeleteShape()
    {
        if (CurrentShape != null)
        {
            if (CurrentShape.gameObject.tag == "Plot")
            {
                MeshClickHandler mch = CurrentShape.GetComponent<MeshClickHandler>();
                if (mch != null)
                {
                    mch.DeletePlotAction();
                }
            }
            else if (CurrentShape.gameObject.tag == "Shape")
            {
                //Destroy shape
                Destroy(CurrentShape.gameObject);
            }
        }
        if (saveManager == null)
        {
            saveManager = GameObject.FindFirstObjectByType<SaveManager>();
        }
        if (saveManager != null)
        {
            saveManager.hasUnsavedChanges = true;
        }

    }
    /// <summary>
    /// Needs both a LineGenerator and a MeshClickHandler: turns on add mode, schedules a mesh
    /// rebuild after 0.1 seconds, triggers MeshClick and closes the editor.
    /// </summary>
    public void AddPoint_Plot()
    {
        if (CurrentShape != null)
        {
            linegen = CurrentShape.gameObject.GetComponent<LineGenerator>();
            MeshClickHandler mch = CurrentShape.gameObject.GetComponent<MeshClickHandler>();
            if (linegen != null && mch!= null)
            {
                linegen.addMode = true;
                linegen.GenerateMeshWithDelay(0.1f);
                mch.MeshClick();
                HideShapeEditor();
            }
        }
        if (saveManager == null)
        {
            saveManager = GameObject.FindFirstObjectByType<SaveManager>();
        }
        if (saveManager != null)
        {
            saveManager.hasUnsavedChanges = true;
        }
    }

    /// <summary>
    /// Shows the transform tab and sizes it by hand: 70 high, or 90 when the add-point button is
    /// shown, so plots get 90 and shapes 70. A width of 0 in sizeDelta makes the tab exactly as
    /// wide as its anchors span.
    /// </summary>
    private void Activate_Transform_Tab(bool AddPointButton = false)
    {
        TransformTab.SetActive(true);
        Plot_AddPoint_Button.SetActive(AddPointButton);
        float offsety = 70;
        if(AddPointButton == true)
        {
            offsety = 90;
        }
        TransformTab.GetComponent<RectTransform>().sizeDelta = new Vector2(0, offsety); //bit of a hack since it wont get set as the child becomes active by default. so just workout ysize based on one of the overall members.
    }
}
