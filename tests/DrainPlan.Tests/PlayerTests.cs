/*
 * Runs the player on scripted input and checks its start-up state and each answer to the save
 * prompt that closing brings up once there are unsaved changes. The tests after the first place a
 * bush with DrawBush before sending close. ExitCode 0 marks a completed quit, and 1 a run whose
 * input ended while the prompt still waited for an answer.
 */
using System.IO;
using UnityEngine;
using Xunit;

// The start and the quit through the player's scene, and the rules they rest on.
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
        // These start as true, so the final false check fails if the callback never ran.
        bool licensed = true, updateMenu = true;
        PlayerRun run = PlayerRun.Start("wait 1\n", () =>
        {
            drawing = UnityEngine.Object.FindFirstObjectByType<MenuManager>().CurrentDrawing;
            hasTools = drawing.GetComponentInChildren<DrawingManager>() != null && drawing.GetComponentInChildren<SaveManager>() != null
                && drawing.GetComponentInChildren<DrainageTool>() != null && drawing.GetComponentInChildren<ShapeTool>() != null
                && drawing.GetComponentInChildren<PlotTool>() != null;
            licensed = UnityEngine.Object.FindFirstObjectByType<LicenseManager>().isActive;
            updateMenu = UnityEngine.Object.FindFirstObjectByType<UpdateManager>().UpdateMenu.activeSelf;
        });

        Assert.Equal("Untitled", drawing.name);
        Assert.True(hasTools);
        // With no saved licence prefs the licence stays inactive, and the update menu stays
        // hidden.
        Assert.False(licensed || updateMenu);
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

        // The prompt is up and no answer follows, so the run ends with exit code 1.
        Assert.True(promptShown);
        Assert.Equal(1, run.ExitCode);
    }

    [Fact]
    public void QuitWithUnsavedChangesAsksAndSavesWhereTheDialogSays()
    {
        string file = Path.Combine(PlayerRun.NewFolder(), "garden");

        // The line after SaveCheckScript.Save answers the save dialog with a path, and the file is
        // written with .drainage added.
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

        // Discarding never opens a file dialog, so none of its output appears.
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
}
