using System;
using System.Diagnostics;
using System.IO;
using DrainPlanPlayer;
using UnityEngine;
using Xunit;

// The start (J1) and the quit (J2) through the player's scene, and the rules they rest on.
[Collection("Player")]
public class PlayerTests
{
    // A bush on the drawing: an unsaved change.
    private const string DrawBush = "press Toolbar.AddBush\nmove 400 300\nclick 0 400 300\nwait 0.5\n";

    [Fact]
    public void StartMakesTheUntitledDrawingAndRunsTheLicenceAndUpdateChecks()
    {
        GameObject drawing = null;
        bool hasTools = false;
        bool licensed = true;
        PlayerRun run = PlayerRun.Start("wait 1\n", () =>
        {
            drawing = UnityEngine.Object.FindFirstObjectByType<MenuManager>().CurrentDrawing;
            hasTools = drawing.GetComponentInChildren<DrawingManager>() != null && drawing.GetComponentInChildren<SaveManager>() != null
                && drawing.GetComponentInChildren<DrainageTool>() != null && drawing.GetComponentInChildren<ShapeTool>() != null
                && drawing.GetComponentInChildren<PlotTool>() != null;
            licensed = UnityEngine.Object.FindFirstObjectByType<LicenseManager>().isActive;
        });

        Assert.Equal("Untitled", drawing.name);
        Assert.True(hasTools);
        Assert.False(licensed);
        Assert.Contains("[LicenseManager] Missing prefs", run.Output);
        Assert.Contains("Local Version:", run.Output);
        Assert.Empty(run.Exceptions);
        Assert.Equal(0, run.ExitCode);
    }

    [Fact]
    public void ClosingWithUnsavedChangesShowsTheSavePromptAndWaits()
    {
        bool promptShown = false;
        PlayerRun run = PlayerRun.Start(DrawBush + "close\nwait 1\n", () =>
        {
            promptShown = UnityEngine.Object.FindFirstObjectByType<SaveCheckScript>().SavePrompt.activeSelf;
        });

        Assert.True(promptShown);
        Assert.Equal(1, run.ExitCode);
    }

    [Fact]
    public void QuitWithUnsavedChangesAsksAndSavesWhereTheDialogSays()
    {
        string file = Path.Combine(PlayerRun.NewFolder(), "garden");

        PlayerRun run = PlayerRun.Start(DrawBush + "close\npress SaveCheckScript.Save\n" + file + "\nwait 1\n");

        Assert.True(File.Exists(file + ".drainage"));
        Assert.Contains("Attempting to quit...", run.Output);
        Assert.Empty(run.Exceptions);
        Assert.Equal(0, run.ExitCode);
    }

    [Fact]
    public void QuitDiscardingQuitsWithoutSaving()
    {
        PlayerRun run = PlayerRun.Start(DrawBush + "close\npress SaveCheckScript.DontSave\nwait 1\n");

        Assert.DoesNotContain("[file dialog]", run.Output);
        Assert.Contains("Attempting to quit...", run.Output);
        Assert.Empty(run.Exceptions);
        Assert.Equal(0, run.ExitCode);
    }

    [Fact]
    public void QuitCancelledKeepsTheDrawingOpen()
    {
        bool promptShown = true;
        bool drawingThere = false;
        PlayerRun run = PlayerRun.Start(DrawBush + "close\npress SaveCheckScript.Cancel\nwait 1\n", () =>
        {
            promptShown = UnityEngine.Object.FindFirstObjectByType<SaveCheckScript>().SavePrompt.activeSelf;
            drawingThere = UnityEngine.Object.FindFirstObjectByType<MenuManager>().CurrentDrawing != null;
        });

        Assert.False(promptShown);
        Assert.True(drawingThere);
        // The end of the input closes the window again; with no one left to answer the prompt, the player stops.
        Assert.Equal(1, run.ExitCode);
    }

    [Fact]
    public void TheDrawingsToolsShareItsParentsAndPrefabs()
    {
        bool shared = false;
        PlayerRun.Start("wait 0.1\n", () =>
        {
            SaveManager save = UnityEngine.Object.FindFirstObjectByType<SaveManager>();
            DrainageTool drain = UnityEngine.Object.FindFirstObjectByType<DrainageTool>();
            ShapeTool shapes = UnityEngine.Object.FindFirstObjectByType<ShapeTool>();
            shared = save.DotPrefab == drain.DotPrefab && save.DotParent == drain.dotparent.transform
                && save.SquareParent == shapes.SquareParent && save.LinePointPrefab == shapes.PointPrefab
                && save.DotParent.parent == save.transform;
        });

        Assert.True(shared);
    }

    [Fact]
    public async System.Threading.Tasks.Task DrawingGivenAsTheArgumentOpens()
    {
        string file = Path.Combine(PlayerRun.NewFolder(), "garden");
        PlayerRun saved = PlayerRun.Start(DrawBush + "close\npress SaveCheckScript.Save\n" + file + "\n");
        Assert.True(File.Exists(file + ".drainage"));

        // The drawing goes on the process's own command line, as `dotnet run --project player -- FILE` puts it.
        ProcessStartInfo start = new ProcessStartInfo("dotnet")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        start.ArgumentList.Add(typeof(Player).Assembly.Location);
        start.ArgumentList.Add(file + ".drainage");
        start.Environment["DRAINPLAN_DATA"] = saved.DataRoot;
        using (Process player = Process.Start(start))
        {
            // Saved again under another name: only a drawing that came back with its bush is saved (an empty one is not).
            player.StandardInput.WriteLine("wait 1");
            player.StandardInput.WriteLine("press MenuManager.SaveAs");
            player.StandardInput.WriteLine(file + "-again");
            player.StandardInput.Close();
            System.Threading.Tasks.Task<string> error = player.StandardError.ReadToEndAsync();
            string output = await player.StandardOutput.ReadToEndAsync();
            Assert.True(player.WaitForExit(60000));

            Assert.Contains("Opening file: " + file + ".drainage", output);
            Assert.True(File.Exists(file + "-again.drainage"));
            Assert.DoesNotContain("Exception", await error);
            Assert.Equal(0, player.ExitCode);
        }
    }

    [Fact]
    public void KeyCommandPressesTheModifiersWithTheKey()
    {
        InputCommand c = InputCommand.Parse("key LeftControl+S");

        Assert.Equal(CommandKind.Key, c.Kind);
        Assert.Equal(new[] { KeyCode.LeftControl, KeyCode.S }, c.Keys);
        Assert.Equal(new[] { KeyCode.Return }, InputCommand.Parse("key Enter").Keys);
    }

    [Fact]
    public void PressCommandNamesTheHandlerItsArgumentAndObject()
    {
        InputCommand c = InputCommand.Parse("press PanScript.SetZoom 250 @Untitled");
        InputCommand plain = InputCommand.Parse("press Toolbar.ZoomIn");

        Assert.Equal(("PanScript", "SetZoom", "250", "Untitled"), (c.TypeName, c.Method, c.Text, c.ObjectName));
        Assert.Equal(("Toolbar", "ZoomIn", null, null), (plain.TypeName, plain.Method, plain.Text, plain.ObjectName));
    }

    [Fact]
    public void MouseWaitAndCommentLinesParse()
    {
        InputCommand click = InputCommand.Parse("click right 10 20.5");

        Assert.Equal((CommandKind.Click, 1, 10f, 20.5f), (click.Kind, click.Button, click.X, click.Y));
        Assert.Equal(1.5f, InputCommand.Parse("wait 1.5").Amount);
        Assert.Null(InputCommand.Parse("# a comment"));
        Assert.Null(InputCommand.Parse("   "));
        Assert.Throws<FormatException>(() => InputCommand.Parse("key Ctrl+Nope"));
        Assert.Throws<FormatException>(() => InputCommand.Parse("jump 3"));
    }

    [Fact]
    public void PressArgumentIsConvertedToTheHandlersParameter()
    {
        Assert.Equal(new object[] { 300f }, Player.Arguments(typeof(PanScript).GetMethod("SetZoom").GetParameters(), "300"));
        Assert.Equal(new object[] { true }, Player.Arguments(typeof(Toolbar).GetMethod("ExitMenu").GetParameters(), "true"));
        Assert.Equal(new object[] { false }, Player.Arguments(typeof(Toolbar).GetMethod("ExitMenu").GetParameters(), null));
        Assert.Null(Player.Arguments(typeof(PanScript).GetMethod("SetZoom").GetParameters(), "far"));
    }
}
