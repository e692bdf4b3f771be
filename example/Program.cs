/*
 * Runs the commenter plug-in from the command line against one file. It applies the "--solution"
 * and "--settings" options, then opens the file and loads the plug-in. Each remaining argument is
 * replayed as a caret move, click, selection, typed character or key combination. Finally it
 * reports the hint count, the caret position and every collapsed block.
 */
using System;
using CR_Commenter;
using DevExpress.CodeRush.Core;

namespace Example
{
    /// <summary>
    /// Does the host's part and no more: loads the plug-in, opens the file (and a solution), runs
    /// the steps, each followed by idle, then saves the file.
    /// </summary>
    public static class Program
    {
        const string Usage = "usage: Example.exe <file> [--solution <file.sln>] [--settings <folder>] [step ...]\n" +
            "steps: a character to type, such as }\n" +
            "       a combination, such as Ctrl+6, Ctrl+Shift+3 or Ctrl+\\\n" +
            "       caret:<line>:<column>   puts the caret there\n" +
            "       click:<line>:<column>   clicks there\n" +
            "       select:<line>:<column>:<line>:<column>   selects from the first place to the caret at the second";

        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine(Usage);
                // Exit code 2 means bad usage; 0 is returned only after all steps ran and the file
                // was saved.
                return 2;
            }
            int next = 1;
            // args[0] is the file, so options start at index 1 and each takes the following
            // argument as its value; "a.cs --settings s Ctrl+6" leaves next at 3, and an unknown
            // "--" option is skipped together with its value.
            for (; next + 1 < args.Length && args[next].StartsWith("--"); next += 2)
            {
                if (args[next] == "--solution")
                    EditorHost.OpenSolution(args[next + 1]);
                else if (args[next] == "--settings")
                    EditorHost.SettingsFolder = args[next + 1];
            }
            EditorHost.OpenFile(args[0]);
            EditorHost.LoadPlugIn(new CommenterPlugIn());
            for (; next < args.Length; next++)
            {
                string step = args[next];
                // "caret:3:5" splits into three parts, while typing ":" alone splits into two
                // empty parts and falls through to the one-character case; a non-numeric line or
                // column makes int.Parse throw.
                string[] position = step.Split(':');
                if (position.Length == 3 && (position[0] == "caret" || position[0] == "click"))
                {
                    if (position[0] == "caret")
                        EditorHost.MoveCaret(int.Parse(position[1]), int.Parse(position[2]));
                    else
                        EditorHost.Click(int.Parse(position[1]), int.Parse(position[2]));
                }
                else if (position.Length == 5 && position[0] == "select")
                    EditorHost.Select(int.Parse(position[1]), int.Parse(position[2]), int.Parse(position[3]), int.Parse(position[4]));
                else if (step.Length == 1)
                    EditorHost.Type(step[0]);
                else if (step.Contains("+"))
                    EditorHost.Press(step);
                else
                {
                    // Returning here skips the save, so earlier steps leave the file on disk
                    // unchanged.
                    Console.Error.WriteLine("unknown step: " + step + "\n" + Usage);
                    return 2;
                }
            }
            EditorHost.ActiveDocument.Save();
            TextPoint caret = EditorHost.ActiveDocument.Selection.ActivePoint;
            Console.WriteLine("Hints shown: " + EditorHost.Hints.Count);
            Console.WriteLine("Caret: line " + caret.Line + ", column " + caret.LineCharOffset);
            foreach (string collapsed in EditorHost.Collapsed)
                Console.WriteLine("Collapsed: " + collapsed);
            return 0;
        }
    }
}
