/*
 * Connects the editor's toolbar buttons, toggles and menus to the scene's tools: drainage lines
 * and fittings, shapes, roads, plots, dimensions, assets, the camera and the background reference
 * overlay. Start caches a first group of managers and dims the addon icons. FindVitalComponents
 * must run after Start, because it calls into the property managers Start found, and it fills the
 * tool references most handlers use. Tool handlers enter edit mode through EditFocus and leave it
 * through EditFocusExit, reached from EnterKeyButton or a second press of the same tool. The
 * linemode flag, TheCurrentChamber and currentLineOverlay carry the drawing mode and selection
 * between handlers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SFB;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// ActionManager, PlotManager and MapManager are taken from this same GameObject with GetComponent,
/// so those components must sit beside Toolbar; the other references are searched for across the
/// scene.
/// </summary>
public class Toolbar : MonoBehaviour
{
    /// <summary>
    /// Private references are filled at runtime: Start fills the managers and editors, and
    /// FindVitalComponents fills the tools. Public ones such as panner, grid, styleEditor and
    /// objectSelect can be set in the inspector, but those lookups overwrite them.
    /// </summary>
    [Header("")]
    private DrainageTool Draintool;
    public PanScript panner;
    public ArrowLineRenderer ALR;
    public PropertiesScript propertiesscript;
    public GridManager grid;
    private ShapeTool ShapeTool;
    private PlotTool PlotTool;
    private DimensionTool Dimension_tool;
    private LinePropertiesManager LPmngr;
    private ChamberPropertiesManager CPmngr;
    private AssetTool assettool;
    private OverlayManager overlaymgr;
    private CursorManager cursormgr;
    private RoadTool roadtool;
    public SelectionManager SelectMngr;
    private MessagePromptScript Prompt;
    private PenCanvas pencanvas;
    private DrainageFeature drainfeature;
    private LayerScript layerScript;
    public MenuManager MenuManager;
    private HelperTextScript HelperText;
    private MapManager mapmgr;
    private ActionManager actionManager;
    private ChamberStyleManager CMS;
    public ObjectSelectManager objectSelect;
    private QuickPromptScript QuickPrompts;
    public StyleEditor styleEditor;
    private PlotManager plotManager;
    private TextEditorScript texteditor;
    private SaveManager saveManager;

    [Header("Flags")]
    public bool linemode;
    public bool continueLine;
    /// <summary>
    /// Set once EditFocus has shown the Enter-to-exit hint, so that hint is sent only while this is
    /// still false.
    /// </summary>
    public bool editprompt;

    [Header("")]
    public Button OverlayEditButton;


    [Header("UI")]
    public GameObject ToolsUI;
    public GameObject EditPrompt;

    public GameObject DrainTools;
    public GameObject EnvironmentTools;
    public GameObject LayerTab;
    public GameObject LayerOptions;

    public GameObject Hotkeys;

    public GameObject Header;

    public GameObject Footer;
    public Button ExportModeBttn;
    public Button ExportToImageBttn;

    public GameObject ImageEditor;
    public GameObject _textEditor;

    public GameObject SelectionTools;

    public RectTransform HelpPrompts;

    [Header("Tabs")]
    public Toggle viewLayers;
    public Toggle gridSettings;
    public Toggle mapOverlay;

    [Header("Image Icons")]
    public Image DimensionIcon;
    public Image PlotIcon;

    [Header("Coordinates")]
    public TextMeshProUGUI TextCoordinates;

    [Header("PropertiesUI")]
    public GameObject ChamberProperties;
    public GameObject LineProperties;
    [Header("Current Chamber Reference")]
    public TMP_InputField Reference;

    [Header("Current Line Reference")]
    public ReferenceScript CurrentLineReference;

    [Header("Current Chamber")]
    public GameObject TheCurrentChamber;

    [Header("ToolTips")]
    public GameObject AddLineToolTip;

    public GameObject ChamberPropertiesToolTipPrompt;

    public GameObject LinePropertiesToolTipPrompt;

    /// <summary>
    /// File-picker filters built in Start and used by AddReferenceImage: the first lists the image
    /// and PDF extensions, and the second accepts any file.
    /// </summary>
    private ExtensionFilter[] filters;

    /// <summary>
    /// Line overlay whose quick prompt is showing. SetLinePrompt sets it, ExitMenu and
    /// ChamberPrompts clear it, and OpenLineProperties acts only on it.
    /// </summary>
    private GameObject currentLineOverlay;

    public GameObject currentLinePoint;

    [Header("Addons")]
    public List<Transform> QuickDrainToolsParentList;
    /// <summary>
    /// The road tool receives the enum's ordinal: Default is 0, Brick 1 and Tarmac 2. Reordering
    /// the members changes the number passed for each style.
    /// </summary>
    public enum RoadStyle { Default, Brick, Tarmac }
    /// <summary>
    /// Last style handed to SetRoadStyle; it is stored even when the road type string is not
    /// recognised.
    /// </summary>
    private RoadStyle currentStyle;

    public void Start()
    {
        Draintool = FindFirstObjectByType<DrainageTool>();
        panner = FindFirstObjectByType<PanScript>();
        LPmngr = FindAnyObjectByType<LinePropertiesManager>();
        CPmngr = FindFirstObjectByType<ChamberPropertiesManager>();
        assettool = FindFirstObjectByType<AssetTool>();
        Prompt = FindFirstObjectByType<MessagePromptScript>();
        HelperText = FindFirstObjectByType<HelperTextScript>();
        actionManager = GetComponent<ActionManager>();
        CMS = FindFirstObjectByType<ChamberStyleManager>();
        QuickPrompts = FindFirstObjectByType<QuickPromptScript>();
        styleEditor = FindFirstObjectByType<StyleEditor>();
        plotManager = GetComponent<PlotManager>();
        texteditor = FindFirstObjectByType<TextEditorScript>();
        saveManager = FindFirstObjectByType<SaveManager>();
        // Starts with prompts, property panels and tabs closed. ExitMenu needs QuickPrompts,
        // LPmngr, CPmngr and plotManager, and all of them are assigned above this call.
        ExitMenu();
        mapmgr = GetComponent<MapManager>();

        filters = new[]
        {
            new ExtensionFilter("Image files", "png", "jpg", "jpeg", "pdf"),
            new ExtensionFilter("All files", "*")
        };

        // The addon icons start at half opacity, and ToggleAddons brings them back to full.
        DeToggleAddons();
    }

    /// <summary>
    /// Looks up the tool components again and has both property managers gather their own
    /// references. It also hooks the pen canvas left-click event to HidePrompts, so a click on the
    /// canvas closes open prompts. The pencanvas lookup must succeed for that subscription.
    /// </summary>
    public void FindVitalComponents()
    {

        Draintool = FindFirstObjectByType<DrainageTool>();
        panner = FindFirstObjectByType<PanScript>();
        grid = FindFirstObjectByType<GridManager>();
        ShapeTool = FindFirstObjectByType<ShapeTool>();
        PlotTool = FindFirstObjectByType<PlotTool>();
        Dimension_tool = FindFirstObjectByType<DimensionTool>();
        assettool = FindFirstObjectByType<AssetTool>();
        overlaymgr = FindFirstObjectByType<OverlayManager>();
        cursormgr = FindFirstObjectByType<CursorManager>();
        // LPmngr and CPmngr are assigned only in Start, so calling this method before Start throws
        // here.
        LPmngr.GetAllComponents();
        CPmngr.GetAllComponents();
        pencanvas = FindFirstObjectByType<PenCanvas>();
        drainfeature = FindFirstObjectByType<DrainageFeature>();
        roadtool = FindFirstObjectByType<RoadTool>();
        layerScript = FindFirstObjectByType<LayerScript>();
        objectSelect = FindFirstObjectByType<ObjectSelectManager>();
        pencanvas.OnPenCanvasLeftClickEvent += HidePrompts;

    }


    /// <summary>
    /// Canvas left-click handler; it closes everything ExitMenu closes and leaves the lock-plot
    /// option to plotManager.
    /// </summary>
    public void HidePrompts()
    {
        ExitMenu();
    }

    /// <summary>
    /// Switches the UI into edit mode. It hides the header, layer tab and options, the tools bar
    /// and the selection bar, and shows the edit prompt. It puts the selection manager into its
    /// select tool, resets the cursor, and closes the text editor tab and the style editor. Hotkeys
    /// stay visible only while the drain tools panel is open. Callers that need a special cursor
    /// set it after this call, because the reset here would replace it.
    /// </summary>
    public void EditFocus()
    {
        if (DrainTools.activeSelf) Hotkeys.SetActive(true);
        else Hotkeys.SetActive(false);
        Header.SetActive(false);
        LayerTab.SetActive(false);
        LayerOptions.SetActive(false);
        // Looked up on every entry, and SelectTool later in this class uses the reference stored
        // here.
        SelectMngr = FindFirstObjectByType<SelectionManager>();
        SelectMngr.SelectTool();
        cursormgr.Default();
        EditPrompt.SetActive(true);
        ToolsUI.SetActive(false);
        SelectionTools.SetActive(false);
        Prompt.SendPrompt("[Edit Mode]",false,true);
        texteditor.CloseTab(true);
        if (styleEditor != null) styleEditor.ExitStyleEditor();

        // The "[Edit Mode]" prompt above is sent every time, while this exit hint is sent only on
        // the first entry.
        if(!editprompt) {
           Prompt.SendPrompt("Press Enter to exit Edit Mode", false, true);
            editprompt = true;
        }
    }
    /// <summary>
    /// Reverses most of EditFocus and also turns help text back on and unhighlights every chamber.
    /// LayerOptions and Hotkeys keep whatever state EditFocus gave them.
    /// </summary>
    public void EditFocusExit()
    {
        Header.SetActive(true);
        cursormgr.Default();
        EditPrompt.SetActive(false);
        ToolsUI.SetActive(true);
        SelectionTools.SetActive(true);
        LayerTab.SetActive(true);
        HelperText.active = true;
        CMS.UnHighlightAll();
        texteditor.TextEditor_.SetActive(true);

    }

    /// <summary>
    /// Enter goes to one tool at most, checked in order: the drainage tool while linemode is set,
    /// then the shape tool in draw mode, then the plot tool while creating a plot. Edit mode is
    /// left in every case, even when none of them is active.
    /// </summary>
    public void EnterKeyButton()
    {
        if (linemode) Draintool.EnterKeyDown();
        else if (ShapeTool.DrawMode) ShapeTool.EnterKeyDown();
        else if (PlotTool.PlotCreate) PlotTool.EnterKeyDown();

        EditFocusExit();
    }

    /// <summary>
    /// Closes quick prompts, both property panels and the layers, grid and map tabs, and stops the
    /// current chamber's selection. Each tab is switched off only when it is on. With
    /// overrideLockPlot true, the lock-plot option is hidden outright; by default, plotManager
    /// decides its visibility. TheCurrentChamber is not cleared, so StartBranch can still read it
    /// after calling this.
    /// </summary>
    public void ExitMenu(bool overrideLockPlot = false)
    {
        QuickPrompts.HideAllPrompts();
        currentLineOverlay = null;
        LPmngr.CloseLineProperties();
        CPmngr.CloseChamberProperties();
        if (viewLayers.isOn) viewLayers.isOn = false;
        if (gridSettings.isOn) gridSettings.isOn = false;
        if (mapOverlay.isOn) mapOverlay.isOn = false;
        if(TheCurrentChamber != null)TheCurrentChamber.GetComponent<ChamberProperties>().StopSelected();

        if (overrideLockPlot)
        {
            plotManager.LockPlotOption.SetActive(false);
        }
        else
        {
            plotManager.SetLockPlotOptionVisibility();
        }
    }


    /// <summary>
    /// Starts a foul line. The drainage tool takes the line type, linemode routes Enter to it,
    /// shape drawing is turned off, and the drainage layer toggle is reset. Then edit mode and the
    /// line-drawing help text are shown.
    /// </summary>
    public void FoulLine()
    {
        Draintool.FoulLine();
        linemode = true;
        ShapeTool.AllowDraw = false;
        if (layerScript != null) layerScript.ResetDrainageToggle();
        EditFocus();
        DrainageHelpPrompts();
    }
    /// <summary>
    /// Same sequence as FoulLine with the storm line type; AddSoakAway also enters drawing through
    /// here.
    /// </summary>
    public void StormLine()
    {
        Draintool.StormLine();
        linemode = true;
        ShapeTool.AllowDraw = false;
        if (layerScript != null) layerScript.ResetDrainageToggle();
        EditFocus();
        DrainageHelpPrompts();
    }
    /// <summary>
    /// Same sequence as FoulLine with the combined line type.
    /// </summary>
    public void Combined()
    {
        Draintool.CombinedLine();
        linemode = true;
        ShapeTool.AllowDraw = false;
        if (layerScript != null) layerScript.ResetDrainageToggle();
        EditFocus();
        DrainageHelpPrompts();
    }

    /// <summary>
    /// Ignored while a line is being drawn. Otherwise it replaces any line prompt with the chamber
    /// prompts, placed from the chamber's position and the current zoom, and records the chamber as
    /// TheCurrentChamber for StartBranch and ExitMenu.
    /// </summary>
    public void ChamberPrompts(GameObject chamber, bool _showChamberPropertiesPrompt)
    {
        if (!linemode)
        {
            QuickPrompts.HideAllPrompts();
            currentLineOverlay = null;
            TheCurrentChamber = chamber.gameObject;
           QuickPrompts.InitChamberPrompts(chamber.transform.position, panner.CurrentZoom, _showChamberPropertiesPrompt);
        }
    }

    /// <summary>
    /// A click on the overlay already recorded returns early, so its prompt is not rebuilt. Since
    /// ExitMenu and ChamberPrompts clear the record, the same overlay shows its prompt again after
    /// either of them.
    /// </summary>
    public void SetLinePrompt(GameObject overlay)
    {
        if (currentLineOverlay != null && currentLineOverlay == overlay)
        {
            return;
        }
        QuickPrompts.HideAllPrompts();
        currentLineOverlay = overlay;
        QuickPrompts.InitLinePrompt(panner.CurrentZoom);
    }

    /// <summary>
    /// Records the chamber both as TheCurrentChamber and as the drainage tool's ContinueDot. No
    /// prompt is shown by this method.
    /// </summary>
    public void ContinueLinePrompt(GameObject chamber)
    {
        Vector3 screenPosition = Camera.main.WorldToScreenPoint(chamber.transform.position);
        screenPosition.z = 0;
        TheCurrentChamber = chamber.gameObject;
        Draintool.ContinueDot = chamber.gameObject;

    }

  
    /// <summary>
    /// Ends the current line and starts a branch from TheCurrentChamber. That field must be set
    /// first, through ChamberPrompts or ContinueLinePrompt, because its ChamberProperties component
    /// is read below. Edit mode is shown directly here rather than through EditFocus.
    /// </summary>
    public void StartBranch()
    {
        Draintool.EndCurrentLine();
        EditPrompt.SetActive(true);
        DrainTools.SetActive(false);
        ToolsUI.SetActive(false);
        if (layerScript != null) layerScript.ResetDrainageToggle();
        // ExitMenu stops the chamber's selection but keeps the TheCurrentChamber reference, so the
        // type checks below still work.
        ExitMenu();
        // The three type flags are tested separately, so when more than one is true, every
        // matching line-type call runs in this order: foul, storm, combined.
        if (TheCurrentChamber.GetComponent<ChamberProperties>().ChamberFoul) Draintool.FoulLine();
        if (TheCurrentChamber.GetComponent<ChamberProperties>().ChamberStorm) Draintool.StormLine();
        if (TheCurrentChamber.GetComponent<ChamberProperties>().ChamberCombined) Draintool.CombinedLine();

        Draintool.ChamberHovering = false;
        Draintool.isoverlayhover = false;
        linemode = true;
        Draintool.AddBranch();
        if (HelperText != null)
        {
            HelperText.AddHelpText(new[] {
            new KeyValuePair<Sprite, string>(HelperText.LeftMouseButton, "Place"),
            new KeyValuePair<Sprite, string>(HelperText.BKey, "Bend Mode"),
            new KeyValuePair<Sprite, string>(HelperText.SpaceBar, "Change Line Direction"),
            new KeyValuePair<Sprite, string>(HelperText.EnterKey, "Exit Edit Mode")
        });
        }
    }

    /// <summary>
    /// Does nothing unless the drainage tool, the chamber manager and a current dot all exist.
    /// ExitMenu must come first because it closes the chamber panel; calling it afterwards would
    /// close the panel just opened.
    /// </summary>
    public void OpenChamberProperties()
    {
        if (Draintool != null && CPmngr != null)
        {
            if (Draintool.currentDot != null)
            {
                ExitMenu();
                CPmngr.InitChamberProperties(Draintool.currentDot.gameObject);
            }
        }
    }

    /// <summary>
    /// Uses the overlay stored by SetLinePrompt and does nothing once ExitMenu or ChamberPrompts
    /// has cleared it.
    /// </summary>
    public void OpenLineProperties()
    {

        if (LPmngr != null && currentLineOverlay != null)
        {
            LPmngr.InitLineProperties(currentLineOverlay);
        }
    }


    /// <summary>
    /// Toggle handler that copies its state straight into the drainage tool; createLineSet does the
    /// same for WilLCreateLine.
    /// </summary>
    public void continuePlaceSet(bool isOn)
    {

        Draintool.continuePlaceMode = isOn;
    }

    public void createLineSet(bool isOn)
    {

        Draintool.WilLCreateLine = isOn;
    }

    /// <summary>
    /// AddRWP, AddSinkGully and AddSVP follow this same pattern and also switch the grid to square
    /// snapping. AddOutfall, AddSK and AddWC leave the snap mode unchanged. Each does nothing when
    /// Draintool is null.
    /// </summary>
    public void AddGully()
    {
        if (Draintool != null)
        {
            Draintool.AddGully();
            grid.SnapToSquareMode();
            if (layerScript != null) layerScript.ResetDrainageToggle();
        }
    }
    public void AddRWP()
    {
        if (Draintool != null)
        {
            Draintool.AddRWP();
            grid.SnapToSquareMode();
            if (layerScript != null) layerScript.ResetDrainageToggle();
        }
    }

    /// <summary>
    /// Goes to the DrainageFeature component found in FindVitalComponents, not to the drainage
    /// tool.
    /// </summary>
    public void AddAco()
    {
        drainfeature.SelectAco();
    }

    public void AddOutfall()
    {
        if (Draintool != null)
        {
            Draintool.AddOutfall();
            if (layerScript != null) layerScript.ResetDrainageToggle();
        }
    }

    /// <summary>
    /// Enters storm line drawing through StormLine, with edit mode and help text included. It then
    /// assigns the ghost's PressCount and currentKey before calling HandleTKeyPress. AddSepticTank
    /// differs only in entering from FoulLine and in the key string it assigns.
    /// </summary>
    public void AddSoakAway()
    {
        if (Draintool != null)
        {
        
            StormLine();
            GhostMH ghost = Draintool.ghostmh;

            ghost.PressCount = 0;
            ghost.currentKey = "";
            ghost.HandleTKeyPress();
        }

    }


    public void AddSinkGully()
    {
        if (Draintool != null)
        {
            Draintool.AddSinkGully();
            grid.SnapToSquareMode();
            if (layerScript != null) layerScript.ResetDrainageToggle();
        }
    }
    public void AddSVP()
    {
        if (Draintool != null)
        {
            Draintool.ADDSVP();
            grid.SnapToSquareMode();
            if (layerScript != null) layerScript.ResetDrainageToggle();
        }
    }

    public void AddSK()
    {
        if (Draintool != null)
        {
            Draintool.AddSK();
            if (layerScript != null) layerScript.ResetDrainageToggle();
        }
    }

    public void AddWC()
    {
        if (Draintool != null)
        {
            Draintool.AddWC();
            if (layerScript != null) layerScript.ResetDrainageToggle();
        }
    }

    public void AddSepticTank()
    {
        if (Draintool != null)
        {
            FoulLine();
            GhostMH ghost = Draintool.ghostmh;
            ghost.PressCount = 0;
            ghost.currentKey = "T";
            ghost.HandleTKeyPress();
        }
    }
    /// <summary>
    /// Works as a toggle. A second press leaves edit mode and clears the square, circle and line
    /// flags. A first press enters edit mode and sets the grid cursor after EditFocus, since
    /// EditFocus resets the cursor. It then enables drawing and leaves square as the only shape
    /// flag set.
    /// </summary>
    public void Square()
    {
        if (!ShapeTool.SquareTool)
        {
            EditFocus();
            cursormgr.SetGridCursor(cursormgr.AddTexture, false, 75f, true);
            ShapeTool.AllowDraw = true;
            ShapeTool.SquareTool = true;
            ShapeTool.CircleTool = false;
            ShapeTool.LineTool = false;
            ShapeTool.TextBox = false;
            HelperText.AddHelpText(new KeyValuePair<Sprite, string>[]
            {
        new KeyValuePair<Sprite, string>(HelperText.LeftMouseButton, "Create Square"),
            });
            HelperText.active = false;
        }
        else
        {
            EditFocusExit();
            ShapeTool.SquareTool = false;
            ShapeTool.CircleTool = false;
            ShapeTool.LineTool = false;
        }
    }
    /// <summary>
    /// Same toggle pattern as Square for circles; leaving also clears the text box flag.
    /// </summary>
    public void Circle()
    {
        if (!ShapeTool.CircleTool)
        {
            EditFocus();
            cursormgr.SetGridCursor(cursormgr.AddTexture, false, 75f, true);
            ShapeTool.AllowDraw = true;
            ShapeTool.CircleTool = true;
            ShapeTool.TextBox = false;
            ShapeTool.SquareTool = false;
            ShapeTool.LineTool = false;
            HelperText.AddHelpText(new KeyValuePair<Sprite, string>[]
                 {
        new KeyValuePair<Sprite, string>(HelperText.LeftMouseButton, "Create Circle"),
                 });
            HelperText.active = false;
        }
        else
        {

            EditFocusExit();
            ShapeTool.CircleTool = false;
            ShapeTool.SquareTool = false;
            ShapeTool.LineTool = false;
            ShapeTool.TextBox = false;
        }
    }

    /// <summary>
    /// Same toggle pattern as Square. isSplineMode is read only when switching on and is stored on
    /// the shape tool; the cursor uses the point texture with its own sizing arguments.
    /// </summary>
    public void Line(bool isSplineMode)
    {
        if (!ShapeTool.LineTool)
        {
            EditFocus();

            ShapeTool.AllowDraw = true;
            ShapeTool.LineTool = true;
            ShapeTool.splineMode = isSplineMode;
            ShapeTool.TextBox = false;
            ShapeTool.SquareTool = false;
            ShapeTool.CircleTool = false;
            cursormgr.SetGridCursor(cursormgr.bluePoint, true, 25f, false);
            if (HelperText != null)
            {
                HelperText.AddHelpText(new[] {
                new KeyValuePair<Sprite, string>(HelperText.LeftMouseButton, "Place Point"),
                new KeyValuePair<Sprite, string>(HelperText.RightMouseButton, "Finish Loop"),
                new KeyValuePair<Sprite, string>(HelperText.EnterKey, "Finish Line")
                });
            }
            HelperText.active = false;
        }
        else
        {
            EditFocusExit();
            ShapeTool.LineTool = false;
            ShapeTool.SquareTool = false;
            ShapeTool.CircleTool = false;
            ShapeTool.TextBox = false;
        }
    }

    /// <summary>
    /// Asks the point stored in currentLinePoint, through its LinePointScript, to become a Bezier
    /// curve; does nothing while no point is stored.
    /// </summary>
    public void SetLinePoint(bool isCurve)
    {
        if (currentLinePoint != null) currentLinePoint.GetComponent<LinePointScript>().SetBezierCurve();
    }

    /// <summary>
    /// Same toggle pattern as Square for the text box tool.
    /// </summary>
    public void TextBox()
    {
        if (!ShapeTool.TextBox)
        {
            EditFocus();
            cursormgr.SetGridCursor(cursormgr.AddTexture, false, 75f, true);
            ShapeTool.AllowDraw = true;
            ShapeTool.TextBox = true;
            ShapeTool.LineTool = false;
            ShapeTool.SquareTool = false;
            ShapeTool.CircleTool = false;
            HelperText.AddHelpText(new KeyValuePair<Sprite, string>[]
                    {
        new KeyValuePair<Sprite, string>(HelperText.LeftMouseButton, "Move TextBox"),
                    });
            HelperText.active = false;
        }
        else
        {

            EditFocusExit();
            ShapeTool.LineTool = false;
            ShapeTool.SquareTool = false;
            ShapeTool.CircleTool = false;
            ShapeTool.TextBox = false;
        }
    }

    /// <summary>
    /// One-shot action that adds a label without entering edit mode.
    /// </summary>
    public void Label()
    {
        ShapeTool.AddLabel();
    }

    /// <summary>
    /// Road types are matched by exact, case-sensitive string. For example,
    /// SetRoadStyle(RoadStyle.Brick, "Bend_90") stores Brick and calls Road_Bend_90, which passes 1
    /// to the road tool. An unknown string logs an error and starts no tool, but currentStyle has
    /// already changed.
    /// </summary>
    public void SetRoadStyle(RoadStyle style, string roadType)
    {
        currentStyle = style;

        switch (roadType)
        {
            case "Straight":
                Road_Straight(currentStyle);
                break;
            case "T_Junction":
                Road_T_Junction(currentStyle);
                break;
            case "Bend_90":
                Road_Bend_90(currentStyle);
                break;
            case "Bend_45":
                Road_Bend_45(currentStyle);
                break;
            case "Cross_Road":
                Cross_Road(currentStyle);
                break;
            default:
                Debug.LogError("Unknown road type.");
                break;
        }
    }

    /// <summary>
    /// Each road handler enters edit mode, shows the road help text and starts the matching piece
    /// with the style's ordinal. The other four differ only in the road tool method they call.
    /// </summary>
    public void Road_Straight(RoadStyle style)
    {
        EditFocus();
        RoadBuildHelpPrompts();

        roadtool.StraightRoad((int)style);
    }

    public void Road_T_Junction(RoadStyle style)
    {
        EditFocus();
        RoadBuildHelpPrompts();

        roadtool.T_Junction((int)style);
    }

    public void Road_Bend_90(RoadStyle style)
    {
        EditFocus();
        RoadBuildHelpPrompts();

        roadtool.Bend_90((int)style);
    }

    public void Road_Bend_45(RoadStyle style)
    {
        EditFocus();
        RoadBuildHelpPrompts();

        roadtool.Bend_45((int)style);
    }

    public void Cross_Road(RoadStyle style)
    {
        EditFocus();
        RoadBuildHelpPrompts();

        roadtool.Cross_Intersection((int)style);
    }


    /// <summary>
    /// Toggle for plot creation. While PlotCreate is true, EnterKeyButton sends Enter to the plot
    /// tool unless a line or a shape draw is active.
    /// </summary>
    public void Plottool()
    {
        if (!PlotTool.PlotCreate)
        {
            cursormgr.SetGridCursor(cursormgr.bluePoint, true, 25f, false);
            PlotTool.PlotCreate = true;
            HelperText.AddHelpText(new KeyValuePair<Sprite, string>[]
          {
        new KeyValuePair<Sprite, string>(HelperText.LeftMouseButton, "Place Point"),
        new KeyValuePair<Sprite, string>(HelperText.RightMouseButton, "Undo Point"),
        new KeyValuePair<Sprite, string>(HelperText.EnterKey, "Finish Plot")
          });
            HelperText.active = false;
            EditFocus();
        }
        else
        {
            EditFocusExit();
            PlotTool.PlotCreate = false;
        }
    }

    /// <summary>
    /// Toggle for dimensioning. Switching on shows all points and sets the circle cursor after
    /// EditFocus, which would otherwise reset it. Switching off hides the points and restores the
    /// default cursor.
    /// </summary>
    public void DimensionTool()
    {
        if (!Dimension_tool.isDimensionTool)
        {

            Dimension_tool.isDimensionTool = true;
            Dimension_tool.ShowAllPoints();
            EditFocus();
            cursormgr.Circle();
        }
        else
        {
            EditFocusExit();
            Dimension_tool.isDimensionTool = false;
            Dimension_tool.HideAllPoints();
            cursormgr.Default();
        }
    }

    /// <summary>
    /// Enters edit mode, shows a single placing hint and starts bush placement; AddTree does the
    /// same for trees.
    /// </summary>
    public void AddBush()
    {
        EditFocus();
        HelperText.AddHelpText(new KeyValuePair<Sprite, string>[]
                   {
        new KeyValuePair<Sprite, string>(HelperText.LeftMouseButton, "Place"),
                 

                   });
        assettool.AddBush();
    }

    public void AddTree()
    {
        EditFocus();
        HelperText.AddHelpText(new KeyValuePair<Sprite, string>[]
                  {
        new KeyValuePair<Sprite, string>(HelperText.LeftMouseButton, "Place"),


                  });
        assettool.AddTree();
    }

    /// <summary>
    /// Steps CurrentZoom down by one, for example from 10 to 9, and ZoomOut steps it up by one. No
    /// bounds are applied in these methods.
    /// </summary>
    public void ZoomIn()
    {
            panner.CurrentZoom -= 1f;
    }

    public void ZoomOut()
    {
            panner.CurrentZoom +=1f;
    }

    public void GridToggle()
    {
        grid.ToggleGrid();
     
    }

    /// <summary>
    /// Works as an add/remove toggle. With a custom map loaded it removes the map; otherwise it
    /// asks for one file. PDFs are converted in a coroutine and other files are decoded at once.
    /// Both routes set the image as the grid background and switch the overlay panel and button to
    /// their "Remove Overlay" state. They also set the zoom, mark the custom map and hide the map
    /// if it is showing.
    /// </summary>
    public void AddReferenceImage()
    {

        if (mapmgr.isCustomMap)
        {
            RemoveReferenceImage();
        }
        else
        {

            if (grid != null && mapmgr != null)
            {
                var path = StandaloneFileBrowser.OpenFilePanel("Select a Reference Image", "", filters, false);

                // An empty array means the picker closed with no choice, and the method returns
                // before the unsaved flag is set.
                if (path.Length > 0)
                {
                    string filePath = path[0];

                    // The extension is lower-cased before comparing, so ".PDF" also takes the PDF
                    // route.
                    if (System.IO.Path.GetExtension(filePath).ToLower() == ".pdf")
                    {
                        // The callback runs when the conversion ends, while the code after this
                        // block runs right away. The unsaved flag is therefore set before the
                        // overlay appears, and it stays set when the callback only logs a failure
                        // and returns.
                        StartCoroutine(PDFImporter.ConvertPDFToTextureCoroutine(filePath, 300, true, (resultTexture) =>
                        {
                            if (resultTexture == null)
                            {
                                Debug.LogError("PDF conversion failed.");
                                return;
                            }

                            // A Vector2.zero pivot puts the sprite's origin at its bottom-left
                            // corner.
                            var spr = Sprite.Create(resultTexture, new Rect(0, 0, resultTexture.width, resultTexture.height), Vector2.zero);
                            grid.AddOverlayToBG(spr);
                            var om = FindFirstObjectByType<OverlayManager>();
                            om.SetOverlayViewer(spr.texture);
                            overlaymgr.isoverlay = true;
                            OverlayEditButton.gameObject.SetActive(true);
                            overlaymgr.OverlayViewerPlaceholder.SetActive(false);
                            overlaymgr.OverlayTab.SetActive(false);
                            overlaymgr.AddorRemoveOverlayBttn.GetComponentInChildren<TextMeshProUGUI>().text = "Remove Overlay";
                            overlaymgr.AddorRemoveOverlayBttn.colors = mapmgr.RemoveColor;
                            om.InitialiseOverlay();
                            panner.SetZoom(1000f);

                            mapmgr.isCustomMap = true;
                            if (mapmgr.IsMap) mapmgr.ToggleMap();
                        }));
                    }
                    else
                    {
                        var data = File.ReadAllBytes(filePath);
                        // The 2x2 size is only a starting point; LoadImage replaces the size and
                        // pixels with the decoded file. A failed decode returns from the whole
                        // method, so the unsaved flag is not set.
                        Texture2D texture = new Texture2D(2, 2);
                        if (!texture.LoadImage(data))
                        {
                            Debug.LogError("Failed to load the image. Make sure the file format is supported.");
                            return;
                        }
                        var spr = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
                        grid.AddOverlayToBG(spr);
                        var om = FindFirstObjectByType<OverlayManager>();
                        om.SetOverlayViewer(texture);
                        overlaymgr.isoverlay = true;
                        OverlayEditButton.gameObject.SetActive(true);
                        overlaymgr.OverlayViewerPlaceholder.SetActive(false);
                        overlaymgr.OverlayTab.SetActive(false);
                        overlaymgr.AddorRemoveOverlayBttn.GetComponentInChildren<TextMeshProUGUI>().text = "Remove Overlay";
                        overlaymgr.AddorRemoveOverlayBttn.colors = mapmgr.RemoveColor;
                        om.InitialiseOverlay();
                        panner.SetZoom(1000f);

                        mapmgr.isCustomMap = true;
                        if (mapmgr.IsMap) mapmgr.ToggleMap();

                    }
                }
                else return;
            }
            else return; 
        }

        // Looked up here if Start found no SaveManager. This point is reached after a removal or
        // after a file was chosen.
        if (saveManager == null)
        {
            saveManager = FindFirstObjectByType<SaveManager>();
        }

        if (saveManager != null)
        {
            saveManager.hasUnsavedChanges = true;
        }


    }

    /// <summary>
    /// Puts the overlay button and edit button into their "overlay present" state and sets the
    /// zoom. It loads no image and does not touch the grid or isCustomMap.
    /// </summary>
    public void SetCustomMapTab()
    {


                var om = FindFirstObjectByType<OverlayManager>();
                overlaymgr.isoverlay = true;
                OverlayEditButton.gameObject.SetActive(true);
        overlaymgr.AddorRemoveOverlayBttn.GetComponentInChildren<TextMeshProUGUI>().text = "Remove Overlay";
        overlaymgr.AddorRemoveOverlayBttn.colors = mapmgr.RemoveColor;
                panner.SetZoom(1000f);
    }

    /// <summary>
    /// Returns the overlay manager and button to the "Add Overlay" state. Unlike
    /// RemoveReferenceImage, it leaves the grid background, the placeholder and isCustomMap as they
    /// are.
    /// </summary>
    public void ResetCustomMapTab()
    {

        overlaymgr.Reset();
        overlaymgr.AddorRemoveOverlayBttn.GetComponentInChildren<TextMeshProUGUI>().text = "Add Overlay";
        overlaymgr.AddorRemoveOverlayBttn.colors = mapmgr.AddColor;
    }



    /// <summary>
    /// Reverses AddReferenceImage. The overlay edit button is hidden only while the map is not
    /// shown, so it stays available whenever a map is displayed. Nothing happens when grid or
    /// mapmgr is missing.
    /// </summary>
    public void RemoveReferenceImage()
    {
        if (grid != null && mapmgr != null)
        {
            overlaymgr.isoverlay = false;
            grid.RemoveOverlay();
            overlaymgr.Reset();
            overlaymgr.AddorRemoveOverlayBttn.GetComponentInChildren<TextMeshProUGUI>().text = "Add Overlay";
            overlaymgr.AddorRemoveOverlayBttn.colors = mapmgr.AddColor;
            overlaymgr.OverlayViewerPlaceholder.SetActive(true);
            mapmgr.isCustomMap = false;
            if (!mapmgr.IsMap) OverlayEditButton.gameObject.SetActive(false);
        }
        else return;
    }




    /// <summary>
    /// Reads the file's bytes and decodes them into a new texture; LoadImage resizes the 2x2
    /// starting texture to the image's size.
    /// </summary>
    private Texture2D LoadTextureFromFile(string filePath)
    {
        byte[] fileData = File.ReadAllBytes(filePath);
        Texture2D tex = new Texture2D(2, 2);
        tex.LoadImage(fileData);
        return tex;
    }

    /// <summary>
    /// CenterCam, FocusDrawing and TargetCanvas are camera buttons that forward straight to
    /// PanScript.
    /// </summary>
    public void CenterCam()
    {
        panner.Center();
    }

    public void FocusDrawing()
    {
        panner.FocusDrawing();
    }

    public void TargetCanvas()
    {
        panner.TargetCanvas();
    }


    /// <summary>
    /// Uses the reference EditFocus stores; unless it is set in the inspector, it stays null until
    /// EditFocus first runs.
    /// </summary>
    public void SelectTool()
    {
        SelectMngr.SelectTool();
    }

    /// <summary>
    /// Walks exactly three levels: each listed parent, its children, and their children, and only
    /// that third level is changed. On each, an Image gets the new alpha, or failing that a
    /// TextMeshProUGUI does. The colour channels are kept. Objects with neither component, and
    /// anything deeper, are left alone.
    /// </summary>
    public void ToggleAddons()
    {
        float alpha = 1f;

        foreach (Transform GOParent in QuickDrainToolsParentList)
        {
            foreach (Transform GO in GOParent.transform)
            {
                foreach (Transform Sprite in GO.transform)
                {
                    
                    Image image = Sprite.GetComponent<Image>();
                    if (image != null)
                    {
                        Color currentColor = image.color;
                        currentColor.a = alpha;
                        image.color = currentColor;
                    }
                    else
                    {
                        // Check for TMP text
                        TextMeshProUGUI tmpText = Sprite.GetComponent<TextMeshProUGUI>();
                        if (tmpText != null)
                        {
                            Color currentColor = tmpText.color;
                            currentColor.a = alpha;
                            tmpText.color = currentColor;
                        }
                    }
                }
            }
        }

    }

    /// <summary>
    /// Same walk as ToggleAddons with alpha 0.5, giving half opacity; Start calls this so the
    /// addons begin dimmed.
    /// </summary>
    public void DeToggleAddons()
    {
        float alpha = 0.5f;

        foreach (Transform GOParent in QuickDrainToolsParentList)
        {
            foreach (Transform GO in GOParent.transform)
            {
                foreach (Transform Sprite in GO.transform)
                {

                    Image image = Sprite.GetComponent<Image>();
                    if (image != null)
                    {
                        Color currentColor = image.color;
                        currentColor.a = alpha;
                        image.color = currentColor;
                    }
                    else
                    {
                        // Check for TMP text
                        TextMeshProUGUI tmpText = Sprite.GetComponent<TextMeshProUGUI>();
                        if (tmpText != null)
                        {
                            Color currentColor = tmpText.color;
                            currentColor.a = alpha;
                            tmpText.color = currentColor;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Shows the road placement hints and sets HelperText.active to false, and EditFocusExit sets
    /// it back to true. It is skipped when no HelperText was found.
    /// </summary>
    private void RoadBuildHelpPrompts()
    {
        if (HelperText != null)
        {
            HelperText.AddHelpText(new[] {
            new KeyValuePair<Sprite, string>(HelperText.LeftMouseButton, "Place Road"),
            new KeyValuePair<Sprite, string>(HelperText.RotateKey, "Rotate"),
            new KeyValuePair<Sprite, string>(HelperText.EnterKey, "Exit Edit Mode")
              });

            HelperText.active = false;
        }
    }

    /// <summary>
    /// Same as RoadBuildHelpPrompts for line drawing, with the bend-mode key added.
    /// </summary>
    private void DrainageHelpPrompts()
    {
        if (HelperText != null)
        {
            HelperText.AddHelpText(new []
            {
               new KeyValuePair<Sprite, string>(HelperText.LeftMouseButton, "Place"),
               new KeyValuePair<Sprite, string>(HelperText.BKey, "Bend Mode"),
               new KeyValuePair<Sprite, string>(HelperText.RotateKey, "Rotate"),
               new KeyValuePair<Sprite, string>(HelperText.EnterKey, "Exit Edit Mode")
            });
            HelperText.active = false;
        }
    }

}
