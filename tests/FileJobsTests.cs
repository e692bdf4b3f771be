/*
 * Checks the file-wide jobs through their hotkeys. Ctrl+8 writes or rewrites a header of five
 * comment lines and a blank line, in the comment style of the file's language. Ctrl+\ squeezes a
 * whole file into one line without comments. The last test shows that these options come from
 * storage and that a moved hotkey works after the host reports the change.
 */
using System;
using DevExpress.CodeRush.Core;
using Xunit;

namespace CR_Commenter.Tests
{
    /// <summary>The jobs on a whole file: the header (Ctrl+8), the compact code (Ctrl+\) and the
    /// options that switch them.</summary>
    public class FileJobsTests : HostTest
    {
        /// <summary>
        /// Twelve CRLF-ended lines. The header reports 13 lines for it, one more than its line
        /// breaks, and gives Source.Length as its size.
        /// </summary>
        const string Source = "using System;\r\n\r\nnamespace Demo\r\n{\r\n\tpublic class Calculator\r\n\t{\r\n\t\tpublic int Add(int first, int second)\r\n\t\t{\r\n\t\t\treturn first + second; // sum\r\n\t\t}\r\n\t}\r\n}\r\n";

        [Fact]
        public void HeaderIsWrittenFromTheTemplateAndKeepsTheCaretOnItsLine()
        {
            Open("Calculator.cs", Source, 7, 3);
            EditorHost.Press("Ctrl+8");
            string[] lines = TextLines;
            Assert.Equal("// File: Calculator.cs, Project: ", lines[0]);
            Assert.Equal("// Path: " + Folder + ", Lines: 13, Size: " + Source.Length + " Bytes", lines[1]);
            Assert.StartsWith("// Creation date: " + DateTime.Now.ToShortDateString(), lines[2]);
            Assert.StartsWith("// Last modified: " + DateTime.Now.ToShortDateString(), lines[3]);
            Assert.Equal("// Namespace: Demo, Class: Calculator", lines[4]);
            Assert.Equal("", lines[5]);
            Assert.Equal(Source, Text.Substring(Text.IndexOf("using")));
            Assert.Equal(13, EditorHost.ActiveDocument.Selection.ActivePoint.Line);

            // A second Ctrl+8 replaces the header instead of stacking another, and it keeps the
            // creation date.
            EditorHost.Press("Ctrl+8");
            Assert.Equal(lines.Length, TextLines.Length);
            Assert.Equal(lines[2], TextLines[2]);

            // A creation date already in a header is kept, not replaced by today's.
            Open("Old.cs", Lines("// File: Old.cs", "// Path: ", "// Creation date: 1/2/2003", "// Last modified: ", "// Namespace: ", "", "class Old", "{", "}"));
            EditorHost.Press("Ctrl+8");
            Assert.Equal("// Creation date: 1/2/2003", TextLines[2]);
            // A file whose opening comments are not in header form gets a new header with today's
            // creation date, and its own comments stay below the header's blank line.
            System.IO.File.WriteAllText(System.IO.Path.Combine(Folder, "New.cs"), "// New file\r\n// by hand\r\nclass New\r\n{\r\n}\r\n");
            EditorHost.OpenFile(System.IO.Path.Combine(Folder, "New.cs"));
            EditorHost.Press("Ctrl+8");
            Assert.StartsWith("// Creation date: " + DateTime.Now.ToShortDateString(), TextLines[2]);
            Assert.Equal(Lines("", "// New file", "// by hand", "class New"), Lines(TextLines[5], TextLines[6], TextLines[7], TextLines[8]));
        }

        [Fact]
        public void PythonHeaderUsesHashComments()
        {
            // The .py file gets # comments. With no namespace or class both fields stay empty, and
            // the code starts at index 6, after the header and its blank line.
            Open("script.py", "print(1)\r\n");
            EditorHost.Press("Ctrl+8");
            string[] lines = TextLines;
            Assert.Equal("# File: script.py, Project: ", lines[0]);
            Assert.Equal("# Namespace: , Class: ", lines[4]);
            Assert.Equal("print(1)", lines[6]);
        }

        [Fact]
        public void CompactCodeReplacesTheWholeFile()
        {
            // The block comments at the top and the trailing // sum comment are all dropped.
            Open("Calculator.cs", "/*\r\n * Demo\r\n */\r\n/* Licence: MIT */\r\n" + Source.TrimEnd());
            EditorHost.Press("Ctrl+\\");
            // Line breaks and indentation go, and spaces around + and after the comma are removed.
            // Spaces stay around opening braces and before the first closing brace, and the
            // closing braces run together.
            Assert.Equal("using System;namespace Demo { public class Calculator { public int Add(int first,int second) { return first+second; }}}", Text);
        }

        [Fact]
        public void OptionsFromTheStorageSwitchHotkeysOffAndAreReadAgainWhenChanged()
        {
            // With the job switched off, Ctrl+\ leaves the text unchanged.
            Settings("ObfuscateWholeFile=False");
            Open("Calculator.cs", Source);
            EditorHost.Press("Ctrl+\\");
            Assert.Equal(Source, Text);

            // Moving the job to Ctrl+- takes effect after ChangeOptions, and from then on the old
            // Ctrl+\ does nothing.
            Settings("ObfuscateWholeFile=True", "ObfuscateWholeFile_Hotkey=-");
            EditorHost.ChangeOptions();
            EditorHost.Press("Ctrl+\\");
            Assert.Equal(Source, Text);
            EditorHost.Press("Ctrl+-");
            Assert.StartsWith("using System;namespace Demo", Text);
        }
    }
}
