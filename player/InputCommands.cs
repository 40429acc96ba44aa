// The player's keyboard and mouse: one event a line of standard input (see InputCommand.Reference).
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace DrainPlanPlayer
{
    /// <summary>
    /// One value for each verb Parse accepts (down, up and click share one case). The kind decides
    /// which of InputCommand's other properties Parse fills; the rest keep their defaults of null
    /// or 0.
    /// </summary>
    public enum CommandKind
    {
        Key,
        Type,
        Move,
        Down,
        Up,
        Click,
        Scroll,
        Wait,
        Press,
        Close,
        Resize
    }

    // One line of input, parsed.
    public sealed class InputCommand
    {
        /// <summary>
        /// Help text with one line for each verb. Parse enforces the argument counts shown here,
        /// for example exactly three for down, up and click.
        /// </summary>
        public const string Reference =
            "key [Mod+]*KEY          press keys together for one frame (key LeftControl+S, key Return, key Delete)\n" +
            "type TEXT               type into the focused input field, one character a frame\n" +
            "move X Y                move the mouse to a screen point (pixels, 0 0 = bottom left)\n" +
            "down B X Y / up B X Y   mouse button B (0 or left, 1 or right, 2 or middle) down / up at a screen point\n" +
            "click B X Y             down, then up in the next frame\n" +
            "scroll D                scroll wheel by D (positive = up)\n" +
            "wait SECONDS            frames go on for that much game time\n" +
            "press TYPE.METHOD [ARGUMENT] [@OBJECT]\n" +
            "                        the press of a scene button or event trigger: calls that public handler on the first\n" +
            "                        active TYPE, or on the one on the object named OBJECT (TYPE GameObject: that object itself)\n" +
            "resize W H              resize the window to W x H pixels\n" +
            "close                   close the window (Application.Quit), as its close button does\n" +
            "# comment               (and blank lines) skipped\n" +
            "A file dialog takes the next line as its answer (an empty line cancels). The end of the input closes the window too.";

        /// <summary>
        /// Checked before the KeyCode enum, ignoring case, so "ctrl", "CTRL" and "Control" all give
        /// LeftControl. Names not found here fall through to the later steps of ParseKey.
        /// </summary>
        private static readonly Dictionary<string, KeyCode> KeyAliases = new Dictionary<string, KeyCode>(StringComparer.OrdinalIgnoreCase)
        {
            ["Ctrl"] = KeyCode.LeftControl,
            ["Control"] = KeyCode.LeftControl,
            ["Shift"] = KeyCode.LeftShift,
            ["Alt"] = KeyCode.LeftAlt,
            ["Cmd"] = KeyCode.LeftCommand,
            ["Command"] = KeyCode.LeftCommand,
            ["Enter"] = KeyCode.Return,
            ["Esc"] = KeyCode.Escape,
            ["Del"] = KeyCode.Delete,
            ["Up"] = KeyCode.UpArrow,
            ["Down"] = KeyCode.DownArrow,
            ["Left"] = KeyCode.LeftArrow,
            ["Right"] = KeyCode.RightArrow,
        };

        /// <summary>
        /// Parse sets it for every command it returns. Until then it holds the enum's first value,
        /// Key.
        /// </summary>
        public CommandKind Kind { get; private set; }

        // Key: the keys pressed together (modifiers first).
        public KeyCode[] Keys { get; private set; }

        // Type: the text; Press: the argument (null when none).
        public string Text { get; private set; }

        /// <summary>
        /// Down, Up and Click only: 0, 1 or 2, as mapped by MouseButton.
        /// </summary>
        public int Button { get; private set; }

        /// <summary>
        /// Move, Down, Up and Click: the screen x coordinate. Resize: the width.
        /// </summary>
        public float X { get; private set; }

        /// <summary>
        /// Move, Down, Up and Click: the screen y coordinate. Resize: the height.
        /// </summary>
        public float Y { get; private set; }

        // Scroll: the amount; Wait: the seconds.
        public float Amount { get; private set; }

        // Press: TYPE, METHOD and OBJECT (null when none).
        public string TypeName { get; private set; }

        /// <summary>
        /// The part of the target after its last dot.
        /// </summary>
        public string Method { get; private set; }

        public string ObjectName { get; private set; }

        // Null for a blank line or a comment; a FormatException says what is wrong with any other line.
        public static InputCommand Parse(string line)
        {
            // A null line is handled as a blank one.
            string text = (line ?? "").Trim();
            // A '#' counts only as the first character after trimming; one later in the line stays
            // part of the command.
            if (text.Length == 0 || text.StartsWith("#", StringComparison.Ordinal))
            {
                return null;
            }
            int space = text.IndexOf(' ');
            // Lowercased, so "KEY Return" and "key Return" parse alike.
            string verb = (space < 0 ? text : text.Substring(0, space)).ToLowerInvariant();
            string rest = space < 0 ? "" : text.Substring(space + 1).Trim();
            // A null separator splits on any whitespace, dropping empties, so "move  10   20"
            // still gives two arguments.
            string[] args = rest.Length == 0 ? new string[0] : rest.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            InputCommand c = new InputCommand();
            switch (verb)
            {
                case "key":
                    // The key combination must be a single token: "key Ctrl + S" has three
                    // arguments and fails here.
                    Expect(args.Length == 1, "key [Mod+]*KEY");
                    c.Kind = CommandKind.Key;
                    c.Keys = ParseKeys(args[0]);
                    break;
                case "type":
                    // Text is read from the raw line rather than from text or args. For example,
                    // "type  a b " gives " a b ".
                    c.Kind = CommandKind.Type;
                    // The text as typed, spaces included (only the one space after the verb is dropped).
                    c.Text = line.TrimStart().Length > 5 ? line.TrimStart().Substring(5).TrimEnd('\r', '\n') : "";
                    break;
                case "move":
                    Expect(args.Length == 2, "move X Y");
                    c.Kind = CommandKind.Move;
                    c.X = Number(args[0]);
                    c.Y = Number(args[1]);
                    break;
                case "down":
                case "up":
                case "click":
                    Expect(args.Length == 3, verb + " B X Y");
                    // Any verb that reached this case and is neither down nor up is click.
                    c.Kind = verb == "down" ? CommandKind.Down : verb == "up" ? CommandKind.Up : CommandKind.Click;
                    c.Button = MouseButton(args[0]);
                    c.X = Number(args[1]);
                    c.Y = Number(args[2]);
                    break;
                case "scroll":
                    Expect(args.Length == 1, "scroll D");
                    c.Kind = CommandKind.Scroll;
                    c.Amount = Number(args[0]);
                    break;
                case "wait":
                    Expect(args.Length == 1, "wait SECONDS");
                    c.Kind = CommandKind.Wait;
                    c.Amount = Number(args[0]);
                    // Checked after Number, so a non-number is reported as such first. A wait of 0
                    // is accepted.
                    Expect(c.Amount >= 0f, "wait SECONDS (not negative)");
                    break;
                case "press":
                    // Gets the whole rest rather than args, because a quoted argument may contain
                    // spaces.
                    ParsePress(c, rest);
                    break;
                case "resize":
                    Expect(args.Length == 2, "resize W H");
                    c.Kind = CommandKind.Resize;
                    c.X = Number(args[0]);
                    c.Y = Number(args[1]);
                    break;
                case "close":
                    Expect(args.Length == 0, "close");
                    c.Kind = CommandKind.Close;
                    break;
                default:
                    // The message shows the verb already lowercased.
                    throw new FormatException("unknown command '" + verb + "'");
            }
            return c;
        }

        private static void ParsePress(InputCommand c, string rest)
        {
            c.Kind = CommandKind.Press;
            // The last " @" splits off the object, so an earlier " @" inside the argument stays in
            // the argument.
            int at = rest.LastIndexOf(" @", StringComparison.Ordinal);
            if (rest.StartsWith("@", StringComparison.Ordinal))
            {
                // A rest starting with '@' is kept whole as the target, so it fails the
                // TYPE.METHOD check below.
                at = -1;
            }
            if (at >= 0)
            {
                c.ObjectName = rest.Substring(at + 2).Trim();
                rest = rest.Substring(0, at).Trim();
                Expect(c.ObjectName.Length > 0, "press TYPE.METHOD [ARGUMENT] [@OBJECT]");
            }
            int space = rest.IndexOf(' ');
            string target = space < 0 ? rest : rest.Substring(0, space);
            string argument = space < 0 ? "" : rest.Substring(space + 1).Trim();
            // The last dot splits type from method, so "A.B.C" gives type "A.B" and method "C".
            // The check that follows rejects ".M", "T." and a target with no dot.
            int dot = target.LastIndexOf('.');
            Expect(dot > 0 && dot < target.Length - 1, "press TYPE.METHOD [ARGUMENT] [@OBJECT]");
            c.TypeName = target.Substring(0, dot);
            c.Method = target.Substring(dot + 1);
            // Quotes are stripped only when present at both ends. Two quotes alone give an empty
            // argument rather than null.
            if (argument.Length >= 2 && argument[0] == '"' && argument[argument.Length - 1] == '"')
            {
                argument = argument.Substring(1, argument.Length - 2);
            }
            else if (argument.Length == 0)
            {
                argument = null;
            }
            c.Text = argument;
        }

        public static KeyCode[] ParseKeys(string keys)
        {
            List<KeyCode> list = new List<KeyCode>();
            // Parts keep their written order. An empty part, as in "Ctrl+", reaches ParseKey as ""
            // and throws.
            foreach (string name in keys.Split('+'))
            {
                list.Add(ParseKey(name.Trim()));
            }
            return list.ToArray();
        }

        public static KeyCode ParseKey(string name)
        {
            KeyCode key;
            if (KeyAliases.TryGetValue(name, out key))
            {
                return key;
            }
            // A single digit maps to the top-row key by offset: "7" gives Alpha0 + 7, or Alpha7.
            // This counts on Alpha0 to Alpha9 being consecutive in KeyCode.
            if (name.Length == 1 && char.IsDigit(name[0]))
            {
                return KeyCode.Alpha0 + (name[0] - '0');
            }
            // Names starting with a digit are refused because Enum.TryParse also accepts numeric
            // strings, which would give an underlying value rather than a named key. None is
            // refused as well.
            if (name.Length > 0 && !char.IsDigit(name[0]) && Enum.TryParse(name, true, out key) && key != KeyCode.None)
            {
                return key;
            }
            throw new FormatException("unknown key '" + name + "'");
        }

        private static int MouseButton(string b)
        {
            // Case-insensitive, so "Left" and "LEFT" both give 0.
            switch (b.ToLowerInvariant())
            {
                case "0":
                case "left":
                    return 0;
                case "1":
                case "right":
                    return 1;
                case "2":
                case "middle":
                    return 2;
                default:
                    throw new FormatException("unknown mouse button '" + b + "' (0/left, 1/right, 2/middle)");
            }
        }

        private static float Number(string s)
        {
            float value;
            // The invariant culture makes "1.5" parse the same under any locale.
            // NumberStyles.Float also allows a sign and an exponent, as in "-2.5" or "1e1".
            if (!float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                throw new FormatException("not a number: '" + s + "'");
            }
            return value;
        }

        /// <summary>
        /// Every parse error is a FormatException whose message starts "usage: ", so callers need
        /// to catch just one exception type.
        /// </summary>
        private static void Expect(bool ok, string usage)
        {
            if (!ok)
            {
                throw new FormatException("usage: " + usage);
            }
        }
    }
}
