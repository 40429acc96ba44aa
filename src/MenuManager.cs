using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using UnityEngine.Networking;
using SFB;
using System.IO;
using Ookii.Dialogs; // The cool folder selector
using System.Diagnostics;
using UnityEngine.SceneManagement;

using System;

/// <summary>
/// Owns the drawing lifecycle (create, load, save), export mode and the quit prompt. The quit state
/// is static because the quit hook is a static handler that reaches this object through instance.
/// </summary>
public class MenuManager : MonoBehaviour
{
    private static MenuManager instance;
    /// <summary>
    /// True while the save prompt for a quit is open, so further quit requests are refused instead
    /// of opening a second prompt.
    /// </summary>
    private static bool quitPromptShown = false;
    /// <summary>
    /// Set by DelayQuit and used once by Update, so Application.Quit runs from a normal frame and
    /// not from inside the wantsToQuit callback.
    /// </summary>
    private static bool quitNextFrame = false;
    private static bool quitConfirmed = false; // the quit prompt was answered: the next quit goes through

    [Header("")]
    public Camera cam;
    private Toolbar tb;
    private SelectModeScript selectmode;
    private SaveManager saveManager;
    private DrawingManager drawingmanager;
    private OverlayManager overlayManager;
    private MessagePromptScript prompt; //Prompt Message For autosave
    private LayerScript layerscript; //for resetting when creating or reloading a drawing.
    private SelectionManager selectionmanager;
    private MapManager mapManager;
    private SaveCheckScript saveCheckScript;

    [Header("")]
    public GameObject CurrentDrawing; //Currently loaded drawing a user is editing

    [Header("Filename Input")]
    public TMP_InputField Filename;
    [Header("DrawingNameText")] public TextMeshProUGUI Drawingnametext;
    [Header("")]
    public GameObject FileMenu;
    [Header("")]
    public GameObject BlankDrawingPrefab; //an empty drawing we clone when the user creates a drawing

    [Header("New Drawing UI")]
    public GameObject NewDrawingUI;
    [Header("")]
    public bool BlankDrawing = true;
    public bool MapDrawing;
    public bool overlayDrawing;
    public bool OnFirstOpen = true;
    [Header("")]
    public GameObject ToolSelection; //Toolbar UI for selecting Tools

    [Header("UI")]
    public GameObject Toolbar; //Permanent Toolbar UI
    public GameObject NavMenus;
    public GameObject MainToolsContent;
    public GameObject Tools;
    public GameObject Menu;
    public GameObject BottomBar;

    //Export Mode UI in the navmenu
    public TextMeshProUGUI exportNavButtonText;
    public GameObject contextTitle;

    // Export Mode
    public GameObject ExportMode;

    public GameObject TittleBlock;
    private ObjectSelectManager objectSelectManager;

    private RecentDrawingScript recentDrawingManager;
    private TextEditorScript TextEditor;
    private ShapeEditorScript ShapeEditor;
    private PDFExporter PDFExporterScript;
    private AutoSaveManager autoSaveManager;

    //for selecting templates to import
    public string filters;

    //Title block script reference for importing a title block into an existing drawing.
    public TitleBlockScript titleBlockScript;
    public LegendScript legendScript;


    [Header("ExportMode")]
    public GameObject ExportModeMenu;
    public GameObject ExportViewer;
    public RenderTexture cameraViewTexture;

    [Header("NavMenuButtons")] 
    public Button FileButton;
    public Button ViewButton;
    public Button HelpButton;

    public GameObject DrawingOverlay;
    public int tileSize = 1024;

    public ExportModeManager exportMngr;

    //For de-selecting all objects upon entering export mode.
    private ShapeTool shapetool;
    private PlotTool plotTool;
    private DrainageTool drainTool;
    public string ExportName;

    [Header("")]
    public exportMenuOptions exportMenuOptions1;
    public exportMenuOptions exportMenuOptions2;
    public Button BlankSelectButton;
    public Button MapSelectButton;
    public Button overlaySelectButton;

    public Color SelectedCol;
    public Color DeSelectedCol;

    public void Start()
    {
        // WantsToQuitHandler and its prompt callback use this reference. It is only set here, so a
        // quit before Start would fail inside the callback.
        instance = this;
        BlankDrawing = true; //starts with a blank drawing
        BlankSelectButton.gameObject.GetComponent<Outline>().effectColor = SelectedCol;
        BlankSelectButton.interactable = false;

        //Run at Editor Startup
        ToolSelection.SetActive(false);
        tb = FindFirstObjectByType<Toolbar>();
        selectmode = FindFirstObjectByType<SelectModeScript>();
        overlayManager = FindFirstObjectByType<OverlayManager>();
        prompt = FindFirstObjectByType<MessagePromptScript>();
        selectionmanager = FindFirstObjectByType<SelectionManager>();
        recentDrawingManager = FindFirstObjectByType<RecentDrawingScript>();
        TextEditor = FindFirstObjectByType<TextEditorScript>();
        ShapeEditor = FindFirstObjectByType<ShapeEditorScript>();
        PDFExporterScript = FindFirstObjectByType<PDFExporter>();
        autoSaveManager = FindFirstObjectByType<AutoSaveManager>();
        mapManager = FindFirstObjectByType<MapManager>();
        saveCheckScript = FindFirstObjectByType<SaveCheckScript>();

        // CreateBlankDrawing runs later in Start and relies on the toolbar being active when it
        // runs.
        Toolbar.SetActive(true); // Set this as true now, create drawing will disable it.
        FileMenu.SetActive(false);
        DrawingOverlay.SetActive(false);

        Filename.text = "Untitled";

        //Create an initial blank drawing for the user instantly.
        CreateBlankDrawing();

        // Sets the correct filter for StandaloneFileBrowser's file search for the open file method.
        if (SystemInfo.operatingSystemFamily == OperatingSystemFamily.Windows)
        {
            filters = "Image files;*.png;*.jpg;*.jpeg;";
        }
        else if (SystemInfo.operatingSystemFamily == OperatingSystemFamily.MacOSX)
        {
            filters = "png";
        }
        else
        {
            UnityEngine.Debug.LogError("Unsupported platform for update check.");
        }

        // Opens a drawing passed on the command line or left pending in PlayerPrefs.
        HandleCommandLineArguments();
        
        
        // Creating the startup drawing must not count as an unsaved change. A command-line load
        // starts 0.5 s later (see LoadDrawingFromFile), so it is not covered by this reset.
        if (saveManager == null)
        {
            saveManager = FindFirstObjectByType<SaveManager>();
        }

        if (saveManager != null)
        {
            saveManager.hasUnsavedChanges = false;
            saveManager.ClearAutoSaveFlag();
        }
    }

    void Update()
    {
        // Cleared before quitting so that a quit which does not end the process does not retry on
        // every frame.
        if (quitNextFrame)
        {
            quitNextFrame = false;
            UnityEngine.Debug.Log("Attempting to quit...");
            Application.Quit();

            // Fallback after Attempted Quit
            StartCoroutine(KillAfterDelay(1f));  // 1 seconds after Quit()
        }
    }

    /// <summary>
    /// Runs once when the game loads without needing any scene object, so the quit hook is in place
    /// before any Start.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    static void OnRuntimeMethodLoad()
    {
        Application.wantsToQuit += WantsToQuitHandler;
    }

    /// <summary>
    /// Unity calls this on every quit request. Returning false cancels that quit. The first request
    /// always opens the save prompt, and the real quit comes later through DelayQuit and Update.
    /// </summary>
    static bool WantsToQuitHandler()
    {
        string[] args = Environment.GetCommandLineArgs();
        // When the updater replaces the app, quitting must not wait for user input.
        if (Array.Exists(args, arg => arg == "--update-updater"))
        {
            UnityEngine.Debug.Log("[MenuManager] Skipping Save prompt due to updater replacement mode.");
            return true;
        }

        // Set only after the user has answered the prompt. The second quit request that follows
        // passes straight through.
        if (quitConfirmed)
            return true;
        if (quitPromptShown)
            return false;

        quitPromptShown = true;

        // Get the SaveCheckScript instance
        SaveCheckScript saveChecker = FindFirstObjectByType<SaveCheckScript>();
        if (saveChecker != null)
        {
            // Callback choices: true saves and then quits, false quits without saving, and null
            // (cancel) clears the flag so a later quit can prompt again.
            saveChecker.SetSaveChecker((choice) =>
            {
                if (choice == true)
                {
                    instance.Save();
                    instance.StartCoroutine(instance.DelayQuit());
                }
                else if (choice == false)
                {
                    // Don't save, just quit
                    instance.StartCoroutine(instance.DelayQuit());
                }
                else
                {
                    // user pressed Cancel, DO NOT QUIT
                    quitPromptShown = false;
                }
            });

            return false; // always cancel first quit while waiting for save prompt
        }
        else
        {
            // With no save checker in the scene, there is nothing to ask, so the quit goes ahead.
            return true;
        }
    }

    /// <summary>
    /// Waits one frame so the prompt callback has returned before the quit is armed.
    /// </summary>
    IEnumerator DelayQuit()
    {
        yield return null;
        quitConfirmed = true;
        quitNextFrame = true;
    }


    // Coroutine to forcefully kill process if Quit() doesn't work
    public IEnumerator KillAfterDelay(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        // Kill skips all remaining shutdown code, including OnApplicationQuit and pending saves.
        System.Diagnostics.Process.GetCurrentProcess().Kill();
    }

    private void HandleCommandLineArguments()
    {
        // args[0] is the executable. The first real argument is treated as the file to open, and
        // any later arguments are ignored.
        string[] args = System.Environment.GetCommandLineArgs();
        string filePath = null;
        if (args.Length > 1)
        {
            // Check for direct file argument
            filePath = args[1];
            UnityEngine.Debug.Log("File argument found directly: " + filePath);
        }
        else if (PlayerPrefs.HasKey("PendingFilePath"))
        {
            // The pending path is deleted once read, so it opens on one launch only and not on
            // every later start.
            filePath = PlayerPrefs.GetString("PendingFilePath");
            PlayerPrefs.DeleteKey("PendingFilePath");
            UnityEngine.Debug.Log("Recovered file argument from PlayerPrefs: " + filePath);
        }

        if (!string.IsNullOrEmpty(filePath))
        {
            // A missing file is skipped silently, and the default blank drawing stays open.
            if (File.Exists(filePath))
            {
                ProcessFilePath(filePath);
            }
        }
        else
        {
            UnityEngine.Debug.Log("No command-line arguments.");
        }
    }

    private void ProcessFilePath(string filePath)
    {
        if (File.Exists(filePath))
        {
            UnityEngine.Debug.Log("File found: " + filePath);

            // Only .drainage is accepted, with case ignored. For example, "site.DRAINAGE" opens
            // but "site.png" is logged and rejected.
            if (System.IO.Path.GetExtension(filePath).Equals(".drainage", System.StringComparison.OrdinalIgnoreCase))
            {
                UnityEngine.Debug.Log("Opening file: " + filePath);
                StartCoroutine(LoadDrawingFromFile(filePath));
            }
            else
            {
                UnityEngine.Debug.LogError("Unsupported file format: " + filePath);
            }
        }
    }

    //***********************************************************
    //SAVE SYSTEM
    //***********************************************************

    public void Save()
    {
        // Layer toggles are reset before saving. SaveAs differs from Save only in passing true to
        // SaveDrawing.
        if (layerscript != null)
        {
            layerscript.ResetLayerToggles();
        }
        saveManager = FindFirstObjectByType<SaveManager>();
        saveManager.SaveDrawing(false);
        objectSelectManager = FindFirstObjectByType<ObjectSelectManager>();
        
    }

    public void SaveAs()
    {
        if (layerscript != null)
        {
            layerscript.ResetLayerToggles();
        }
        saveManager = FindFirstObjectByType<SaveManager>();
        saveManager.SaveDrawing(true);
        objectSelectManager = FindFirstObjectByType<ObjectSelectManager>();
    }
    //Loads drawings from .drainage files
    public void Load()
    {
        FileMenu.SetActive(false);

        // The last argument false allows a single file. Only filePaths[0] is used below.
        string[] filePaths = StandaloneFileBrowser.OpenFilePanel("Load Drawing", "", "drainage", false);

        if (filePaths.Length == 0)
        {
            return; // Do nothing if no file is selected
        }

        // An autosave is written before the prompt, so the current drawing is kept even if the
        // user then chooses not to save.
        autoSaveManager?.CreateAutoSaveFile();
        if (saveCheckScript == null)
        {
            UnityEngine.Debug.LogWarning("Save check script not found.");
            return;
        }

        // A null choice cancels the load. Otherwise the drawing is saved if the user asked for it,
        // then replaced by a fresh blank drawing that the file is loaded into.
        saveCheckScript.SetSaveChecker((userChoice) =>
        {
            if (userChoice == null)
            {
                UnityEngine.Debug.Log("User cancelled loading a new drawing.");
                return;
            }

            if (userChoice == true)
            {
                Save();
            }

            CreateBlankDrawing();
            saveManager = FindFirstObjectByType<SaveManager>();
            saveManager.LoadDrawing(filePaths[0], true);
            recentDrawingManager.UpdateList(filePaths[0]);
        });
    }

    /// <summary>
    /// This is the launch-time path. It shows no save prompt and always loads into a new blank
    /// drawing.
    /// </summary>
    private IEnumerator LoadDrawingFromFile(string filepath)
    {
        prompt.SendPrompt("Loading Drawing: " + filepath, false, true);
        // Loading starts 0.5 s after the prompt is sent.
        yield return new WaitForSeconds(0.5f);
        
        if (string.IsNullOrEmpty(filepath))
        {
            yield break; 
        }
        if (autoSaveManager != null)
        {
            autoSaveManager.CreateAutoSaveFile();
        }
        FileMenu.SetActive(false);
        CreateBlankDrawing();
        saveManager = FindFirstObjectByType<SaveManager>();
        saveManager.LoadDrawing(filepath, true);
        recentDrawingManager.UpdateList(filepath);
    }

    /// <summary>
    /// Same flow as Load, but the paths come from the caller and no autosave is written first.
    /// </summary>
    public void LoadRecentDrawing(string[] filepaths)
    {
        FileMenu.SetActive(false);

        if (filepaths.Length == 0)
        {
            return; // Do nothing if no file is selected
        }

        saveCheckScript.SetSaveChecker((userChoice) =>
        {
            if (userChoice == null)
            {
                UnityEngine.Debug.Log("User cancelled creating a new drawing.");
                return;
            }

            if (userChoice == true)
            {
                Save();
            }

            CreateBlankDrawing();
            saveManager = FindFirstObjectByType<SaveManager>();
            saveManager.LoadDrawing(filepaths[0], true);
        });
    }
    
    //***********************************************************
    //Export Mode Handlers
    //***********************************************************

    public void InitExportMode()
    {
        //Set the selection manager to the drawing mode
        if(selectionmanager != null)
        {
            selectionmanager.isSelectionMode = false;
            selectionmanager.is_selecttool = false;
            selectionmanager.is_zoomtool = false;
        }

        // The same button enters and leaves export mode. A second press exits, and the selection
        // flags above stay cleared.
        if (ExportModeMenu.activeSelf)
        {
            ExitExportMode();
            return;
        }

        ExportModeMenu.SetActive(true);
        exportNavButtonText.text = "Exit";

        //Set the final Camera Out (in pan mode) to the renderTexture we are going to display in the window, with all the UI.
        FindFirstObjectByType<Camera>().targetTexture = cameraViewTexture;

        //close the file menu, make export mode non-interactable.
        FileMenu.SetActive(false);
        FileButton.interactable = false;
        ViewButton.interactable = false;
        HelpButton.interactable = false;

        FileButton.gameObject.GetComponentInChildren<TextMeshProUGUI>().enabled = false;
        ViewButton.gameObject.GetComponentInChildren<TextMeshProUGUI>().enabled = false;
        HelpButton.gameObject.GetComponentInChildren<TextMeshProUGUI>().enabled = false;
        //Deselect all objects in the drawing
        DeselectAllObjects();

        if (exportMngr == null)
        {
            exportMngr = FindFirstObjectByType<ExportModeManager>();
        }

        // OnFirstOpen is set again by CreateBlankDrawing, so default title blocks load, and any
        // old legend is cleared, once per new blank drawing.
        if (OnFirstOpen)
        {
            LoadDefaults();
            OnFirstOpen = false;
            if (legendScript.LegendList.Count > 0)
            { legendScript.ClearLegend();}
        }

        // The legend is rebuilt only when empty. Entries kept from an earlier export session are
        // reused as they are.
        if (legendScript.LegendList.Count <= 0)
        {
            legendScript.ConfigureLegend();
        }

        LoadLogo();
        //Give the export mode manager the context of the options to use.
        exportMngr.InitExportModeNavigation();
    }

    public void ExitExportMode()
    {
        // Rendering goes back to the screen.
        FindFirstObjectByType<Camera>().targetTexture = null;

        //reset viewspace to use the toolbar menus
        FileButton.interactable = true;
        ViewButton.interactable = true;
        HelpButton.interactable = true;

        FileButton.gameObject.GetComponentInChildren<TextMeshProUGUI>().enabled = true;
        ViewButton.gameObject.GetComponentInChildren<TextMeshProUGUI>().enabled = true;
        HelpButton.gameObject.GetComponentInChildren<TextMeshProUGUI>().enabled = true;
        

        //Hide the export mode title in the navmenus
        contextTitle.SetActive(false);

        ExportModeMenu.SetActive(false);
        exportNavButtonText.text = "Export";
        //Delete any remaining border objects pertaining to export mode
        foreach (Transform child in DrawingOverlay.transform)
        {
            Destroy(child.gameObject);
        }
        
        //Set back into drawing mode
        DrawingOverlay.SetActive(false);

        if (selectionmanager != null)
        {
            selectionmanager.SelectTool();
        }
    }
    
    //**************************************
    //Object Deselection
    //**************************************
    public void DeselectAllObjects()
    {
        shapetool = FindFirstObjectByType<ShapeTool>();
        plotTool = FindFirstObjectByType<PlotTool>();
        drainTool = FindFirstObjectByType<DrainageTool>();
        // All three tools must exist, or nothing is deselected.
        if (shapetool != null && plotTool != null && drainTool != null)
        {
            foreach (Transform LineChild in drainTool.lineparent.transform)
            {
                foreach(ChamberProperties dot in LineChild.GetComponent<lineController>().dots)
                {
                    dot.Deselect();
                    if (dot.AttachPointA != null)
                    {
                        // Attach point images are hidden as well as the chamber being deselected,
                        // so they do not show in export.
                        dot.AttachPointA.GetComponent<Image>().enabled = false;
                    }
                    if (dot.AttachPointB != null)
                    {
                        dot.AttachPointB.GetComponent<Image>().enabled = false;
                    }
                }
            }

            foreach (Transform square in shapetool.SquareParent.transform)
            {
                square.GetComponent<ShapeScript>().Deselect();
            }

            foreach (Transform circle in shapetool.CircleParent.transform)
            {
                circle.GetComponent<ShapeScript>().Deselect();
            }

            foreach (Transform lines in shapetool.LineParent.transform)
            {
                LineDrawController lineLogic = lines.gameObject.GetComponent<LineDrawController>();
                if (lineLogic != null)
                {
                    foreach (Transform linewidth in lineLogic.linebttnParent.transform)
                    {
                        if (linewidth != null) // Check if the linewidth itself is not null
                        {
                            LineSegmentScript lineSegment = linewidth.GetComponent<LineSegmentScript>();
                            if (lineSegment != null) // Check if the LineSegmentScript exists before calling DeselectLine
                            {
                                lineSegment.DeselectLine();
                            }
                        }
                    }

                    foreach(GameObject point in lineLogic.Points)
                    {
                        point.GetComponent<LinePointScript>().Deselect();
                    }
                }
                
            }

            foreach (Transform text in shapetool.TextParent.transform)
            {
                text.GetComponent<TextBoxScript>().Deselect();
            }

            foreach (Transform parent in plotTool.ParentPlots.transform)
            {
                // Passes false here, while DeselectObjectsExcept passes true, which also deselects
                // the plot points.
                parent.GetComponent<MeshClickHandler>().Deselect(false);
            }
        }
    }

    
    //********************************
    // Local Save/Load START
    //********************************

    public void StopLoad()
    {
        Destroy(CurrentDrawing);
    }

    //LOCAL SAVE LOAD COROUTINES
    #region LOCAL SAVE LOAD COROUTINE

    public void BlankDrawingSelect()
    {
        BlankDrawing = true;
        MapDrawing = false;
        overlayDrawing = false;

        BlankSelectButton.gameObject.GetComponent<Outline>().effectColor = SelectedCol;
        MapSelectButton.gameObject.GetComponent<Outline>().effectColor = DeSelectedCol;
        overlaySelectButton.gameObject.GetComponent<Outline>().effectColor = DeSelectedCol;

        BlankSelectButton.interactable = false;
        MapSelectButton.interactable = true;
        overlaySelectButton.interactable = true;

    }

    public void MapDrawingSelect()
    {
        MapDrawing = true;
        BlankDrawing = false;
        overlayDrawing = false;

        BlankSelectButton.gameObject.GetComponent<Outline>().effectColor = DeSelectedCol;
        MapSelectButton.gameObject.GetComponent<Outline>().effectColor = SelectedCol;
        overlaySelectButton.gameObject.GetComponent<Outline>().effectColor = DeSelectedCol;

        BlankSelectButton.interactable = true;
        MapSelectButton.interactable = false;
        overlaySelectButton.interactable = true;
    }

    public void CustomOverlayDrawingSelect()
    {
        MapDrawing = false;
        BlankDrawing = false;
        overlayDrawing = true;

        BlankSelectButton.gameObject.GetComponent<Outline>().effectColor = DeSelectedCol;
        MapSelectButton.gameObject.GetComponent<Outline>().effectColor = DeSelectedCol;
        overlaySelectButton.gameObject.GetComponent<Outline>().effectColor = SelectedCol;
        
        BlankSelectButton.interactable = true;
        MapSelectButton.interactable = true;
        overlaySelectButton.interactable = false;
    }

    /// <summary>
    /// The autosave is written before the save prompt. Map flags are reset before any template is
    /// built, so a blank or overlay drawing does not inherit map mode.
    /// </summary>
    public void CreateDrawing()
    {
        NewDrawingUI.SetActive(false); //close the "new drawing" menu

        //Set Autosave to before we create a new drawing
        if (autoSaveManager != null)
        {
            autoSaveManager.CreateAutoSaveFile();
        }

        
        saveCheckScript.SetSaveChecker((userChoice) =>
        {
            if (userChoice == null)
            {
                UnityEngine.Debug.Log("User cancelled creating a new drawing.");
                return;
            }

            if (userChoice == true)
            {
                Save();
            }

            if (mapManager != null)
            {
                mapManager.IsMap = false;
                mapManager.isCustomMap = false;
            }

            if (BlankDrawing)
            {
                CreateBlankDrawing();
            }
            else if (MapDrawing)
            {
                CreateMapDrawing();
            }
            else if (overlayDrawing)
            { 
                CreateOverlayDrawing();
            }
            else
            {
                // All three flags can only be false if they were changed outside the selectors.
                UnityEngine.Debug.Log("No Template Selected");
                prompt.SendPrompt("Select a template to create a drawing!", false, true);
            }
        });
    }

    //Empty Drawing template
    public void CreateBlankDrawing()
    {
        // Makes the next export mode entry load the defaults again for this drawing.
        OnFirstOpen = true;
        NewDrawingUI.SetActive(false); //close the "new drawing" menu
        tb.ExitMenu();

        if (CurrentDrawing != null)
        {
            Destroy(CurrentDrawing);
        }

        //Instantiate a new blank drawing
        GameObject NewDrawing = Instantiate(BlankDrawingPrefab, cam.transform);

        //Get the instantiated gameObject and modify it to the menu.
        NewDrawing.gameObject.name = Filename.text;  //set name of drawing to the filename.

        //Inform the ToolBar of the existence of this drawing - hand over info
        tb.FindVitalComponents();//Find components within our empty drawing that we need the toolbar to know about.

        layerscript = FindFirstObjectByType<LayerScript>();
        if (layerscript != null)
        {
            layerscript.ResetLayerToggles();
        }

        //inform the drawingmanager that this new gameobject is the current drawing.
        drawingmanager = FindFirstObjectByType<DrawingManager>();
        drawingmanager.GetDrawingInfo();

        //inform our currentdrawing variable
        CurrentDrawing = NewDrawing;

        //Little tidbit of housekeeping - Look into the UI Prefabs
        ToolSelection.SetActive(true);
        ToolSelection.GetComponentInParent<SelectionManager>().StartUpSequence(); //Run the code that activates when a user enters the menu
        selectmode.DrainTool();

        Drawingnametext.text = NewDrawing.gameObject.name; //Display the drawing file

        //Set the grid to 0.9f opacity
        overlayManager.GridSlider.value = 0.9f;
        overlayManager.UpdateGridOpacity();

        StartCoroutine(SetGridValues());
        PDFExporterScript.targetObject = NewDrawing.gameObject;
        // 300 is the base zoom level for a new drawing.
        FindFirstObjectByType<PanScript>().SetZoom(300); //300 because this is our base level drawing zoom

        mapManager.StartCoroutine(mapManager.DisableGoogleMapsTab());
        // Clears the unsaved flag 0.5 s later, after the steps above have marked the drawing as
        // changed.
        StartCoroutine(setUnsavedChangesFalse());

        if (autoSaveManager != null)
        {
            autoSaveManager.Initialize();
        }
    }

    /// <summary>
    /// Re-applies the grid opacity shortly after the drawing has been created.
    /// </summary>
    /// <returns></returns>
    private IEnumerator SetGridValues()
    {
        yield return new WaitForSeconds (0.1f);
        overlayManager.GridSlider.value = 0.9f;
        overlayManager.UpdateGridOpacity();
    }
    //Creates a Drawing with the map over top 
    public void CreateMapDrawing()
    {
        NewDrawingUI.SetActive(false); //close the "new drawing" menu
        tb.ExitMenu();

        if(CurrentDrawing != null)//Destroy the current drawing.
        {
            Destroy(CurrentDrawing);
        }

        //Instantiate a new blank drawing
        GameObject NewDrawing = Instantiate(BlankDrawingPrefab, cam.transform);

        //Get the instantiated gameObject and modify it to the menu.
        NewDrawing.gameObject.name = Filename.text;  //set name of drawing to the filename.

        //Inform the ToolBar of the existence of this drawing - hand over info
        tb.FindVitalComponents();//Find components within our empty drawing that we need the toolbar to know about.

        layerscript = FindFirstObjectByType<LayerScript>();
        if(layerscript != null)
        { 
           layerscript.ResetLayerToggles();
        }

        //inform the drawingmanager that this new gameobject is the current drawing.
        drawingmanager = FindFirstObjectByType<DrawingManager>();
        drawingmanager.GetDrawingInfo();

        //inform our currentdrawing variable
        CurrentDrawing = NewDrawing;

        //Little tidbit of housekeeping - Look into the UI Prefabs
        ToolSelection.SetActive(true);
        ToolSelection.GetComponentInParent<SelectionManager>().StartUpSequence(); //Run the code that activates when a user enters the menu
        selectmode.DrainTool();

        Drawingnametext.text = NewDrawing.gameObject.name; //Display the drawing file

        //Set the grid to 0.9f opacity
        overlayManager.GridSlider.value = 0.9f;
        PDFExporterScript.targetObject = NewDrawing.gameObject;

        //create the map overlay.
        if(mapManager != null)
        {
            mapManager.ToggleMap();
        }
    }

    /// <summary>
    /// Same setup as CreateMapDrawing, but ends by asking the toolbar for a reference image instead
    /// of a map.
    /// </summary>
    public void CreateOverlayDrawing()
    {
        NewDrawingUI.SetActive(false); //close the "new drawing" menu
        tb.ExitMenu();

        if (CurrentDrawing != null)//Destroy the current drawing.
        {
            Destroy(CurrentDrawing);
        }

        //Instantiate a new blank drawing
        GameObject NewDrawing = Instantiate(BlankDrawingPrefab, cam.transform);

        //Get the instantiated gameObject and modify it to the menu.
        NewDrawing.gameObject.name = Filename.text;  //set name of drawing to the filename.

        //Inform the ToolBar of the existence of this drawing - hand over info
        tb.FindVitalComponents();//Find components within our empty drawing that we need the toolbar to know about.

        layerscript = FindFirstObjectByType<LayerScript>();
        if (layerscript != null)
        { 
            layerscript.ResetLayerToggles();
        }

        //inform the drawingmanager that this new gameobject is the current drawing.
        drawingmanager = FindFirstObjectByType<DrawingManager>();
        drawingmanager.GetDrawingInfo();

        //inform our currentdrawing variable
        CurrentDrawing = NewDrawing;

        //Little tidbit of housekeeping - Look into the UI Prefabs
        ToolSelection.SetActive(true);
        ToolSelection.GetComponentInParent<SelectionManager>().StartUpSequence(); //Run the code that activates when a user enters the menu
        selectmode.DrainTool();

        Drawingnametext.text = NewDrawing.gameObject.name; //Display the drawing file

        //Set the grid to 0.9f opacity
        overlayManager.GridSlider.value = 0.9f;
        PDFExporterScript.targetObject = NewDrawing.gameObject;

        tb.AddReferenceImage();
    }

    /// <summary>
    /// Some nuances to when the file has unsaved changes after a file is loaded in.
    /// This fixes the bug for the time being.
    /// </summary>
    /// <returns></returns>
    private IEnumerator setUnsavedChangesFalse()
    {
        yield return new WaitForSeconds(0.5f);
        if (saveManager == null)
        {
            saveManager = FindFirstObjectByType<SaveManager>();
        }

        if (saveManager != null)
        {
            saveManager.hasUnsavedChanges = false;
            saveManager.ClearAutoSaveFlag();
        }
    }

    public void ResetFileName()
    {
        Filename.text = "";
        Filename.ActivateInputField();
    }

    public void LoadDefaults()
    {
        // Defaults are added only to an empty title block, so blocks the user already has are
        // never duplicated.
        if (titleBlockScript.blocks.Count == 0)
        {
            titleBlockScript.ImportBlock("Site Address", "Address Details", true);
            titleBlockScript.ImportBlock("Client", "Client Details", true);
            titleBlockScript.ImportBlock("Revision", "01", true);
            // Format: dd/mm/yy
            titleBlockScript.ImportBlock("Date", System.DateTime.Today.ToString("dd/MM/yy"), true);
        }
    }

    public void SaveLogo()
    {
        // Save Logo picture to local save file on logo button select.
        Image logoImage = exportMngr.logoIcon;

        // "Thicc Lines" is the name of the default logo sprite. The default is never stored, so
        // only a user-chosen logo is saved.
        if (logoImage != null && logoImage.sprite != null && logoImage.sprite.name != "Thicc Lines")
        {
            Texture2D texture = logoImage.sprite.texture;
            byte[] textureBytes = texture.EncodeToPNG();

            // Convert to Base64 before saving to PlayerPrefs
            string base64Logo = System.Convert.ToBase64String(textureBytes);
            PlayerPrefs.SetString("LogoImage", base64Logo);
            PlayerPrefs.Save();
        }
    }

    public void LoadLogo()
    {
        if (PlayerPrefs.HasKey("LogoImage"))
        {
            string base64Logo = PlayerPrefs.GetString("LogoImage");
            byte[] textureBytes = System.Convert.FromBase64String(base64Logo);

            // The 2x2 size is only a placeholder. LoadImage resizes the texture to match the
            // stored PNG.
            Texture2D texture = new Texture2D(2, 2);
            texture.LoadImage(textureBytes);
            // Vector2.zero puts the pivot at the bottom-left corner. The rect covers the whole
            // texture.
            Sprite logoSprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);

            // The logo loaded or chosen before is replaced: release it (not the default picture)
            Sprite oldLogo = exportMngr.logoIcon.sprite;
            if (oldLogo != null && oldLogo.name != "Thicc Lines")
            {
                Destroy(oldLogo.texture);
                Destroy(oldLogo);
            }

            // The same sprite is used by both icons, so the release step above frees it for both.
            exportMngr.logoIcon.sprite = logoSprite;
            exportMngr.logoToggleIcon.sprite = logoSprite;
        }
    }

    // **** INTERNET ACCESS START ******
    // This method is referenced on external buttons, to open web pages in the browser.
    public void LoadURL(string URL)
    {
        StartCoroutine(OpenURL(URL));
    }

    private IEnumerator OpenURL(string URL)
    {
        // Any URL starting with "http" passes, including "https". Other schemes and offline
        // devices are only logged.
        if (Application.internetReachability != NetworkReachability.NotReachable && URL.StartsWith("http"))
        {
            Application.OpenURL(URL);
        }
        else
        {
            UnityEngine.Debug.LogWarning("Invalid URL or no internet connection.");
        }

        yield return null;
    }
    // Opens url after checking the connection and the URL formatting.
    // **** INTERNET ACCESS END ******

    #endregion

    //********************************
    // Local Save/Load END
    //********************************


    //HELPER METHODS
    //A utility deselect method that deselects every object except the given one.
    public void DeselectObjectsExcept(GameObject exception)
    {
        shapetool = FindFirstObjectByType<ShapeTool>();
        plotTool = FindFirstObjectByType<PlotTool>();
        drainTool = FindFirstObjectByType<DrainageTool>();
        if(shapetool != null && plotTool != null && drainTool != null)
        {
            // Selecting an object tagged Aco leaves every other selection as it is.
            if (exception.gameObject.tag != "Aco") // The aco is basically a manhole so we wouldn't need to deselect it
            {
                foreach (Transform LineChild in drainTool.lineparent.transform)
                {
                    foreach (ChamberProperties dot in LineChild.GetComponent<lineController>().dots)
                    {
                        // Objects are compared by GameObject, so the exception must be the root
                        // object of the item and not one of its children.
                        if (dot != null && dot.gameObject != exception.gameObject) //If there is a dot and it isnt the exception, deselect it
                        {
                            dot.Deselect();
                        }
                    }
                }

                foreach (Transform square in shapetool.SquareParent.transform)
                {
                    if (square.gameObject != exception.gameObject)
                    {
                        square.GetComponent<ShapeScript>().Deselect();
                    }
                }

                foreach (Transform circle in shapetool.CircleParent.transform)
                {
                    if (circle.gameObject != exception.gameObject)
                    {
                        circle.GetComponent<ShapeScript>().Deselect();
                    }
                }

                foreach (Transform text in shapetool.TextParent.transform)
                {
                    if (text.gameObject != exception.gameObject)
                    {
                        text.GetComponent<TextBoxScript>().Deselect();
                    }
                }

                foreach (Transform parent in plotTool.ParentPlots.transform)
                {
                    if (parent.gameObject != exception.gameObject)
                    {
                        parent.GetComponent<MeshClickHandler>().Deselect(true); //Also deselects the plot points
                    }
                }

                foreach (Transform lines in shapetool.LineParent.transform)
                {
                    if (lines.gameObject != exception.gameObject)
                    {
                        LineDrawController lineLogic = lines.GetComponent<LineDrawController>();
                        // Buttons and points are cleared separately. Both calls are needed to
                        // fully deselect a line.
                        lineLogic.SetAllButtons(false); // This deselsects buttons and points
                        lineLogic.SetAllPoints(false, null);
                    }
                }
            }
        }
    }
}
