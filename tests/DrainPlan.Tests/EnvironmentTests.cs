using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

// The environment tools through the player's scene, and the rules they rest on. Screen to drawing: 1.8 pixels a
// unit from the middle (960, 540), snapped to the 10-unit grid.
[Collection("Player")]
public class EnvironmentTests
{
    /// <summary>
    /// Every run here must also end with no exceptions logged.
    /// </summary>
    private static PlayerRun Run(string input, Action atEnd)
    {
        PlayerRun run = PlayerRun.Start(input, atEnd);
        Assert.Empty(run.Exceptions);
        return run;
    }

    private static T Tool<T>() where T : UnityEngine.Object
    {
        return UnityEngine.Object.FindFirstObjectByType<T>();
    }

    // Clicks at screen points, each a frame apart.
    private static string Clicks(params int[] xy)
    {
        // xy holds x, y pairs; an odd count throws on the missing last y.
        string s = "";
        for (int i = 0; i < xy.Length; i += 2)
        {
            s += "move " + xy[i] + " " + xy[i + 1] + "\nclick 0 " + xy[i] + " " + xy[i + 1] + "\nwait 0.1\n";
        }
        return s;
    }

    // A rectangle dragged from (100,100) to (300,200): drawing corners (-480,-240) and (-370,-190).
    private const string Rectangle = "press Toolbar.Square\nmove 100 100\ndown 0 100 100\nmove 300 200\nup 0 300 200\nwait 0.2\n"
        + "click 0 200 150\nwait 0.2\n";

    // A plot of four points: (-200,-130), (-90,-130), (-90,-20), (-200,-20).
    private static readonly string Plot = "press Toolbar.Plottool\n" + Clicks(600, 306, 798, 306, 798, 504, 600, 504) + "key Return\nwait 0.3\n";

    [Fact]
    public void RectangleIsDrawnFilledRedLockedAndDuplicated()
    {
        List<ShapeScript> shapes = new List<ShapeScript>();
        // Fill set to FF0000 through the hex field, outline off, position locked and the shape
        // copied; the drag from (200, 150) then tests the lock.
        Run(Rectangle + "press ShapeEditorScript.SetInfilColour\npress TMP_InputField.ActivateInputField @HexInput\ntype FF0000\nkey Return\nwait 0.2\n"
            + "press ShapeEditorScript.SetNoLine\npress ShapeEditorScript.ToggleLockPosition\npress ShapeEditorScript.DuplicateShape\nwait 0.2\n"
            + "move 200 150\ndown 0 200 150\nwait 0.1\nmove 500 100\nwait 0.1\nup 0 500 100\n", () =>
        {
            foreach (Transform t in Tool<ShapeTool>().SquareParent)
            {
                shapes.Add(t.GetComponent<ShapeScript>());
            }
        });

        Assert.Equal(2, shapes.Count);
        ShapeScript square = shapes[0];
        Assert.Equal("Shape", square.gameObject.tag);
        // 110 by 50 is the corners' span: -370 - (-480) by -190 - (-240).
        Assert.Equal(new Vector2(110, 50), ((RectTransform)square.transform).sizeDelta);
        // Locked: the drag left it where it was drawn.
        Assert.Equal(new Vector3(-425, -215, 0), square.transform.localPosition);
        Assert.Equal(Color.red, square.GetInfilColour());
        Assert.False(square.IsOutLine());
        Assert.True(square.isLocked);
        // The copy: same size, its top left corner at the cursor (200,150 → -420,-220).
        Assert.Equal(new Vector2(110, 50), ((RectTransform)shapes[1].transform).sizeDelta);
        // Copy centre: (-420 + 55, -220 - 25) = (-365, -245).
        Assert.Equal(new Vector3(-365, -245, 0), shapes[1].transform.localPosition);
    }

    [Theory]
    // Dragged out: the top left corner stays, the box grows to the cursor.
    [InlineData(494, 58, 220f, 80f)]
    // Dragged past the opposite corner: the box keeps its minimum size, still hanging from the top left corner.
    [InlineData(0, 600, 7.2f, 7.2f)]
    public void ScalePointKeepsTheOppositeCornerAndAMinimumSize(int x, int y, float width, float height)
    {
        RectTransform rect = null;
        // The bottom right handle is at (294, 108).
        Run(Rectangle + "move 294 108\ndown 0 294 108\nwait 0.1\nmove " + x + " " + y + "\nwait 0.1\nup 0 " + x + " " + y + "\nwait 0.1\n",
            () => rect = (RectTransform)Tool<ShapeScript>().transform);

        Assert.Equal(new Vector2(width, height), rect.sizeDelta);
        // Left by half the width and up by half the height from the centre; the corner must stay
        // at (-480, -190) in both cases.
        Vector3 topLeft = rect.localPosition + new Vector3(-width / 2, height / 2, 0);
        Assert.True(Vector3.Distance(new Vector3(-480, -190, 0), topLeft) < 0.01f, topLeft.ToString());
    }

    [Fact]
    public void ASquareALinePointAndAPlotPointMoveWithAMouseDrag()
    {
        Vector3 square = Vector3.zero, linePoint = Vector3.zero, plotPoint = Vector3.zero;
        // Each dragged from where it is: the square by 300 pixels right, the line's second point 100 right, the plot's first 56 down.
        Run(Rectangle + "key Return\nwait 0.2\nmove 200 150\ndown 0 200 150\nwait 0.1\nmove 500 150\nwait 0.1\nup 0 500 150\nwait 0.2\n"
            + "press Toolbar.Line false\n" + Clicks(600, 600, 800, 600, 800, 800) + "key Return\nwait 0.2\n" + Clicks(633, 594)
            + "down 0 798 594\nwait 0.1\nmove 900 594\nwait 0.1\nup 0 900 594\nwait 0.2\n"
            + Plot + Clicks(700, 400) + "down 0 600 306\nwait 0.1\nmove 600 250\nwait 0.1\nup 0 600 250\nwait 0.2\n", () =>
        {
            square = Tool<ShapeTool>().SquareParent.GetChild(0).localPosition;
            linePoint = Tool<LineDrawController>().Points[1].transform.localPosition;
            plotPoint = Tool<LineGenerator>().Points[0].transform.localPosition;
        });

        Assert.Equal(new Vector3(-265, -215, 0), square);
        Assert.Equal(new Vector3(-30, 30, 0), linePoint);
        Assert.Equal(new Vector3(-200, -160, 0), plotPoint);
    }

    [Fact]
    public void LineOfFourPointsGetsACurvePointOnARightClick()
    {
        LineDrawController line = null;
        // Return ends the line; a click on its first segment selects it and shows the points; a right click on the third curves it.
        Run("press Toolbar.Line false\n" + Clicks(600, 600, 800, 600, 800, 800, 1000, 700) + "key Return\nwait 0.2\n"
            + Clicks(633, 594) + "move 798 792\nclick 1 798 792\nwait 0.2\n", () => line = Tool<LineDrawController>());

        Assert.Equal("LineShape", line.gameObject.tag);
        Assert.Equal(4, line.Points.Count);
        Assert.Equal(new Vector3(-90, 140, 0), line.Points[2].transform.localPosition);
        Assert.True(line.Points[2].GetComponent<LinePointScript>().IsCurvePoint);
        // Straight: 4 points and 2 between each; the curve replaces the two segments around it with 21 samples.
        Assert.Equal(25, line.lr.positionCount);
        Assert.Equal(24, line.linebttnParent.transform.childCount);
    }

    [Fact]
    public void ALoopedLineOfThreeCurvePointsEndsWhereItStarts()
    {
        LineDrawController line = null;
        // A right click on the canvas closes the triangle; its points are shown by a click on a segment and curved by right clicks.
        Run("press Toolbar.Line false\n" + Clicks(600, 600, 800, 600, 700, 800) + "click 1 900 900\nwait 0.2\n" + Clicks(633, 594)
            + "move 600 594\nclick 1 600 594\nwait 0.2\nmove 798 594\nclick 1 798 594\nwait 0.2\nmove 708 792\nclick 1 708 792\nwait 0.2\n",
            () => line = Tool<LineDrawController>());

        Assert.True(line.islooped);
        Assert.True(line.Points.TrueForAll(p => p.GetComponent<LinePointScript>().IsCurvePoint));
        // The sampled line must close exactly: its last position is the first point and equals its
        // first position.
        Assert.Equal(line.Points[0].transform.position, line.lr.GetPosition(line.lr.positionCount - 1));
        Assert.Equal(line.lr.GetPosition(0), line.lr.GetPosition(line.lr.positionCount - 1));
    }

    [Fact]
    public void PlotOfFourPointsIsFilledAndLocked()
    {
        LineGenerator plot = null;
        // The drag after locking must leave the plot at its origin.
        Run(Plot + Clicks(700, 400) + "wait 0.2\npress ShapeEditorScript.ToggleLockPosition\nwait 0.2\n"
            + "move 700 400\ndown 0 700 400\nwait 0.3\nmove 750 400\nwait 0.1\nup 0 750 400\n", () => plot = Tool<LineGenerator>());

        Assert.Equal("Plot", plot.gameObject.tag);
        Assert.Equal(4, plot.Points.Count);
        // Four corners give 4 vertices and two triangles, 6 indices.
        Assert.Equal(4, plot.mesh.vertices.Length);
        Assert.Equal(6, plot.mesh.triangles.Length);
        Assert.True(plot.GetComponent<MeshClickHandler>().islocked);
        // Locking also turns off the points' own scripts.
        Assert.False(plot.Points[0].GetComponent<PlotPointScript>().enabled);
        Assert.Equal(Vector3.zero, plot.transform.localPosition);
    }

    [Fact]
    public void APlotsShownFillFollowsADraggedPoint()
    {
        Mesh shown = null;
        // The first point dragged 56 pixels down, from (-200,-130) to (-200,-160).
        Run(Plot + Clicks(700, 400) + "down 0 600 306\nwait 0.1\nmove 600 250\nwait 0.1\nup 0 600 250\nwait 0.2\n",
            () => shown = Tool<LineGenerator>().GetComponentInChildren<MeshFilter>().mesh);

        Assert.NotNull(shown);
        // Read from the fill child's MeshFilter: the mesh on screen must hold the moved vertex.
        Assert.Contains(new Vector3(-200, -160, 0), shown.vertices);
        Assert.Equal(6, shown.triangles.Length);
    }

    [Fact]
    public void LockPlotWithNoPlotSelectedLocksNothing()
    {
        bool locked = true;
        // With no plot selected the lock changes nothing and must not throw.
        Run("press PlotManager.LockPlot\nwait 0.1\n", () => locked = Tool<PlotManager>().islocked);

        Assert.False(locked);
    }

    [Fact]
    public void APlotDraggedByItsBodyIsClickedAtItsNewPlace()
    {
        bool selected = false;
        // Dragged 300 pixels right (the cursor snaps 160 units), deselected on the empty canvas, then clicked at its new middle.
        Run(Plot + Clicks(700, 400) + "down 0 700 400\nwait 0.3\nmove 1000 400\nwait 0.1\nup 0 1000 400\nwait 0.2\n" + Clicks(300, 900, 990, 400),
            () => selected = Tool<MeshClickHandler>().IsSelected);

        // The click at (990, 400) hits the plot only if its click area moved with the body.
        Assert.True(selected);
    }

    [Fact]
    public void TextBoxTakesTextBoldAndATypedSize()
    {
        TextBoxScript box = null;
        // Dragged from (600, 600) to (800, 700): corners (-200, 30) and (-90, 90), centre (-145,
        // 60). The new box takes typed text straight away.
        Run("press Toolbar.TextBox\nmove 600 600\ndown 0 600 600\nmove 800 700\nup 0 800 700\nwait 0.3\ntype Hello\nwait 0.1\n"
            + "press TextEditorScript.BoldClick\npress TMP_InputField.ActivateInputField @TextSize\ntype 24\nkey Return\nwait 0.1\n",
            () => box = Tool<TextBoxScript>());

        Assert.Equal("TextBox", box.gameObject.tag);
        Assert.Equal("Hello", box.TextBoxField.text);
        Assert.True(box.HasBold());
        Assert.Equal(24f, box.GetFontSize());
        Assert.Equal(new Vector3(-145, 60, 0), box.transform.localPosition);
    }

    [Fact]
    public void DimensionJoinsTwoPlotPointsWithItsLength()
    {
        DimensionScript dimension = null;
        // The plot's first two points (-200, -130) and (-90, -130): length 110, middle (-145,
        // -130).
        Run(Plot + "press Toolbar.DimensionTool\nwait 0.1\n" + Clicks(600, 306, 798, 306) + "press Toolbar.DimensionTool\n",
            () => dimension = Tool<DimensionScript>());

        Assert.Equal(new Vector3(-145, -130, 0), dimension.transform.localPosition);
        Assert.Equal(new Vector3(-200, -130, 0), dimension.B1.transform.position);
        Assert.Equal(new Vector3(-90, -130, 0), dimension.B2.transform.position);
        Assert.Equal(new Vector2(110, 2), ((RectTransform)dimension.Line.transform).sizeDelta);
        Assert.Equal("110", dimension.Text.GetComponent<TextInputScript>().inputField.text);
        Assert.False(dimension.Area.GetComponent<Image>().enabled);
    }

    [Fact]
    public void ANextDimensionStartsOnThePointWhereOneEnds()
    {
        int dimensions = 0;
        // The second click on (798, 306) starts the next dimension on the point where the first
        // ended.
        Run(Plot + "press Toolbar.DimensionTool\nwait 0.1\n" + Clicks(600, 306, 798, 306, 798, 306, 798, 504) + "press Toolbar.DimensionTool\n",
            () => dimensions = Tool<DimensionTool>().DimensionParent.transform.childCount);

        Assert.Equal(2, dimensions);
    }

    [Fact]
    public void DimensionJoinsTwoPointsOfALineShape()
    {
        // Picking a line point hides the line's other points: the second one must still take the click.
        DimensionScript dimension = null;
        Run("press Toolbar.Line false\n" + Clicks(600, 600, 800, 600) + "key Return\nwait 0.2\npress Toolbar.DimensionTool\nwait 0.1\n"
            + Clicks(600, 600, 800, 600), () => dimension = Tool<DimensionScript>());

        // Line points (-200, 30) and (-90, 30): middle (-145, 30), length 110.
        Assert.Equal(new Vector3(-145, 30, 0), dimension.transform.localPosition);
        Assert.Equal("110", dimension.Text.GetComponent<TextInputScript>().inputField.text);
    }

    [Theory]
    [InlineData("key Return\n")]
    [InlineData("press Toolbar.EnterKeyButton\n")]
    public void ReturnOrTheEnterButtonEndsTheDimensionToolAndEditMode(string end)
    {
        // Beside the plot, a line shape A (-300,200), B (-100,200), C (-100,0) and the dimension A-B; once the tool is
        // ended, the plot drags by 90 px (50 units), the line's points are hidden and B and C make no dimension.
        int dimensions = 0;
        bool pointShown = true;
        Vector3 plot = Vector3.zero;
        Run(Plot + "press Toolbar.Line false\n" + Clicks(420, 180, 780, 180, 780, 540) + "key Return\nwait 0.2\npress Toolbar.DimensionTool\nwait 0.1\n"
            + Clicks(420, 180, 780, 180) + end + "wait 0.1\n" + Clicks(700, 400)
            + "down 0 700 400\nwait 0.3\nmove 790 400\nwait 0.1\nup 0 790 400\nwait 0.2\n" + Clicks(780, 180, 780, 540), () =>
            {
                dimensions = Tool<DimensionTool>().DimensionParent.transform.childCount;
                pointShown = Tool<LineDrawController>().Points[0].GetComponent<Image>().enabled;
                plot = Tool<LineGenerator>().transform.localPosition;
            });

        Assert.Equal(1, dimensions);
        Assert.False(pointShown);
        Assert.Equal(new Vector3(50, 0, 0), plot);
    }

    [Fact]
    public void RoadIsPlacedTurnedWithItsStyle()
    {
        List<Transform> roads = new List<Transform>();
        // R before the click turns the road 45 degrees; (700, 400) snaps to (-140, -80). After the
        // move and Return only the placed road may remain.
        Run("press Toolbar.Road_Straight Tarmac\nmove 700 400\nwait 0.1\nkey R\nclick 0 700 400\nwait 0.1\nmove 900 400\nwait 0.1\nkey Return\nwait 0.1\n",
            () =>
            {
                foreach (Transform t in Tool<RoadTool>().RoadParent.transform)
                {
                    roads.Add(t);
                }
            });

        Transform road = Assert.Single(roads);
        // The Tarmac style adds the _T suffix to the name.
        Assert.Equal("Road_Straight_T", road.name);
        Assert.Equal("Road", road.gameObject.tag);
        Assert.Equal(new Vector3(-140, -80, 0), road.localPosition);
        Assert.Equal(45f, road.eulerAngles.z, 3);
    }

    [Fact]
    public void RoadBuildingLeftByTheEnterButtonLeavesOnlyThePlacedRoad()
    {
        int roads = -1;
        // Placed at (1500, 500); after the Enter button nothing but that road is left under the
        // parent.
        Run("press Toolbar.Road_Straight Default\n" + Clicks(1500, 500) + "press Toolbar.EnterKeyButton\nwait 0.1\n",
            () => roads = Tool<RoadTool>().RoadParent.transform.childCount);

        Assert.Equal(1, roads);
    }

    [Fact]
    public void TreeIsPlantedAndMovedABushPlantedAndDeleted()
    {
        List<Transform> plants = new List<Transform>();
        // The tree placed at (-140, -80) is dragged 100 pixels right, 55.6 units snapped to 50,
        // ending at (-90, -80). The bush at (1000, 700) goes with Delete.
        Run("press Toolbar.AddTree\n" + Clicks(700, 400, 700, 400) + "down 0 700 400\nwait 0.1\nmove 800 400\nwait 0.1\nup 0 800 400\n"
            + "press Toolbar.AddBush\n" + Clicks(1000, 700, 1000, 700) + "key Delete\nwait 0.1\n", () =>
        {
            foreach (Transform t in Tool<AssetTool>().foliageParent.transform)
            {
                plants.Add(t);
            }
        });

        Transform tree = Assert.Single(plants);
        Assert.Equal("Tree", tree.GetComponent<Image>().sprite.name);
        Assert.Equal("Asset", tree.gameObject.tag);
        Assert.Equal(new Vector3(-90, -80, 0), tree.localPosition);
    }

    // A plot made in code: its points at the positions given (the first ones curve points if asked).
    private static LineGenerator NewPlot(int curvePoints, params Vector3[] positions)
    {
        // Reset first, so each call starts from an empty scene and a second call drops the first
        // plot.
        Engine.Reset();
        GameObject plot = new GameObject("Plot");
        plot.AddComponent<LineRenderer>();
        plot.AddComponent<SortingGroup>();
        GameObject fill = new GameObject("Fill");
        fill.transform.SetParent(plot.transform);
        fill.AddComponent<MeshRenderer>().material = new Material("Standard", new[] { "_Color" });
        LineGenerator generator = plot.AddComponent<LineGenerator>();
        generator.LR = plot.GetComponent<LineRenderer>();
        for (int i = 0; i < positions.Length; i++)
        {
            GameObject point = new GameObject("Point");
            point.transform.SetParent(plot.transform);
            point.transform.position = positions[i];
            // Only the first curvePoints points are curve points.
            point.AddComponent<PlotPointScript>().IsCurvePoint = i < curvePoints;
            generator.Points.Add(point);
        }
        return generator;
    }

    /// <summary>
    /// The six corners of an L, 100 by 100 with a 50 by 50 notch.
    /// </summary>
    private static readonly Vector3[] LShape =
    {
        new Vector3(0, 0, 0), new Vector3(100, 0, 0), new Vector3(100, 50, 0), new Vector3(50, 50, 0), new Vector3(50, 100, 0), new Vector3(0, 100, 0),
    };

    [Fact]
    public void PlotCurvePointIsRefusedNextToAnotherAtTheEnds()
    {
        LineGenerator plot = NewPlot(1, LShape);
        // Whether point i may become a curve point.
        Func<int, bool> allowed = i => plot.Points[i].GetComponent<PlotPointScript>().setBezierCheck();

        // The first point curves: its follower may not; points away from the ends may.
        Assert.False(allowed(1));
        Assert.True(allowed(2));
        Assert.True(allowed(3));
        // The last point curves: the one before it may not.
        plot.Points[5].GetComponent<PlotPointScript>().IsCurvePoint = true;
        Assert.False(allowed(4));
        // Three points: no check.
        LineGenerator triangle = NewPlot(1, new Vector3(0, 0, 0), new Vector3(10, 0, 0), new Vector3(0, 10, 0));
        Assert.True(triangle.Points[1].GetComponent<PlotPointScript>().setBezierCheck());
    }

    [Theory]
    [InlineData("10px", true, "12px")]
    // From an odd size the next even size up is taken (15 → 16).
    [InlineData("13px", true, "16px")]
    // Down from 1px: not below 0.
    [InlineData("1px", false, "0px")]
    public void TextSizeStepsByTwoToEvenSizes(string size, bool up, string expected)
    {
        // TextSize holds the size with a px suffix; the step works on the number.
        Engine.Reset();
        TextEditorScript editor = new GameObject("Editor").AddComponent<TextEditorScript>();
        editor.TextSize = new GameObject("Size").AddComponent<TMP_InputField>();
        editor.TextSize.text = size;

        if (up)
        {
            editor.IncreaseSize();
        }
        else
        {
            editor.DecreaseSize();
        }

        // With no text selected the step sets the global default.
        Assert.Equal(expected, editor.TextSize.text);
        Assert.Equal(expected, editor.globalFontSize);
    }
}
