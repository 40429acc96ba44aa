// Stand-in for StandaloneFileBrowser: file dialogs asked on the console, answered by a line of the player's input (only the members DrainPlan calls).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SFB
{
    public struct ExtensionFilter
    {
        internal string[] Extensions;

        // The filter's name is not shown: the prompt lists the extensions only.
        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Extensions = filterExtensions ?? new string[0];
        }
    }

    public static class StandaloneFileBrowser
    {
        // Where the dialog's answer comes from: one line, null (end of input) or an empty line cancels.
        internal static Func<string> AnswerSource = AnswerFromConsole;

        private static string AnswerFromConsole()
        {
            return Console.In.ReadLine();
        }

        public static string[] OpenFilePanel(string title, string directory, string extension, bool multiselect)
        {
            return OpenFilePanel(title, directory, Filters(extension), multiselect);
        }

        public static string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect)
        {
            ExtensionFilter[] filters = extensions ?? new ExtensionFilter[0];
            while (true)
            {
                string answer = Ask(title, null, filters);
                if (string.IsNullOrWhiteSpace(answer))
                {
                    return new string[0];
                }
                IEnumerable<string> chosen = multiselect ? answer.Split(';') : new[] { answer };
                string[] paths = chosen.Select(p => p.Trim().Trim('"')).Where(p => p.Length > 0).Select(p => FullPath(p, directory)).ToArray();
                string missing = paths.FirstOrDefault(p => !File.Exists(p));
                if (paths.Length > 0 && missing == null)
                {
                    return paths;
                }
                Console.Out.WriteLine("[file dialog] file not found: " + (missing ?? answer));
            }
        }

        public static string SaveFilePanel(string title, string directory, string defaultName, ExtensionFilter[] extensions)
        {
            ExtensionFilter[] filters = extensions ?? new ExtensionFilter[0];
            string answer = Ask(title, defaultName, filters);
            if (string.IsNullOrWhiteSpace(answer))
            {
                return "";
            }
            string path = FullPath(answer.Trim().Trim('"'), directory);
            string defaultExtension = filters.SelectMany(f => f.Extensions ?? new string[0]).FirstOrDefault(e => !string.IsNullOrEmpty(e) && e != "*");
            if (string.IsNullOrEmpty(Path.GetExtension(path)) && defaultExtension != null)
            {
                path += "." + defaultExtension.TrimStart('.');
            }
            return path;
        }

        public static string SaveFilePanel(string title, string directory, string defaultName, string extension)
        {
            return SaveFilePanel(title, directory, defaultName, Filters(extension));
        }

        private static ExtensionFilter[] Filters(string extension)
        {
            if (string.IsNullOrEmpty(extension))
            {
                return new ExtensionFilter[0];
            }
            string[] list = extension.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(e => e.Trim()).ToArray();
            return new[] { new ExtensionFilter("", list) };
        }

        private static string Ask(string title, string defaultName, ExtensionFilter[] filters)
        {
            string extensions = string.Join(", ", filters.SelectMany(f => f.Extensions ?? new string[0]));
            string prompt = "[file dialog] " + title;
            if (extensions.Length > 0)
            {
                prompt += " (" + extensions + ")";
            }
            if (!string.IsNullOrEmpty(defaultName))
            {
                prompt += " [" + defaultName + "]";
            }
            Console.Out.Write(prompt + ": ");
            Console.Out.Flush();
            Func<string> source = AnswerSource;
            string answer = source == null ? null : source();
            if (source != AnswerFromConsole || Console.IsInputRedirected)
            {
                Console.Out.WriteLine(answer ?? "");
            }
            return answer;
        }

        private static string FullPath(string path, string directory)
        {
            if (path.StartsWith("~/", StringComparison.Ordinal))
            {
                path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), path.Substring(2));
            }
            if (!Path.IsPathRooted(path) && !string.IsNullOrEmpty(directory))
            {
                path = Path.Combine(directory, path);
            }
            return Path.GetFullPath(path);
        }
    }
}
