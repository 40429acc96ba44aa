// The player: loads the scene built in code, runs the frames, and feeds the keyboard and mouse events read from its input.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("DrainPlan.Tests")]

namespace DrainPlanPlayer
{
    public sealed class PlayerOptions
    {
        // Folder of Application's data (persistent data, PlayerPrefs); null: DRAINPLAN_DATA, else the user's folder.
        public string DataRoot { get; set; }

        // Frames paced to real time, 60 a second (the interactive player); tests run the frames as fast as they go.
        public bool RealTime { get; set; }

        // Print each command as it is applied.
        public bool Echo { get; set; } = true;

        // Called when the input has ended, before the window is closed (the tests look at the scene there).
        public Action AtEndOfInput { get; set; }

        public static PlayerOptions Interactive()
        {
            return new PlayerOptions { RealTime = true, Echo = Console.IsInputRedirected };
        }
    }

    public static class Player
    {
        private const float FramesPerSecond = 60f;

        // Game time the frames go on after the input has ended and the window was closed, for the quit to go through.
        private const float CloseSeconds = 5f;

        // Game time from the start before the first input line is applied: the window is up and the start-up settled
        // (MenuManager clears the unsaved-changes flag half a second after it makes the drawing).
        private const float StartSeconds = 1f;

        private static Dictionary<FieldInfo, object> programStatics;

        // Runs the player until the application has quit (0) or the input has ended with the quit not gone through (1).
        public static int Run(TextReader input, string[] args, PlayerOptions options)
        {
            using (Session session = new Session(input, options))
            {
                return session.Run(args ?? new string[0]);
            }
        }

        // Calls a public handler on a component, the argument converted to its parameter type; what it throws is logged
        // as Unity logs an exception of a UI event.
        internal static void Invoke(UnityEngine.Object target, string method, string argument)
        {
            MethodInfo chosen = null;
            object[] values = null;
            foreach (MethodInfo m in target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static))
            {
                if (m.Name != method)
                {
                    continue;
                }
                object[] converted = Arguments(m.GetParameters(), argument);
                if (converted != null)
                {
                    chosen = m;
                    values = converted;
                    break;
                }
            }
            if (chosen == null)
            {
                Console.Out.WriteLine("[player] " + target.GetType().Name + " has no public " + method + "(" + (argument == null ? "" : "with argument '" + argument + "'") + ")");
                return;
            }
            try
            {
                chosen.Invoke(chosen.IsStatic ? null : target, BindingFlags.DoNotWrapExceptions, null, values, CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                Engine.LogException(e);
            }
        }

        // The values for a handler's parameters from the one argument given (none: parameters with defaults only).
        internal static object[] Arguments(ParameterInfo[] parameters, string argument)
        {
            List<object> values = new List<object>();
            for (int i = 0; i < parameters.Length; i++)
            {
                if (i == 0 && argument != null)
                {
                    object value;
                    if (!TryConvert(argument, parameters[0].ParameterType, out value))
                    {
                        return null;
                    }
                    values.Add(value);
                }
                else if (parameters[i].HasDefaultValue)
                {
                    values.Add(parameters[i].DefaultValue);
                }
                else
                {
                    return null;
                }
            }
            if (argument != null && parameters.Length == 0)
            {
                return null;
            }
            return values.ToArray();
        }

        internal static bool TryConvert(string text, Type type, out object value)
        {
            value = null;
            if (type == typeof(string))
            {
                value = text;
                return true;
            }
            if (type == typeof(int) && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i))
            {
                value = i;
                return true;
            }
            if (type == typeof(float) && float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float f))
            {
                value = f;
                return true;
            }
            if (type == typeof(bool) && bool.TryParse(text, out bool b))
            {
                value = b;
                return true;
            }
            if (type.IsEnum && Enum.IsDefined(type, text))
            {
                value = Enum.Parse(type, text);
                return true;
            }
            // An object argument, as a button's persistent call holds one: that component on the active object of that name.
            if (typeof(Component).IsAssignableFrom(type) && (value = FindTarget(type.Name, text)) != null)
            {
                return true;
            }
            // A GameObject argument (a title block row): the active object of that name.
            if (type == typeof(GameObject) && FindTarget("Transform", text) is Component named)
            {
                value = named.gameObject;
                return true;
            }
            return false;
        }

        // The first active component of the named type, or the one on the active object of that name. A disabled script is
        // taken when no enabled one is there: Unity's events call a disabled script's handlers too (ZoomSlider disables itself).
        internal static Component FindTarget(string typeName, string objectName)
        {
            Type type = FindType(typeName);
            if (type == null)
            {
                return null;
            }
            Component disabled = null;
            foreach (GameObject go in Engine.objects.ToArray())
            {
                if (!go.Findable || (objectName != null && go.name != objectName))
                {
                    continue;
                }
                Component c = go.GetComponentOfType(type);
                if (c != null && (!(c is Behaviour behaviour) || behaviour.enabled))
                {
                    return c;
                }
                disabled = disabled ?? c;
            }
            return disabled;
        }

        // A call on an object itself (GameObject.SetActive): the scene object of that name under a shown parent, shown or hidden.
        internal static GameObject FindObject(string name)
        {
            return Array.Find(Engine.objects.ToArray(),
                go => go.name == name && go.InScene && (go.transform.parent == null || go.transform.parent.gameObject.activeInHierarchy));
        }

        internal static Type FindType(string name)
        {
            foreach (Assembly a in new[] { typeof(MenuManager).Assembly, typeof(Player).Assembly, typeof(Button).Assembly })
            {
                foreach (Type t in a.GetTypes())
                {
                    if (t.Name == name && typeof(Component).IsAssignableFrom(t))
                    {
                        return t;
                    }
                }
            }
            return null;
        }

        // A fresh process for each run in one process (the tests): the program's static fields go back to their first values.
        private static void ResetProgramStatics()
        {
            Assembly program = typeof(MenuManager).Assembly;
            const BindingFlags Statics = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            if (programStatics == null)
            {
                programStatics = new Dictionary<FieldInfo, object>();
                foreach (Type t in program.GetTypes())
                {
                    if (t.IsGenericTypeDefinition)
                    {
                        continue;
                    }
                    foreach (FieldInfo f in t.GetFields(Statics))
                    {
                        if (!f.IsLiteral && !f.IsInitOnly && (f.FieldType.IsValueType || f.FieldType == typeof(string)
                            || typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType)))
                        {
                            programStatics[f] = f.GetValue(null);
                        }
                    }
                }
                return;
            }
            foreach (KeyValuePair<FieldInfo, object> pair in programStatics)
            {
                pair.Key.SetValue(null, pair.Value);
            }
        }

        private static void ClearQuitHandlers()
        {
            FieldInfo handlers = typeof(Application).GetField("wantsToQuit", BindingFlags.Static | BindingFlags.NonPublic);
            if (handlers != null)
            {
                handlers.SetValue(null, null);
            }
        }

        // One run: the input, the device state between frames, the close at the end of the input.
        private sealed class Session : IDisposable
        {
            private readonly PlayerOptions options;
            private readonly LineQueue lines;
            private readonly List<KeyCode> releaseKeys = new List<KeyCode>();
            private readonly List<int> releaseButtons = new List<int>();
            private readonly Stopwatch clock = new Stopwatch();
            private float waitUntil;
            private bool closing;
            private float closeStart;
            private long frames;
            private string shownToast = "";

            // What a type command has still to type: one character a frame, as a keyboard sends them.
            private string typing = "";

            internal Session(TextReader input, PlayerOptions options)
            {
                this.options = options;
                lines = new LineQueue(input, ReferenceEquals(input, Console.In));
            }

            internal int Run(string[] args)
            {
                Engine.Reset();
                ResetProgramStatics();
                ClearQuitHandlers();
                Application.DataRoot = options.DataRoot ?? Application.DefaultDataRoot();
                PlayerPrefs.Reload();
                SFB.StandaloneFileBrowser.AnswerSource = lines.NextBlocking;
                PassDrawingArgument(args);

                Console.Out.WriteLine("[player] DrainPlan: loading the scene (data folder " + Application.DataRoot + ")");
                if (lines.FromTerminal)
                {
                    Console.Out.WriteLine("[player] one command a line ('help' lists them); the end of the input (Ctrl+D) closes the window.");
                }
                Engine.LoadScene(Scene.Build);
                Engine.InvokeRuntimeInitializeMethods(typeof(MenuManager).Assembly);
                clock.Start();
                Engine.Run(Feed);
                if (Engine.HasQuit)
                {
                    Console.Out.WriteLine("[player] the application has quit.");
                    return 0;
                }
                Console.Out.WriteLine("[player] stopped: the input has ended and the quit did not go through.");
                return 1;
            }

            // The drawing path for MenuManager.HandleCommandLineArguments: it reads the process's own command line, where
            // `dotnet run --project player -- X` puts X; when run otherwise (in a test), the path goes by PlayerPrefs.
            private static void PassDrawingArgument(string[] args)
            {
                if (args.Length == 0 || string.IsNullOrEmpty(args[0]))
                {
                    return;
                }
                if (!File.Exists(args[0]))
                {
                    Console.Out.WriteLine("[player] no such drawing: " + args[0]);
                }
                string[] processArgs = Environment.GetCommandLineArgs();
                if (processArgs.Length < 2 || processArgs[1] != args[0])
                {
                    PlayerPrefs.SetString("PendingFilePath", Path.GetFullPath(args[0]));
                }
            }

            // Called before each frame: releases what the last frame pressed, then applies the next input line.
            private bool Feed()
            {
                Graphic.RebuildDirty();
                ShowToast();
                Pace();
                foreach (KeyCode k in releaseKeys)
                {
                    InputDevice.ReleaseKey(k);
                }
                releaseKeys.Clear();
                foreach (int b in releaseButtons)
                {
                    InputDevice.ReleaseMouseButton(b);
                }
                // A click's release frame takes no line: a person cannot type in the frame they let the button go.
                bool clickReleased = releaseButtons.Count > 0;
                releaseButtons.Clear();

                if (closing)
                {
                    return Time.time - closeStart < CloseSeconds;
                }
                if (clickReleased)
                {
                    return true;
                }
                // The window takes input once it is up and its start-up has settled.
                if (Time.time < StartSeconds - 1e-5f || Time.time < waitUntil - 1e-5f)
                {
                    return true;
                }
                if (typing.Length > 0)
                {
                    TypeNext();
                    return true;
                }
                while (true)
                {
                    string line;
                    if (!lines.TryNext(out line))
                    {
                        if (lines.Ended)
                        {
                            options.AtEndOfInput?.Invoke();
                            Close();
                        }
                        return true;
                    }
                    if (line.Trim().Equals("help", StringComparison.OrdinalIgnoreCase))
                    {
                        Console.Out.WriteLine(InputCommand.Reference);
                        continue;
                    }
                    InputCommand command;
                    try
                    {
                        command = InputCommand.Parse(line);
                    }
                    catch (FormatException e)
                    {
                        Console.Out.WriteLine("[player] " + e.Message + ": " + line.Trim());
                        continue;
                    }
                    if (command == null)
                    {
                        continue;
                    }
                    if (options.Echo)
                    {
                        Console.Out.WriteLine("> " + line.Trim());
                    }
                    Apply(command);
                    return true;
                }
            }

            // The screen in words: each toast (MessagePromptScript) as it appears.
            private void ShowToast()
            {
                MessagePromptScript prompts = (MessagePromptScript)Scene.Objects[typeof(MessagePromptScript)];
                string toast = prompts.MessagePrompt.activeSelf ? prompts.prompt.text : "";
                if (toast != shownToast && toast.Length > 0)
                {
                    Console.Out.WriteLine("[toast] " + toast.Replace("<b>", "").Replace("</b>", ""));
                }
                shownToast = toast;
            }

            private void Apply(InputCommand c)
            {
                if (c.Kind == CommandKind.Move || c.Kind == CommandKind.Down || c.Kind == CommandKind.Up || c.Kind == CommandKind.Click)
                {
                    PointerInputModule.InWindow = true;
                    InputDevice.SetMousePosition(c.X, c.Y);
                }
                switch (c.Kind)
                {
                    case CommandKind.Key:
                        foreach (KeyCode k in c.Keys)
                        {
                            InputDevice.PressKey(k);
                            releaseKeys.Add(k);
                        }
                        KeyIntoField(c.Keys[c.Keys.Length - 1]);
                        break;
                    case CommandKind.Type:
                        if (TMP_InputField.Focused != null)
                        {
                            typing = c.Text;
                            TypeNext();
                        }
                        else
                        {
                            Console.Out.WriteLine("[player] type: no input field has the focus");
                        }
                        break;
                    case CommandKind.Down:
                        InputDevice.PressMouseButton(c.Button);
                        break;
                    case CommandKind.Up:
                        InputDevice.ReleaseMouseButton(c.Button);
                        break;
                    case CommandKind.Click:
                        InputDevice.PressMouseButton(c.Button);
                        releaseButtons.Add(c.Button);
                        break;
                    case CommandKind.Scroll:
                        InputDevice.Scroll(c.Amount);
                        break;
                    case CommandKind.Wait:
                        waitUntil = Time.time + c.Amount;
                        break;
                    case CommandKind.Close:
                        Quit();
                        break;
                    case CommandKind.Resize:
                        Engine.SetScreenSize((int)c.X, (int)c.Y);
                        break;
                    case CommandKind.Press:
                        UnityEngine.Object target = c.TypeName == "GameObject" ? FindObject(c.ObjectName) : FindTarget(c.TypeName, c.ObjectName);
                        if (target == null)
                        {
                            Console.Out.WriteLine("[player] press: no active " + c.TypeName + (c.ObjectName != null ? " on an object named " + c.ObjectName : ""));
                        }
                        else
                        {
                            Invoke(target, c.Method, c.Text);
                        }
                        break;
                }
            }

            // The next character into the focused field (the rest is dropped once no field has the focus).
            private void TypeNext()
            {
                TMP_InputField field = TMP_InputField.Focused;
                if (field == null || typing.Length == 0)
                {
                    typing = "";
                    return;
                }
                field.TypeText(typing.Substring(0, 1));
                typing = typing.Substring(1);
            }

            // Keys that act on the focused input field: Return submits, Backspace deletes.
            private static void KeyIntoField(KeyCode key)
            {
                TMP_InputField field = TMP_InputField.Focused;
                if (field == null)
                {
                    return;
                }
                if (key == KeyCode.Return)
                {
                    field.Submit();
                }
                else if (key == KeyCode.Backspace)
                {
                    field.TypeText("\b");
                }
            }

            // The end of the input closes the window: Application.Quit, then the frames go on a bounded time.
            private void Close()
            {
                closing = true;
                closeStart = Time.time;
                Console.Out.WriteLine("[player] the input has ended: closing the window.");
                Quit();
            }

            private static void Quit()
            {
                try
                {
                    Application.Quit();
                }
                catch (Exception e)
                {
                    Engine.LogException(e);
                }
            }

            private void Pace()
            {
                frames++;
                if (!options.RealTime)
                {
                    return;
                }
                long due = (long)(frames * 1000 / FramesPerSecond);
                long ahead = due - clock.ElapsedMilliseconds;
                if (ahead > 0)
                {
                    Thread.Sleep((int)ahead);
                }
            }

            public void Dispose()
            {
                SFB.StandaloneFileBrowser.AnswerSource = null;
            }
        }
    }

    // The input's lines. A console's lines are read on a background thread, so frames go on while the user types;
    // other readers (a test's text) are read as the frames ask.
    internal sealed class LineQueue
    {
        private readonly TextReader reader;
        private readonly BlockingCollection<string> queue;
        private bool ended;

        // Lines typed by a user at a terminal.
        internal bool FromTerminal
        {
            get { return queue != null && !Console.IsInputRedirected; }
        }

        internal LineQueue(TextReader reader, bool background)
        {
            this.reader = reader;
            if (background)
            {
                queue = new BlockingCollection<string>();
                Thread thread = new Thread(() =>
                {
                    try
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            queue.Add(line);
                        }
                    }
                    catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
                    {
                    }
                    finally
                    {
                        try
                        {
                            queue.CompleteAdding();
                        }
                        catch (ObjectDisposedException)
                        {
                        }
                    }
                });
                thread.IsBackground = true;
                thread.Name = "player input";
                thread.Start();
            }
        }

        // True once the input has ended and every line has been taken.
        internal bool Ended
        {
            get { return queue != null ? queue.IsCompleted : ended; }
        }

        // The next line if one is there now.
        internal bool TryNext(out string line)
        {
            if (queue != null)
            {
                return queue.TryTake(out line);
            }
            line = ended ? null : reader.ReadLine();
            ended = line == null;
            return line != null;
        }

        // The next line, waiting for it (a file dialog's answer); null at the end of the input.
        internal string NextBlocking()
        {
            if (queue != null)
            {
                try
                {
                    return queue.Take();
                }
                catch (InvalidOperationException)
                {
                    return null;
                }
            }
            string line;
            return TryNext(out line) ? line : null;
        }
    }
}
