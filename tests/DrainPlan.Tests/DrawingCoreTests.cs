/*
 * Drives the player with scripted input and checks the scene state it leaves behind. Each
 * PlayerRun.Start call takes a newline-separated script of commands and a callback. The commands
 * are press (a Type.Method with optional arguments and an @ target name), move, down, up, click
 * (with a button and a screen point), key, type, scroll, resize and wait. The callback reads the
 * scene through Find and copies what it needs into locals; the asserts run after Start returns,
 * together with the run's Exceptions list. Expected drawing positions come from pixel offsets from
 * (960, 540) times Unit, then grid snapping. The last tests skip the player: Engine.Reset, a small
 * scene built in Engine.LoadScene, then frames advanced with Engine.Step, RunSeconds and
 * InputDevice.
 */
using System.Collections.Generic;
using System.IO;
using DrainPlanPlayer;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

// The drawing core through the player's scene, then the rules they rest on. At zoom 300 a screen pixel is
// 600/1080 drawing units and the screen's middle (960, 540) is the drawing's origin.
[Collection("Player")]
public class DrawingCoreTests
{
    /// <summary>
    /// Turns pixel offsets from the middle into drawing units: 100 pixels is about 55.6 units, and
    /// the 400-pixel zoom box below is 222.2.
    /// </summary>
    private const float Unit = 600f / 1080f;
    /// <summary>
    /// Picks the bush tool and clicks once at (400, 300), 560 pixels left of the middle and 240
    /// below it.
    /// </summary>
    private const string DrawBush = "press Toolbar.AddBush\nmove 400 300\nclick 0 400 300\nwait 0.5\n";
    /// <summary>
    /// A drag from (400, 300) to (500, 400), 100 pixels each way; the tool stays active afterwards,
    /// so every test that uses this script follows it with Return to end the tool.
    /// </summary>
    private const string DrawSquare = "press Toolbar.Square\nmove 400 300\ndown 0 400 300\nmove 500 400\nup 0 500 400\nwait 0.3\n";

    /// <summary>
    /// Called only inside the callbacks passed to PlayerRun.Start; the tests outside the player
    /// keep direct references instead.
    /// </summary>
    private static T Find<T>() where T : Object
    {
        return Object.FindFirstObjectByType<T>();
    }

    private static void AssertNear(Vector3 expected, Vector3 actual)
    {
        // Allows 0.05 drawing units, enough for float error from the pixel-to-unit conversion
        // while still telling neighbouring grid points apart; the message shows both vectors on
        // failure.
        Assert.True(Vector3.Distance(expected, actual) < 0.05f, "expected " + expected + ", got " + actual);
    }

    [Fact]
    public void NewDrawingAsksToSaveAutosavesAndReplacesTheDrawing()
    {
        string name = null;
        // bushes starts at -1 so a callback that never ran cannot pass the check for 0.
        int drawings = 0, bushes = -1;
        // Draws a bush, opens the blank-drawing dialog, replaces the file name with Garden,
        // creates the drawing and answers the save check with Don't Save.
        PlayerRun run = PlayerRun.Start(DrawBush + "press MenuManager.BlankDrawingSelect\npress MenuManager.ResetFileName\ntype Garden\n"
            + "press MenuManager.CreateDrawing\nwait 0.2\npress SaveCheckScript.DontSave\nwait 1\n", () =>
        {
            name = Find<MenuManager>().CurrentDrawing.name;
            drawings = Find<MenuManager>().cam.transform.childCount;
            bushes = Find<AssetTool>().foliageParent.transform.childCount;
        });

        string waiting = null;
        // A second run stops at the prompt: unanswered, it stays open and the drawing keeps the
        // name Untitled. A bool concatenated into a string gives "True", hence "True Untitled".
        PlayerRun.Start(DrawBush + "press MenuManager.CreateDrawing\nwait 0.5\n", () =>
            waiting = Find<SaveCheckScript>().SavePrompt.activeSelf + " " + Find<MenuManager>().CurrentDrawing.name);

        Assert.Equal("True Untitled", waiting);
        Assert.Equal("Garden", name);
        // drawings counts the camera's children; one means the new drawing replaced the old one
        // rather than sitting beside it.
        Assert.Equal(1, drawings);
        Assert.Equal(0, bushes);
        Assert.True(File.Exists(Path.Combine(run.DataRoot, "PersistentData", "AutoSaveBackUp", "AutoSave_1.drainage")));
        Assert.Empty(run.Exceptions);
    }

    [Fact]
    public void DragPansAndTheWheelZoomsAboutThePointer()
    {
        // The two start apart so the nearness check cannot pass on default values.
        Vector3 drawing = Vector3.zero, underPointer = Vector3.one;
        float zoom = 0;
        // Presses at the middle, drags 100 pixels right and 100 up in two moves, releases, then
        // scrolls 0.5.
        PlayerRun run = PlayerRun.Start("move 960 540\ndown 0 960 540\nmove 1010 590\nmove 1060 640\nup 0 1060 640\nwait 0.1\nscroll 0.5\nwait 0.1\n", () =>
        {
            drawing = Find<PanScript>().transform.position;
            underPointer = Camera.main.ScreenToWorldPoint(new Vector3(1060, 640, 0));
            zoom = Find<PanScript>().CurrentZoom;
        });

        // The drawing's origin, pressed at the screen's middle (no panel there), stays under the pointer at (1060, 640).
        Assert.Equal(300 * System.Math.Exp(-0.5), zoom, 1);
        // underPointer is the world point under (1060, 640) after the zoom; the pan target's
        // position, with z dropped, must match it after both the drag and the zoom.
        AssertNear(new Vector3(underPointer.x, underPointer.y, 0), drawing);
        Assert.Empty(run.Exceptions);
    }

    [Fact]
    public void TheZoomSliderSetsTheZoomWhileThePointerIsOnIt()
    {
        float zoom = 0, slider = 0;
        // The slider is at the bottom right: a value set with the pointer away from it goes back to the zoom.
        PlayerRun run = PlayerRun.Start("move 1780 30\nwait 0.1\npress Slider.set_value 600 @Zoomslider\nwait 0.1\nmove 960 540\nwait 0.1\n"
            + "press Slider.set_value 900 @Zoomslider\nwait 0.1\n", () =>
        {
            zoom = Find<PanScript>().CurrentZoom;
            slider = Find<ZoomSlider>().Zoomslider.value;
        });

        // The 900 set with the pointer at the middle is undone, leaving both at the 600 set while
        // the pointer was at (1780, 30).
        Assert.Equal((600f, 600f), (zoom, slider));
        Assert.Empty(run.Exceptions);
    }

    [Fact]
    public void GridSizeTypeAndVisibilityAndTheCursorSnapping()
    {
        GridManager grid = null;
        bool lines = true, shown = true;
        string type = null;
        // Switches to the normal grid, moves the cursor to (700, 300), then changes to dots and
        // toggles the grid off; the cursor position read at the end is the one snapped at that
        // move.
        PlayerRun.Start("press GridSettings.SetNormalGrid\nmove 700 300\nwait 0.1\npress GridSettings.SetDotGrid\npress GridSettings.ToggleGrid\n", () =>
        {
            grid = Find<GridManager>();
            lines = grid.GridLines.activeSelf;
            shown = grid.mshrenderer.enabled;
            type = Find<OverlayManager>().gridType;
        });

        // (-144.4, -133.3) lands on the 20-unit grid point (-140, -140).
        Assert.Equal(100f, grid.SquaresY);
        AssertNear(new Vector3(-140, -140, 0), grid.cursor.transform.localPosition);
        // isSqaure is the field's name as declared; after SetDotGrid the dot flag is set and the
        // square flag cleared.
        Assert.True(grid.isDot && !grid.isSqaure);
        Assert.Equal("Dot", type);
        Assert.False(lines);
        // ToggleGrid turned off both the mesh renderer and the GridState flag.
        Assert.False(shown || grid.GridState);
    }

    [Fact]
    public void LayerTogglesHideTheirParentsOnly()
    {
        // Each flag starts at the opposite of its expected value.
        bool shapes = true, dots = true, text = true, lines = false, drawing = false;
        // Each toggle's On Value Changed calls its handler.
        PlayerRun run = PlayerRun.Start("press Toggle.set_isOn false @ShapesToggle\npress Toggle.set_isOn false @ChamberToggle\n"
            + "press Toggle.set_isOn false @TextBoxToggle\n", () =>
        {
            shapes = Find<ShapeTool>().SquareParent.parent.gameObject.activeSelf;
            text = Find<ShapeTool>().TextParent.gameObject.activeSelf;
            dots = Find<DrainageTool>().dotparent.gameObject.activeSelf;
            lines = Find<DrainageTool>().lineparent.gameObject.activeSelf;
            drawing = Find<MenuManager>().CurrentDrawing.activeInHierarchy;
        });

        // ChamberToggle hid DrainageTool's dot parent but not its line parent, and ShapesToggle
        // hid the square parent's own parent; the drawing above them stays active.
        Assert.False(shapes || dots || text);
        Assert.True(lines && drawing);
        Assert.Empty(run.Exceptions);
    }

    [Fact]
    public void MenusModesEditFocusHelpTextsCursorAndToasts()
    {
        bool file = true, view = false, drain = true, env = false, editPrompt = true, toolsUI = false, defaultCursor = true;
        List<string> help = new List<string>();
        string toast = null;
        float exportWidth = 0;
        // The View menu opens on its first press.
        PlayerRun run = PlayerRun.Start("press MenuScript.View\npress SelectModeScript.EnvironmentTool\n"
            + "press SelectionManager.SelectionMode\npress Toolbar.EditFocus\npress Toolbar.EnterKeyButton\npress SelectionManager.ZoomTool\n"
            + "move 700 300\nresize 1280 720\nwait 5.5\n", () =>
        {
            // Read after the resize to 1280 × 720 and 5.5 seconds of waiting, long enough for the
            // selection toast to give way to the edit-mode one.
            exportWidth = Find<ExportModeManager>().ExportWindow.sizeDelta.x;
            MenuScript menus = Find<MenuScript>();
            Toolbar bar = Find<Toolbar>();
            (file, view, drain, env) = (menus.FileMenu.activeSelf, menus.ViewMenu.activeSelf, bar.DrainTools.activeSelf, bar.EnvironmentTools.activeSelf);
            (editPrompt, toolsUI) = (bar.EditPrompt.activeSelf, bar.ToolsUI.activeSelf);
            defaultCursor = Find<CursorManager>().isDefault;
            foreach (Transform row in Find<HelperTextScript>().HelpTextParent)
            {
                help.Add(row.GetComponentInChildren<TextMeshProUGUI>().text);
            }
            toast = Find<MessagePromptScript>().prompt.text;
        });

        Assert.False(file || drain || editPrompt);
        Assert.True(view && env && toolsUI);
        Assert.False(defaultCursor);
        // Rows are read in child order, so the expected array also fixes their order.
        Assert.Equal(new[] { "[Hold] Select Area", "[Reset Zoom]" }, help);
        // The selection tool's toast (4.6 s) came first, then the edit mode's.
        Assert.Equal("<b>[Edit Mode]</b>", toast);
        // The window resize refitted the export window to the smaller screen.
        Assert.InRange(exportWidth, 1f, 1280f);
        Assert.Empty(run.Exceptions);
    }

    [Fact]
    public void DuplicateThenBoxSelectAndDelete()
    {
        // selected starts at -1 so an unread count cannot pass as 0.
        int selected = -1, squares = 0;
        bool unsaved = false, asked = true;
        Vector3 left = Vector3.zero;
        // On a second drawing: the tools must follow the new drawing's grid.
        PlayerRun run = PlayerRun.Start("press MenuManager.CreateDrawing\nwait 0.6\n" + DrawSquare + "key Return\nwait 0.2\nclick 0 450 350\nwait 0.2\nmove 800 500\nkey LeftControl+D\nwait 0.2\n"
            + "press SelectionManager.SelectionMode\ndown 0 380 200\nmove 600 420\nup 0 600 420\nwait 0.2\nkey Delete\nwait 0.2\n", () =>
        {
            // Read after a new drawing, a square ended with Return, a click on it at (450, 350),
            // Ctrl+D with the pointer at (800, 500), then a box from (380, 200) to (600, 420) and
            // Delete.
            selected = Find<SelectionManager>().Selected.Count;
            Transform parent = Find<ShapeTool>().SquareParent;
            squares = parent.childCount;
            left = parent.GetChild(0).localPosition;
            unsaved = Find<SaveManager>().hasUnsavedChanges;
            asked = Find<SaveCheckScript>().SavePrompt.activeSelf;
        });

        // Return ended the drawing tool only (the new-drawing dialog is closed). The copy of the 50 x 50 square at (-285, -105) has its top left corner on the cursor (-90, -20); the box took the original.
        Assert.Equal(1, squares);
        // The pointer at (800, 500) is (-88.9, -22.2) units, snapped to (-90, -20); adding half of
        // 50 across and subtracting it down gives the copy's centre (-65, -45).
        AssertNear(new Vector3(-65, -45, 0), left);
        Assert.Equal(0, selected);
        // Only ActionManager marks the drawing changed on this path (the square's AddAction).
        Assert.True(unsaved);
        // Deleting with unsaved changes does not open the save prompt.
        Assert.False(asked);
        Assert.Empty(run.Exceptions);
    }

    [Fact]
    public void BoxSelectDeletesALineShapeWithASquare()
    {
        int squares = -1, lines = -1, selected = -1;
        string toast = null;
        PlayerRun run = PlayerRun.Start(DrawSquare + "key Return\nwait 0.2\npress Toolbar.Line false\nmove 600 600\nclick 0 600 600\nwait 0.1\n"
            + "move 800 600\nclick 0 800 600\nwait 0.1\nmove 800 800\nclick 0 800 800\nwait 0.1\nkey Return\nwait 0.2\n"
            + "press Toolbar.SelectTool\npress SelectionManager.SelectionMode\ndown 0 380 200\nmove 850 850\nup 0 850 850\nwait 0.2\nkey Delete\nwait 0.2\n", () =>
        {
            squares = Find<ShapeTool>().SquareParent.childCount;
            lines = Find<ShapeTool>().LineParent.childCount;
            selected = Find<SelectionManager>().Selected.Count;
            toast = Find<MessagePromptScript>().prompt.text;
        });

        // The single Delete empties squares, line shapes and the selection.
        Assert.Equal((0, 0, 0), (squares, lines, selected));
        // The toast counts both deleted objects.
        Assert.Equal("<b>Deleted [2]</b>", toast);
        Assert.Empty(run.Exceptions);
    }

    [Fact]
    public void BoxSelectAndDeleteLeaveTheHiddenShapesLayer()
    {
        int squares = 0;
        PlayerRun run = PlayerRun.Start(DrawSquare + "key Return\nwait 0.2\npress Toggle.set_isOn false @ShapesToggle\n"
            + "press SelectionManager.SelectionMode\ndown 0 380 200\nmove 600 420\nup 0 600 420\nwait 0.2\nkey Delete\nwait 0.2\n",
            () => squares = Find<ShapeTool>().SquareParent.childCount);

        // The square survives: the box over the hidden layer neither selected nor deleted it.
        Assert.Equal(1, squares);
        Assert.Empty(run.Exceptions);
    }

    [Fact]
    public void BoxDraggedBackwardsSelectsWhatLiesInsideOnly()
    {
        List<string> selected = new List<string>();
        string toast = null;
        // Bush at (400, 300), tree at (800, 800); the box is pressed at (920, 650) and released at
        // (680, 900), left of and above where it started, and encloses only the tree.
        PlayerRun.Start(DrawBush + "press Toolbar.AddTree\nmove 800 800\nclick 0 800 800\nwait 0.5\n"
            + "press SelectionManager.SelectionMode\ndown 0 920 650\nmove 680 900\nup 0 680 900\nwait 0.2\n", () =>
        {
            foreach (GameObject go in Find<SelectionManager>().Selected)
            {
                selected.Add(go.name);
            }
            toast = Find<MessagePromptScript>().prompt.text;
        });

        Assert.Equal(new[] { "Tree" }, selected);
        Assert.Equal("<b>[1] Selected</b>", toast);
    }

    [Fact]
    public void SnappingOffFollowsThePointerOnANewDrawingAndSquareModeSnapsToCentres()
    {
        Vector3 free = Vector3.zero, centre = Vector3.zero;
        // Snapping is switched off on a freshly created drawing before the cursor moves.
        PlayerRun.Start("press MenuManager.CreateDrawing\nwait 0.2\npress GridSettings.SnapToggle\nmove 703 301\nwait 0.1\n",
            () => free = Find<GridManager>().cursor.transform.localPosition);
        PlayerRun.Start("press GridManager.SnapToSquareMode\nmove 703 301\nwait 0.1\n",
            () => centre = Find<GridManager>().cursor.transform.localPosition);

        // (703, 301) is 257 pixels left of the middle and 239 below it, about (-142.8, -132.8)
        // units, kept unsnapped.
        AssertNear(new Vector3(-257 * Unit, -239 * Unit, 0), free);
        // In square mode the same point lands on (-145, -135).
        AssertNear(new Vector3(-145, -135, 0), centre);
    }

    [Fact]
    public void ZoomStaysWithinItsLimits()
    {
        float closest = 0, farthest = 0;
        // Scroll 10 then ZoomIn stops at 50; SetZoom 5000 then ZoomOut stops at 2000, so the
        // wheel, SetZoom and the buttons all end at the same limits.
        PlayerRun.Start("move 700 300\nscroll 10\nwait 0.1\npress Toolbar.ZoomIn\nwait 0.1\n", () => closest = Camera.main.orthographicSize);
        PlayerRun.Start("press PanScript.SetZoom 5000\npress Toolbar.ZoomOut\nwait 0.1\n", () => farthest = Camera.main.orthographicSize);

        Assert.Equal(50f, closest);
        Assert.Equal(2000f, farthest);
    }

    [Fact]
    public void ZoomBoxFramesTheBoxAndRightClickResets()
    {
        float zoom = 0, reset = 0;
        Vector3 moved = Vector3.zero, centred = Vector3.one;
        // Pressed at (1000, 600) and released at (1400, 800): a 400 by 200 pixel box whose middle
        // is (1200, 700).
        const string Box = "press SelectionManager.ZoomTool\nmove 1000 600\ndown 0 1000 600\nmove 1200 700\nup 0 1400 800\nwait 0.1\n";
        PlayerRun.Start(Box, () => (zoom, moved) = (Find<PanScript>().CurrentZoom, Find<PanScript>().transform.position));
        PlayerRun.Start(Box + "click 1 700 300\nwait 0.1\n", () => (reset, centred) = (Find<PanScript>().CurrentZoom, Find<PanScript>().transform.localPosition));

        // A 400-pixel box is 222.2 units wide; its middle (1200, 700) comes to the middle of the view.
        Assert.Equal(400 * Unit / 1.7777778f, zoom, 1);
        // The zoom is 222.2 / 1.7778 = 125; the middle's offset from the screen middle, (240, 160)
        // pixels or (133.3, 88.9) units, is applied the other way.
        AssertNear(new Vector3(-240 * Unit, -160 * Unit, 0), moved);
        // The right click at (700, 300) puts the zoom back to 1000 and the pan target to local (0,
        // 0, 10).
        Assert.Equal(1000f, reset);
        AssertNear(new Vector3(0, 0, 10), centred);
    }

    /// <summary>
    /// Builds a scene holding only a prompt panel, its text and the script wired to both, then runs
    /// one frame before any prompt is sent.
    /// </summary>
    private static MessagePromptScript Toasts()
    {
        MessagePromptScript script = null;
        Engine.LoadScene(() =>
        {
            GameObject panel = Engine.NewUIObject("MessagePrompt");
            script = new GameObject("Prompts").AddComponent<MessagePromptScript>();
            script.MessagePrompt = panel;
            script.prompt = Engine.NewUIObject("Text", panel.transform).AddComponent<TextMeshProUGUI>();
        });
        Engine.Step();
        return script;
    }

    [Fact]
    public void QueuedToastsStillShowAfterAnOverridingOne()
    {
        // Reset clears the previous test's scene before Toasts builds its own.
        Engine.Reset();
        MessagePromptScript toasts = Toasts();
        toasts.SendPrompt("Queued");
        // Passing true makes Now override Queued, so Now is the text shown one second later.
        toasts.SendPrompt("Now", true);
        Engine.RunSeconds(1f);
        Assert.Equal("<b>Now</b>", toasts.prompt.text);
        // Two seconds on, a new prompt shows after a single Step, so the override did not leave
        // later prompts stuck.
        Engine.RunSeconds(2f);
        toasts.SendPrompt("Later");
        Engine.Step();
        Assert.Equal("<b>Later</b>", toasts.prompt.text);
    }

    [Fact]
    public void TabMovesThroughTheActiveFieldsAndWraps()
    {
        Engine.Reset();
        TMP_InputField[] fields = new TMP_InputField[3];
        Engine.LoadScene(() =>
        {
            GameObject events = new GameObject("EventSystem");
            events.AddComponent<EventSystem>();
            for (int i = 0; i < 3; i++)
            {
                fields[i] = Engine.NewUIObject("Field" + i).AddComponent<TMP_InputField>();
            }
            new GameObject("Tabs").AddComponent<InputTabNavigation>().inputFields = fields;
        });
        Engine.Step();
        // Field1 is inactive and Field2 is selected when the tabbing starts.
        fields[1].gameObject.SetActive(false);
        EventSystem.current.SetSelectedGameObject(fields[2].gameObject);

        // Tab from the last field wraps to Field0; Shift+Tab from Field0 then wraps back to
        // Field2.
        Tab();
        Assert.Equal(fields[0].gameObject, EventSystem.current.currentSelectedGameObject);
        // Shift is held across the whole Tab press and released only after it, so the press is
        // read as Shift+Tab.
        InputDevice.PressKey(KeyCode.LeftShift);
        Tab();
        InputDevice.ReleaseKey(KeyCode.LeftShift);
        Assert.Equal(fields[2].gameObject, EventSystem.current.currentSelectedGameObject);
    }

    [Fact]
    public void EveryMoveOfADragReachesTheTriggersDragEntry()
    {
        Engine.Reset();
        int drags = 0;
        Engine.LoadScene(() =>
        {
            GameObject events = new GameObject("EventSystem");
            events.AddComponent<PointerInputModule>();
            events.AddComponent<EventSystem>();
            PointerInputModule.Install();
            GameObject panel = Engine.NewUIObject("Panel", Engine.NewUIObject("Canvas").AddComponent<Canvas>().transform);
            panel.AddComponent<Image>();
            EventTrigger.Entry entry = new EventTrigger.Entry { eventID = EventTriggerType.Drag };
            entry.callback.AddListener(data => drags++);
            panel.AddComponent<EventTrigger>().triggers.Add(entry);
        });
        // InWindow is set before any input so the module handles the pointer events that follow.
        PointerInputModule.InWindow = true;
        // The panel (100 x 100) lies in the screen's middle: pressed there, then moved twice before the release.
        InputDevice.SetMousePosition(960, 540);
        // Press, each move and release get their own Step; only the two moves while held give Drag
        // calls, while the press and release frames give none.
        InputDevice.PressMouseButton(0);
        Engine.Step();
        InputDevice.SetMousePosition(970, 540);
        Engine.Step();
        InputDevice.SetMousePosition(980, 540);
        Engine.Step();
        InputDevice.ReleaseMouseButton(0);
        Engine.Step();
        Assert.Equal(2, drags);
    }

    /// <summary>
    /// Press and release each get their own frame, so the key is down for exactly one Step.
    /// </summary>
    private static void Tab()
    {
        InputDevice.PressKey(KeyCode.Tab);
        Engine.Step();
        InputDevice.ReleaseKey(KeyCode.Tab);
        Engine.Step();
    }
}
