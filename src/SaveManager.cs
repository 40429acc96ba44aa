/*
 * Serializes the drawing scene into one file and rebuilds the scene from that file. Saving walks
 * each parent transform, copies every object's values into the nested [Serializable] info classes,
 * turns the root Serializablelist into JSON with JsonUtility, AES-encrypts it and writes it as
 * Base64 text. Loading reverses these steps, treats the text as plain JSON when decoding fails,
 * and re-creates objects from prefabs under the same parents. A coroutine rebuilds chambers and
 * pipe lines one per frame, and it links lines to chambers by code only after every chamber
 * exists. Everything else is rebuilt at once or by short delayed coroutines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using SFB;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.UI;

using Debug = UnityEngine.Debug;

/// <summary>
/// Needs its parent transforms and prefabs assigned in the Inspector, and the managers looked up in
/// Awake present in the scene. Saving walks the same parents that IsDrawingEmpty counts and loading
/// fills, so an object is written only if it sits directly under one of them or under the title
/// block parent.
/// </summary>
public class SaveManager : MonoBehaviour
{
    private MenuManager menuManager; //Local Variable of Menu Manager
    private ChambersManager chambersManager; //Local Variable of Chamber Manager
    private DrawingManager drawinngmanager; //Local Variable of Drawing Manager
    private Toolbar tb; //Local Variable of Tool Bar
    private MessagePromptScript promptscript; //Local Variable of Prompt Script

    private ObjectSelectManager ObjectSelectManager;
    private LicenseManager licensemanager; //Local Variable of Liscense manager
    private GoogleMapsScript gmapscript; //Local Variable of Google maps script
    private PanScript panner; //Local Variable of Pan Script
    private GridManager grid; //Local Variable of Grid manager
    private ActionManager actionManager; //Local Variable of Action manager
    private ChamberStyleManager CSM; //Local Variable of Chamber Style Manager
    private RoadTool roadTool; //Local Variable of Road Tool
    private AutoSaveManager autoSaveManager; //Local Variable of Auto Save Manager

    /// <summary>
    /// Raised together with hasUnsavedChanges but lowered only by ClearAutoSaveFlag. A normal save
    /// that clears hasUnsavedChanges therefore leaves this flag set until ClearAutoSaveFlag is
    /// called.
    /// </summary>
    public bool HasChangesSinceLastAutoSave => _hasChangesSinceLastAutoSave;
    
    /// <summary>
    /// Cleared after a successful save that is not an auto-save, and half a second after a load
    /// finishes. AutoSaveDrawing reads it at quit to decide whether an auto-save file is written.
    /// </summary>
    public bool hasUnsavedChanges
    {
        get => _hasUnsavedChanges;
        set
        {
            if (_hasUnsavedChanges != value)
            {
                _hasUnsavedChanges = value;
            }
            // This check sits outside the equality test, so every assignment of true raises the
            // auto-save flag, even when the drawing was already marked as changed. Assigning false
            // never lowers the auto-save flag.
            if (value)
            {
                _hasChangesSinceLastAutoSave = true;
            }
        }
    }
    
    /// <summary>
    /// The one place that lowers the auto-save flag. It is public, and this class never calls it
    /// itself.
    /// </summary>
    public void ClearAutoSaveFlag()
    {
        _hasChangesSinceLastAutoSave = false;
    }
    
    /// <summary>
    /// Built in Awake from persistentDataPath and saveFileName. Saving and loading in this class go
    /// through filePath and DrawingManager.FilePath instead.
    /// </summary>
    private string saveFilePath; //Local Variable of Save file Path
    private string saveFileName = "savedDrawing.drainage"; // Default name

    /// <summary>
    /// Each dimension group is saved as one object whose children are restored by the names B1, B2,
    /// Line, Text and Area.
    /// </summary>
    [Header("Dimension Variables")]
    public Transform DimensionParent; // Parent transform for dimensions
    public GameObject BracketPrefab; // Prefab for the bracket
    public GameObject TextPrefab_Dim; // Prefab for the dimension text

    [Header("Shape Variables")]
    public GameObject SquarePrefab; // Prefab for the square
    public Transform SquareParent; // Parent for the squares

    public GameObject CirclePrefab; // Prefab for the circle
    public Transform CircleParent; // Parent for the circles

    public GameObject LineBasePrefab; // Prefab for the line shape
    public GameObject LinePointPrefab; // Prefab for the line shape point
    /// <summary>
    /// Each free-drawn line is a child of this parent, and its points are children of that line.
    /// </summary>
    public Transform LineShapeParent; // Parent for the line shapes

    public GameObject TextBoxPrefab;
    public Transform TextBoxParent;

    [Header("PlotData")]
    //Plot Variables
    public Transform PlotParent; // Parent for the plot
    public GameObject PlotBasePrefab; // Prefab for the plot
    public GameObject PointPrefab; // Prefab for the point

    [Header("AssetData")]
    // Bush Variables
    public Transform FolageParent; // Parent for the bush
    public GameObject AssetPrefab; // Prefab for the bush
    public Sprite BushSprite; // Reference to the sprite assets
    public Sprite TreeSprite; // Reference to the sprite assets

    // Road Tool variables
    [Header("RoadData")]
    public Transform RoadParent;

    [Header("Line Variables")]
    public GameObject LinePrefab; // Prefab for the Line
    public Transform LineParent; // Parent for the Line
    /// <summary>
    /// Instantiated once per DefectInfo under DefectParent when a drawing is loaded.
    /// </summary>
    public GameObject DefectPrefab;
    /// <summary>
    /// Reference overlay prefab, instantiated once per RefOverlayInfo under the owning line's
    /// ReferenceParent. LoadLines reads the ReferenceScript from its children.
    /// </summary>
    public GameObject refprefab;
    [Header("")]
    public Transform DefectParent;

    [Header("Dot Variables")]
    public GameObject DotPrefab; // Prefab for the dot
    public Transform DotParent; // Parent for the dot

    [Header("Drains")]
    public GameObject AcoPrefab; //Prefab for the aco drain

    /// <summary>
    /// Used to call ToggleLines at the start of LoadDrainage.
    /// </summary>
    private LayerScript layerscript;

    /// <summary>
    /// Set true in LoadDrawing just before the rebuild starts, and false in LoadDrainage after the
    /// last pipe line is built.
    /// </summary>
    public bool isLoading = false; //Boolean flag for loading

    /// <summary>
    /// Shared by SaveDrawing, SaveDrawingAlgorithm and LoadDrawing. LoadDrainage checks it at the
    /// end and warns when the opened file lies in the auto-save folder.
    /// </summary>
    private string filePath = null; //Filepath

    /// <summary>
    /// Public backing field of hasUnsavedChanges. Writing it directly skips the setter, so the
    /// auto-save flag is not raised.
    /// </summary>
    public bool _hasUnsavedChanges = false; // flag for detecting changes
    
    /// <summary>
    /// Raised by the hasUnsavedChanges setter and lowered only by ClearAutoSaveFlag.
    /// </summary>
    private bool _hasChangesSinceLastAutoSave = false;// flag for detecting changes since the last autosave

    [Header("Drawing Data")]
    public List<DrawingInfo> Drawing; // A list to hold Drawing data

    [Header("Drainage Data")]
    public List<DotInfo> Dots; // A list to hold Dot data

    public List<LineInfo> Lines; // A list to hold Line data

    [Header("Environment Data")]
    public List<EnvironmentInfo> Environment; // A list to hold Environment data

    public List<BlockData> Blocks; // A list to hold Title Block data

    [Header("Encryption (32-char key, 16-char IV)")]
    [SerializeField] private string keyString = "0123456789ABCDEF0123456789ABCDEF";
    /// <summary>
    /// Its UTF-8 bytes become the AES IV, which must be exactly 16 bytes (one AES block). It must
    /// match the value used when a file was written.
    /// </summary>
    [SerializeField] private string ivString = "ABCDEF0123456789";

    [Header("Last Saved:")]
    public string lastSaved = "";

    public List<GameObject> Copies = new List<GameObject>();
    public List<GameObject> Cores = new List<GameObject>();

    /// <summary>
    /// Holds the EventSystem object that is disabled at the start of a load, so LoadDrainage can
    /// re-enable it at the end. It is null when no EventSystem was current.
    /// </summary>
    private GameObject cachedEventSystemGO;

    bool confirm = true;
    /// <summary>
    /// totalItems is the chamber count plus the line count for the current load. itemsProcessed
    /// counts how many of them are built, and together they give the progress percentage.
    /// </summary>
    private int totalItems;
    private int itemsProcessed;

    ////////////////////////////////////////////////
    /// Save Manager
    /// /////////////////////////////////////////////
    // Awake is called when the script instance is being loaded.
    public void Awake()
    {
        // References are looked up once. FindFirstObjectByType returns null when no such object
        // exists. Update, saving and loading dereference several of these directly, so those
        // objects must be in the scene.
        ObjectSelectManager = FindFirstObjectByType<ObjectSelectManager>(); //Find Select Manager

        //Find License Manager
        licensemanager = FindFirstObjectByType<LicenseManager>();

        //Find Menu Manager
        menuManager = FindFirstObjectByType<MenuManager>();

        //Find Chamber Manager
        chambersManager = FindFirstObjectByType<ChambersManager>();

        //Find Message Prompt Manager
        promptscript = FindFirstObjectByType<MessagePromptScript>();

        //Find Google Maps Manager
        gmapscript = FindFirstObjectByType<GoogleMapsScript>();

        //Find Pan script
        panner = FindFirstObjectByType<PanScript>();

        //Find Action Manager
        actionManager = FindFirstObjectByType<ActionManager>();

        //Find tool bar manager
        tb = FindFirstObjectByType<Toolbar>();

        //Find Chamber Style Manager
        CSM = FindFirstObjectByType<ChamberStyleManager>();

        //Find Road Tool Manager
        roadTool = FindFirstObjectByType<RoadTool>();

        //Find Auto Save Manager
        autoSaveManager = FindFirstObjectByType<AutoSaveManager>();

        //Find Layer Manager
        layerscript = FindFirstObjectByType<LayerScript>();

        // Path.Combine puts the platform separator between the persistent data folder and the
        // default file name.
        saveFilePath = Path.Combine(Application.persistentDataPath, saveFileName); // Update file path dynamically
    }

    //Quickkey Save
    public void Update()
    {
        // Ctrl+S works only while the license is active. GetKeyDown on S fires once per press
        // while either Control key is held down.
        if (licensemanager.isActive)
        {
            if ((Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) && Input.GetKeyDown(KeyCode.S))
            {
                // Saves to the drawing's current path. SaveDrawing falls back to a Save As dialog
                // when that path is empty or points at an auto-save file.
                SaveDrawing(false, false);
            }
        }
    }

    private void OnApplicationQuit()
    {
        // On quit, an auto-save file is written only when an AutoSaveManager was found and
        // hasUnsavedChanges is true.
        AutoSaveDrawing();
    }

    ////////////////////////////////////////////////
    /// Save Drawing with File Path
    /// /////////////////////////////////////////////
    // Method to save the current drawing.
    public void SaveDrawing(bool isSaveAs, bool overrideSaveAs = false)
    {
        // Chooses the target path and hands off to SaveDrawingAlgorithm. With isSaveAs, a file
        // dialog supplies the path; otherwise DrawingManager.FilePath is reused. A path containing
        // "AutoSave_" is blanked unless overrideSaveAs is set, and a blank path on a plain save
        // calls SaveDrawing(true), so saving an opened auto-save file becomes Save As. The
        // recursion stops there, because inside the Save As call a blank path returns without
        // saving. These locals hide the menuManager field for the rest of the method.
        DrawingManager drawingManager = FindFirstObjectByType<DrawingManager>();
        MenuManager menuManager = FindFirstObjectByType<MenuManager>();

        // An empty scene is not written, and any existing file keeps its previous contents.
        if (IsDrawingEmpty())
        {
            Debug.LogWarning("Drawing is empty. Save aborted.");
            return;
        }

        // The name suggested in the dialog is "Untitled" for a default drawing and the current
        // FileName otherwise.
        string defaultFileName = drawingManager.isDefault ? "Untitled" : drawingManager.FileName;

        string defaultExportDirectory = "";

        if (isSaveAs)
        {
            // Open file save dialog
            filePath = StandaloneFileBrowser.SaveFilePanel("Save Drawing", defaultExportDirectory, defaultFileName, "drainage");

            // SaveFilePanel returns an empty string when the dialog is cancelled, and in that case
            // nothing is changed.
            if (string.IsNullOrEmpty(filePath))
            {
                return; // User canceled the operation
            }
            // This value includes the extension, but it is replaced by the extension-less name a
            // few lines below.
            drawingManager.FileName = Path.GetFileName(filePath);
        }
        else
        {
            filePath = drawingManager.FilePath;
        }

        // Check if this is a recent drawing file path.
        // Only saving recent drawings, will not save the files into the Auto Save Back up, E.g '/AutoSaveBackUp/AutoSave_#.drainage'

        if ((filePath.Contains("AutoSave_")) && !overrideSaveAs)
        {
            filePath = string.Empty;
        }

        // Stored even when blank, so DrawingManager drops an auto-save path and the next Ctrl+S
        // asks for a location.
        drawingManager.FilePath = filePath;

        string fileName = Path.GetFileNameWithoutExtension(filePath);
        // A blank path gives an empty name, which leaves the scene object name, FileName and
        // drawing info unchanged.
        if (!string.IsNullOrEmpty(fileName))
        {
            drawingManager.Drawing.gameObject.name = fileName;
            drawingManager.FileName = fileName;
            drawingManager.GetDrawingInfo();
        }

        // The title label shows FileName even when no path was chosen.
        menuManager.Drawingnametext.text = drawingManager.FileName;

        if (string.IsNullOrEmpty(filePath))
        {
            Debug.LogWarning("No file path chosen.");
            if (!isSaveAs)
            {
                SaveDrawing(true);
            }
            return; // Exit if no path is chosen
        }

        // display is true, so a success prompt is shown. IsAutosave stays false, so the unsaved
        // flag is cleared on success.
        SaveDrawingAlgorithm(fileName, filePath, true);
    }

    ////////////////////////////////////////////////
    /// Save Drawing Algorithm
    /// /////////////////////////////////////////////
    public void SaveDrawingAlgorithm(string fileName, string _filepath, bool display, bool IsAutosave = false)
    {
        // Builds and writes the save file. First, pipe lines without chambers are queued for
        // removal. Then each parent is walked into its info list, the lists are put into one
        // Serializablelist, the overlay image is embedded as a Base64 PNG, and the JSON is
        // encrypted and written. fileName labels the prompts and the recent-drawings entry,
        // display shows the success prompt, and IsAutosave leaves hasUnsavedChanges as it is. Only
        // encryption and writing are inside the try, so a missing component met while collecting
        // throws to the caller and nothing is written.
        filePath = _filepath;
        // Create lists to hold the data
        List<LineInfo> Linedata = new List<LineInfo>();
        List<DotInfo> Dotdata = new List<DotInfo>();
        List<EnvironmentInfo> EnvironmentData = new List<EnvironmentInfo>();
        List<DrawingInfo> DrawingData = new List<DrawingInfo>();
        List<BlockData> TitleBlockData = new List<BlockData>();

        MenuManager menumanager = FindFirstObjectByType<MenuManager>();

        // Find the drawing manager and extract Drawing data
        drawinngmanager = FindFirstObjectByType<DrawingManager>();
        
        MapManager mapManager = FindFirstObjectByType<MapManager>();
        TitleBlockScript titleBlockScript = menumanager.titleBlockScript;
        OverlayManager ovm = FindFirstObjectByType<OverlayManager>();
        grid = FindFirstObjectByType<GridManager>();
        // Pipe lines whose dots list is empty are queued for destruction before the walk begins.
        CleanUpLines();

        // Each DotParent child is a chamber (tag "Chamber") or a drain. Both become a DotInfo, and
        // the tag is stored so LoadDots can pick the matching prefab.
        if (DotParent.childCount > 0)
        {
            foreach (Transform child in DotParent)
            {
                if (child != null)
                {
                    ChamberProperties dot = child.GetComponent<ChamberProperties>();

                    if (confirm)
                    {
                        // A child not tagged "Chamber" must carry a DrainScript. Its
                        // ChamberProperties comes from DrainScript.Dot, and the drain's rect size,
                        // world rotation and pivot are saved with it.
                        if (child.gameObject.tag != "Chamber")
                        {
                            dot = child.GetComponent<DrainScript>().Dot;
                            DrainScript aco = child.GetComponent<DrainScript>();

                            Vector3 conpos = dot.gameObject.GetComponent<RectTransform>().anchoredPosition;
                            int IndexOnLine = dot.GetIndexOnLine();
                            float cOpacity = dot.Chamber.GetComponent<Button>().colors.normalColor.a;
                            string colHex = dot.GetChamberColorAsHexCode();
                            Vector3 size = aco.gameObject.GetComponent<RectTransform>().sizeDelta;
                            // conpos is the chamber's anchored position inside the drain. It is
                            // saved as ConnectionPoint, and LoadDots writes it back to the drain
                            // Point's anchoredPosition.
                            Vector3 conposofaco = conpos;
                            Vector3 rotation = aco.gameObject.transform.rotation.eulerAngles;
                            Vector2 pivot = aco.GetComponent<RectTransform>().pivot;
                            string tag = child.gameObject.tag;
                            string reference = dot.ReferenceInputField.text;
                            string invertLevel = dot.ILInputField.text;
                            // The position saved is the child's local position under DotParent.
                            // The DotInfo constructor then drops z to 0.
                            Vector3 position = child.gameObject.transform.localPosition;
                            string code = dot.code;
                            string refhexcol = dot.GetRefColourAsHex();
                            string ilhexcol = dot.GetILColourAsHex();
                            float refopacity = dot.ReferenceInputField.textComponent.color.a;
                            float ilopacity = dot.ILInputField.textComponent.color.a;
                            bool isbend = dot.isBend;
                            bool isblind = dot.ChamberBlind;
                            bool isbranchmh = dot.Branchpoint;
                            Quaternion chamberrotation =  dot.Chamber.transform.localRotation;
                            // For drains the attachment points come from accessor methods, while
                            // the chamber branch below reads the AttachPointA and AttachPointB
                            // transforms directly.
                            DotInfo dotinfo = new DotInfo(IndexOnLine, cOpacity, colHex, size, conposofaco, rotation, pivot, tag, reference, invertLevel, position, code, refhexcol, ilhexcol, refopacity, ilopacity, isbend, isblind, isbranchmh, chamberrotation.eulerAngles, dot.ReferenceText.GetComponent<RectTransform>().anchoredPosition, dot.ReferenceInputField.textComponent.fontSize, dot.ILInputField.textComponent.fontSize, dot.IsRefBold(), dot.IsILBold(), dot.IsRefItalic(), dot.IsILItalic(), dot.IsRefUnderline(), dot.IsILUnderline(), dot.isHighlight(), dot.GethighlightColAsHex(), dot.GetHighlightColOpacity(), dot.GetSewerType(), dot.GetChamberType(), dot.GetAttachmentPointAPos(), dot.GetAttachmentPointBPos());
                            Dotdata.Add(dotinfo);
                        }
                        else
                        {
                            // A plain chamber stores zero for the drain-only fields (size,
                            // connection point, drain rotation and pivot). LoadDots reads those
                            // fields only for the "Aco" tag.
                            int IndexOnLine = dot.GetIndexOnLine();
                            float cOpacity = dot.Chamber.GetComponent<Button>().colors.normalColor.a;
                            string colHex = dot.GetChamberColorAsHexCode();
                            Vector3 size = Vector3.zero;
                            Vector3 conposofaco = Vector3.zero;
                            Vector3 rotation = Vector3.zero;
                            Vector2 pivot = Vector2.zero;
                            string tag = child.gameObject.tag;
                            string reference = dot.ReferenceInputField.text;
                            string invertLevel = dot.ILInputField.text;
                            Vector3 position = child.gameObject.transform.localPosition;
                            string code = dot.code;
                            string refhexcol = dot.GetRefColourAsHex();
                            string ilhexcol = dot.GetILColourAsHex();
                            float refopacity = dot.ReferenceInputField.textComponent.color.a;
                            float ilopacity = dot.ILInputField.textComponent.color.a;
                            bool isbend = dot.isBend;
                            bool isblind = dot.ChamberBlind;
                            bool isbranchmh = dot.Branchpoint;
                            Quaternion chamberrotation =  dot.Chamber.transform.localRotation;
                            DotInfo dotinfo = new DotInfo(IndexOnLine, cOpacity, colHex, size, conposofaco, rotation, pivot, tag, reference, invertLevel, position, code, refhexcol, ilhexcol, refopacity, ilopacity, isbend, isblind, isbranchmh, chamberrotation.eulerAngles, dot.ReferenceText.GetComponent<RectTransform>().anchoredPosition, dot.ReferenceInputField.textComponent.fontSize, dot.ILInputField.textComponent.fontSize, dot.IsRefBold(), dot.IsILBold(), dot.IsRefItalic(), dot.IsILItalic(), dot.IsRefUnderline(), dot.IsILUnderline(), dot.isHighlight(), dot.GethighlightColAsHex(), dot.GetHighlightColOpacity(), dot.GetSewerType(), dot.GetChamberType(), dot.AttachPointA.transform.localPosition, dot.AttachPointB.transform.localPosition);
                            Dotdata.Add(dotinfo);
                        }
                    }
                }
            }
        }

        if (LineParent.childCount > 0)
        {
            // For each pipe line, its reference overlays, arrow direction, attached chamber codes,
            // colour, opacity and style flags become one LineInfo.
            foreach (Transform child in LineParent)
            {
                List<RefOverlayInfo> RefOverlays = new List<RefOverlayInfo>();
                lineController loopedlineController = child.GetComponent<lineController>();
                loopedlineController.GetLineType();

                // Only children carrying a ReferenceScript are stored; other children of
                // ReferenceParent are ignored.
                foreach (Transform refo in loopedlineController.ReferenceParent)
                {
                    ReferenceScript reference = refo.gameObject.GetComponent<ReferenceScript>();
                    if (reference != null)
                    {
                        // Each overlay keeps its own rect, the inner text rect, the font size and
                        // style flags, the highlight colour with the fill Image's alpha, the text
                        // colour with its alpha, and the size, material and length strings.
                        RefOverlayInfo refoinfo = new RefOverlayInfo(reference.gameObject.name, reference.gameObject.transform.localPosition, reference.gameObject.GetComponent<RectTransform>().sizeDelta, reference.Reference.gameObject.GetComponent<RectTransform>().sizeDelta, reference.Reference.gameObject.transform.localPosition, reference.PipeReference.textComponent.fontSize, reference.PipeReference.textComponent.fontStyle.HasFlag(FontStyles.Bold), reference.PipeReference.textComponent.fontStyle.HasFlag(FontStyles.Italic), reference.PipeReference.textComponent.fontStyle.HasFlag(FontStyles.Underline), reference.IsHighlight(), reference.GetHighlightColAsHex(), reference.PipeReference.gameObject.GetComponent<Image>().color.a , reference.GetTextColAsHex(), reference.PipeReference.textComponent.color.a, reference.Size, reference.Material, reference.Length);
                        RefOverlays.Add(refoinfo);
                    }
                }

                // Stored as the string "true" or "false". LoadLines flips the arrow only for
                // exactly "true".
                string IsFlipped = "";

                if(loopedlineController.arrowlinerenderer.flipDirection == true)
                {
                    IsFlipped = "true";
                }
                else
                {
                    IsFlipped = "false";
                }

                // Chambers are recorded by code rather than by object, and each code only once per
                // line, so a chamber listed twice in dots is saved once. LoadLines relinks by
                // scanning DotParent for matching codes, so two chambers sharing a code would both
                // be linked to the line.
                List<string> dotCodes = new List<string>();
                foreach (ChamberProperties dot in loopedlineController.dots)
                {
                    if (!dotCodes.Contains(dot.code))
                    {
                        dotCodes.Add(dot.code);
                    }
                }

                // isCreate is written with bool.ToString, giving "True" or "False", and LoadLines
                // treats only "False" as off. The embedded dots list is not passed, so links are
                // kept in dotCodes only.
                LineInfo lineinfo = new LineInfo(child.gameObject.name, child.gameObject.transform.localPosition, loopedlineController.GetLineColorAsHEX(), loopedlineController.GetLineOpacity().ToString(""), loopedlineController.LineType,loopedlineController.isbranched, loopedlineController.isDownStream, loopedlineController.blindline,loopedlineController.isgullyline, RefOverlays, dotCodes, IsFlipped, loopedlineController.GetLineStyleType(), loopedlineController.arrowlinerenderer.isCreate.ToString());
                Linedata.Add(lineinfo);
            }
        }

        // Collect Bush information
        List<AssetInfo> Folagedata = new List<AssetInfo>();

        // Foliage and roads share one asset list, and inactive children are skipped here and in
        // the loops below. A foliage entry is named after its sprite. LoadEnvironment recognises
        // "Bush" and "Tree" and looks up any other name as a road, skipping it when none matches.
        foreach (Transform child in FolageParent)
        {
            if (child.gameObject.activeSelf == false)
                continue;

            string name = child.GetComponent<Image>().sprite.name;
            Vector3 pos = child.gameObject.transform.localPosition;
            Vector3 scale = child.GetComponent<RectTransform>().sizeDelta;
            Vector3 rotation = child.transform.rotation.eulerAngles;
            ShapeScript assetScript = child.gameObject.GetComponent<ShapeScript>();
            string code = assetScript.code; 
            // enclosed is always false for foliage; only roads use it.
            AssetInfo assetinfo = new AssetInfo(name, pos, scale, rotation, false, code);
            Folagedata.Add(assetinfo);
        }

        // Collect road information
        foreach (Transform child in RoadParent?.transform)
        {
            // Roads are stored under their GameObject name, which LoadEnvironment maps back to a
            // prefab by its "_T", "_D" or "_B" ending. enclosed records whether the enclosure
            // object is active, and it stays false when there is none.
            if (child.gameObject.activeSelf == false)
                continue;

            RoadScript roadScript = child.GetComponent<RoadScript>();
            if (roadScript != null)
            {
                bool enclosed = false;
                if (roadScript.enclosureParent != null)
                {
                    enclosed = roadScript.enclosureParent.gameObject.activeSelf;
                }

                string name = child.gameObject.name;
                Vector3 pos = child.transform.localPosition;
                Vector3 scale = child.GetComponent<RectTransform>().sizeDelta;
                Vector3 rotation = child.transform.rotation.eulerAngles;
                string code = roadScript.code; 
                AssetInfo roadInfo = new AssetInfo(name, pos, scale, rotation, enclosed, code);
                Folagedata.Add(roadInfo);
            }
        }


        // Collect Dimension information
        List<DimensionInfo> Dimdata = new List<DimensionInfo>();

        // Each active child of DimensionParent is one dimension group. Its children are stored
        // with their name, text, local position, size and world rotation.
        foreach (Transform child in DimensionParent) // Loop through each child in the parent transform
        {
            if (child.gameObject.activeSelf == false)
            {
                continue;
            }

            List<PosSizeinfo> Dims = new List<PosSizeinfo>();
            // Stays 8 unless a child tagged "Dimension" is found. With several such children, the
            // last one's font size wins.
            float fontsize = 8f;
            foreach (Transform dimchild in child.transform) // Loop through each child in the child transform
            {
                // Children without a TextInputScript store the placeholder "x" as their text.
                string Text = "x";

                TextInputScript textscript = dimchild.GetComponentInChildren<TextInputScript>();

                if (textscript != null)
                {
                    Text = textscript.inputField.text;
                }

                if (dimchild.gameObject.tag == "Dimension")
                {
                    fontsize = dimchild.GetComponent<TextInputScript>().inputField.textComponent.fontSize;
                }

                string s_name = dimchild.gameObject.name;
                string textinput = Text; // Get text from the text component
                Vector3 pos = dimchild.transform.localPosition;
                Vector3 scale = dimchild.GetComponent<RectTransform>().sizeDelta;
                Vector3 rotation = dimchild.transform.rotation.eulerAngles;

                PosSizeinfo dimdata = new PosSizeinfo(s_name, textinput, pos, scale, rotation);
                Dims.Add(dimdata);
            }

            // Every group is stored under the fixed name "Dimension". LoadEnvironment names each
            // group "Dimension" itself and does not read this value.
            DimensionInfo dimensionInfo = new DimensionInfo("Dimension", child.transform.localPosition, Dims, fontsize);
            Dimdata.Add(dimensionInfo);
        }

        // Collect Plot information
        List<PlotInfo> Plotdata = new List<PlotInfo>();

        // Each active plot stores its points in order with their curve flag, plus lock, outline,
        // infill and sorting state. These come from LineGenerator, MeshClickHandler and
        // SortingGroup, so a plot lacking any of these components throws here.
        foreach (Transform child in PlotParent) // Loop through each child in the parent transform
        {
            if (child.gameObject.activeSelf == false)
                continue;

            LineGenerator generator = child.GetComponent<LineGenerator>();

            List<PlotPointInfo> points = new List<PlotPointInfo>();

            // Loop through each point in the points list
            foreach (GameObject point in generator.Points)
            {
                // Create a new point with the position and add it to the points list
                PlotPointScript plotPointScript = point.GetComponent<PlotPointScript>();
                // Points without a PlotPointScript are saved as straight points.
                bool isCurvePoint = false; // Default value
                if (plotPointScript != null)
                {
                    isCurvePoint = plotPointScript.IsCurvePoint;
                }

                PlotPointInfo pointInfo = new PlotPointInfo(point.transform.localPosition, isCurvePoint);
                points.Add(pointInfo);
            }

            LineGenerator generatorScript = child.GetComponent<LineGenerator>();
            MeshClickHandler meshClickHandler = child.GetComponent<MeshClickHandler>();

            // Create a new PlotInfo with the plot details and points
            PlotInfo plotInfo = new PlotInfo(child.gameObject.name, child.gameObject.transform.localPosition, child.gameObject.transform.rotation.eulerAngles, points, meshClickHandler.islocked, generatorScript.IsOutline(), generatorScript.GetOutLineColour(), generatorScript.GetOutlineOpacity(), generatorScript.GetInfilColour(), generatorScript.GetInfilOpacity(), generatorScript.GetOutlineType(), generator.GetOutlineThickness(), generatorScript.gameObject.GetComponent<SortingGroup>().sortingOrder);
            Plotdata.Add(plotInfo);
        }

        // Square and Circle data

        List<ShapeInfo> squaredata = new List<ShapeInfo>();
        // Squares and circles are collected the same way into ShapeInfo. The sorting order is read
        // from each shape's own Canvas, which must be present.
        foreach (Transform child in SquareParent)
        {
            if (child.gameObject.activeSelf == false)
                continue;

            ShapeScript shapeScript = child.GetComponent<ShapeScript>();
            string code = shapeScript.code;
            int sortingOrder = child.gameObject.GetComponent<Canvas>().sortingOrder;
            string name = child.gameObject.name;
            Vector3 pos = child.gameObject.transform.localPosition;
            Vector3 scale = child.gameObject.GetComponent<RectTransform>().sizeDelta;
            Vector3 rotation = child.gameObject.transform.rotation.eulerAngles;
            // Outline and infill opacity come back as strings and are stored as strings, while
            // outline thickness is a float.
            bool isoutline = shapeScript.IsOutLine();
            string outlinecol = shapeScript.GetOutLineColourAsHex();
            string outlineOpacity = shapeScript.GetOutLineOpacity();
            float outlineThickness = shapeScript.GetOutlineThickness();
            string infilCol = shapeScript.GetInfilColourAsHex();
            string infilOpacity = shapeScript.GetInfilOpacity();

            ShapeInfo shapeInfo = new ShapeInfo(code, sortingOrder, name, pos, scale, rotation, isoutline, outlinecol, outlineOpacity, outlineThickness, infilCol, infilOpacity);
            squaredata.Add(shapeInfo);
        }

        List<ShapeInfo> circledata = new List<ShapeInfo>();
        foreach (Transform child in CircleParent)
        {
            if (child.gameObject.activeSelf == false)
                continue;

            ShapeScript shapeScript = child.GetComponent<ShapeScript>();
            string code = shapeScript.code;
            int sortingOrder = child.gameObject.GetComponent<Canvas>().sortingOrder;
            string name = child.gameObject.name;
            Vector3 pos = child.gameObject.transform.localPosition;
            Vector3 scale = child.gameObject.GetComponent<RectTransform>().sizeDelta;
            Vector3 rotation = child.gameObject.transform.rotation.eulerAngles;
            bool isoutline = shapeScript.IsOutLine();
            string outlinecol = shapeScript.GetOutLineColourAsHex();
            string outlineOpacity = shapeScript.GetOutLineOpacity();
            float outlineThickness = shapeScript.GetOutlineThickness();
            string infilCol = shapeScript.GetInfilColourAsHex();
            string infilOpacity = shapeScript.GetInfilOpacity();

            ShapeInfo shapeInfo = new ShapeInfo(code, sortingOrder, name, pos, scale, rotation, isoutline, outlinecol, outlineOpacity, outlineThickness, infilCol, infilOpacity);
            circledata.Add(shapeInfo);
        }

        // Collect LineShape information
        List<LineShapeInfo> linedata = new List<LineShapeInfo>();

        // Free-drawn lines store each point's local position and curve flag; PointInfo drops z.
        // Width is taken from the LineRenderer's startWidth, and LoadEnvironment applies it to
        // both ends.
        foreach (Transform child in LineShapeParent)
        {
            if (child.gameObject.activeSelf == false)
                continue;

            List<PointInfo> points = new List<PointInfo>();

            // Loop through each point in the points list
            foreach (GameObject point in child.GetComponent<LineDrawController>().Points)
            {
                // Create a new pointInfo with the position and add it to the points list
                PointInfo pointInfo = new PointInfo(point.gameObject.transform.localPosition, point.GetComponent<LinePointScript>().IsCurvePoint);
                points.Add(pointInfo);
            }

            LineDrawController lineDrawController = child.GetComponent<LineDrawController>();

            // Create a new LineShapeInfo with the line details and points
            LineShapeInfo lineinfo = new LineShapeInfo(child.gameObject.name, lineDrawController.islooped, lineDrawController.splineMode, lineDrawController.lr.startWidth ,lineDrawController.GetLineType() ,lineDrawController.GetColAsHex(),lineDrawController.GetOpacity(), points);
            linedata.Add(lineinfo);
        }

        // Collect TextBox information
        List<TextBoxInfo> textboxdata = new List<TextBoxInfo>();

        // The text box's text is stored through the local called name. The highlight opacity is
        // the alpha of the input field's Image.
        foreach (Transform child in TextBoxParent)
        {
            if (child.gameObject.activeSelf == false)
                continue;

            TextBoxScript textBoxScript = child.GetComponent<TextBoxScript>();
            string code = textBoxScript.code;
            string name = textBoxScript.TextBoxField.text;
            Vector3 pos = child.gameObject.transform.localPosition;
            Vector3 scale = child.gameObject.GetComponent<RectTransform>().sizeDelta;
            Vector3 rotation = child.gameObject.transform.rotation.eulerAngles;

            TextBoxInfo inputObject = new TextBoxInfo(code, name, pos, scale, rotation, textBoxScript.HasBold(), textBoxScript.HasItalic(), textBoxScript.HasUnderline(), textBoxScript.HasHighlight(), textBoxScript.GetHighlightColasHex(),textBoxScript.TextBoxField.gameObject.GetComponent<Image>().color.a, textBoxScript.GetHexColor(), textBoxScript.GetTextAlpha(), textBoxScript.GetFontSize());
            textboxdata.Add(inputObject);
        }

        //DefectData

        List<DefectInfo> DefectData = new List<DefectInfo>();
        // Defects are stored inside DrawingInfo, not EnvironmentInfo. Inactive defects are
        // included, highlight is always stored as on, and the highlight colour is the box fill
        // colour with the fill Image's alpha.
        foreach (Transform child in DefectParent)
        {
            DefectScript ds = child.GetComponent<DefectScript>();

            DefectInfo inputObject = new DefectInfo(
                ds.Textbox.GetComponentInChildren<TMP_InputField>().text,
                child.gameObject.transform.localPosition,
                ds.Textbox.gameObject.transform.localPosition,
                ds.Textbox.GetComponent<TMP_InputField>().textComponent.fontStyle.HasFlag(FontStyles.Bold),
                ds.Textbox.GetComponent<TMP_InputField>().textComponent.fontStyle.HasFlag(FontStyles.Italic),
                ds.Textbox.GetComponent<TMP_InputField>().textComponent.fontStyle.HasFlag(FontStyles.Underline),
                true,
                ds.GetBoxColourAsHex(),
                ds.TextBoxFill.GetComponent<Image>().color.a,
                ds.GetTextColorAsHex(),
                ds.Textbox.GetComponent<TMP_InputField>().textComponent.color.a,
                ds.Textbox.GetComponent<TMP_InputField>().textComponent.fontSize);

            DefectData.Add(inputObject);
        }

        // bool.ToString gives "True" or "False". On load, only exactly "False" turns one of these
        // settings off.
        string gridstate = grid.GridState.ToString();
        string gridsnap = grid.GridSnap.ToString();
        string gridguide = grid.GridLines.gameObject.activeSelf.ToString();
        // Collect Drawing information
        SortingManager sm = FindFirstObjectByType<SortingManager>();
        // The pan object's local position is stored as drawingpos together with its zoom. The
        // sorting counter from SortingManager.PeekSortingOrder is stored so SetSortingOrder can
        // restore it on load.
        DrawingInfo info = new DrawingInfo(drawinngmanager.FileName, drawinngmanager.GridSize, ovm.GridOpacity ,ovm.gridType, gridstate, gridsnap, gridguide, ovm.ImageOpacity, panner.transform.localPosition, drawinngmanager.GetImageScale(), drawinngmanager.GetImageRotation(), drawinngmanager.GetBgRectSize(), drawinngmanager.GetUV_XY(), drawinngmanager.GetUV_WH(),panner.gameObject.transform.localPosition, panner.CurrentZoom, gmapscript.IsEnabled(), gmapscript.lat, gmapscript.lon, gmapscript.zoom, gmapscript.mapType.ToString(),gmapscript.Display.GetComponent<RawImage>().color.a, gmapscript.Display.gameObject.GetComponent<RectTransform>().sizeDelta, DefectData, sm.PeekSortingOrder());
        DrawingData.Add(info);

        // All environment lists go into a single EnvironmentInfo. LoadEnvironment walks the whole
        // list, so several entries would each be rebuilt.
        EnvironmentInfo Environmentinfo = new EnvironmentInfo(Dimdata, Plotdata, squaredata, circledata, linedata, textboxdata, Folagedata);
        EnvironmentData.Add(Environmentinfo);

        exportMenuOptions exportManager = FindFirstObjectByType<exportMenuOptions>();
        // Title block Data

        foreach (Transform t in titleBlockScript.TitleblockParent.transform)
        {
            BlockScript block = t.gameObject.GetComponent<BlockScript>();
            if (block != null)
            {
                BlockData data = new BlockData(block.HeaderText.text, block.ContentText.text);
                TitleBlockData.Add(data);
            }
            else
            {
                Debug.LogWarning("BlockScript not found");
            }
        }

        if (Linedata.Count == 0 && EnvironmentData.Count == 0 && Dotdata.Count == 0)
        {
            Debug.Log("Nothing to save.");
            return;
        }

        // Convert the data lists to a class
        this.Dots = Dotdata;
        // These component lists are replaced once the content check passes, before the image step
        // and the emptiness check below.
        this.Lines = Linedata;
        this.Environment = EnvironmentData;
        this.Drawing = DrawingData;
        this.Blocks = TitleBlockData;

        string OverlaySpriteImage = "";

        // A custom map embeds the overlay texture as a PNG. A map view embeds what the map
        // RawImage currently shows, read back through a RenderTexture. Otherwise the string stays
        // empty. When a map drawing is loaded offline, this image is shown in place of live tiles.
        if (mapManager.isCustomMap)
        {
            OverlaySpriteImage = SaveSpriteImageAsBase64(drawinngmanager.overlayImage.texture);
        }
        else if (mapManager.IsMap)
        {
            GoogleMapsScript gmap = FindFirstObjectByType<GoogleMapsScript>();
            if (gmap != null)
            {
                OverlaySpriteImage = SaveRawImageTextureAsBase64(gmap.Display);
            }
        }

        //Save the contents of the drawing has been past this point!

        Serializablelist Dataconvert = new Serializablelist();
        // Field names of Serializablelist become JSON keys, so renaming one means existing files
        // no longer fill that field.
        Dataconvert.Dots = Dotdata;
        Dataconvert.Lines = Linedata;
        Dataconvert.Environment = EnvironmentData;
        Dataconvert.Drawinging = DrawingData;
        Dataconvert.OverlayIMG_String = OverlaySpriteImage;
        Dataconvert.TitleBlocks = TitleBlockData;

        // Sanity Check for No Content
        if (IsDrawingEmpty())
        {
            // Second emptiness check; unlike the silent return in SaveDrawing, here the user sees
            // a prompt.
            Debug.Log("Drawing is empty. Save aborted.");
            promptscript.SendPrompt("Unable To Save, Drawing is empty!", true, true);
            return;
        }

        //Add latest date and time that
        lastSaved = DateTime.Now.ToString("dd/MM/yy HH:mm", CultureInfo.InvariantCulture);
        // The timestamp is written into the file itself, so TryGetTimeSinceLastSave reads it from
        // disk rather than from this field.
        Dataconvert.lastSaved = lastSaved;

        // Serialize and save to file (existing code)
        string json = JsonUtility.ToJson(Dataconvert, true); //Pretty Print

        // prettyPrint gives indented JSON. An empty result stops the save before the
        // recent-drawings list is touched.
        if (string.IsNullOrEmpty(json))
        {
            Debug.LogWarning("Serialized data is empty.");
            return;
        }

        // Handle recent drawing tracking
        RecentDrawingScript recentDrawingScript = FindFirstObjectByType<RecentDrawingScript>();

        // The recent entry is added before the write, so the path is listed even if the write then
        // fails.
        if (recentDrawingScript != null && !string.IsNullOrEmpty(filePath) && recentDrawingScript.LogParent != null)
        {
            recentDrawingScript.AddRecentDrawing(fileName, filePath);
        }

        // Encrypt and save the file
        try
        {
            // The UTF-8 JSON is AES-encrypted with the configured key and IV (CBC mode with PKCS7
            // padding are the .NET defaults). The result is Base64-encoded so the file holds only
            // ASCII text. LoadDrawing and TryGetTimeSinceLastSave undo these steps in reverse
            // order.
            string encryptedJson = Convert.ToBase64String(EncryptString(json, Encoding.UTF8.GetBytes(keyString), Encoding.UTF8.GetBytes(ivString)));

            // WriteAllText replaces any existing file at the path.
            File.WriteAllText(filePath, encryptedJson);

            // Callers can pass display false to save without a success prompt; failures are
            // prompted either way.
            if (display)
            {
                Debug.Log("Save File Path: " + filePath);
                promptscript.SendPrompt("'" + fileName + "' Saved Successfully", true, true);
            }

            // An auto-save leaves hasUnsavedChanges as it is, so the drawing still counts as
            // unsaved.
            if (!IsAutosave)
            {
                hasUnsavedChanges = false;
            }
        }
        catch(Exception ex)
        {
            // Only failures from encryption and writing land here, such as a key of the wrong
            // length or a path that cannot be written.
            Debug.LogError($"Error saving file: {ex.Message}");
            promptscript.SendPrompt("Unable To Save '" + fileName + "'!", true, true);
        }
    }

    ////////////////////////////////////////////////
    /// Load Drawing with File Path
    /// /////////////////////////////////////////////
    // Method to handle new drawing creation and reinitialization

    public void LoadDrawing(string _loadPath, bool posdata = true)
    {
        // Reads, decodes and rebuilds a drawing file; with posdata false the current pan position
        // and zoom are kept. Steps that need no chambers run here at once. Chambers and pipe lines
        // are built by the LoadDrainage coroutine over later frames, so code after StartCoroutine
        // must not expect them yet. Errors in the synchronous steps are caught below and shown as
        // a prompt. Later coroutine frames run outside this try.
        bool hasoverlay = true;
        try
        {
            // filePath is set first so LoadDrainage can check it against the auto-save folder when
            // it finishes.
            filePath = _loadPath;
            // Read the JSON text from a file.
            string jsonText = File.ReadAllText(_loadPath);

            string decryptedJson;
            // Try decoding Base64 & AES decrypt first
            try
            {
                // If the text is not valid Base64 or fails AES decryption, the raw text is parsed
                // as plain JSON instead.
                byte[] encryptedbytes = Convert.FromBase64String(jsonText);
                decryptedJson = DecryptString(encryptedbytes, Encoding.UTF8.GetBytes(keyString), Encoding.UTF8.GetBytes(ivString));
            }
            catch
            {
                // If it fails, assume it's an old plain text save
                decryptedJson = jsonText;
            }

            // Deserialize the JSON data into the save data lists.
            List<DotInfo> DotListData = JsonUtility.FromJson<Serializablelist>(decryptedJson).Dots;
            // Each list comes from a separate FromJson parse of the same text. A key missing from
            // the JSON leaves that field at its default.
            List<LineInfo> LineListData = JsonUtility.FromJson<Serializablelist>(decryptedJson).Lines;
            List<EnvironmentInfo> EnvironmentDataList = JsonUtility.FromJson<Serializablelist>(decryptedJson).Environment;
            List<DrawingInfo> DrawingListData = JsonUtility.FromJson<Serializablelist>(decryptedJson).Drawinging;
            string OverlaySpriteString = JsonUtility.FromJson<Serializablelist>(decryptedJson).OverlayIMG_String;
            List<BlockData> TitleBlockListData = JsonUtility.FromJson<Serializablelist>(decryptedJson).TitleBlocks;

            //Check if dot list and contains any content, consider that its the Old Save File!

            if (DotListData.Count <= 0 && LineListData.Count > 0)
            {
                // Files whose Dots list is empty but whose lines carry their own dots are
                // converted: unique dots are pulled out of the lines, and each line keeps only
                // their codes. Example: lines with dots A,B and B,C give dots A,B,C, with dotCodes
                // [A,B] and [B,C].
                DotListData = ConvertLoadedDotsList(LineListData);
                LineListData = ConvertLoadedLineList(LineListData);
                Debug.Log("Old Save File Detected! Converting Data structure!");
            }

            ////////////////////////////////////////////////
            /// Reintialize Scene
            /// /////////////////////////////////////////////

            //Find all text editor scripts an set the editor to not ready!

            TextEditorScript txteditor = FindFirstObjectByType<TextEditorScript>();
            // The text editor is marked not ready until LoadDrainage finishes.
            if (txteditor != null)
            {
                txteditor.editorReady = false;
            }

            // With the EventSystem inactive, UI input is not dispatched while objects are half
            // built. LoadDrainage re-enables it at the end.
            cachedEventSystemGO = EventSystem.current?.gameObject;
            if (cachedEventSystemGO != null)
                cachedEventSystemGO.SetActive(false);

            isLoading = true;
            
            // StartCoroutine runs LoadDrainage up to its first yield, so at most one chamber
            // exists when the call returns. The remaining chambers and all pipe lines follow one
            // per frame. Environment objects, grid, map and title blocks are handled synchronously
            // in the meantime.
            StartCoroutine(LoadDrainage(DotListData, LineListData));
            LoadEnvironment(EnvironmentDataList);

            // Iterate over the list and print the values.
            foreach (DrawingInfo data in DrawingListData)
            {
                //Set Drawing name, manuManager action data, and  so the start version of redo action is set
                menuManager = FindFirstObjectByType<MenuManager>();
                // Name, file path and recent-list entry come from the DrawingInfo entry. Files
                // written by SaveDrawingAlgorithm hold exactly one such entry.
                menuManager.Filename.text = data.filename;
                menuManager.CurrentDrawing.gameObject.name = data.filename;
                menuManager.Drawingnametext.text = data.filename;

                drawinngmanager = FindFirstObjectByType<DrawingManager>();
                // The path is stored as given, even for an auto-save file. SaveDrawing later turns
                // a save to such a path into Save As.
                drawinngmanager.FilePath = _loadPath;
                drawinngmanager.FileName = data.filename;

                MapManager mapManager = FindFirstObjectByType<MapManager>();

                //Add Recent Drawing
                RecentDrawingScript recentDrawingScript = FindFirstObjectByType<RecentDrawingScript>();

                if (recentDrawingScript != null && drawinngmanager != null)
                {
                    recentDrawingScript.AddRecentDrawing(data.filename, _loadPath);
                }

                //Set grid information

                grid = FindFirstObjectByType<GridManager>();

                tb = FindFirstObjectByType<Toolbar>();
                panner = FindFirstObjectByType<PanScript>();
                tb.FindVitalComponents();

                // Grid size goes to both GridManager.SquaresY and DrawingManager. Then the grid
                // squares, the grid and the grid points are regenerated in that order.
                grid.SquaresY = data.gridsize;
                drawinngmanager.GridSize = data.gridsize;
                grid.SetGridSquares();
                grid.UpdateGrid();
                grid.AddGridPoints();


                OverlayManager ovm = FindFirstObjectByType<OverlayManager>();
                // A missing or empty gridType falls back to "Square". setGridSettings treats any
                // value other than "Dot" as square.
                string gridType = "Square";
                if (data.gridType != null && data.gridType != string.Empty)
                {
                    gridType = data.gridType;
                }

                if (ovm != null)
                {
                    // Each grid setting defaults to on, and only the exact string "False" turns
                    // one off. Files lacking these fields therefore load with grid, snap and
                    // guides on.
                    bool gridtoggle = true;
                    bool gridsnap = true;
                    bool guideLines = true;

                    if (data.gridToggle != string.Empty || data.gridToggle != "")
                    {
                        if (data.gridToggle == "False")
                        {
                            gridtoggle = false;
                        }
                    }

                    if (data.gridSnap != string.Empty || data.gridSnap != "")
                    {
                        if (data.gridSnap == "False")
                        {
                            gridsnap = false;
                        }
                    }

                    if (data.gridGuide != string.Empty || data.gridGuide != "")
                    {
                        if (data.gridGuide == "False")
                        {
                            guideLines = false;
                        }
                    }

                    // setGridSettings applies these values 0.2 s later, after the overlay texture
                    // set in this frame is in place.
                    StartCoroutine(setGridSettings(data.imageopacity, data.gridopacity, gridType, gridtoggle, gridsnap,  guideLines));
                }

                Vector3 Pos = data.drawingpos;
                // Pan position and zoom are restored only when posdata is true.
                if (hasoverlay && posdata)
                {
                    // Reset Pan Function
                    panner = FindFirstObjectByType<PanScript>();
                    if (panner != null)
                    {
                        // The stored position is applied as a world position with z 0, and then
                        // the local z is forced to 1.
                        data.drawingpos.z = 0;
                        Vector3 newpos = data.drawingpos;
                        newpos.z = 0;
                        panner.gameObject.transform.position = newpos;
                        Vector3 panpos = panner.gameObject.transform.localPosition;
                        panpos.z = 1;
                        panner.gameObject.transform.localPosition = panpos;
                        // A zoom of 0 means none was stored, so the current zoom is kept.
                        if (data.drawingZoom != 0)
                        {
                            panner.SetZoom(data.drawingZoom);
                        }
                    }
                }

                // Map drawings restore latitude, longitude and zoom. "Roadmap" and "Satellite"
                // select a map style, and any other value keeps the current one.
                if (data.isGmapenabled)
                {
                    gmapscript = FindFirstObjectByType<GoogleMapsScript>();
                    gmapscript.lat = data.lat;
                    gmapscript.lon = data.lon;
                    gmapscript.zoom = data.GmapZoom;

                    if (data.maptype == "Roadmap")
                    {
                        gmapscript.SetRoadMap();
                    }

                    if (data.maptype == "Satellite")
                    {
                        gmapscript.SetHybrid();
                    }

                    gmapscript.Display.gameObject.SetActive(true);
                    // A zero map size means none was stored. The display then falls back to 1440
                    // by 1440 at zoom 18, overriding the stored zoom.
                    if (data.mapSize == Vector2.zero)
                    {
                        gmapscript.Display.GetComponent<RectTransform>().sizeDelta = new Vector2(1440, 1440);
                        gmapscript.zoom = 18;
                    }
                    else
                    {
                        gmapscript.Display.GetComponent<RectTransform>().sizeDelta = data.mapSize;
                    }

                    //Set Gmap Opacity
                    gmapscript.SetMapOpacity(data.GmapOpacity);
                    // The slider is set without notify, so its change callback does not fire.
                    mapManager.OpacitySlider.SetValueWithoutNotify(data.GmapOpacity);
                    //Check if Custom Map
                    if (Application.internetReachability == NetworkReachability.NotReachable)
                    {
                        //Turn on prompt for confirmation
                        Debug.LogWarning("No internet connection!, No access to google maps");

                        // Offline, the PNG embedded at save time is shown in place of live tiles
                        // and a reconnect button is offered. Without an embedded image, the
                        // overlay is reset instead.
                        if (OverlaySpriteString != null && OverlaySpriteString != string.Empty)
                        {
                            MessagePromptScript prompt = FindFirstObjectByType<MessagePromptScript>();
                            mapManager = FindFirstObjectByType<MapManager>();
                            if (gmapscript != null)
                            {
                                prompt.SendPrompt("No Internet Connection! Loading Google Map Data as image...", false, true);
                                prompt.SendPrompt("Please reconnect to internet to make changes to map!", false, true);
                                gmapscript.Display.gameObject.SetActive(true);
                                // The texture is decoded from the embedded PNG and shown on the
                                // map display, and the overlay viewer is then fed from the map
                                // display.
                                Texture2D texture2D = LoadTextureFromBase64(OverlaySpriteString);
                                gmapscript.Display.texture = texture2D;
                                ovm.SetOverlayViewer(gmapscript.GetMapAsTexture());
                                mapManager.SetReconnectButton();
                            }
                        }
                        else
                        {
                            StartCoroutine(NoOverlay());
                        }
                    }
                    else
                    {
                        //Otherwise enable google map display
                        gmapscript.Display.gameObject.SetActive(true);
                        // Online, the embedded image is shown at once, and MapManager's coroutine
                        // then initialises the map tab.
                        gmapscript.Display.texture = LoadTextureFromBase64(OverlaySpriteString);

                        if (mapManager != null)
                        {
                            mapManager.StartCoroutine(mapManager.InitGoogleMapsTab());
                        }
                        else
                        {
                            Debug.LogWarning("MapManager is null!");
                        }
                    }
                }
                else
                {
                    // Without a map, the map tab is switched off. An embedded image then means a
                    // custom overlay, restored with its scale, rotation, UV rectangle and rect
                    // size.
                    mapManager = FindFirstObjectByType<MapManager>();
                    if (mapManager != null)
                    {
                        mapManager.StartCoroutine(mapManager.DisableGoogleMapsTab()); //Turn off Google Map UI
                    }

                    if (OverlaySpriteString != null && OverlaySpriteString != string.Empty)
                    {
                        Vector3 ImageScale = data.ImageScale;
                        // SetImageSettings applies scale and rotation at end of frame, after the
                        // texture set here.
                        StartCoroutine(SetImageSettings(data.ImageScale, data.ImageRotation));
                        Debug.Log("Retrieved Rect Size: " + data.RectSize.ToString());

                        BuildSpriteFromBase64(OverlaySpriteString);
                        mapManager = FindFirstObjectByType<MapManager>();
                        if (mapManager != null)
                        {
                            mapManager.StartCoroutine(mapManager.InitCustomMapTab());
                        }
                        Vector2 xy = data.UV_XY;
                        Vector2 wh = data.UV_WH;

                        // The UV rectangle and rect size are applied after the texture is in
                        // place.
                        drawinngmanager.SetUV(data.UV_XY, data.UV_WH);
                        drawinngmanager.SetBgRectSize(data.RectSize);
                        // The overlay's own RectTransform is passed as the bounds. The image is
                        // resized to fit its current rect while keeping the texture's aspect
                        // ratio.
                        SetNativeSizeWithinBounds(drawinngmanager.overlayImage, drawinngmanager.overlayImage.GetComponent<RectTransform>());
                    }
                    else
                    {
                        Debug.Log("No overlay in drawing!");
                        // With neither map nor image, the overlay image is hidden and NoOverlay
                        // resets the overlay after 0.2 s.
                        grid.overlayImage.gameObject.SetActive(false);
                        StartCoroutine(NoOverlay());
                    }
                }

                // Defects are rebuilt one by one from DrawingInfo. Their positions are written as
                // local positions with z set to 0 after instantiation.
                foreach (DefectInfo info in data.defects)
                {
                    GameObject newDefect = Instantiate(DefectPrefab, info.defectpos, Quaternion.identity, DefectParent.transform);
                    Vector3 pos = info.defectpos;
                    pos.z = 0;
                    newDefect.gameObject.transform.localPosition = pos;
                    DefectScript defectScript = newDefect.GetComponent<DefectScript>();
                    Vector3 textpos = info.textpos;
                    textpos.z = 0;
                    defectScript.Textbox.gameObject.transform.localPosition = textpos;
                    TMP_InputField inputField = defectScript.Textbox.gameObject.GetComponentInChildren<TMP_InputField>();
                    inputField.text = info.text;

                    // A font size of 1 or less counts as unset, and 8.5 is used.
                    if (info.fontsize > 1)
                    {
                        inputField.textComponent.fontSize = info.fontsize;
                    }
                    else
                    {
                        inputField.textComponent.fontSize = 8.5f;
                    }
                    // Convert hex string to Color.
                    Color newColor;
                    // An unparsable colour only logs a warning and leaves the prefab colour.
                    if (ColorUtility.TryParseHtmlString(info.hexcolour, out newColor))
                    {
                        // Apply the alpha and set the color to the TextMeshPro component.
                        newColor.a = info.textalpha;
                        inputField.textComponent.color = newColor;
                    }
                    else
                    {
                        Debug.LogWarning("Invalid hex color format");
                    }

                    // Convert string to Color.
                    Color highlight;
                    // The highlight colour goes to the fill Image with the stored opacity as
                    // alpha; an unparsable colour leaves the fill unchanged.
                    if (ColorUtility.TryParseHtmlString(info.highlightcol, out highlight))
                    {
                        // Apply the alpha and set the color to the highlight fill.
                        highlight.a = info.highlightopacity;
                        defectScript.TextBoxFill.gameObject.GetComponent<Image>().color = highlight;
                    }
                    else
                    {
                        Debug.LogWarning("Invalid hex color format");
                    }

                    // The bold, italic and underline flags are OR-ed into one FontStyles value;
                    // with none set, the style is Normal.
                    FontStyles newStyle = FontStyles.Normal;
                    if (info.isbold)
                    {
                        newStyle |= FontStyles.Bold;
                    }
                    if (info.isitalic)
                    {
                        newStyle |= FontStyles.Italic;
                    }
                    if (info.isunderline)
                    {
                        newStyle |= FontStyles.Underline;
                    }

                    // Set the combined style.
                    inputField.textComponent.fontStyle = newStyle;

                    // UpdateSize runs after the text and style are set, so the box is sized for
                    // its final content.
                    defectScript.UpdateSize();
                }

                //Find Sorting Manager
                SortingManager sm = FindFirstObjectByType<SortingManager>();
                if(sm != null)
                {
                    //Set Sorting Value
                    Debug.Log("Setting Sorting Value! " + data.globalSortingValue);
                    // Restores the global sorting counter saved from PeekSortingOrder.
                    sm.SetSortingOrder(data.globalSortingValue);
                }
                else
                {
                    Debug.Log("Sorting manager is Null!");
                }
            }

            //Check if blocks are null or Note
            if (TitleBlockListData != null)
            {
                // A null block list leaves the current title block alone. An empty list clears it
                // and loads the defaults. Otherwise the blocks are replaced in saved order, and
                // the legend is added after them.
                if(TitleBlockListData.Count != 0)
                {
                    TitleBlockScript titleBlockScript = menuManager.titleBlockScript;

                    if (titleBlockScript != null)
                    {
                        titleBlockScript.DestroyBlocks();

                        foreach (BlockData block in TitleBlockListData)
                        {
                            titleBlockScript.ImportBlock(block.headerText, block.contentText, false);
                        }
                        titleBlockScript.AddLegend();
                    }
                }
                else //Otherwise, remove all block
                {
                    menuManager.titleBlockScript.DestroyBlocks();
                    menuManager.LoadDefaults();

                }
            }

            // Close the editors once the drawing has settled
            StartCoroutine(OverlayAllow());

            // Runs before LoadLines has built any pipe line, so it only checks line objects that
            // were already under LineParent.
            CleanUpLines();

            ////////////////////////////////////////////////
            /// Reintialize Scene
            /// /////////////////////////////////////////////
        }
        catch (FileNotFoundException e)
        {
            // A missing file gets its own prompt. The prompt script is looked up again if Awake
            // did not find it.
            Debug.LogError("File not found: " + e.Message);
            // Handle the error appropriately in your game logic with prompt script
            if(promptscript == null)
            {
                promptscript = FindFirstObjectByType<MessagePromptScript>();
            }
            promptscript.SendPrompt("File not found. Please check the path and try again.", true, true);
        }
        catch (Exception e)
        {
            // Other failures end here, including invalid JSON, an unparsable embedded image and
            // missing components. Objects created before the failure stay in the scene.
            Debug.LogError("An error occurred while loading the drawing: " + e.Message);
            Debug.LogError("Stack Trace: " + e.StackTrace);
            if (promptscript == null)
            {
                promptscript = FindFirstObjectByType<MessagePromptScript>();
            }
            promptscript.SendPrompt("Unable to open the drawing. The file may be damaged.", true, true);
        }
    }

    private IEnumerator LoadDrainage(List<DotInfo> DotListData, List<LineInfo> LineListData)
    {
        // Builds every chamber before any pipe line, because LoadLines finds chambers by scanning
        // DotParent for their codes. Afterwards it re-enables input, marks the drawing saved, and
        // warns if the file came from the auto-save folder.
        layerscript.ToggleLines();

        int totaldots = DotListData.Count;
        int totallines = LineListData.Count;
        // Example: 3 chambers and 2 lines give totalItems 5, so the prompt reads 20, 40, 60, 80
        // and 100% as each item is built. With no items, no percentage is computed.
        totalItems = totaldots + totallines;
        itemsProcessed = 0;

        // Start the loading coroutines for both dots and lines
        yield return StartCoroutine(LoadDots(DotListData));
        // LoadLines starts only after LoadDots has finished every chamber.
        yield return StartCoroutine(LoadLines(LineListData));

        // The final 100% prompt is sent even when there was nothing to build.
        promptscript.SendPrompt("Loading Progress: 100%", true, true);

        // Once both dots and lines are fully loaded, consider the drainage fully loaded
        drawinngmanager = FindFirstObjectByType<DrawingManager>();
        promptscript.SendPrompt("Opened '" + drawinngmanager.FileName + "'", false, true);

        //Also Enable Text Editor
        TextEditorScript txteditor = FindFirstObjectByType<TextEditorScript>();
        if (txteditor != null)
        {
            // The editor becomes usable again only after the last line is linked.
            txteditor.editorReady = true;
        }

        //Path of the auto-save backup folder
        string autoSavePath = Path.Combine(Application.persistentDataPath, "AutoSaveBackUp");

        // Input returns only now, after the last chamber and line exist.
        if(cachedEventSystemGO!=null)
            cachedEventSystemGO.SetActive(true);
        isLoading = false;

        // The unsaved flag is cleared 0.5 s later, so any change marked during that half second is
        // cleared as well.
        StartCoroutine(setHasChanges(false));

        // The auto-save folder is persistentDataPath/AutoSaveBackUp. A path containing it gets a
        // reminder to save the drawing elsewhere.
        if (filePath.Contains(autoSavePath))
        {
            promptscript.SendPrompt("This drawing is a temporary auto-save. Warning: Please save your drawing to avoid any potential loss.", false, true);
        }
    }

    private IEnumerator LoadDots(List<DotInfo> DotListData)
    {
        // Loop over each dot in the provided list
        foreach (DotInfo data in DotListData)
        {
            // Builds one chamber or drain per frame. DotPrefab is the default. A tag of exactly
            // "Aco" selects AcoPrefab and a pivot, which is (0,1) unless a non-zero pivot was
            // stored.
            GameObject newprefab = DotPrefab;
            Vector2 Pivot = new Vector2(0, 1);
            //Instantiate the dot prefab at the specified position
            if (data.objTag == "Aco")
            {
                newprefab = AcoPrefab;
                if(data.Pivot != null)
                {
                    if(data.Pivot != Vector2.zero)
                    {
                        Pivot = data.Pivot;
                    }
                }
            }

            Vector3 position = data.position;
            // Instantiated with the stored value as a world position, then moved to it as a local
            // position under DotParent a few lines below.
            GameObject newobj = Instantiate(newprefab, position, Quaternion.identity, DotParent.transform);
            // The object is named after its reference text; blind points are renamed "BlindPoint"
            // below.
            newobj.name = data.reference;

            // The tag must be defined in the project's tag list, otherwise Unity throws when it is
            // assigned.
            if (data.objTag != null)
            {
                newobj.tag = data.objTag;
            }

            ChamberProperties info = newobj.GetComponent<ChamberProperties>();

            if (data.objTag != null && data.objTag == "Aco")
            {
                DrainScript drainscript = newobj.GetComponent<DrainScript>();
                if (drainscript != null)
                {
                    drainscript.Point.SetActive(true);
                    // For drains, the ChamberProperties lives on the DrainScript's Point child,
                    // which is activated first. Every later step in this iteration uses that
                    // component.
                    info = drainscript.Point.gameObject.GetComponent<ChamberProperties>();
                }
                else
                {
                    Debug.LogWarning("DrainScript Not Found!");
                }

                // The drain's pivot is set before its size and rotation are restored further down.
                newobj.GetComponent<RectTransform>().pivot = Pivot;
            }

            //Set chamber Rotation!
            if (data.rotation != null)
            {
                // Only the z angle is restored here; some styles below reapply the full stored
                // rotation.
                info.Chamber.transform.rotation = Quaternion.Euler(0, 0, data.rotation.z);
            }

            //Set Chamber Position
            newobj.transform.localPosition = data.position;

            // Set Texts in Reference Input Fields and Inview Level.
            info.ReferenceInputField.SetTextWithoutNotify(data.reference);
            // SetTextWithoutNotify fills both fields without firing their change events.
            info.ILInputField.SetTextWithoutNotify(data.invertlevel);
            info.code = data.code;

            // A font size of 0 means none was stored, so the prefab size stays.
            if (data.refsize != 0)
            {
                info.ReferenceInputField.textComponent.fontSize = data.refsize;
            }

            if (data.ilsize != 0)
            {
                info.ILInputField.textComponent.fontSize = data.ilsize;
            }
            
            // The reference label's anchored offset is restored as saved, independent of the
            // chamber's position.
            info.ReferenceText.GetComponent<RectTransform>().anchoredPosition = data.refpos;

            info.SetRefColourFromHex(data.RefHexColour);
            info.SetILColourFromHex(data.ILHexColour);

            // A blind point gets the empty style and a fixed name. Its LineControllers list is
            // reversed here and cleared near the end of this iteration.
            if (data.isblindpoint)
            {
                info.ChamberBlind = true;
                newobj.GetComponent<ChamberProperties>().NoneStyle();
                newobj.gameObject.name = "BlindPoint";
                info.LineControllers.Reverse();
            }

            if (data.isbranchMh)
            {
                info.Branchpoint = true;
            }

            // The stored chamber type picks a style method, and both naming schemes are accepted:
            // "CircleClosed" and "FMH.Circle" both call FMH_Circle. An unknown or null type calls
            // no method and leaves the prefab style.
            string style = data.chambertype;

            if (style == "CircleClosed" || style == "FMH.Circle")
            {
                info.FMH_Circle();
            }

            if (style == "CircleOpen" || style == "SMH.Circle")
            {
                info.SMH_Circle();
            }

            if (style == "SquareClosed" || style == "FMH.Square")
            {
                info.FMH_Square();
            }

            if (style == "SquareOpen" || style == "SMH.Square")
            {
                info.SMH_Square();
            }
            if (style == "FMH.Triangle")
            {
                info.FMH_Triangle();
            }

            if (style == "SMH.Triangle")
            {
                info.SMH_Triangle();
            }

            if (style == "FIC.Circle")
            {
                info.FIC_Circle();
            }

            if (style == "SIC.Circle")
            {
                info.SIC_Circle();
            }

            if (style == "FIC.Square")
            {
                info.FIC_Square();
            }

            if (style == "SIC.Square")
            {
                info.SIC_Square();
            }

            if (style == "FIC.Rect")
            {
                info.FIC_Rect();
            }

            if (style == "SIC.Rect")
            {
                info.SIC_Rect();
            }

            if (style == "Gully")
            {
                info.gully();
            }

            // Outfall and RectOpen are styled inline: a flag, a fixed square size of 300 or 400, a
            // sprite from ChamberStyleManager, and the full stored rotation.
            if (style == "Outfall")
            {
                info.outfall_style = true;
                info.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(300, 300);
                info.ChamberStyle.sprite = CSM.Outfall;
                info.Chamber.transform.rotation = Quaternion.Euler(data.rotation);
            }

            if (style == "RectOpen")
            {
                info.rect_open = true;
                info.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(400, 400);
                info.ChamberStyle.sprite = CSM.RectOpen;
                info.Chamber.transform.rotation = Quaternion.Euler(data.rotation);
            }

            if (style == "Node")
            {
                info.Node();
            }

            if (style == "RWP")
            {
                info.RWP();
            }

            if (style == "SVP")
            {
                info.SVP();
            }

            if (style == "Point")
            {
                info.Point();
            }
            if (style == "SinkGully")
            {
                info.SinkGully();
            }

            if (style == "None")
            {
                info.NoneStyle();
            }
            // "None" and "Blind" both give the empty style.
            if (style == "Blind")
            {
                info.NoneStyle();
            }

            // These styles reapply all three stored Euler angles after their style method,
            // replacing the z-only rotation set above.
            if (style == "HydroBrake")
            {
                info.HydroBrake();
                info.Chamber.transform.rotation = Quaternion.Euler(data.rotation);
            }
            if (style == "Interceptor")
            {
                info.Interceptor();
                info.Chamber.transform.rotation = Quaternion.Euler(data.rotation);
            }
            if (style == "SepticTank")
            {
                info.SepticTank(false);
                info.Chamber.transform.rotation = Quaternion.Euler(data.rotation);
            }
            if (style == "Soakaway")
            {
                info.Soakaway(false);
                info.Chamber.transform.rotation = Quaternion.Euler(data.rotation);
            }

            if (style == "RE")
            {
                info.RoddingEye();
                info.Chamber.transform.rotation = Quaternion.Euler(data.rotation);
            }

            // A bend point is switched to the empty style, whatever chamber type was stored.
            if (data.isbend)
            {
                info.isBend = true;
                newobj.GetComponent<ChamberProperties>().NoneStyle();
            }

            // Attachment positions are written only when the chamber has the matching attach point
            // object.
            if (data.AttachPosA != null)
            {
                if (info.AttachPointA != null)
                {
                    info.AttachPointA.transform.localPosition = data.AttachPosA;
                }
            }

            if (data.AttachPosB != null)
            {
                if (info.AttachPointB != null)
                {
                    info.AttachPointB.transform.localPosition = data.AttachPosB;
                }
            }

            // The reference and invert-level texts carry separate bold, italic and underline
            // flags, combined into two FontStyles values.
            FontStyles refstyle = FontStyles.Normal;
            FontStyles ilstyle = FontStyles.Normal;

            if (data.isRefbold)
            {
                refstyle |= FontStyles.Bold;
            }
            if (data.isILbold)
            {
                ilstyle |= FontStyles.Bold;
            }
            if (data.isRefitalic)
            {
                refstyle |= FontStyles.Italic;
            }
            if (data.isILitalic)
            {
                ilstyle |= FontStyles.Italic;
            }
            if (data.isRefunderline)
            {
                refstyle |= FontStyles.Underline;
            }
            if (data.isILunderline)
            {
                ilstyle |= FontStyles.Underline;
            }

            // A highlight is shown only if the flag is set and a colour string exists. The stored
            // opacity then replaces the Image's alpha.
            if (data.ishighlight)
            {
                if (data.highlightcol != null)
                {
                    info.TextSelected.SetActive(true);
                    info.SetHighlightColFromHex(data.highlightcol);
                    Color color = info.TextSelected.gameObject.GetComponent<Image>().color;
                    color.a = data.highlightopacity;
                    info.TextSelected.gameObject.GetComponent<Image>().color = color;
                }
            }

            // Set the combined style.
            info.ReferenceInputField.textComponent.fontStyle = refstyle;
            info.ILInputField.textComponent.fontStyle = ilstyle;

            //ACO only
            if (data.objTag != null && data.objTag == "Aco")
            {
                //Set And Recover Connection Point Position
                newobj.GetComponent<DrainScript>().Point.GetComponent<RectTransform>().anchoredPosition = data.ConnectionPoint;

                //Set drain size
                newobj.gameObject.GetComponent<RectTransform>().sizeDelta = data.DrainSize;

                //Set rotation
                newobj.gameObject.transform.localRotation = Quaternion.Euler(0, 0, data.DrainRotation.z);

                // Drain-only restore of the Point's anchored position, drain size, z rotation and
                // drain point style, applied after the generic chamber settings.
                info.DrainPointStlye();
            }

            if (data.colorHex != null)
            {
                float chamberOpacity = 1f;
                chamberOpacity = data.colorOpacity;

                // The colour is applied only when a hex string exists, using the stored opacity.
                info.SetChamberColorWithHex(data.colorHex, chamberOpacity);
            }

            //Fix LineController memory issue!
            info.LineControllers.Clear();

            // The LineControllers list emptied above is refilled by LoadLines. Progress is shared
            // with LoadLines through totalItems: for example, the 2nd of 8 items gives
            // RoundToInt(25.0) = 25%.
            itemsProcessed++;
            int percentage = Mathf.RoundToInt((float)itemsProcessed / totalItems * 100);
            promptscript.SendPrompt($"Loading Progress: {percentage}%", true, true);

            // Yielding null resumes this loop on the next frame, so one chamber is built per
            // frame.
            yield return null; // Yield control to Unity's main loop to prevent freezing
        }
    }

    private IEnumerator LoadLines(List<LineInfo> LineListData)
    {
        // Process LineParent
        foreach (LineInfo data in LineListData)
        {
            //Set the name of the gameobject to the data name
            GameObject obj = Instantiate(LinePrefab, LineParent.transform.position, Quaternion.identity, LineParent.transform);
            // Each pipe line is built with its LineRenderer disabled, and the renderer is enabled
            // only after its chambers are linked.
            obj.name = data.Line_Name;
            obj.transform.localPosition = data.lineobjpos;
            obj.GetComponent<LineRenderer>().enabled = false;
            lineController lineController = obj.GetComponent<lineController>();


            // Type sets one of Foul, Storm or Combined; any other or empty value sets none.
            if (data.Type != null)
            {
                if (data.Type != string.Empty)
                {
                    if (data.Type == "Foul")
                    {
                        lineController.Foul = true;
                    }

                    if (data.Type == "Storm")
                    {
                        lineController.Storm = true;
                    }

                    if (data.Type == "Combined")
                    {
                        lineController.Combined = true;
                    }
                }
            }

            if (data.linetype != null)
            {
                string linetype = data.linetype;
                // Stored style names are mapped to names for SetLineTypeByString. "DashDotLine"
                // becomes "Hybrid", and any other name containing "Line" loses every occurrence of
                // it, so "DottedLine" becomes "Dotted". Names without "Line" pass through
                // unchanged.
                if (linetype == "DashDotLine")
                {
                    linetype = "Hybrid";
                }
                else if (linetype.Contains("Line"))
                {
                    //Strip out the word "Line" defaults to dotted mid-optimisation
                    linetype = linetype.Replace("Line","");
                }
                lineController.SetLineTypeByString(linetype, lineController);
            }

            // Collect and create reference overlay prefabs
            foreach (RefOverlayInfo refdata in data.RefOverlays)
            {
                // Reference overlays are instantiated under the line's ReferenceParent. Then their
                // position, size, text transform, font size, colour, style and highlight are
                // restored.
                GameObject refovprefab = Instantiate(refprefab, refdata.refobjposition, Quaternion.identity, lineController.ReferenceParent.transform);
                refovprefab.gameObject.name = refdata.name;
                ReferenceScript refScript = refovprefab.GetComponentInChildren<ReferenceScript>();
                RectTransform refT = refScript.gameObject.GetComponent<RectTransform>();

                refScript.gameObject.transform.localPosition = refdata.refobjposition;
                refT.sizeDelta = refdata.refobjscale;

                refScript.Reference.gameObject.transform.localPosition = refdata.reftextpos;
                refScript.Reference.gameObject.GetComponent<RectTransform>().sizeDelta = refdata.reftextscale;

                // A size of 0 means none was stored, so the prefab font size stays.
                if (refdata.reftextsize != 0)
                {
                    refScript.PipeReference.textComponent.fontSize = refdata.reftextsize;
                }


                // The text colour is parsed and given its stored alpha; a bad colour string keeps
                // the prefab colour.
                Color newColor;
                if (ColorUtility.TryParseHtmlString(refdata.textcolor, out newColor))
                {
                    // Apply the alpha and set the color to the TextMeshPro component.
                    newColor.a = refdata.textalpha;
                    refScript.PipeReference.textComponent.color = newColor;
                }
                else
                {
                    Debug.LogWarning("Invalid hex color format");
                }

                FontStyles newStyle = FontStyles.Normal;
                if (refdata.isbold)
                {
                    newStyle |= FontStyles.Bold;
                }
                if (refdata.isitalic)
                {
                    newStyle |= FontStyles.Italic;
                }
                if (refdata.isunderline)
                {
                    newStyle |= FontStyles.Underline;
                }

                // The highlight colour is set first, then the stored opacity replaces the fill
                // Image's alpha.
                if (refdata.ishighlight)
                {
                    if (refdata.highlightcol != null)
                    {
                        refScript.SetHighlightColFromHex(refdata.highlightcol);
                        Image Fill = refScript.PipeReference.gameObject.GetComponent<Image>();
                        Color color = Fill.color;
                        color.a = refdata.highlightopacity;
                        Fill.color = color;
                    }
                }

                // Set the combined style.
                refScript.PipeReference.textComponent.fontStyle = newStyle;
                // UpdateOverlay runs before Size, Material and Length are assigned, and
                // UpdateReferences runs after them.
                refScript.UpdateOverlay();


                refScript.Size = refdata.size;
                refScript.Material = refdata.material;
                refScript.Length = refdata.length;
                refScript.UpdateReferences();
            }

            if (data.isgullyline)
            {
                lineController.isgullyline = true;
            }
            if (data.blindline)
            {
                lineController.blindline = true;
            }

            // A stored direction wins: exactly "true" flips the arrow, and any other value does
            // not. A branched line is flipped only when arrowflip is null.
            if (data.arrowflip != null)
            {
                if (data.arrowflip == "true")
                {
                    lineController.arrowlinerenderer.flipDirection = true;
                }
                else
                {
                    lineController.arrowlinerenderer.flipDirection = false;
                }
            }
            else if (data.branchedline == true)
            {
                //Legacy Support!
                lineController.arrowlinerenderer.flipDirection = true;
            }

            // Only exactly "False" turns isCreate off; empty or missing values leave it on.
            if (data.isCreate == "False")
            {
                lineController.arrowlinerenderer.isCreate = false;
            }
            else
            {
                lineController.arrowlinerenderer.isCreate = true;
            }


            if (data.branchedline)
            {
                lineController.isbranched = true;
            }

            if (data.isDownStream)
            {
                lineController.isDownStream = true;
            }

            // Collect and create dot objects
            foreach(string code in data.dotCodes)
            {
                // For each stored code, every DotParent child is scanned, so the cost grows with
                // codes times chambers. Drains expose their chamber through DrainScript.Dot. A
                // match is added to the line's dots once, and the line is added to that chamber's
                // LineControllers once. A code with no matching chamber links nothing.
                foreach (Transform dotchildren in DotParent.transform)
                {
                    ChamberProperties dotcomponent = null;

                    if (dotchildren.gameObject.tag != "Chamber")
                    {
                        dotcomponent = dotchildren.GetComponent<DrainScript>().Dot;
                    }
                    else
                    {
                        dotcomponent = dotchildren.GetComponent<ChamberProperties>();
                    }

                    if (dotcomponent.code == code)
                    {
                        if (!lineController.dots.Contains(dotcomponent))
                        {
                            lineController.dots.Add(dotcomponent);
                            // A chamber's line field ends up pointing at the last pipe line linked
                            // to it.
                            dotcomponent.line = lineController;
                            if (!dotcomponent.LineControllers.Contains(lineController))
                            {
                                dotcomponent.LineControllers.Add(lineController);
                            }
                        }
                    }
                }
            }
            // The renderer is enabled and the overlays rebuilt only after all chambers are
            // attached.
            lineController.ThisLineRenderer.enabled = true;
            lineController.RebuildOverlays();

            //set Line color

            if (data.Color != null)
            {
                // Ensure that the HEX array is valid
                string hexCode = "#" + data.Color;
                // Line colours are stored without '#', so it is prepended before parsing. The
                // opacity is a string parsed as a float; a missing or unparsable value gives 1.
                if (ColorUtility.TryParseHtmlString(hexCode, out Color newColor))
                {
                    // Parse the alpha value from the data
                    float alphaValue = 1.0f;
                    if (!string.IsNullOrEmpty(data.opacity))
                    {
                        if (!float.TryParse(data.opacity, out alphaValue))
                        {
                            Debug.LogWarning("Invalid opacity value. Using default opacity of 1.");
                            alphaValue = 1.0f; // Default to fully opaque if parsing fails
                        }
                    }
                    else
                    {
                        Debug.Log("Opacity not set in lineInfo. Using default opacity of 1.");
                    }

                    // Apply the opacity to the new color's alpha
                    Color finalColor = newColor;
                    finalColor.a = alphaValue;

                    // Call the SetColor function with the new color
                    lineController.SetColor(finalColor);
                }
                else
                {
                    // An invalid colour leaves the line's prefab colour.
                    Debug.LogError("Invalid HEX color code: " + hexCode);
                }
            }
            // After processing each line, increment the counter
            itemsProcessed++;
            // Uses the same shared progress as LoadDots, with one yield per line.
            int percentage = Mathf.RoundToInt((float)itemsProcessed / totalItems * 100);
            promptscript.SendPrompt($"Loading Progress: {percentage}%", true, true);

            yield return null; // Yield control to Unity's main loop to prevent freezing
        }

    }

    /// <summary>
    /// Rebuilds dimensions, plots, squares, circles, free-drawn lines, text boxes and assets, in
    /// that order, all in the calling frame. Only the free-drawn lines defer one step, matching
    /// their point buttons at end of frame.
    /// </summary>
    private void LoadEnvironment(List<EnvironmentInfo> EnvironmentDataList)
    {
        // Environment Parent and elements
        foreach (EnvironmentInfo data in EnvironmentDataList)
        {
            // Dimensions

            foreach (DimensionInfo dimdata in data.dimensions)
            {
                // Each dimension group is rebuilt as a new GameObject under DimensionParent, with
                // a RectTransform and a DimensionScript, and its local z is set to 0.
                GameObject newObject = new GameObject();
                newObject.gameObject.name = "Dimension";
                newObject.AddComponent<RectTransform>();
                newObject.transform.SetParent(DimensionParent.transform); // Use your parent transform appropriately
                newObject.transform.localPosition = dimdata.Position;
                newObject.AddComponent<DimensionScript>();
                DimensionScript dims = newObject.GetComponent<DimensionScript>();
                Vector3 pos = newObject.transform.localPosition;
                pos.z = 0;
                newObject.transform.localPosition = pos;

                //Loop through the list of attributs
                foreach (PosSizeinfo dim in dimdata.Dimdata)
                {
                    // Children are matched by their saved name. B1, B2, Line and Area use
                    // BracketPrefab, and Text uses TextPrefab_Dim. Each is stored in the matching
                    // DimensionScript field, only the z rotation is restored, and unknown names
                    // are skipped.
                    if (dim.name == "B1")
                    {

                        GameObject b1 = Instantiate(BracketPrefab, dim.position, Quaternion.identity, newObject.transform);
                        b1.GetComponent<RectTransform>().sizeDelta = dim.size;
                        b1.gameObject.name = "B1";
                        dims.B1 = b1.gameObject;
                        Vector3 temppos = dim.position;
                        b1.transform.localPosition = temppos;
                        b1.transform.rotation = Quaternion.Euler(b1.transform.rotation.eulerAngles.x, b1.transform.rotation.eulerAngles.y, dim.rotation.z);
                    }

                    if (dim.name == "B2")
                    {
                        GameObject b2 = Instantiate(BracketPrefab, dim.position, Quaternion.identity, newObject.transform);
                        b2.GetComponent<RectTransform>().sizeDelta = dim.size;
                        b2.gameObject.name = "B2";
                        dims.B2 = b2.gameObject;
                        Vector3 temppos = dim.position;
                        b2.transform.localPosition = temppos;
                        b2.transform.rotation = Quaternion.Euler(b2.transform.rotation.eulerAngles.x, b2.transform.rotation.eulerAngles.y, dim.rotation.z);
                    }

                    if (dim.name == "Line")
                    {
                        GameObject line = Instantiate(BracketPrefab, dim.position, Quaternion.identity, newObject.transform);
                        line.GetComponent<RectTransform>().sizeDelta = dim.size;
                        line.gameObject.name = "Line";
                        dims.Line = line.gameObject;
                        Vector3 temppos = dim.position;
                        line.transform.localPosition = temppos;
                        line.transform.rotation = Quaternion.Euler(line.transform.rotation.eulerAngles.x, line.transform.rotation.eulerAngles.y, dim.rotation.z);
                    }

                    if (dim.name == "Text")
                    {
                        GameObject text = Instantiate(TextPrefab_Dim, dim.position, Quaternion.identity, newObject.transform);
                        text.gameObject.name = "Text";
                        dims.Text = text.gameObject;
                        TextInputScript textScript = text.GetComponentInChildren<TextInputScript>();
                        // The literal text "Text" is treated as the placeholder and is not set.
                        if (dim.textinput != "Text")
                        {
                            textScript.SetText(dim.textinput);
                        }
                        Vector3 temppos = dim.position;
                        text.transform.localPosition = temppos;
                        text.GetComponent<RectTransform>().sizeDelta = dim.size;
                        text.transform.rotation = Quaternion.Euler(text.transform.rotation.eulerAngles.x, text.transform.rotation.eulerAngles.y, dim.rotation.z);
                        // The font size comes from the group and is applied to the Text child.
                        text.GetComponent<TextInputScript>().inputField.textComponent.fontSize = dimdata.fontsize;
                    }
                    if (dim.name == "Area")
                    {
                        GameObject area = Instantiate(BracketPrefab, dim.position, Quaternion.identity, newObject.transform);
                        area.gameObject.name = "Area";
                        dims.Area = area.gameObject;
                        // The Area bracket keeps its rect but hides its image. It is handed to the
                        // first MoveObject found in the group.
                        area.GetComponent<Image>().enabled = false;
                        area.GetComponent<RectTransform>().sizeDelta = dim.size;
                        Vector3 temppos = dim.position;
                        area.transform.localPosition = temppos;
                        area.transform.rotation = Quaternion.Euler(area.transform.rotation.eulerAngles.x, area.transform.rotation.eulerAngles.y, dim.rotation.z);
                        // Assign the area to the MoveObject component of the first child
                        MoveObject moveObject = newObject.gameObject.GetComponentInChildren<MoveObject>();
                        if (moveObject != null)
                        {
                            moveObject.Area = area.gameObject;
                        }
                    }
                }
            }

            // Plots
            foreach (PlotInfo plotdata in data.plots)
            {
                // Instantiate the plot prefab at the position specified in the plot data
                GameObject plot = Instantiate(PlotBasePrefab, Vector3.zero, Quaternion.identity, PlotParent.transform);
                // Plots are instantiated at the origin and then placed by local position; only the
                // z rotation is restored.
                plot.name = plotdata.name;
                plot.transform.localPosition = plotdata.PlotPos;

                // Set the rotation of the plot object directly from the plot data
                Vector3 plotRotation = plotdata.PlotRotation;
                plot.transform.rotation = Quaternion.Euler(0, 0, plotdata.PlotRotation.z);

                LineGenerator generator = plot.GetComponent<LineGenerator>();
                MeshClickHandler meshClickHandler = plot.GetComponent<MeshClickHandler>();

                // Instantiate and position points based on the loaded plot data
                generator.sortingOrder = plotdata.sortingOrder;
                // A SortingGroup is added when the prefab lacks one. It is put on the "Shapes"
                // sorting layer and given the stored order, which LineGenerator also receives.
                SortingGroup shapeSorting = plot.GetComponent<SortingGroup>();

                // Ensure SortingGroup component exists
                if (shapeSorting == null)
                {
                    shapeSorting = plot.AddComponent<SortingGroup>();
                }

                // Set sorting layer and order
                shapeSorting.sortingLayerName = "Shapes"; // Set this to your desired layer
                shapeSorting.sortingOrder = plotdata.sortingOrder;

                foreach (PlotPointInfo point in plotdata.points)
                {
                    GameObject pointObj = Instantiate(PointPrefab, point.position, Quaternion.identity, plot.transform);
                    pointObj.transform.localPosition = point.position;
                    generator.Points.Add(pointObj);
                    // Each point adds one LineRenderer position, so positionCount grows by one per
                    // point.
                    generator.LR.positionCount++;
                    PlotPointScript plotPointScript = pointObj.GetComponent<PlotPointScript>();
                    if (point.isCurvePoint)
                    {
                        if (plotPointScript != null)
                        {
                            plotPointScript.IsCurvePoint = point.isCurvePoint; // Setting Point as Curve Point
                            plotPointScript.SetCurvePointStyle(); //Setting Style as Curve Point Style
                        }
                    }
                    RectTransform pointRect = pointObj.GetComponent<RectTransform>();
                    pointRect.sizeDelta = pointRect.sizeDelta;
                }

                // Set the islocked property
                meshClickHandler.islocked = plotdata.islocked;

                //Hide all the points
                foreach (GameObject point in generator.Points)
                {
                    // Point handles are hidden, and a locked plot also has its point scripts
                    // disabled.
                    point.GetComponent<Image>().enabled = false;
                    point.GetComponent<PlotPointScript>().enabled = !plotdata.islocked;
                }

                //Set Outline

                generator.SetOutLine(plotdata.isOutline);
                generator.SetOutLineColourFromHex(plotdata.OutlineColour);
                
                // A thickness of 0 or less counts as unset, and 1 is used.
                float thickness = 1;
                if(plotdata.outlineThickness > 0)
                {
                    thickness = plotdata.outlineThickness;
                }
                
                generator.SetOutlineThickness(thickness);

                // The outline type array is applied only when it is non-null and non-empty.
                if (plotdata.outlineType != null)
                {
                    if (plotdata.outlineType.Length != 0)
                    {
                        generator.SetOutlineTypeFromData(plotdata.outlineType);
                    }
                }


                //Set Infil
                if (!string.IsNullOrEmpty(plotdata.InfilColour) && !string.IsNullOrEmpty(plotdata.InfilOpacity))
                {
                    // Try to convert the opacity from string to float
                    if (float.TryParse(plotdata.InfilOpacity, out float plotOpacity))
                    {
                        // Call the SetPlotColourFromHex method to set the color and opacity
                        generator.SetInfilColourAndOpacityFromHex(plotdata.InfilColour, plotOpacity);
                        // Infill is applied only when both the colour and opacity strings are
                        // present and the opacity parses as a float.
                        Debug.Log("Setting Color to: " + plotdata.InfilColour + " With Opacity: " + plotOpacity);
                    }
                    else
                    {
                        // Log a warning if the opacity value is invalid
                        Debug.LogWarning("Invalid opacity value in saved data: " + plotdata.InfilOpacity);
                    }
                }
            }

            // Square
            foreach (ShapeInfo sqdata in data.squares)
            {
                // Instantiate the square prefab at the position specified in the square data
                GameObject square = Instantiate(SquarePrefab, sqdata.position, Quaternion.identity, SquareParent.transform);
                // Each square is placed, sized and rotated about z, then restored through
                // ShapeScript.
                square.gameObject.name = sqdata.name;
                square.gameObject.GetComponent<RectTransform>().sizeDelta = sqdata.size;
                square.transform.localPosition = sqdata.position;

                Vector3 shapeRotation = sqdata.rotation;
                square.transform.rotation = Quaternion.Euler(0, 0, sqdata.rotation.z);

                ShapeScript script = square.gameObject.GetComponent<ShapeScript>();

                if (script != null)
                {
                    script.code = sqdata.code;
                    // Outline visibility, colour and thickness follow (a thickness of 0 keeps the
                    // prefab value), then infill colour, infill opacity and outline opacity.
                    bool isoutline = true;
                    if (sqdata.isoutline == false)
                    {
                        isoutline = false;
                    }
                    script.SetOutLine(isoutline);
                    script.SetOutLineColourFromHex(sqdata.outlineColour);

                    if (sqdata.outlineWeight != 0 && sqdata.outlineWeight.ToString("") != string.Empty)
                    {
                        script.SetOutlineThickness(sqdata.outlineWeight);
                    }
                    script.SetInfilColourFromHex(sqdata.InfilColour);
                    script.SetInfilOpacity(sqdata.InfilOpacity);
                    script.SetOutLineOpacity(sqdata.outlineOpacity);

                    //make sure canvas reference is added, else it will be on top of everything
                    if (square.GetComponent<Canvas>() == null)
                    {
                        // A Canvas and a GraphicRaycaster are added if missing, before
                        // ApplySorting gives the shape its stored order.
                        square.AddComponent<Canvas>();
                    }

                    //make sure Graphic Raycaster is in place

                    if (square.GetComponent<GraphicRaycaster>() == null)
                    {
                        square.AddComponent<GraphicRaycaster>();
                    }

                    script.ApplySorting(sqdata.sortingOrder);
                }
            }

            // Circle data
            foreach (ShapeInfo circledata in data.circles)
            {
                // Instantiate the circle prefab at the position specified in the circle data
                GameObject circle = Instantiate(CirclePrefab, circledata.position, Quaternion.identity, CircleParent.transform);
                circle.gameObject.name = circledata.name;
                Vector2 scale = circledata.size;
                circle.gameObject.GetComponent<RectTransform>().sizeDelta = circledata.size;

                // A stored size of 0 by 0 is replaced by 100 by 100.
                if (circledata.size.x == 0 && circledata.size.y == 0)
                {
                    circle.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(100, 100);
                }

                circle.transform.localPosition = circledata.position;

                Vector3 shapeRotation = circledata.rotation;
                circle.transform.rotation = Quaternion.Euler(0, 0, circledata.rotation.z);

                ShapeScript script = circle.gameObject.GetComponent<ShapeScript>();

                if (script != null)
                {
                    script.code = circledata.code;
                    // Circles go through the same ShapeScript restore steps as squares.
                    script.SetOutLine(circledata.isoutline);
                    script.SetOutLineColourFromHex(circledata.outlineColour);

                    if (circledata.outlineWeight != 0 && circledata.outlineWeight.ToString("") != string.Empty)
                    {
                        script.SetOutlineThickness(circledata.outlineWeight);
                    }

                    script.SetInfilColourFromHex(circledata.InfilColour);
                    script.SetInfilOpacity(circledata.InfilOpacity);
                    script.SetOutLineOpacity(circledata.outlineOpacity);

                    //make sure canvas reference is added, else it will be on top of everything
                    if (circle.GetComponent<Canvas>() == null)
                    {
                        circle.AddComponent<Canvas>();
                    }

                    //make sure Graphic Raycaster is in place

                    if (circle.GetComponent<GraphicRaycaster>() == null)
                    {
                        circle.AddComponent<GraphicRaycaster>();
                    }

                    script.ApplySorting(circledata.sortingOrder);
                }
            }

            // LineShape Data
            foreach (LineShapeInfo linedata in data.lines)
            {
                //Instantiate the Line prefab
                //set its transform to the line shape parent
                //set its object name to that of the data
                //Capture the Line renderer and set it to arraysize

                GameObject line = Instantiate(LineBasePrefab, LineShapeParent.transform.position, Quaternion.identity, LineShapeParent.transform);
                // Free-drawn lines are rebuilt point by point; the loop and spline flags are set
                // before any point is added.
                line.name = linedata.name;

                LineDrawController lineController = line.GetComponent<LineDrawController>();

                if (linedata.islooped)
                {
                    lineController.islooped = true;
                }

                if (linedata.isSpline)
                {
                    lineController.splineMode = true;
                }

                // Loop through each point in the points list
                // Create a new GameObject with the position
                // Set the parent transform to the new line and instantiate
                // Add script components to the point

                foreach (PointInfo point in linedata.points)
                {
                    // Point handles are hidden and are not raycast targets; each point adds one
                    // LineRenderer position.
                    GameObject pointObj = Instantiate(LinePointPrefab, point.position, Quaternion.identity, line.transform);
                    pointObj.transform.localPosition = point.position;
                    lineController.Points.Add(pointObj);

                    //Turn off sprite
                    Image pointraycaster = pointObj.GetComponent<Image>();
                    pointraycaster.raycastTarget = false;
                    pointraycaster.enabled = false;

                    LinePointScript pointScript = pointObj.GetComponent<LinePointScript>();
                    // Curve points get the curve style and all others the default style. In spline
                    // mode, every point is marked as a curve point and given the spline style,
                    // overriding both.
                    if (point.isCurvePoint)
                    {
                        pointScript.IsCurvePoint = true;
                        pointScript.SetCurvePointStyle();
                    }
                    else
                    {
                        pointScript.SetDefaultStyle();
                    }

                    if (linedata.isSpline)
                    {
                        pointScript.IsCurvePoint = true;
                        pointScript.SetSplinePointStyle();
                    }
                    lineController.lr.positionCount++;
                }

                float lineWeight = linedata.weight;
                // A weight of 0 keeps the prefab width; otherwise both ends get the stored width.
                if (lineWeight != 0)
                {
                    lineController.lr.startWidth = lineWeight;
                    lineController.lr.endWidth = lineWeight;
                }

                lineController.SetLineType(linedata.linetype);

                // Colour and opacity are set only when a non-empty hex colour was stored.
                if (linedata.hexcol != null)
                {
                    if (linedata.hexcol != string.Empty)
                    {
                        lineController.SetColFromHex(linedata.hexcol);
                        lineController.SetOpacity(linedata.opacity);
                    }
                }

                // Point buttons are matched to the LineRenderer at the end of the frame.
                StartCoroutine(UpdateButtonsAfterFrame(lineController)); // to force reload of buttons
            }

            // TextBox

            foreach (TextBoxInfo textinfodata in data.textboxes)
            {
                // Each text box is placed, sized and rotated about z. Then its text, font size,
                // colour, style and highlight are restored.
                GameObject textinfo = Instantiate(TextBoxPrefab, textinfodata.position, Quaternion.identity, TextBoxParent.transform);
                textinfo.transform.localPosition = textinfodata.position;
                textinfo.transform.rotation = Quaternion.Euler(0, 0, textinfodata.rotation.z);
                textinfo.gameObject.GetComponent<RectTransform>().sizeDelta = textinfodata.size;

                TextBoxScript script = textinfo.GetComponent<TextBoxScript>();

                script.code = textinfodata.code;
                script.TextBoxField.text = textinfodata.text;
                script.TextBoxField.textComponent.fontSize = textinfodata.fontsize;
                Button textbutton = script.gameObject.GetComponent<Button>();
                // The button's normal colour is set to fully transparent black.
                ColorBlock buttoncolor = textbutton.colors;
                Color alphacolor = Color.black;
                alphacolor.a = 0;
                buttoncolor.normalColor = alphacolor;
                textbutton.colors = buttoncolor;

                // Convert hex string to Color.
                Color newColor;
                // A bad colour string keeps the prefab text colour.
                if (ColorUtility.TryParseHtmlString(textinfodata.hexcolour, out newColor))
                {
                    // Apply the alpha and set the color to the TextMeshPro component.
                    newColor.a = textinfodata.textalpha;
                    script.TextBoxField.textComponent.color = newColor;
                }
                else
                {
                    Debug.LogWarning("Invalid hex color format");
                }

                FontStyles newStyle = FontStyles.Normal;
                if (textinfodata.isbold)
                {
                    newStyle |= FontStyles.Bold;
                }
                if (textinfodata.isitalic)
                {
                    newStyle |= FontStyles.Italic;
                }
                if (textinfodata.isunderline)
                {
                    newStyle |= FontStyles.Underline;
                }

                // The highlight colour is set first, then the stored opacity replaces the field
                // Image's alpha.
                if (textinfodata.ishighlight)
                {
                    if (textinfodata.highlightcol != null)
                    {
                        script.SetHighlightColFromHex(textinfodata.highlightcol);
                        Color highlightcolor = script.TextBoxField.gameObject.GetComponent<Image>().color;
                        highlightcolor.a = textinfodata.highlightopacity;
                        script.TextBoxField.gameObject.GetComponent<Image>().color = highlightcolor;
                    }
                }

                // Set the combined style.
                script.TextBoxField.textComponent.fontStyle = newStyle;

                // The box is sized after its text and style are in place.
                script.UpdateSize();
            }

            //Assets
            foreach (AssetInfo assetdata in data.assets)
            {
                GameObject shape = null;
                Transform parent = null;
                // The last two characters route road names by suffix. A name shorter than two
                // characters throws here, and the load ends in LoadDrawing's handler.
                string lastTwoChars = assetdata.name.Substring(assetdata.name.Length - 2);

                // "Bush" and "Tree" use the shared asset prefab under FolageParent; their sprite
                // is set after instantiation.
                if (assetdata.name == "Bush")
                {
                    shape = AssetPrefab;
                    parent = FolageParent;
                }
                else if (assetdata.name == "Tree")
                {
                    shape = AssetPrefab;
                    parent = FolageParent;
                }
                else if(lastTwoChars == "_T")
                {
                    //Road top down Style
                    if (assetdata.name == "Road_Straight_T")
                    {
                        // Names ending in "_T", "_D" or "_B" pick the matching road prefab from
                        // RoadTool. An unlisted name within a group leaves shape null, and the
                        // asset is skipped.
                        shape = roadTool.Straight_Road_T;
                    }

                    else if (assetdata.name == "Road_bend_90_T")
                    {
                        shape = roadTool.Bend_90_Road_T;
                    }

                    else if (assetdata.name == "Road_T_Junction_T")
                    {
                        shape = roadTool.T_Junction_Road_T;
                    }

                    else if (assetdata.name == "Cross_Intersection_Road_T")
                    {
                        shape = shape = roadTool.Cross_Intersection_Road_T;
                    }

                    else if (assetdata.name == "Road_bend_45_T")
                    {
                        shape = roadTool.Bend_45_Road_T;
                    }
                    parent = RoadParent;
                }
                else if (lastTwoChars == "_D")
                {
                    //Road top down Style
                    if (assetdata.name == "Road_Straight_D")
                    {
                        shape = roadTool.Straight_Road_D;
                    }

                    else if (assetdata.name == "Road_bend_90_D")
                    {
                        shape = roadTool.Bend_90_Road_D;
                    }

                    else if (assetdata.name == "Road_T_Junction_D")
                    {
                        shape = roadTool.T_Junction_Road_D;
                    }

                    else if (assetdata.name == "Cross_Intersection_Road_D")
                    {
                        shape = shape = roadTool.Cross_Intersection_Road_D;
                    }

                    else if (assetdata.name == "Road_bend_45_D")
                    {
                        shape = roadTool.Bend_45_Road_D;
                    }
                    parent = RoadParent;
                }
                else if (lastTwoChars == "_B")
                {
                    //Road top down Style
                    if (assetdata.name == "Road_Straight_B")
                    {
                        shape = roadTool.Straight_Road_B;
                    }

                    else if (assetdata.name == "Road_bend_90_B")
                    {
                        shape = roadTool.Bend_90_Road_B;
                    }

                    else if (assetdata.name == "Road_T_Junction_B")
                    {
                        shape = roadTool.T_Junction_Road_B;
                    }

                    else if (assetdata.name == "Cross_Intersection_Road_B")
                    {
                        shape = shape = roadTool.Cross_Intersection_Road_B;
                    }

                    else if (assetdata.name == "Road_bend_45_B")
                    {
                        shape = roadTool.Bend_45_Road_B;
                    }
                    parent = RoadParent;
                }
                else
                {
                    // Previous working version before naming update!
                    if (assetdata.name == "Road_Straight")
                    {
                        // Names without a suffix map to the "_T" road prefabs.
                        shape = roadTool.Straight_Road_T;
                    }

                    else if (assetdata.name == "Road_bend_90")
                    {
                        shape = roadTool.Bend_90_Road_T;
                    }

                    else if (assetdata.name == "Road_T_Junction")
                    {
                        shape = roadTool.T_Junction_Road_T;
                    }

                    else if (assetdata.name == "Cross_Intersection_Road")
                    {
                        shape = roadTool.Cross_Intersection_Road_T;
                    }

                    else if (assetdata.name == "Road_bend_45")
                    {
                        shape = roadTool.Bend_45_Road_T;
                    }
                    parent = RoadParent;
                }


                // Nothing is created when no prefab matched.
                if (shape != null)
                {
                    GameObject folage = Instantiate(shape, assetdata.pos, Quaternion.identity, parent.transform);
                    folage.gameObject.name = assetdata.name;
                    folage.transform.localPosition = assetdata.pos;

                    // The size is restored from the saved RectTransform sizeDelta.
                    folage.GetComponent<RectTransform>().sizeDelta = assetdata.size;
                    
                    if(assetdata.name == "Bush")
                    {
                        folage.GetComponent<Image>().sprite = BushSprite;
                        folage.gameObject.GetComponent<ShapeScript>().code = assetdata.code;
                    }

                    if(assetdata.name == "Tree")
                    {
                        folage.GetComponent<Image>().sprite = TreeSprite;
                        folage.gameObject.GetComponent<ShapeScript>().code = assetdata.code;
                    }

                    // Roads, found by their "Road" tag, reopen their enclosure when stored as
                    // enclosed and get their code back.
                    if (folage.gameObject.tag == "Road")
                    {
                        RoadScript rs = folage.GetComponent<RoadScript>();
                        if (assetdata.enclosed)
                        {
                            rs.enclosureParent.gameObject.SetActive(true);
                        }
                        folage.gameObject.GetComponent<RoadScript>().code = assetdata.code;
                    }

                    // Only the z angle is restored.
                    folage.transform.rotation = Quaternion.Euler(0, 0, assetdata.rotation.z);
                }
            }
        }
    }

    /// <summary>
    /// Sets the unsaved flag after half a second. LoadDrainage uses this to mark a just-opened
    /// drawing as saved.
    /// </summary>
    private IEnumerator setHasChanges(bool flag)
    {
        yield return new WaitForSeconds(0.5f);
        hasUnsavedChanges = flag;
    }

    // IEnumerator to update buttons after one frame
    private IEnumerator UpdateButtonsAfterFrame(LineDrawController lineDrawController)
    {
        // Waits for the end of the frame before matching point buttons to the LineRenderer.
        yield return new WaitForEndOfFrame();  // Wait until the end of the frame

        // Call UpdateButtonsToLineRenderer now that the LineRenderer has the correct points
        lineDrawController.UpdateButtonsToLineRenderer();
    }

    /// <summary>
    /// A zero scale means none was stored, and nothing is applied. Otherwise scale and rotation are
    /// set at end of frame.
    /// </summary>
    private IEnumerator SetImageSettings(Vector3 ImageScale, Vector3 ImageRotation)
    {
        if (ImageScale != Vector3.zero)
        {
            yield return new WaitForEndOfFrame();
            drawinngmanager.SetImageProperties(ImageScale);
            drawinngmanager.SetImageRotation(ImageRotation);
        }
    }

    /// <summary>
    /// Applies grid and opacity settings 0.2 s after a load. It does nothing unless both
    /// OverlayManager and DrawingManager exist, and GridSettings must then exist too.
    /// </summary>
    private IEnumerator setGridSettings(float ImageOpacity, float GridOpacity, string gridType, bool gridStatus, bool gridSnap, bool guideLines)
    {
        yield return new WaitForSeconds(0.2f);

        DrawingManager drawingManager = FindFirstObjectByType<DrawingManager>();
        OverlayManager ovm = FindFirstObjectByType<OverlayManager>();
        GridSettings gridsettings = FindFirstObjectByType<GridSettings>();

        if (ovm != null && drawingManager != null)
        {
            // The overlay viewer gets the current overlay texture when one is set.
            if (drawingManager.overlayImage.texture != null)
            {
                //Replace with overlay manager function
                ovm.SetOverlayViewer(drawingManager.overlayImage.texture);
            }

            ovm.gridType = gridType;
            

            // "Dot" selects the dot grid; any other value selects the square grid.
            if (gridType == "Dot")
            {
                gridsettings.SetDotGrid();
            }
            else
            {
                gridsettings.SetSquareGrid();
            }

            // Both opacities at 0 means neither was stored, so image 0.5 and grid 0.9 are used.
            // Any other pair is applied as stored, so a drawing saved with only one of them at 0
            // keeps that 0.
            if (ImageOpacity == 0 && GridOpacity == 0)
            {
                ovm.ImageOpacity = 0.5f;
                ovm.GridOpacity = 0.9f;
                ovm.GridSlider.value = 0.9f;
                ovm.ImageOpacitySlider.value = 0.5f;
                ovm.UpdateImageOpacity(ovm.ImageOpacitySlider);
                ovm.UpdateGridOpacity();
            }
            else
            {
                ovm.ImageOpacity = ImageOpacity;
                ovm.GridOpacity = GridOpacity;
                ovm.GridSlider.value = GridOpacity;
                ovm.ImageOpacitySlider.value = ImageOpacity;
                ovm.UpdateImageOpacity(ovm.ImageOpacitySlider);
                ovm.UpdateGridOpacity();
            }
            
            // The same three values go to GridSettings and to GridManager.
            gridsettings.GridStatus = gridStatus;
            gridsettings.GridSnap = gridSnap;
            gridsettings.GridGuide = guideLines;

            grid.GridState = gridStatus;
            grid.GridSnap = gridSnap;
            grid.GridGuide = guideLines;

            // Each toggle shows its child 0 when the setting is off and its child 1 when it is on,
            // so every toggle needs at least two children.
            if (!gridStatus)
            {
                GameObject on = gridsettings.GridShowToggle.transform.GetChild(0).gameObject;
                GameObject off = gridsettings.GridShowToggle.transform.GetChild(1).gameObject;

                on.SetActive(true);
                off.SetActive(false);
            }
            else
            {
                GameObject on = gridsettings.GridShowToggle.transform.GetChild(0).gameObject;
                GameObject off = gridsettings.GridShowToggle.transform.GetChild(1).gameObject;

                on.SetActive(false);
                off.SetActive(true);
            }

            if (!gridSnap)
            {
                GameObject on = gridsettings.GridsnapToggle.transform.GetChild(0).gameObject;
                GameObject off = gridsettings.GridsnapToggle.transform.GetChild(1).gameObject;

                on.SetActive(true);
                off.SetActive(false);
            }
            else
            {
                GameObject on = gridsettings.GridsnapToggle.transform.GetChild(0).gameObject;
                GameObject off = gridsettings.GridsnapToggle.transform.GetChild(1).gameObject;

                on.SetActive(false);
                off.SetActive(true);
            }

            if (!guideLines)
            {
                GameObject on = gridsettings.GridGuideToggle.transform.GetChild(0).gameObject;
                GameObject off = gridsettings.GridGuideToggle.transform.GetChild(1).gameObject;

                on.SetActive(true);
                off.SetActive(false);
            }
            else
            {
                GameObject on = gridsettings.GridGuideToggle.transform.GetChild(0).gameObject;
                GameObject off = gridsettings.GridGuideToggle.transform.GetChild(1).gameObject;

                on.SetActive(false);
                off.SetActive(true);
            }


            // GridManager applies its settings after all the values are in place.
            grid.LoadSettings();
        }

    }
    /// <summary>
    /// After 0.3 s, closes the text editor tab and hides the shape editor.
    /// </summary>
    private IEnumerator OverlayAllow()
    {
        yield return new WaitForSeconds(0.3f);

        foreach (Transform child in LineParent.transform)
        {
            lineController lc = child.GetComponent<lineController>();
        }

        TextEditorScript textEditorScript = FindFirstObjectByType<TextEditorScript>();
        if (textEditorScript != null)
        {
            textEditorScript.CloseTab(false);
        }

        ShapeEditorScript shapeEditorScript = FindFirstObjectByType<ShapeEditorScript>();
        if (shapeEditorScript != null)
        {
            shapeEditorScript.HideShapeEditor();
        }
    }

    /// <summary>
    /// Only a Texture2D can be encoded here; other texture types and null return null. EncodeToPNG
    /// needs a CPU-readable texture.
    /// </summary>
    private string SaveSpriteImageAsBase64(Texture texture)
    {
        Debug.Log("Saving Image!");
        if (texture != null && texture is Texture2D texture2D)
        {
            // Encode the texture as PNG
            byte[] imageBytes = texture2D.EncodeToPNG();  // Convert texture to PNG

            // Convert the PNG bytes to Base64
            string base64Image = Convert.ToBase64String(imageBytes);
            return base64Image;
        }
        return null;
    }
    /// <summary>
    /// A RawImage texture of any type is first copied into a readable Texture2D. The copy is
    /// encoded to PNG and then destroyed. Returns null when there is no RawImage or texture.
    /// </summary>
    private string SaveRawImageTextureAsBase64(RawImage rawImage)
    {
        // Check if the RawImage and its texture exist
        if (rawImage != null && rawImage.texture != null)
        {
            // Convert the texture to Texture2D for encoding
            Texture2D texture2D = ToTexture2D(rawImage.texture);

            // Encode the Texture2D to a PNG file as byte array
            byte[] imageBytes = texture2D.EncodeToPNG();
            Destroy(texture2D);

            // Convert the byte array to a Base64 string
            string base64Image = Convert.ToBase64String(imageBytes);
            return base64Image;
        }

        // Return null if no texture is found
        return null;
    }

    /// <summary>
    /// Copies any texture into a new readable Texture2D by blitting it into a temporary
    /// RenderTexture and reading the pixels back. RenderTexture.active is saved and restored around
    /// ReadPixels, and the temporary texture is released. The caller owns the returned texture.
    /// </summary>
    private Texture2D ToTexture2D(Texture texture)
    {
        // Create a RenderTexture with the same dimensions as the original texture
        RenderTexture renderTexture = RenderTexture.GetTemporary(
            texture.width,
            texture.height,
            0,
            RenderTextureFormat.Default,
            RenderTextureReadWrite.Default
        );

        // Copy the texture content into the render texture
        Graphics.Blit(texture, renderTexture);

        // Backup the active render texture
        RenderTexture previousActive = RenderTexture.active;

        // Set the copied render texture as active
        RenderTexture.active = renderTexture;

        // Create a new Texture2D to hold the readable content
        Texture2D readableTexture = new Texture2D(texture.width, texture.height);

        // Read pixels from the render texture into the Texture2D
        readableTexture.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
        readableTexture.Apply();

        // Restore the previous active render texture
        RenderTexture.active = previousActive;

        // Release the temporary render texture
        RenderTexture.ReleaseTemporary(renderTexture);

        return readableTexture;
    }

    /// <summary>
    /// Null or empty input returns null. Otherwise LoadImage resizes the 1 by 1 placeholder to the
    /// decoded image's size. Invalid Base64 throws a FormatException.
    /// </summary>
    private Texture2D LoadTextureFromBase64(string base64String)
    {
        if (!string.IsNullOrEmpty(base64String))
        {
            // Convert Base64 string back to byte array
            byte[] imageBytes = Convert.FromBase64String(base64String);

            // Create a new Texture2D and load the image data into it
            Texture2D texture = new Texture2D(1, 1);
            texture.LoadImage(imageBytes);  // Decodes the PNG into the Texture2D

            return texture;
        }

        return null;
    }

    /// <summary>
    /// Decodes the embedded overlay onto DrawingManager's overlay image and enables the overlay
    /// edit button. Empty input or a missing DrawingManager runs NoOverlay instead. The Sprite is
    /// created only so its texture can be assigned.
    /// </summary>
    private void BuildSpriteFromBase64(string base64Image)
    {
        drawinngmanager = FindFirstObjectByType<DrawingManager>();
        if (!string.IsNullOrEmpty(base64Image) && drawinngmanager != null)
        {
            // Convert the Base64 string back into a byte array
            byte[] imageBytes = Convert.FromBase64String(base64Image);

            // Create a new Texture2D from the byte array
            Texture2D texture = new Texture2D(1, 1);
            texture.LoadImage(imageBytes);  // Load the image from the byte array

            // Create a new Sprite from the Texture2D
            Sprite overlay = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), Vector2.zero);

            RawImage overlayImage = drawinngmanager.overlayImage;

            RectTransform overlayRect = overlayImage.GetComponent<RectTransform>();

            if (overlayImage != null)
            {
                overlayImage.texture = overlay.texture;
            }

            Toolbar tb = FindFirstObjectByType<Toolbar>();
            if (tb != null)
            {
                tb.OverlayEditButton.interactable = true;
            }
        }
        else
        {
            StartCoroutine(NoOverlay());
        }
    }

    /// <summary>
    /// Fits the rect to the sprite's aspect ratio by shrinking one side, then centres it. Example:
    /// an 800 by 400 rect (ratio 2) with a square sprite (ratio 1): 2 &gt; 1, so the width becomes
    /// 400 × 1 = 400, giving 400 by 400.
    /// </summary>
    private void AdjustRawImageSize(RawImage rawImage, Sprite overlay)
    {
        RectTransform rawImageTransform = rawImage.rectTransform;

        // Get the original width and height of the sprite
        float spriteAspectRatio = overlay.rect.width / overlay.rect.height;

        // Calculate the new size while maintaining the aspect ratio
        float originalWidth = rawImageTransform.rect.width;
        float originalHeight = rawImageTransform.rect.height;

        // Determine the scaling factor based on the original height
        if (originalWidth / originalHeight > spriteAspectRatio)
        {
            // If the width is large relative to the height, scale by height
            // Scale the width to maintain aspect ratio
            float newWidth = originalHeight * spriteAspectRatio;
            rawImageTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, newWidth);
        }
        else
        {
            // If the height is large relative to the width, scale by width
            // Scale the height to maintain aspect ratio
            float newHeight = originalWidth / spriteAspectRatio;
            rawImageTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, newHeight);
        }

        rawImageTransform.anchoredPosition = Vector2.zero;
    }

    /// <summary>
    /// Scales the texture's size to fit inside the given rect while keeping its aspect ratio, then
    /// centres it. Example: a 2000 by 1000 texture (ratio 2.0) in an 800 by 800 rect (ratio 1.0):
    /// 2.0 &gt; 1.0, so the scale is 800 / 2000 = 0.4, giving 800 by 400. The texture must be set
    /// and the rect height must not be zero.
    /// </summary>
    private void SetNativeSizeWithinBounds(RawImage rawImage, RectTransform parentTransform)
    {
        RectTransform imageTransform = rawImage.rectTransform;

        // Get the native size of the texture (width and height)
        float textureWidth = rawImage.texture.width;
        float textureHeight = rawImage.texture.height;

        // Get the parent size (in this case, the viewport)
        float parentWidth = parentTransform.rect.width;
        float parentHeight = parentTransform.rect.height;

        // Calculate the aspect ratios
        float textureAspectRatio = textureWidth / textureHeight;
        float parentAspectRatio = parentWidth / parentHeight;

        // Calculate the scale factor to fit within the parent bounds
        float scaleFactor = 1f;

        if (textureAspectRatio > parentAspectRatio)
        {
            // The texture is wider than the parent, scale based on width
            scaleFactor = parentWidth / textureWidth;
        }
        else
        {
            // The texture is taller than the parent, scale based on height
            scaleFactor = parentHeight / textureHeight;
        }

        // Set the size of the RawImage to fit within the parent bounds
        imageTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, textureWidth * scaleFactor);
        imageTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, textureHeight * scaleFactor);

        // Center the image
        imageTransform.anchoredPosition = Vector2.zero;
    }

    /// <summary>
    /// After 0.2 s, re-enables the overlay edit button and resets OverlayManager.
    /// </summary>
    private IEnumerator NoOverlay()
    {
        yield return new WaitForSeconds(0.2f);
        Toolbar tb = FindFirstObjectByType<Toolbar>();
        OverlayManager ovm = FindFirstObjectByType<OverlayManager>();
        tb.OverlayEditButton.interactable = true;
        ovm.Reset();
    }

    /// <summary>
    /// Collects every pipe line whose dots list is empty, then destroys them after the loop,
    /// because destroying while iterating LineParent's children would change the collection.
    /// Destroy itself completes at the end of the frame.
    /// </summary>
    public void CleanUpLines()
    {
        List<GameObject> linesToCleanUp = new List<GameObject>();

        if (LineParent != null)
        {
            foreach (Transform child in LineParent)
            {
                if (child == null)
                    continue;

                lineController lc = child.GetComponent<lineController>();
                if (lc != null && lc.dots.Count == 0)
                {
                    linesToCleanUp.Add(child.gameObject);
                }
            }

            // Destroy the lines outside of the loop to avoid modifying the collection while iterating
            foreach (GameObject child in linesToCleanUp)
            {
                Destroy(child.gameObject);
                Debug.Log("Cleaned Up Lines");
            }
        }
    }

    /// <summary>
    /// Called on quit; it writes an auto-save only when an AutoSaveManager exists and there are
    /// unsaved changes.
    /// </summary>
    void AutoSaveDrawing()
    {
        if(autoSaveManager != null)
        {
            if (hasUnsavedChanges)
            {
                autoSaveManager.CreateAutoSaveFile(false);
            }
        }
    }

    /// <summary>
    /// Gathers the dots embedded in each line of a file that has no top-level Dots list. The first
    /// dot seen for each code is kept, and later dots with the same code are dropped.
    /// </summary>
    private List<DotInfo> ConvertLoadedDotsList(List<LineInfo> OldLineInfo)
    {
        // Create a list to store all the DotInfo from the OldLineInfo
        List<DotInfo> allDots = new List<DotInfo>();

        // Create a set to store unique dot codes
        HashSet<string> dotCodes = new HashSet<string>();

        // Iterate through each line info in OldLineInfo
        foreach (var lineInfo in OldLineInfo)
        {
            // Iterate through each dot in the current line info
            foreach (var dot in lineInfo.dots)
            {
                // If the dot code is not already in the set, add it and the dot to allDots list
                if (!dotCodes.Contains(dot.code))
                {
                    dotCodes.Add(dot.code);  // Add to the set to track duplicates
                    allDots.Add(dot);        // Add the dot to the list
                }
            }
        }

        // Return the list of all unique dots
        return allDots;
    }


    /// <summary>
    /// Rebuilds each line with the same values but only the codes of its embedded dots, kept in
    /// order with duplicates. The new LineInfo carries no embedded dots.
    /// </summary>
    private List<LineInfo> ConvertLoadedLineList(List<LineInfo> oldLineInfo)
    {
        // Create a list to store the new LineInfo objects
        List<LineInfo> newLineInfoList = new List<LineInfo>();

        // Iterate through each LineInfo in the list
        foreach (var oldLine in oldLineInfo)
        {
            // Create a list to hold the dot codes
            List<string> dotCodes = new List<string>();

            // Loop through the dots in the current LineInfo and get their code
            foreach (var dot in oldLine.dots)
            {
                dotCodes.Add(dot.code);
            }

            // Create a new LineInfo with the dot codes and other properties from the original LineInfo
            var newLine = new LineInfo(
                oldLine.Line_Name,
                oldLine.lineobjpos,
                oldLine.Color,
                oldLine.opacity,
                oldLine.Type,
                oldLine.branchedline,
                oldLine.isDownStream,
                oldLine.blindline,
                oldLine.isgullyline,
                oldLine.RefOverlays,
                dotCodes,  // Only dot codes
                oldLine.arrowflip,
                oldLine.linetype,
                oldLine.isCreate
            );

            // Add the new LineInfo to the list
            newLineInfoList.Add(newLine);
        }

        // Return the list of converted LineInfo objects
        return newLineInfoList;
    }

    /// <summary>
    /// Returns true only when no parent holds any child and there is neither an overlay texture nor
    /// an enabled map. Inactive children count as content, while defects and title blocks do not.
    /// Example: a single hidden square and nothing else returns false.
    /// </summary>
    public bool IsDrawingEmpty()
    {
        bool hasContent =
            DotParent.childCount > 0 ||
            LineParent.childCount > 0 ||
            DimensionParent.childCount > 0 ||
            PlotParent.childCount > 0 ||
            SquareParent.childCount > 0 ||
            CircleParent.childCount > 0 ||
            LineShapeParent.childCount > 0 ||
            TextBoxParent.childCount > 0 ||
            FolageParent.childCount > 0 ||
            RoadParent.childCount > 0;

        bool hasContentInImage = false;

        DrawingManager drawingManager = FindFirstObjectByType<DrawingManager>();
        GoogleMapsScript gmapScript = FindFirstObjectByType<GoogleMapsScript>();

        if (drawingManager != null && drawingManager.overlayImage != null && drawingManager.overlayImage.texture != null)
        {
            hasContentInImage = true;
        }

        bool hasContentInGMap = false;
        if(gmapScript != null && gmapScript.IsEnabled())
        {
            hasContentInGMap = true;
        }
        return !(hasContent || hasContentInImage || hasContentInGMap);
    }

    /// <summary>
    /// Reads the file at DrawingManager.FilePath, decodes it like LoadDrawing, and returns the time
    /// since its stamp. Returns false when there is no path, no stamp, or any read, decode or parse
    /// error. The stamp is local time to the minute, so the result can be up to a minute larger
    /// than the real gap.
    /// </summary>
    public bool TryGetTimeSinceLastSave(out TimeSpan timeSince)
    {
        timeSince = TimeSpan.Zero;

        if (drawinngmanager == null)
        {
            drawinngmanager = FindFirstObjectByType<DrawingManager>();
        }

        string path = drawinngmanager?.FilePath;

        if (string.IsNullOrEmpty(path))
        {
            return false;
        }

        try
        {
            string fileText = File.ReadAllText(path);
            string decryptedJson;

            // Try decoding
            try
            {
                byte[] encryptedbytes = Convert.FromBase64String(fileText);
                decryptedJson = DecryptString(
                    encryptedbytes,
                    Encoding.UTF8.GetBytes(keyString),
                    Encoding.UTF8.GetBytes(ivString));
            }
            catch
            {
                decryptedJson = fileText;
            }

            var data = JsonUtility.FromJson<Serializablelist>(decryptedJson);

            if (string.IsNullOrEmpty(data.lastSaved))
            {
                return false;
            }

            // Parse as dd/MM/yy HH:mm
            DateTime parsed = DateTime.ParseExact(
                data.lastSaved,
                "dd/MM/yy HH:mm",
                CultureInfo.InvariantCulture);

            timeSince = DateTime.Now - parsed;
            return true;
        }
        catch
        {
            return false;
        }
    }
    /// <summary>
    /// Writes UTF-8 text through a CryptoStream. The writer must be disposed before ToArray so the
    /// final padded block is flushed; MemoryStream.ToArray still works after the stream is closed.
    /// </summary>
    private byte[] EncryptString(string plainText, byte[] Key, byte[] IV)
    {
        using (Aes aesAlg = Aes.Create())
        {
            aesAlg.Key = Key;
            aesAlg.IV = IV;

            using (MemoryStream msEncrypt = new MemoryStream())
            {
                using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, aesAlg.CreateEncryptor(), CryptoStreamMode.Write))
                using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                {
                    swEncrypt.Write(plainText);
                }
                return msEncrypt.ToArray();
            }
        }
    }

    /// <summary>
    /// Reverses EncryptString. A wrong key or IV, or damaged data, usually throws, and callers
    /// catch this to fall back to plain text.
    /// </summary>
    private string DecryptString(byte[] cipherData, byte[] Key, byte[] IV)
    {
        using (Aes aesAlg = Aes.Create())
        {
            aesAlg.Key = Key;
            aesAlg.IV = IV;

            using (MemoryStream msDecrypt = new MemoryStream(cipherData))
            using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, aesAlg.CreateDecryptor(), CryptoStreamMode.Read))
            using (StreamReader srDecrypt = new StreamReader(csDecrypt))
            {
                return srDecrypt.ReadToEnd();
            }
        }
    }

    /// <summary>
    /// The info classes below define the file format. JsonUtility writes their public fields under
    /// their exact names, ignores keys it does not know, and leaves missing ones at their defaults,
    /// so renaming a field silently drops that value from existing files.
    /// </summary>
    [System.Serializable]
    public class EnvironmentInfo
    {
        public List<DimensionInfo> dimensions;
        public List<PlotInfo> plots;
        public List<ShapeInfo> squares;
        public List<ShapeInfo> circles;
        public List<LineShapeInfo> lines;
        public List<TextBoxInfo> textboxes;
        public List<AssetInfo> assets;

        public EnvironmentInfo(List<DimensionInfo> _dimensions, List<PlotInfo> _plots, List<ShapeInfo> _squares, List<ShapeInfo> _circles ,List<LineShapeInfo> _lines, List<TextBoxInfo> _TextBoxes, List<AssetInfo> _assets)
        {
            dimensions = _dimensions;
            plots = _plots;
            squares = _squares;
            circles = _circles;
            lines = _lines;
            textboxes = _TextBoxes;
            assets = _assets;
        }
    }

    /// <summary>
    /// One foliage or road item. Its name decides which prefab LoadEnvironment uses, and enclosed
    /// matters only for roads.
    /// </summary>
    [System.Serializable]
    public class AssetInfo
    {
        public string name;
        public Vector3 pos;
        public Vector3 size;
        public Vector3 rotation;
        public bool enclosed;
        public string code;

        public AssetInfo(string _name, Vector3 _pos, Vector3 _size, Vector3 _rotation, bool _enclosed, string _code)
        {
            name = _name;
            pos = _pos;
            size = _size;
            rotation = _rotation;
            enclosed = _enclosed;
            code = _code;
        }
    }

    /// <summary>
    /// One dimension group. Position is the group's local position, and fontsize applies to its
    /// Text child.
    /// </summary>
    [System.Serializable]
    public class DimensionInfo
    {
        public string name;
        public Vector3 Position;
        public List<PosSizeinfo> Dimdata;
        public float fontsize;

        public DimensionInfo(string _name, Vector3 _position, List<PosSizeinfo> _dimdata, float _fontsize)
        {
            name = _name;
            Position = _position;
            Dimdata = _dimdata;
            fontsize = _fontsize;
        }
    }

    [System.Serializable]
    public class PosSizeinfo
    {
        // Name of the dimension object
        public string name;

        // String if the dimension is a text object, left over dimensions, will have it default as "x"
        public string textinput;
        /// <summary>
        /// Restored as local position, sizeDelta and z angle respectively.
        /// </summary>
        public Vector3 position;
        public Vector3 size;
        public Vector3 rotation;
        public PosSizeinfo(string _name, string _textinput, Vector3 _pos, Vector3 _size, Vector3 _rotation)
        {
            name = _name;
            textinput = _textinput;
            position = _pos;
            size = _size;
            rotation = _rotation;
        }
    }

    /// <summary>
    /// Opacities are stored as strings, and InfilOpacity must parse as a float on load.
    /// </summary>
    [System.Serializable]
    public class PlotInfo
    {
        public string name; // Plot's name
        public Vector3 PlotPos; // Plot's position
        public Vector3 PlotRotation;
        public List<PlotPointInfo> points; // List of points that make up the plot
        public bool islocked; // Is the plot locked?
        public bool isOutline;
        public string OutlineColour;
        public string OutlineOpacity;
        public string InfilColour;
        public string InfilOpacity;
        public string[] outlineType;
        public float outlineThickness; // Line thickness

        public int sortingOrder;

        public PlotInfo(string _name, Vector3 _plotpos, Vector3 _PlotRotation, List<PlotPointInfo> _points, bool _islocked, bool _isOutline, string _OutlineColour,string _outlineOpacity, string _InfilColour, string _infilOpacity, string[] _outlineType, float _outlineThickness, int _sortingOrder)
        {
            name = _name;
            PlotPos = _plotpos;
            PlotRotation = _PlotRotation;
            points = _points;
            islocked = _islocked;
            isOutline = _isOutline;
            OutlineColour = _OutlineColour;
            OutlineOpacity = _outlineOpacity;
            InfilColour = _InfilColour;
            InfilOpacity = _infilOpacity;
            outlineType = _outlineType;
            outlineThickness = _outlineThickness;
            sortingOrder = _sortingOrder; // Initialize sorting order
        }
    }

    [System.Serializable]
    public class PlotPointInfo
    {
        /// <summary>
        /// Stored in the plot's local space.
        /// </summary>
        public Vector3 position; // Point's position
        public bool isCurvePoint; // Is the point a curve point?

        // Constructor for PlotPointInfo
        public PlotPointInfo(Vector3 _position, bool _isCurvePoint)
        {
            position = _position;
            isCurvePoint = _isCurvePoint;
        }
    }

    /// <summary>
    /// Shared by squares and circles; sortingOrder is reapplied through ShapeScript.ApplySorting.
    /// </summary>
    [System.Serializable]
    public class ShapeInfo
    {
        public string code;
        public int sortingOrder;
        public string name; // Shape's name
        public Vector3 position; // Shape's position
        public Vector3 size; // Shape's size
        public Vector3 rotation;
        public bool isoutline;
        public string outlineColour;
        public string outlineOpacity;
        public float outlineWeight;
        public string InfilColour;
        public string InfilOpacity;
        public ShapeInfo(string _Code, int _sortingOrder, string _name, Vector3 _position, Vector3 _size, Vector3 _rotation, bool _isoutline, string _outlinecol, string _outlineOpacity, float _outlineWeight, string _infilcol, string _infilOpacity)
        {
            code = _Code;
            sortingOrder = _sortingOrder;
            name = _name;
            position = _position;
            size = _size;
            rotation = _rotation;
            isoutline = _isoutline;
            outlineColour = _outlinecol;
            outlineOpacity = _outlineOpacity;
            outlineWeight = _outlineWeight;
            InfilColour = _infilcol;
            InfilOpacity = _infilOpacity;
        }
    }

    /// <summary>
    /// A weight of 0 and an empty hexcol both mean unset on load.
    /// </summary>
    [System.Serializable]
    public class LineShapeInfo
    {
        public string name; // Line shape's name
        public bool islooped;
        public bool isSpline;
        public float weight;
        public string linetype;
        public string hexcol;
        public float opacity;
        public List<PointInfo> points; // List of points that make up the line

        public LineShapeInfo(string _name, bool _islooped, bool _isspline, float _weight, string _linetype, string _hexcol,float _opacity, List<PointInfo> _points)
        {
            name = _name;
            islooped = _islooped;
            isSpline = _isspline;
            weight = _weight;
            linetype = _linetype;
            hexcol = _hexcol;
            opacity = _opacity;
            points = _points;

        }
    }

    [System.Serializable]
    public class PointInfo
    {
        public Vector3 position; // Point's position
        public bool isCurvePoint;
        public PointInfo(Vector3 _position,  bool _isCurvePoint)
        {
            // z is dropped, so points always load at z 0.
            position = new Vector3(_position.x, _position.y, 0); // Point's position
            isCurvePoint = _isCurvePoint;
        }
    }

    /// <summary>
    /// The highlight colour and opacity are applied only when ishighlight is set and highlightcol
    /// is non-null.
    /// </summary>
    [System.Serializable]
    public class TextBoxInfo
    {
        public string code;
        public string text;
        public Vector3 position;
        public Vector3 size;
        public Vector3 rotation;
        public bool isbold;
        public bool isitalic;
        public bool isunderline;
        public bool ishighlight;
        public string highlightcol;
        public float highlightopacity;
        public string hexcolour;
        public float textalpha;
        public float fontsize;

        public TextBoxInfo(string _code, string _text, Vector3 _position, Vector3 _size, Vector3 _rotation, bool _isbold, bool _isitalic, bool _isunderline, bool _ishighlight, string _highlightcol, float _highlightOpacity, string _hexcolour, float _textalpha, float _fontsize)
        {
            code = _code;
            text = _text;
            position = _position;
            size = _size;
            rotation = _rotation;
            isbold = _isbold;
            isitalic = _isitalic;
            isunderline = _isunderline;
            ishighlight = _ishighlight;
            highlightcol = _highlightcol;
            highlightopacity = _highlightOpacity;
            hexcolour = _hexcolour;
            textalpha = _textalpha;
            fontsize = _fontsize;
        }
    }

    /// <summary>
    /// Stored inside DrawingInfo.defects.
    /// </summary>
    [System.Serializable]
    public class DefectInfo
    {
        public string text;
        public Vector3 defectpos;
        public Vector3 textpos;
        public bool isbold;
        public bool isitalic;
        public bool isunderline;
        public bool ishighlight;
        public string highlightcol;
        public float highlightopacity;
        public string hexcolour;
        public float textalpha;
        public float fontsize;

        public DefectInfo(string _text, Vector3 _defectpos, Vector3 _textpos, bool _isbold, bool _isitalic, bool _isunderline, bool _ishighlight, string _highlightcol, float _highlightOpacity, string _hexcolour, float _textalpha, float _fontsize)
        {
            text = _text;
            defectpos = _defectpos;
            textpos = _textpos;
            isbold = _isbold;
            isitalic = _isitalic;
            isunderline = _isunderline;
            ishighlight = _ishighlight;
            highlightcol = _highlightcol;
            highlightopacity = _highlightOpacity;
            hexcolour = _hexcolour;
            textalpha = _textalpha;
            fontsize = _fontsize;
        }
    }

    /// <summary>
    /// Links to chambers through dotCodes. The dots list is read only when a file has no top-level
    /// Dots.
    /// </summary>
    [System.Serializable]
    public class LineInfo
    {
        public string Line_Name; // Gameobject name
        public Vector3 lineobjpos; // Local position of gameobject direct under Line Parent
        public string Color; // Live Color for the line
        public string opacity; // Live Opacity for the line
        public string Type; // Combined, Foul, or Storm
        public bool branchedline; // For Existing Code
        public bool isDownStream; // For Existing Code
        public bool blindline;
        public bool isgullyline;
        public List<RefOverlayInfo> RefOverlays; // Reference overlays attached to the line
        public List<string> dotCodes; // A list of dot codes attached to the line
        public List<DotInfo> dots; // Dot data of old save files
        public string arrowflip; //The Flip direction of the arrow
        public string linetype;
        public string isCreate;

        public LineInfo(string _name, Vector3 _lineobjpos, string _color, string _opacity, string SewerType, bool _branchedline, bool _isDownStream, bool _BlineLine, bool _gullyline, List<RefOverlayInfo> _refOverlays, List<string> _dotCodes, string _arrowflip, string _linetype, string _iscreate)
        {
            Line_Name = _name;
            lineobjpos = _lineobjpos;
            Color = _color;
            opacity = _opacity;
            Type = SewerType;
            branchedline = _branchedline;
            isDownStream = _isDownStream;
            blindline = _BlineLine;
            isgullyline = _gullyline;
            RefOverlays = _refOverlays;
            dotCodes = _dotCodes;
            arrowflip = _arrowflip;
            linetype = _linetype;
            isCreate = _iscreate;
        }
    }

    /// <summary>
    /// Mirrors one ReferenceScript; size, material and length are passed back as plain strings.
    /// </summary>
    [System.Serializable]
    public class RefOverlayInfo
    {
        //GameObject name
        [Header("")]
        public string name;
        public Vector3 refobjposition;
        public Vector3 refobjscale;
        public Vector3 reftextscale;
        public Vector3 reftextpos;
        public float reftextsize;
        public bool isbold;
        public bool isitalic;
        public bool isunderline;
        public bool ishighlight;
        public string highlightcol;
        public float highlightopacity;
        public string textcolor;
        public float textalpha;
        public string size;
        public string material;
        public string length;
        public RefOverlayInfo(string _name, Vector3 _refobjpos, Vector3 _refobjscale, Vector3 _reftextscale, Vector3 _reftextpos, float _reftextsize, bool _isbold, bool _isitalic, bool _isunderline, bool _ishighlight, string _highlightcol, float _highlightOpacity, string _textcolor, float _textalpha, string _size, string _material, string _length)
        {
            name = _name;
            refobjposition = _refobjpos;
            refobjscale = _refobjscale;
            reftextscale = _reftextscale;
            reftextpos = _reftextpos;
            reftextsize = _reftextsize;
            isbold = _isbold;
            isitalic = _isitalic;
            isunderline = _isunderline;
            ishighlight = _ishighlight;
            highlightcol = _highlightcol;
            highlightopacity = _highlightOpacity;
            textcolor = _textcolor;
            textalpha = _textalpha;
            size = _size;
            material = _material;
            length = _length;
        }
    }

    /// <summary>
    /// One chamber or drain. The drain fields are zero for plain chambers and are read only when
    /// objTag is "Aco".
    /// </summary>
    [System.Serializable]
    public class DotInfo
    {
        public int indexOnLine;
        public float colorOpacity;
        public string colorHex;

        [Header("DrainStuff")]
        public Vector3 DrainSize; // Incase its an aco drain object.. (Scaleable)
        public Vector3 ConnectionPoint; // Connection point pivot position, the anchorposition for the dragpoint in the drain object
        public Vector3 DrainRotation; // holds rotation for the drain object!
        public Vector2 Pivot; // Pivot for the drain point!
        public string objTag;

        [Header("General")]
        // For Reference ILs
        public string reference;
        public string invertlevel;

        //local Pos
        public Vector3 position;

        //This is to match the shpue and grid dots with the line info for setting up in scene
        public string code;

        // for Colour

        [Header("")]
        public string RefHexColour;
        public string ILHexColour;
        public float refopacity;
        public float ILopacity;

        // Bools
        [Header("Bools")]
        public bool isbend;
        public bool isblindpoint;
        public bool isbranchMh; //For Existing Connecting code

        // Stuff
        [Header("")]
        public Vector3 rotation;
        public Vector3 refpos;
        public float refsize;
        public float ilsize;
        public bool isRefbold;
        public bool isILbold;
        public bool isRefitalic;
        public bool isILitalic;
        public bool isRefunderline;
        public bool isILunderline;
        public bool ishighlight;
        public string highlightcol;
        public float highlightopacity;

        [Header("Preference")]
        public string Sewertype;
        public string chambertype;

        public Vector3 AttachPosA;
        public Vector3 AttachPosB;


        public DotInfo(int _IndexOnLine, float _opacity, string _ColorHex, Vector3 _DrainSize, Vector3 _connectionPoint, Vector3 _DrainRotation, Vector2 _pivot, string _objtag, string _Reference, string _InvertLevel, Vector3 _position, string _code, string _RefHexColour, string _IlHexColour, float _refopacity, float _ilopacity, bool _isbend, bool _isblindpoint, bool _isbranchmh, Vector3 _rotation, Vector3 _refpos, float _refsize, float _ilsize, bool _isRefbold, bool _isILBold, bool _isRefitalic, bool _isILitalic, bool _isRefunderline, bool _isILunderline, bool _ishighlight, string _highlightcol, float _highlightopacity, string _sewertype, string _chambertype, Vector3 _AttachPointA, Vector3 _AttachPointB)
        {
            indexOnLine = _IndexOnLine;
            colorOpacity = _opacity;
            colorHex = _ColorHex;
            DrainSize = _DrainSize; //If its just a dot, Drainsize = 0
            ConnectionPoint = _connectionPoint; //If its just a dot, ConnectionPoint = 0
            DrainRotation = _DrainRotation; // If its just a dot, rotation = zero;
            Pivot = _pivot; //if its just a dot = zero!
            objTag = _objtag;
            reference = _Reference;
            invertlevel = _InvertLevel;
            // z is dropped, so chambers always load at z 0.
            position = new Vector3(_position.x, _position.y, 0); // Dot's position
            code = _code;
            RefHexColour = _RefHexColour;
            ILHexColour = _IlHexColour;
            refopacity = _refopacity;
            ILopacity = _ilopacity;
            isbend = _isbend;
            isblindpoint = _isblindpoint;
            isbranchMh = _isbranchmh;
            rotation = _rotation;
            refpos = _refpos;
            refsize = _refsize;
            ilsize = _ilsize;
            isRefbold = _isRefbold;
            isILbold = _isILBold;
            isRefitalic = _isRefitalic;
            isILitalic = _isILitalic;
            isRefunderline = _isRefunderline;
            isILunderline = _isILunderline;
            ishighlight = _ishighlight;
            highlightcol = _highlightcol;
            highlightopacity = _highlightopacity;
            Sewertype = _sewertype;
            chambertype = _chambertype;
            AttachPosA = _AttachPointA;
            AttachPosB = _AttachPointB;
        }
    }

    /// <summary>
    /// A name and position pair; Serializablelist has no field of this type.
    /// </summary>
    [System.Serializable]
    public class corelineInfo
    {
        public string name;
        public Vector3 position;

        public corelineInfo(string _name, Vector3 _position)
        {
            name = _name;
            position = _position;
        }

    }

    /// <summary>
    /// The grid flags are "True" or "False" strings. On load, zeroes mark an unset zoom, map size
    /// or image scale, and both opacities at zero mark unset opacities.
    /// </summary>
    [System.Serializable]
    public class DrawingInfo
    {
        public string filename; // Gameobject name
        public float gridsize;
        public float gridopacity;       
        public string gridType;
        public string gridToggle;
        public string gridSnap;
        public string gridGuide;
        public float imageopacity;
        public Vector3 ImageScale;
        public Vector3 ImageRotation;
        public Vector4 RectSize;
        public Vector2 UV_XY;
        public Vector2 UV_WH;
        public Vector3 drawingpos; // Drawinging Pos!
        public float drawingZoom; // Drawing Zoom
        public bool isGmapenabled;
        public float lat; //Lat for saved loc
        public float lon; //Lon for saved loc
        public int GmapZoom; //Zoom value for saved loc
        public string maptype; // Memorising the last type of map used!
        public float GmapOpacity;
        public Vector2 mapSize;
        public List<DefectInfo> defects;
        public int globalSortingValue;
        public DrawingInfo(string _filename, float _gridSize, float _gridopacity, string _gridType, string _GridToggle, string _gridSnap, string _gridGuide, float _imageopacity, Vector3 _ImagePos, Vector3 _ImageScale, Vector3 _ImageRotation , Vector4 _rectSize, Vector2 _UV_XY, Vector2 _UV_WH, Vector3 _drawingpos, float _drawingZoom, bool _isGmapEnabled, float _lat, float _lon, int _gmapzoon, string _maptype, float _gmapopacity, Vector2 _mapsize, List<DefectInfo> _defects, int _globalSortingValue)
        {
            filename = _filename;
            gridsize = _gridSize;
            gridopacity = _gridopacity;
            gridType = _gridType;
            gridToggle = _GridToggle;
            gridSnap = _gridSnap;
            gridGuide = _gridGuide;
            imageopacity = _imageopacity;
            mapSize = _mapsize;
            ImageScale = _ImageScale;
            ImageRotation = _ImageRotation;
            RectSize = _rectSize;
            UV_XY = _UV_XY;
            UV_WH = _UV_WH;
            drawingpos = _drawingpos;
            drawingZoom = _drawingZoom;
            isGmapenabled = _isGmapEnabled;
            lat = _lat;
            lon = _lon;
            GmapZoom = _gmapzoon;
            maptype = _maptype;
            GmapOpacity = _gmapopacity;
            defects = _defects;
            globalSortingValue = _globalSortingValue;
        }
    }

    /// <summary>
    /// One title block row, restored in saved order.
    /// </summary>
    [System.Serializable]
    public class BlockData
    {
        public string headerText;
        public string contentText;
        public BlockData(string _headerText, string _contentText)
        {
            headerText = _headerText;
            contentText = _contentText;
        }
    }

    /// <summary>
    /// Root object written as JSON. lastSaved is read by TryGetTimeSinceLastSave, and the key
    /// "Drawinging" must keep this spelling for existing files to load.
    /// </summary>
    [System.Serializable]
    public class Serializablelist
    {
        public string lastSaved;
        public List<DotInfo> Dots;
        public List<LineInfo> Lines;
        public List<EnvironmentInfo> Environment;
        public List<DrawingInfo> Drawinging;
        public string OverlayIMG_String;
        public List<BlockData> TitleBlocks;
    }
}
