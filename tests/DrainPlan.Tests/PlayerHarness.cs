using System;
using System.Collections.Generic;
using System.IO;
using DrainPlanPlayer;
using UnityStandIn;
using Xunit;

// The engine stand-in is static: the tests that run the player take turns.
[CollectionDefinition("Player")]
public class PlayerCollection
{
}

// Runs the player in this process on an input given as text, with its own data folder, and keeps what it printed.
public sealed class PlayerRun
{
    /// <summary>
    /// Only set when Player.Run returns. If it throws, the exception leaves Start and no run is
    /// returned.
    /// </summary>
    public int ExitCode;
    public string Output;
    public List<Exception> Exceptions;
    public string DataRoot;

    // The tests' files, under one folder removed when the test process ends.
    private static readonly string Root = CreateRoot();

    private static string CreateRoot()
    {
        string root = Path.Combine(Path.GetTempPath(), "drainplan-tests-" + Guid.NewGuid().ToString("N"));
        AppDomain.CurrentDomain.ProcessExit += (sender, e) =>
        {
            try
            {
                // A file still held open must not fail the process's exit, so an IOException
                // leaves the folder behind.
                Directory.Delete(root, true);
            }
            catch (IOException)
            {
            }
        };
        return root;
    }

    public static string NewFolder()
    {
        // A fresh folder per call, so tests never share files.
        string folder = Path.Combine(Root, Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return folder;
    }

    public static PlayerRun Start(string input, Action atEndOfInput = null, string dataRoot = null, string[] args = null, bool realTime = false)
    {
        PlayerRun run = new PlayerRun();
        // Without a given root each run gets an empty data folder, so no preferences or saves
        // carry over from another run.
        run.DataRoot = dataRoot ?? NewFolder();
        TextWriter output = Console.Out;
        TextWriter error = Console.Error;
        StringWriter captured = new StringWriter();
        Console.SetOut(captured);
        // Both streams go to one buffer, so messages and errors stay in the order they were
        // printed.
        Console.SetError(captured);
        try
        {
            PlayerOptions options = new PlayerOptions { DataRoot = run.DataRoot, AtEndOfInput = atEndOfInput, RealTime = realTime };
            run.ExitCode = Player.Run(new StringReader(input), args, options);
        }
        finally
        {
            Console.SetOut(output);
            Console.SetError(error);
        }
        run.Output = captured.ToString();
        // Copied, because the next run's engine reset would clear the shared list.
        run.Exceptions = new List<Exception>(Engine.Exceptions);
        return run;
    }
}
