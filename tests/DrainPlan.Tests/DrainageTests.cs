/*
 * Runs the player's scene under scripted input and checks the drainage drawing it leaves: chambers
 * under DrainageTool's dotparent, pipe lines under its lineparent, chamber and pipe labels,
 * defects and the panned drawing. Most tests pass PlayerRun.Start a newline-separated script of
 * toolbar presses, mouse clicks and drags, key presses and typing, and read the outcome in the
 * callback. The rest use a script that only waits, and call Addpoint, LateUpdate,
 * RemoveLineSegment or UpdateReferences themselves inside the callback. The callback only stores
 * values in locals, and every assertion runs after Start returns. Where the run is kept, its
 * Exceptions list must also be empty.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The drainage jobs through the player's scene, and the rules they rest on. Clicks at screen x = 300, 700, 1100,
// 1500, y = 300 place chambers at x = -370, -140, 80, 300, y = -130 (screen x 294, 708, 1104, 1500, y 306; pipe middles at
// x 501, 906, 1302; chamber labels 135 px above).
[Collection("Player")]
public class DrainageTests
{
    /// <summary>
    /// Presses the foul-line tool and clicks three points along screen y = 300, waiting after each,
    /// which gives chambers FW0, FW1 and FW2 at x -370, -140 and 80. The line is left open, so each
    /// caller appends "key Return" to end it or further clicks to extend it.
    /// </summary>
    private const string FoulLineOf3 = "press Toolbar.FoulLine\nclick 0 300 300\nwait 0.5\nclick 0 700 300\nwait 0.5\nclick 0 1100 300\nwait 0.5\n";

    /// <summary>
    /// First object of type T in the scene, used to reach the scene's DrainageTool, Toolbar,
    /// PanScript and the other single tools.
    /// </summary>
    private static T Find<T>() where T : Object => Object.FindFirstObjectByType<T>();

    /// <summary>
    /// Chambers come back in the order GetComponentsInChildren returns them, and the tests index
    /// that list as placement order, [0] being the first chamber clicked.
    /// </summary>
    private static List<ChamberProperties> Chambers()
    {
        return Find<DrainageTool>().dotparent.GetComponentsInChildren<ChamberProperties>().ToList();
    }

    /// <summary>
    /// Same for lines under the line parent; a split-off or branch line is a later entry, so tests
    /// read it as Lines()[1].
    /// </summary>
    private static List<lineController> Lines()
    {
        return Find<DrainageTool>().lineparent.GetComponentsInChildren<lineController>().ToList();
    }

    /// <summary>
    /// Chamber names of a line in order, e.g. "FW0,FW1,FW2".
    /// </summary>
    private static string Names(lineController line) => string.Join(",", line.dots.Select(d => d.name));

    /// <summary>
    /// A chamber from the prefab at (x, 0, 0) under the dot parent, with the given style and
    /// outside any line; names such as SW0 or B-SW1 are only expected after Addpoint.
    /// </summary>
    private static ChamberProperties NewChamber(DrainageTool dt, float x, string style = "FMH.Circle")
    {
        GameObject go = Object.Instantiate(dt.DotPrefab, new Vector3(x, 0f, 0f), Quaternion.identity, dt.dotparent.transform);
        ChamberProperties chamber = go.GetComponent<ChamberProperties>();
        chamber.SetStyle(style);
        return chamber;
    }

    /// <summary>
    /// An empty line from the line prefab at the origin, for tests that attach chambers themselves.
    /// </summary>
    private static lineController NewLine(DrainageTool dt)
    {
        return Object.Instantiate(dt.LinePrefab, Vector3.zero, Quaternion.identity, dt.lineparent.transform).GetComponent<lineController>();
    }

    /// <summary>
    /// Expects four chambers in all, the renderer's points equal to the three chamber positions, a
    /// branch flagged isbranched with its arrow flipped, line mode off and no save prompt.
    /// </summary>
    [Fact]
    public void ClicksPlaceAFoulLineReturnEndsItAndABranchLeavesTheMiddleChamber()
    {
        string line = null, branch = null;
        bool lineModeAfter = true, branched = false, flowsIn = false, savePrompt = true;
        // Chamber positions get z = 0, so the comparison with the renderer's points also requires
        // those points to have z = 0.
        Vector3[] path = null, chambers = null;
        int chamberCount = 0;
        // Return, a click that places nothing, then a branch from FW1.
        PlayerRun run = PlayerRun.Start(FoulLineOf3 + "key Return\nwait 0.3\nclick 0 1500 700\nwait 0.3\nclick 0 708 306\nwait 0.3\n"
            + "press Toolbar.StartBranch\nclick 0 700 700\nwait 0.5\nkey Return\nwait 0.3\n", () =>
        {
            List<lineController> lines = Lines();
            line = Names(lines[0]);
            branch = Names(lines[1]);
            branched = lines[1].isbranched;
            flowsIn = lines[1].arrowlinerenderer.flipDirection;
            LineRenderer lr = lines[0].ThisLineRenderer;
            path = Enumerable.Range(0, lr.positionCount).Select(i => lr.GetPosition(i)).ToArray();
            chambers = lines[0].dots.Select(d => new Vector3(d.transform.position.x, d.transform.position.y, 0f)).ToArray();
            chamberCount = Chambers().Count;
            lineModeAfter = Find<Toolbar>().linemode;
            savePrompt = Find<SaveCheckScript>().SavePrompt.activeSelf;
        });

        Assert.Equal("FW0,FW1,FW2", line);
        Assert.Equal(chambers, path);
        // Both of the branch's chambers carry the name FW1; its new end chamber is the fourth one
        // counted below.
        Assert.Equal("FW1,FW1", branch);
        Assert.True(branched && flowsIn);
        Assert.Equal(4, chamberCount);
        Assert.False(lineModeAfter);
        Assert.False(savePrompt);
        Assert.Empty(run.Exceptions);
    }

    /// <summary>
    /// Draws a two-chamber foul line, starts a storm line at (500, 700) and presses on the foul
    /// pipe at (520, 306), between FW0 at screen x 294 and FW1 at 708. The asserts expect one blind
    /// chamber, B-SW1, inserted between the foul line's two chambers and ending the storm line,
    /// placed on the pipe at y -130.
    /// </summary>
    [Fact]
    public void PressingAnotherPipeWhileDrawingJoinsItThroughABlindPoint()
    {
        string foul = null, storm = null;
        Vector3 blind = Vector3.zero;
        PlayerRun run = PlayerRun.Start("press Toolbar.FoulLine\nclick 0 300 300\nwait 0.5\nclick 0 700 300\nwait 0.5\nkey Return\nwait 0.3\n"
            + "press Toolbar.StormLine\nclick 0 500 700\nwait 0.5\nmove 520 306\ndown 0 520 306\nwait 0.5\nup 0 520 306\nwait 0.5\n", () =>
        {
            List<lineController> lines = Lines();
            foul = Names(lines[0]);
            storm = Names(lines[1]);
            blind = lines[0].dots[1].transform.position;
        });

        Assert.Equal("FW0,B-SW1,FW1", foul);
        Assert.Equal("SW0,B-SW1", storm);
        Assert.Equal(-130f, blind.y);
        Assert.InRange(blind.x, -370f, -140f);
        Assert.Empty(run.Exceptions);
    }

    /// <summary>
    /// Places a gully, an ACO drain and a septic tank with one click each, ending each tool with
    /// Return. Each entry joins name, chamber type, tag and sewer type, so the expected list shows
    /// the ACO tagged Aco rather than Chamber and typed DrainPoint, and each fitting numbered 0
    /// within its own sewer. The tank, third placed, must show both attach points.
    /// </summary>
    [Fact]
    public void EachFittingButtonPlacesItsFittingWithItsStyleAndTag()
    {
        List<string> placed = null;
        int lines = -1;
        bool tankPiped = false;
        PlayerRun run = PlayerRun.Start("press Toolbar.AddGully\nclick 0 300 300\nwait 0.3\nkey Return\npress Toolbar.AddAco\nclick 0 700 300\nwait 0.3\nkey Return\n"
            + "press Toolbar.AddSepticTank\nclick 0 1100 300\nwait 0.3\nkey Return\nwait 0.3\n", () =>
        {
            placed = Chambers().Select(c => c.name + ":" + c.GetChamberType() + ":" + c.gameObject.tag + ":" + c.GetSewerType()).ToList();
            tankPiped = Chambers()[2].AttachPointA.activeSelf && Chambers()[2].AttachPointB.activeSelf;
            lines = Lines().Count;
        });

        Assert.Equal(new[] { "SW0:Gully:Chamber:Storm", "SW0:DrainPoint:Aco:Storm", "FW0:SepticTank:Chamber:Foul" }, placed);
        Assert.True(tankPiped);
        // A line left with one chamber when it ends is dropped.
        Assert.Equal(0, lines);
        Assert.Empty(run.Exceptions);
    }

    /// <summary>
    /// Selects FW1 by clicking its chamber, sets style SIC.Rect and colour 00FF00 in the chamber
    /// panel, closes it, then clicks FW1's label at y 441 (306 + 135) and types MH7, Tab, 12.50.
    /// The four results are compared as one tuple, so a failure shows all of them.
    /// </summary>
    [Fact]
    public void ThePanelSetsTheChamberStyleAndColourAndTheLabelTakesTheReferenceAndInvertLevel()
    {
        ChamberProperties fw1 = null;
        string type = null, colour = null, reference = null, invert = null;
        PlayerRun run = PlayerRun.Start(FoulLineOf3 + "key Return\nwait 0.3\nclick 0 708 306\nwait 0.3\npress Toolbar.OpenChamberProperties\n"
            + "press ChamberPropertiesManager.SetChamberStyle SIC.Rect\npress ChamberPropertiesManager.ChangeChamberColour\n"
            + "press TMP_InputField.ActivateInputField @HexInput\ntype 00FF00\nkey Return\nwait 0.2\npress ChamberPropertiesManager.CloseChamberProperties\n"
            + "click 0 708 441\ntype MH7\nkey Tab\nwait 0.2\ntype 12.50\nwait 0.2\n", () =>
        {
            fw1 = Chambers()[1];
            type = fw1.GetChamberType();
            colour = fw1.GetChamberColorAsHexCode();
            reference = fw1.ReferenceInputField.text;
            invert = fw1.ILInputField.text;
        });

        Assert.Equal(("SIC.Rect", "#00FF00", "MH7", "12.50"), (type, colour, reference, invert));
        Assert.Empty(run.Exceptions);
    }

    [Fact]
    public void AnEmptyInvertLevelFieldSelectedGoesToTheTextEditor()
    {
        ChamberProperties fw0 = null;
        TMPro.TMP_InputField edited = null;
        PlayerRun run = PlayerRun.Start(FoulLineOf3 + "key Return\nwait 0.3\npress TMP_InputField.ActivateInputField @IL\nwait 0.2\n"
            + "press TextEditorScript.IncreaseSize\nwait 0.2\n", () =>
        {
            fw0 = Chambers()[0];
            edited = Find<TextEditorScript>().CurrentInputField;
        });

        // The size goes up from the global 10px to 12px (chamber texts are ten times their shown size).
        Assert.Equal((fw0.ILInputField, 120f), (edited, fw0.ILInputField.textComponent.fontSize));
        Assert.Empty(run.Exceptions);
    }

    /// <summary>
    /// Sets FW1 to 00FF00 through the picker, then, with the picker still open, clicks FW2's label
    /// at (1104, 441) and types MH9. Only FW1 may turn green, FW2 keeping the default #CC1A1A; the
    /// typed reference also becomes the chamber's object name, which is why the third entry reads
    /// MH9 and not FW2.
    /// </summary>
    [Fact]
    public void AnotherChambersInvertLevelSelectedWhileThePickerIsOpenKeepsItsColour()
    {
        List<string> colours = null;
        PlayerRun run = PlayerRun.Start(FoulLineOf3 + "key Return\nwait 0.3\nclick 0 708 306\nwait 0.3\npress Toolbar.OpenChamberProperties\n"
            + "press ChamberPropertiesManager.ChangeChamberColour\npress TMP_InputField.ActivateInputField @HexInput\ntype 00FF00\nkey Return\nwait 0.2\n"
            + "click 0 1104 441\ntype MH9\nkey Tab\nwait 0.3\n", () => colours = Chambers().Select(c => c.name + c.GetChamberColorAsHexCode()).ToList());

        Assert.Equal(new[] { "FW0#CC1A1A", "FW1#00FF00", "MH9#CC1A1A" }, colours);
        Assert.Empty(run.Exceptions);
    }

    /// <summary>
    /// Drags FW1's label from (708, 441) to (740, 480). FW0 and FW1 are 230 units apart at screen x
    /// 294 and 708, so one pixel is 230 / 414 ≈ 0.5556 units; x = 32 × 0.5556 = 17.78 and y = 75 +
    /// 39 × 0.5556 = 96.67.
    /// </summary>
    [Fact]
    public void AChambersLabelMovesWithAMouseDrag()
    {
        Vector3 label = Vector3.zero;
        PlayerRun run = PlayerRun.Start(FoulLineOf3 + "key Return\nwait 0.3\nmove 708 441\ndown 0 708 441\nwait 0.1\nmove 740 480\nwait 0.1\nup 0 740 480\nwait 0.2\n",
            () => label = Chambers()[1].ReferenceText.transform.localPosition);

        // 75 above the chamber, then moved by the pointer's 32 x 39 pixels.
        Assert.True(Vector3.Distance(new Vector3(17.78f, 96.67f, 0f), label) < 0.01f, label.ToString());
        Assert.Empty(run.Exceptions);
    }

    /// <summary>
    /// After a plain click on FW1's label, a 50 × 50 px drag on empty canvas must pan the drawing
    /// by 50 × 0.5556 = 27.78 units each way. The label then sits at (758, 491), 50 px further in
    /// both screen coordinates, and the same 32 × 39 px drag from there must give the same local
    /// position as in the plain drag test.
    /// </summary>
    [Fact]
    public void AClickOnAChambersLabelLeavesPanningOnAndTheLabelStillDrags()
    {
        Vector3 drawing = Vector3.zero, label = Vector3.zero;
        // After the click, a 50 x 50 pixel drag on the empty canvas pans; the label, moved with the drawing, is dragged from there.
        PlayerRun run = PlayerRun.Start(FoulLineOf3 + "key Return\nwait 0.3\nmove 708 441\nclick 0 708 441\nwait 0.2\n"
            + "move 960 800\ndown 0 960 800\nmove 1010 850\nup 0 1010 850\nwait 0.2\n"
            + "move 758 491\ndown 0 758 491\nwait 0.1\nmove 790 530\nwait 0.1\nup 0 790 530\nwait 0.2\n", () =>
        {
            drawing = Find<PanScript>().transform.position;
            label = Chambers()[1].ReferenceText.transform.localPosition;
        });

        Assert.True(Vector3.Distance(new Vector3(27.78f, 27.78f, 0f), new Vector3(drawing.x, drawing.y, 0f)) < 0.01f, drawing.ToString());
        Assert.True(Vector3.Distance(new Vector3(17.78f, 96.67f, 0f), label) < 0.01f, label.ToString());
        Assert.Empty(run.Exceptions);
    }

    /// <summary>
    /// Chambers at screen (960, 540) and (1160, 540); the select tool's click on the first
    /// chamber's label, 135 px above at (960, 675), edits its name. After MH1 and Return, a 100 ×
    /// 100 px drag on empty canvas must pan the drawing by 100 × 0.5556 = 55.56 units each way.
    /// </summary>
    [Fact]
    public void PanningComesBackAfterAChamberNameIsTypedAndReturnPressed()
    {
        Vector3 drawing = Vector3.zero;
        string reference = null;
        PlayerRun run = PlayerRun.Start("press Toolbar.FoulLine\nclick 0 960 540\nwait 0.5\nclick 0 1160 540\nwait 0.5\nkey Return\nwait 0.3\n"
            + "press Toolbar.SelectTool\nclick 0 960 675\ntype MH1\nkey Return\nwait 0.2\nmove 800 300\ndown 0 800 300\nmove 900 400\nup 0 900 400\nwait 0.2\n", () =>
        {
            drawing = Find<PanScript>().transform.position;
            reference = Chambers()[0].ReferenceInputField.text;
        });

        Assert.True(Vector3.Distance(new Vector3(55.56f, 55.56f, 0f), new Vector3(drawing.x, drawing.y, 0f)) < 0.01f, drawing.ToString());
        Assert.Equal("MH1", reference);
        Assert.Empty(run.Exceptions);
    }

    /// <summary>
    /// Extends the line to FW3 and right-clicks the FW0–FW1 pipe at its middle (501, 306) to type
    /// size, material and length. Deleting the FW1–FW2 pipe through the panel must leave two lines,
    /// FW0,FW1 and FW2,FW3. A right click at (400, 306) on the first pipe then adds a defect,
    /// placed by the left click at (540, 330). The defect must land at the pipe's y of -130 though
    /// the click is 24 px off it, and between FW0 and FW1 in x.
    /// </summary>
    [Fact]
    public void SegmentPropertiesLabelThePipeDeleteSplitsTheLineAndADefectGoesOnThePipe()
    {
        string label = null, first = null, second = null;
        Vector3 defect = Vector3.one;
        PlayerRun run = PlayerRun.Start(FoulLineOf3 + "click 0 1500 300\nwait 0.5\nkey Return\nwait 0.3\nclick 1 501 306\nwait 0.3\ntype 150\n"
            + "key Tab\ntype PVC\nkey Tab\ntype 12.5m\n"
            + "press LinePropertiesManager.CloseLineProperties\nclick 1 906 306\nwait 0.3\npress LinePropertiesManager.DeleteLine\nwait 1.5\n"
            + "click 1 400 306\nwait 0.3\npress LinePropertiesManager.AddLineDefect\nmove 540 330\nwait 0.2\nclick 0 540 330\nwait 0.3\n", () =>
        {
            List<lineController> lines = Lines();
            first = Names(lines[0]);
            second = Names(lines[1]);
            label = lines[0].ReferenceParent.GetComponentInChildren<ReferenceScript>().PipeReference.text;
            defect = Find<DrainageTool>().DefectParent.transform.GetChild(0).position;
        });

        Assert.Equal("150Ø  PVC  12.5m", label);
        Assert.Equal("FW0,FW1", first);
        Assert.Equal("FW2,FW3", second);
        Assert.Equal(-130f, defect.y);
        Assert.InRange(defect.x, -370f, -140f);
        Assert.Empty(run.Exceptions);
    }

    /// <summary>
    /// Places the defect on the FW0–FW1 pipe by a right click, AddLineDefect and a left click at
    /// (400, 330); the colour steps then run by hand in the callback.
    /// </summary>
    [Fact]
    public void ARevertedHighlightColourComesBackOnTheDefectLabelsFill()
    {
        Color reverted = Color.clear;
        PlayerRun run = PlayerRun.Start(FoulLineOf3 + "key Return\nwait 0.3\nclick 1 501 306\nwait 0.3\npress LinePropertiesManager.AddLineDefect\n"
            + "move 400 330\nwait 0.2\nclick 0 400 330\nwait 0.3\n", () =>
        {
            // The label's field, tagged as the defect prefab's is, with text and a yellow fill; red is picked, then reverted.
            DefectScript defect = Find<DrainageTool>().DefectParent.GetComponentInChildren<DefectScript>();
            TMPro.TMP_InputField field = defect.Textbox.GetComponent<TMPro.TMP_InputField>();
            field.gameObject.tag = "DefectLabel";
            field.text = "Crack";
            defect.TextBoxFill.GetComponent<UnityEngine.UI.Image>().color = Color.yellow;
            TextEditorScript editor = Find<TextEditorScript>();
            // SendInputField hands the label's field to the editor before HighlightColorClick, and
            // Update runs once between picking red and RevertColor, as a frame would; the fill
            // must end yellow again.
            editor.SendInputField(field);
            editor.HighlightColorClick();
            editor.colorPicker.SetColor(Color.red, true);
            editor.Update();
            editor.RevertColor();
            reverted = defect.TextBoxFill.GetComponent<UnityEngine.UI.Image>().color;
        });

        Assert.Equal(Color.yellow, reverted);
        Assert.Empty(run.Exceptions);
    }

    [Fact]
    public void ASplitOffPipesLabelKeepsTheTextSizeAndARightPressLeavesItInPlace()
    {
        lineController split = null;
        LineRenderer defectLine = null;
        float size = 0f;
        Vector3 label = Vector3.zero;
        // A colour change splits FW0-FW1 off; after FW1-FW2's properties, a right click beside its label, at (400, 306), puts
        // a defect on it; a right press on the label, moved from, leaves it on the pipe's middle.
        PlayerRun run = PlayerRun.Start(FoulLineOf3 + "key Return\nwait 0.3\nclick 1 501 306\nwait 0.3\ntype 150\nkey Tab\ntype PVC\nkey Tab\ntype 12.5m\n"
            + "press LinePropertiesManager.ChangeLineColor\nwait 0.5\npress LinePropertiesManager.CloseLineProperties\nclick 0 1500 800\nwait 0.3\n"
            + "click 1 906 306\nwait 0.3\npress LinePropertiesManager.CloseLineProperties\nclick 0 1500 800\nwait 0.3\n"
            + "click 1 400 306\nwait 0.3\npress LinePropertiesManager.AddLineDefect\nmove 540 330\nwait 0.2\nclick 0 540 330\nwait 0.3\n"
            + "move 501 306\ndown 1 501 306\nwait 0.1\nmove 560 400\nwait 0.1\nup 1 560 400\nwait 0.2\n", () =>
        {
            // Lines()[1] is the line split off by the colour change, FW0,FW1; its label must keep
            // font size 10, and the defect added beside it must hold that line's renderer.
            split = Lines()[1];
            ReferenceScript reference = split.ReferenceParent.GetComponentInChildren<ReferenceScript>();
            size = reference.PipeReference.textComponent.fontSize;
            label = reference.Reference.position;
            defectLine = Find<DrainageTool>().DefectParent.transform.GetChild(0).GetComponent<DefectScript>().Drainline;
        });

        Assert.Equal("FW0,FW1", Names(split));
        Assert.Equal(10f, size);
        Assert.Same(split.ThisLineRenderer, defectLine);
        // The label must stand at the pipe's middle, x = (-370 + -140) / 2 = -255, at the
        // chambers' y of -130.
        Assert.True(Vector3.Distance(new Vector3(-255f, -130f, 0f), label) < 0.01f, label.ToString());
        Assert.Empty(run.Exceptions);
    }

    /// <summary>
    /// Gives the FW0–FW1 pipe a size label, drags it from the pipe's middle (501, 306) 36 px to
    /// (501, 342), then clicks it there. 36 × 0.5556 = 20 units moves it from y -130 to -110 at x
    /// -255, and the click must focus its field for editing.
    /// </summary>
    [Fact]
    public void APipeLabelDragsFromItsMiddleAndAClickThereEditsIt()
    {
        Vector3 label = Vector3.zero;
        bool editing = false;
        // The label (87 x 14) lies on the pipe's middle (501, 306), over the pipe's 12-unit overlay band.
        PlayerRun run = PlayerRun.Start(FoulLineOf3 + "key Return\nwait 0.3\n"
            + "click 1 501 306\nwait 0.3\ntype 150\npress LinePropertiesManager.CloseLineProperties\nwait 0.3\n"
            + "move 501 306\ndown 0 501 306\nwait 0.1\nmove 501 342\nwait 0.1\nup 0 501 342\nwait 0.2\nclick 0 501 342\nwait 0.2\n", () =>
        {
            ReferenceScript reference = Lines()[0].ReferenceParent.GetComponentInChildren<ReferenceScript>();
            label = reference.Reference.position;
            editing = reference.PipeReference.isFocused;
        });

        Assert.True(Vector3.Distance(new Vector3(-255f, -110f, 0f), label) < 0.01f, label.ToString());
        Assert.True(editing);
        Assert.Empty(run.Exceptions);
    }

    /// <summary>
    /// Chambers at screen x 400, 800 and 1200 on y 702 put the first pipe's middle at 600. The
    /// second right click, on the pipe but off the label, must open that pipe's properties again,
    /// so typing 250 replaces the size.
    /// </summary>
    [Fact]
    public void ARightClickBesideAPipesLabelOpensThePipesProperties()
    {
        string size = null;
        // The label "150Ø  PVC" is 52 x 14 on the pipe's middle (600, 702); the second right click is 80 px right of it.
        PlayerRun run = PlayerRun.Start("press Toolbar.FoulLine\nclick 0 400 702\nwait 0.5\nclick 0 800 702\nwait 0.5\nclick 0 1200 702\nwait 0.5\nkey Return\nwait 0.3\n"
            + "click 1 600 702\nwait 0.3\ntype 150\nkey Tab\ntype PVC\nwait 0.2\nclick 0 1500 200\nwait 0.3\nclick 1 680 702\nwait 0.3\ntype 250\nwait 0.2\n",
            () => size = Lines()[0].ReferenceParent.GetComponentInChildren<ReferenceScript>().Size);

        Assert.Equal("250", size);
        Assert.Empty(run.Exceptions);
    }

    /// <summary>
    /// Right-clicks the only pipe of a two-chamber storm line and picks Dotted.Line; the line must
    /// turn dotted without any exception.
    /// </summary>
    [Fact]
    public void ALineTypeOnAOneSegmentLineLeavesNoError()
    {
        bool dotted = false;
        PlayerRun run = PlayerRun.Start("press Toolbar.StormLine\nclick 0 300 300\nwait 0.5\nclick 0 700 300\nwait 0.5\nkey Return\nwait 0.3\n"
            + "click 1 501 306\nwait 0.3\npress LineTypeScript.SetLineType Dotted.Line\nwait 1.5\n", () => dotted = Lines()[0].isDotted);

        Assert.True(dotted);
        Assert.Empty(run.Exceptions);
    }

    /// <summary>
    /// Draws a square by a drag from (400, 300) to (500, 400), makes a one-chamber foul line at
    /// (1100, 300), clicks inside the square, then clicks the chamber and presses Ctrl+D with the
    /// pointer elsewhere. The square parent must still hold a single square.
    /// </summary>
    [Fact]
    public void AClickedChamberIsNotDuplicated()
    {
        int squares = 0;
        PlayerRun run = PlayerRun.Start("press Toolbar.Square\nmove 400 300\ndown 0 400 300\nmove 500 400\nup 0 500 400\nwait 0.3\nkey Return\nwait 0.2\n"
            + "press Toolbar.FoulLine\nclick 0 1100 300\nwait 0.5\nkey Return\nwait 0.3\nclick 0 450 350\nwait 0.2\nclick 0 1104 306\nwait 0.3\n"
            + "move 800 500\nkey LeftControl+D\nwait 0.2\n", () => squares = Find<ShapeTool>().SquareParent.childCount);

        Assert.Equal(1, squares);
        Assert.Empty(run.Exceptions);
    }

    /// <summary>
    /// The pointer is moved onto the pipe's middle before the click and Delete, and the next
    /// foul-line click at (1500, 700) must still add a chamber, making three: the two left after
    /// the pipe is gone and the new one.
    /// </summary>
    [Fact]
    public void AChamberIsPlacedAfterAPipeSegmentIsDeletedUnderThePointer()
    {
        int chambers = 0;
        PlayerRun run = PlayerRun.Start("press Toolbar.FoulLine\nclick 0 300 300\nwait 0.5\nclick 0 700 300\nwait 0.5\nkey Return\nwait 0.3\n"
            + "move 501 306\nclick 0 501 306\nwait 0.3\nkey Delete\nwait 0.3\npress Toolbar.FoulLine\nmove 1500 700\nclick 0 1500 700\nwait 0.5\n",
            () => chambers = Chambers().Count);

        Assert.Equal(3, chambers);
        Assert.Empty(run.Exceptions);
    }

    /// <summary>
    /// Ends the gully tool with Return before placing anything; the next foul chamber, clicked at
    /// (700, 300), must sit exactly on the grid point (-140, -130).
    /// </summary>
    [Fact]
    public void AFittingToolEndedBeforePlacingLeavesChambersOnTheGrid()
    {
        Vector3 chamber = Vector3.zero;
        PlayerRun run = PlayerRun.Start("press Toolbar.AddGully\nkey Return\nwait 0.2\npress Toolbar.FoulLine\nclick 0 700 300\nwait 0.5\n",
            () => chamber = Chambers()[0].transform.position);

        Assert.Equal((-140f, -130f), (chamber.x, chamber.y));
        Assert.Empty(run.Exceptions);
    }

    /// <summary>
    /// Clicking FW1, the end of the finished line, with the foul tool must continue that line to
    /// FW2 instead of starting another. After createLineSet true, a click on FW2 and then on (1100,
    /// 700) must start a separate line whose chambers lie at y -130 (FW2's row) and 90.
    /// </summary>
    [Fact]
    public void ClickingALinesLastChamberContinuesTheLineUnlessANewLineIsAsked()
    {
        string continued = null, fresh = null;
        PlayerRun run = PlayerRun.Start("press Toolbar.FoulLine\nclick 0 300 300\nwait 0.5\nclick 0 700 300\nwait 0.5\nkey Return\nwait 0.3\n"
            + "press Toolbar.FoulLine\nclick 0 708 306\nwait 0.3\nclick 0 1100 300\nwait 0.5\nkey Return\nwait 0.3\n"
            + "press Toolbar.createLineSet true\npress Toolbar.FoulLine\nclick 0 1104 306\nwait 0.3\nclick 0 1100 700\nwait 0.5\nkey Return\nwait 0.3\n", () =>
        {
            List<lineController> lines = Lines();
            continued = Names(lines[0]);
            fresh = string.Join(",", lines[1].dots.Select(d => d.transform.position.y));
        });

        Assert.Equal("FW0,FW1,FW2", continued);
        Assert.Equal("-130,90", fresh);
        Assert.Empty(run.Exceptions);
    }

    /// <summary>
    /// Calls Addpoint with the DrainageTool's flags set per call. StormlineON gives SW0; adding
    /// Blind gives B-SW1, marked storm. CombinedlineOn gives Combined0. FoullineON with BranchMode
    /// gives FW0 on a line flagged isbranched with a flipped arrow, and BranchMode must be false
    /// after that call. The flags are reset between calls because the outcome follows the ones set
    /// when each call runs.
    /// </summary>
    [Fact]
    public void AddpointNamesTheChamberAfterTheSewerAndMarksBlindPointsAndBranches()
    {
        string[] names = null;
        bool stormLine = false, combinedLine = false, branchLine = false, branchModeLeft = true;
        PlayerRun.Start("wait 0.1\n", () =>
        {
            DrainageTool dt = Find<DrainageTool>();
            lineController storm = NewLine(dt), combined = NewLine(dt), branch = NewLine(dt);
            ChamberProperties s0 = NewChamber(dt, 0f), s1 = NewChamber(dt, 200f), c0 = NewChamber(dt, 400f), b0 = NewChamber(dt, 600f);
            dt.StormlineON = true;
            storm.Addpoint(s0);
            dt.Blind = true;
            storm.Addpoint(s1);
            dt.Blind = dt.StormlineON = false;
            dt.CombinedlineOn = true;
            combined.Addpoint(c0);
            dt.CombinedlineOn = false;
            dt.FoullineON = dt.BranchMode = true;
            branch.Addpoint(b0);
            names = new[] { s0.name, s1.name, c0.name, b0.name };
            stormLine = storm.Storm && !storm.Foul && s1.ChamberStorm && storm.ThisLineRenderer.positionCount == 2;
            combinedLine = combined.Combined && !combined.Storm && c0.ChamberCombined;
            branchLine = branch.isbranched && branch.arrowlinerenderer.flipDirection && branch.Foul && b0.ChamberFoul;
            branchModeLeft = dt.BranchMode;
        });

        Assert.Equal(new[] { "SW0", "B-SW1", "Combined0", "FW0" }, names);
        Assert.True(stormLine);
        Assert.True(combinedLine);
        Assert.True(branchLine);
        Assert.False(branchModeLeft);
    }

    /// <summary>
    /// Attaches four chambers with SetLine and dots.Add rather than Addpoint. LateUpdate runs
    /// before each read to rebuild the renderer's points from the dots and flipDirection, and four
    /// chambers yield eight points. The last assertion checks that the rectangle's centre and
    /// outlet differ, so the first segment has length.
    /// </summary>
    [Fact]
    public void TheLineRendererRunsThroughTheAttachPointsOfRectangularChambersTanksAndInterceptors()
    {
        Vector3[] path = null, expected = null, flipped = null, flippedExpected = null;
        PlayerRun.Start("wait 0.1\n", () =>
        {
            DrainageTool dt = Find<DrainageTool>();
            lineController line = NewLine(dt);
            ChamberProperties rect = NewChamber(dt, 0f, "FIC.Rect"), interceptor = NewChamber(dt, 200f, "Interceptor");
            ChamberProperties tank = NewChamber(dt, 400f, "SepticTank"), last = NewChamber(dt, 600f, "SIC.Rect");
            foreach (ChamberProperties c in new[] { rect, interceptor, tank, last })
            {
                c.SetLine(line);
                line.dots.Add(c);
            }
            System.Func<GameObject, Vector3> at = go => new Vector3(go.transform.position.x, go.transform.position.y, 0f);
            System.Func<Vector3[]> read = () =>
            {
                line.LateUpdate();
                return Enumerable.Range(0, line.ThisLineRenderer.positionCount).Select(i => line.ThisLineRenderer.GetPosition(i)).ToArray();
            };
            // Rectangle first: centre, outlet; interceptor: inlet, centre, outlet; tank: inlet; rectangle last: inlet, centre.
            path = read();
            expected = new[]
            {
                at(rect.gameObject), at(rect.AttachPointB), at(interceptor.AttachPointA), at(interceptor.gameObject), at(interceptor.AttachPointB),
                at(tank.AttachPointA), at(last.AttachPointA), at(last.gameObject),
            };
            // Flowing the other way, the interceptor and the tank swap inlet and outlet; rectangles do not.
            line.arrowlinerenderer.flipDirection = true;
            flipped = read();
            flippedExpected = new[]
            {
                at(rect.gameObject), at(rect.AttachPointB), at(interceptor.AttachPointB), at(interceptor.gameObject), at(interceptor.AttachPointA),
                at(tank.AttachPointB), at(last.AttachPointA), at(last.gameObject),
            };
        });

        Assert.Equal(expected, path);
        Assert.Equal(flippedExpected, flipped);
        Assert.NotEqual(path[0], path[1]);
    }

    /// <summary>
    /// Four storm chambers at x 0, 200, 400 and 600, then UpdateOverlays, so each pipe has a label
    /// that FindReferenceBetweenDots can find. The last pipe's label gets size 100, and the middle
    /// pipe's overlay, reached through its label's BindedOverlay, goes to RemoveLineSegment. The
    /// original line must keep SW0,SW1, and the new line must hold SW2,SW3 with the 100Ø label, be
    /// storm and share the start colour.
    /// </summary>
    [Fact]
    public void RemovingAMiddleSegmentSplitsTheLineAndTheLaterLabelsGoWithTheLaterPart()
    {
        string before = null, after = null, movedLabel = null;
        bool sameKind = false;
        PlayerRun.Start("wait 0.1\n", () =>
        {
            DrainageTool dt = Find<DrainageTool>();
            dt.StormlineON = true;
            lineController line = NewLine(dt);
            for (int i = 0; i < 4; i++)
            {
                line.Addpoint(NewChamber(dt, i * 200f));
            }
            dt.StormlineON = false;
            line.AddOverlaysScript.UpdateOverlays();
            ReferenceScript last = line.FindReferenceBetweenDots(line.dots[2].gameObject, line.dots[3].gameObject).GetComponent<ReferenceScript>();
            last.Size = "100";
            last.UpdateReferences();
            GameObject middle = line.FindReferenceBetweenDots(line.dots[1].gameObject, line.dots[2].gameObject).GetComponent<ReferenceScript>().BindedOverlay;

            line.RemoveLineSegment(middle);

            // The new line is whichever line is not the original.
            lineController later = Lines().First(l => l != line);
            before = Names(line);
            after = Names(later);
            movedLabel = later.ReferenceParent.GetComponentInChildren<ReferenceScript>().PipeReference.text;
            sameKind = later.Storm && later.ThisLineRenderer.startColor == line.ThisLineRenderer.startColor;
        });

        Assert.Equal("SW0,SW1", before);
        Assert.Equal("SW2,SW3", after);
        Assert.Equal("100Ø", movedLabel);
        Assert.True(sameKind);
    }

    /// <summary>
    /// A line of chambers at x 0, 200 and 400; removing its last segment takes the chamber at 400
    /// off the line, and Addpoint then extends it to -200. Removing the same overlay again must
    /// change nothing, leaving x 0, 200, -200.
    /// </summary>
    [Fact]
    public void ARemovedSegmentsOverlayMatchesNoSegmentOfTheGrownLineAndRemovesNothing()
    {
        List<float> xs = null;
        PlayerRun.Start("wait 0.1\n", () =>
        {
            DrainageTool dt = Find<DrainageTool>();
            lineController line = NewLine(dt);
            for (int i = 0; i < 3; i++)
            {
                line.Addpoint(NewChamber(dt, i * 200f));
            }
            line.AddOverlaysScript.UpdateOverlays();
            GameObject last = line.FindReferenceBetweenDots(line.dots[1].gameObject, line.dots[2].gameObject).GetComponent<ReferenceScript>().BindedOverlay;
            line.RemoveLineSegment(last);
            // The line goes on from its end to the left; the removed segment's overlay (x 300) now lies on none of its segments.
            line.Addpoint(NewChamber(dt, -200f));
            line.RemoveLineSegment(last);
            xs = line.dots.Select(d => d.transform.position.x).ToList();
        });

        Assert.Equal(new List<float> { 0f, 200f, -200f }, xs);
    }

    /// <summary>
    /// Sets Size, Material and Length by hand, calling UpdateReferences after each change. The
    /// parts join with two spaces and the size takes Ø; an empty size keeps its separator, giving "
    /// PVC  12.5m", and all three empty give "". The label's background must be a raycast target
    /// with the full text and not with the empty one.
    /// </summary>
    [Fact]
    public void ThePipeLabelJoinsSizeMaterialAndLengthAndTakesThePointerOnlyWhenItSaysSomething()
    {
        string full = null, partial = null, empty = null;
        bool fullTakesPointer = false, emptyTakesPointer = true;
        PlayerRun.Start(FoulLineOf3 + "key Return\nwait 0.5\n", () =>
        {
            ReferenceScript label = Lines()[0].ReferenceParent.GetComponentInChildren<ReferenceScript>();
            UnityEngine.UI.Image background = label.Reference.GetComponent<UnityEngine.UI.Image>();
            label.Size = "150";
            label.Material = "PVC";
            label.Length = "12.5m";
            label.UpdateReferences();
            full = label.PipeReference.text;
            fullTakesPointer = background.raycastTarget;
            label.Size = "";
            label.UpdateReferences();
            partial = label.PipeReference.text;
            label.Material = label.Length = "";
            label.UpdateReferences();
            empty = label.PipeReference.text;
            emptyTakesPointer = background.raycastTarget;
        });

        Assert.Equal("150Ø  PVC  12.5m", full);
        Assert.Equal("  PVC  12.5m", partial);
        Assert.Equal("", empty);
        Assert.True(fullTakesPointer);
        Assert.False(emptyTakesPointer);
    }
}
