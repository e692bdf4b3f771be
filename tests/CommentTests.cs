using System;
using DevExpress.CodeRush.Core;
using Xunit;

namespace CR_Commenter.Tests
{
    /// <summary>Closing-brace labels, XML doc comments and the using directives region.</summary>
    public class CommentTests : HostTest
    {
        /// <summary>
        /// Input shared by most tests: plain // comments above the class, a field, a constructor, a
        /// property with a get block, and a method with if, else if, else and foreach blocks, with
        /// every closing brace bare and the usings out of alphabetical order. The Replace calls
        /// below search for CRLF, so they rely on Lines joining with it.
        /// </summary>
        static readonly string Store = Lines(
            "using System.Collections.Generic;",
            "using System;",
            "",
            "namespace Demo.Shapes",
            "{",
            "\t// Keeps the shapes",
            "\t// that were drawn.",
            "\tpublic class ShapeStore",
            "\t{",
            "\t\tprivate int count;",
            "",
            "\t\tpublic ShapeStore(int capacity)",
            "\t\t{",
            "\t\t\tcount = capacity;",
            "\t\t}",
            "",
            "\t\tpublic int Count",
            "\t\t{",
            "\t\t\tget",
            "\t\t\t{",
            "\t\t\t\treturn count;",
            "\t\t\t}",
            "\t\t}",
            "",
            "\t\t[Obsolete(\"Use Add\")]",
            "\t\tpublic void Store(string name, int size)",
            "\t\t{",
            "\t\t\tif (size > 10)",
            "\t\t\t{",
            "\t\t\t\tcount++;",
            "\t\t\t}",
            "\t\t\telse if (size > 5)",
            "\t\t\t{",
            "\t\t\t\tcount--;",
            "\t\t\t}",
            "\t\t\telse",
            "\t\t\t{",
            "\t\t\t\tforeach (char letter in name)",
            "\t\t\t\t{",
            "\t\t\t\t\tcount += letter;",
            "\t\t\t\t}",
            "\t\t\t}",
            "\t\t}",
            "\t}",
            "}",
            "");

        /// <summary>
        /// Expected form of Store from the namespace line to the class brace. The two // lines
        /// become one summary. The field, constructor and method get summaries made from their
        /// names, with the constructor's name split into words after Create, and the property gets
        /// none. Every closing brace is labelled, and the constructor and Store labels list only
        /// their parameter names.
        /// </summary>
        static readonly string Labelled = Lines(
            "namespace Demo.Shapes",
            "{",
            "\t/// <summary>",
            "\t/// Keeps the shapes",
            "\t/// that were drawn.",
            "\t/// </summary>",
            "\tpublic class ShapeStore",
            "\t{",
            "\t\t/// <summary>",
            "\t\t/// count",
            "\t\t/// </summary>",
            "\t\tprivate int count;",
            "",
            "\t\t/// <summary>",
            "\t\t/// Create Shape Store",
            "\t\t/// </summary>",
            "\t\tpublic ShapeStore(int capacity)",
            "\t\t{",
            "\t\t\tcount = capacity;",
            "\t\t} // ShapeStore(capacity)",
            "",
            "\t\tpublic int Count",
            "\t\t{",
            "\t\t\tget",
            "\t\t\t{",
            "\t\t\t\treturn count;",
            "\t\t\t} // get",
            "\t\t} // Count",
            "",
            "\t\t/// <summary>",
            "\t\t/// Store",
            "\t\t/// </summary>",
            "\t\t[Obsolete(\"Use Add\")]",
            "\t\tpublic void Store(string name, int size)",
            "\t\t{",
            "\t\t\tif (size > 10)",
            "\t\t\t{",
            "\t\t\t\tcount++;",
            "\t\t\t} // if",
            "\t\t\telse if (size > 5)",
            "\t\t\t{",
            "\t\t\t\tcount--;",
            "\t\t\t} // else if",
            "\t\t\telse",
            "\t\t\t{",
            "\t\t\t\tforeach (char letter in name)",
            "\t\t\t\t{",
            "\t\t\t\t\tcount += letter;",
            "\t\t\t\t} // foreach",
            "\t\t\t} // else",
            "\t\t} // Store(name, size)",
            "\t} // class ShapeStore",
            "");

        [Fact]
        public void TypedBraceLabelsTheClassAndWritesXmlCommentsAndHeader()
        {
            Open("ShapeStore.cs", Store.Replace("\t\t}\r\n\t}\r\n}", "\t\t}\r\n\t\r\n}"), 44, 2);
            EditorHost.Type('}');
            // Besides the labels, the typed brace puts a file header at the top and shows a hint.
            Assert.StartsWith("// File: ShapeStore.cs", Text);
            Assert.Contains(Labelled, Text);
            Assert.Contains("Adding comment", EditorHost.Hints);
        }

        [Fact]
        public void CtrlOneLabelsTheBlockAtTheCaretOrItsParentEndingNearby()
        {
            Open("ShapeStore.cs", Store, 40, 6);
            EditorHost.Press("Ctrl+1");
            string[] lines = TextLines;
            Assert.Equal(new[] { "\t\t\t\t} // foreach", "\t\t\t} // else", "\t\t}" }, new[] { lines[46], lines[47], lines[48] });
            Assert.Equal("\t\t\t}", lines[36]);

            Settings("OnlyMethodParameters=False");
            Open("Loop.cs", Lines("class Loop", "{", "\tvoid Run(int size)", "\t{", "\t\tfor", "\t\t\t(int i = 0; i < size; i++)", "\t\t{", "\t\t\tsize++;", "\t\t}", "\t}", "}"), 8, 4);
            EditorHost.Press("Ctrl+1");
            // The label is only the keyword, with nothing of the header's second line, and the
            // CRLF after it rules out any longer text.
            Assert.Contains("\t\t} // for\r\n", Text);
        }

        [Fact]
        public void CtrlSixUpdatesTheWholeFileAndGathersTheUsingsInARegion()
        {
            WaitForEarlierRegionNamesToBeForgotten();
            Open("ShapeStore.cs", Store, 3, 1);
            EditorHost.Press("Ctrl+6");
            // Ctrl+6 sorts the usings, putting System ahead of System.Collections.Generic, and
            // wraps them in a Using directives region between blank lines. It applies every change
            // of Labelled and also labels the namespace brace.
            Assert.Contains(Lines("", "#region Using directives", "using System;", "using System.Collections.Generic;", "#endregion", "", Labelled) + "} // namespace Demo.Shapes\r\n", Text);
            // The new region is left collapsed.
            Assert.Equal(new[] { "Using directives" }, EditorHost.Collapsed);
            // A second Ctrl+6 must leave everything from the region down unchanged, so it adds no
            // second region, label or summary.
            string text = Text.Substring(Text.IndexOf("#region"));
            EditorHost.Press("Ctrl+6");
            Assert.Equal(text, Text.Substring(Text.IndexOf("#region")));

            // An alias split over two lines is joined onto one line and, though N sorts before S,
            // placed after the plain using.
            Open("ShapeStore.cs", Store.Replace("using System;", "using Names =\r\n\tSystem.Collections.Generic.List<string>;"), 3, 1);
            EditorHost.Press("Ctrl+6");
            Assert.Contains(Lines("using System.Collections.Generic;", "using Names = System.Collections.Generic.List<string>;", "#endregion"), Text);
        }

        [Fact]
        public void CtrlZeroTakesTheLabelsAway()
        {
            // Starting from fully labelled text, Ctrl+0 strips every closing-brace label but
            // leaves the XML comments.
            Open("ShapeStore.cs", Labelled, 2, 1);
            EditorHost.Press("Ctrl+0");
            Assert.DoesNotContain("} //", Text);
            Assert.Contains("/// Create Shape Store", Text);
        }

        [Fact]
        public void BraceInScriptIsLabelledFromTheTextAndShortSectionsStayBare()
        {
            string script = Lines("function add(a, b)", "{", "\tif (a > b)", "\t{", "\t\treturn a;", "\t", "\treturn b;", "}", "");
            Open("add.js", script, 6, 2);
            EditorHost.Type('}');
            // In a script the label repeats the if line with its condition, unlike the bare if
            // label in C#.
            Assert.Contains(Lines("\t\treturn a;", "\t} // if (a > b)", "\treturn b;"), Text);

            // With the lower limit on, the same if block, whose body is one line, gets no label.
            Settings("EnableSectionLengthLowerLimit=True");
            Open("add.js", script, 6, 2);
            EditorHost.Type('}');
            Assert.Contains(Lines("\t\treturn a;", "\t}", "\treturn b;"), Text);
        }

        [Fact]
        public void UserCommentStaysUnlessReplacingIsAllowed()
        {
            // The foreach brace carries a comment of its own before the command runs.
            string store = Store.Replace("\t\t\t\t}\r\n\t\t\t}", "\t\t\t\t} // each letter\r\n\t\t\t}");
            Open("ShapeStore.cs", store, 40, 6);
            EditorHost.Press("Ctrl+1");
            // By default that comment is replaced by the usual label.
            Assert.Contains("} // foreach", Text);

            Settings("AllowReplacingComments=False");
            Open("ShapeStore.cs", store, 40, 6);
            EditorHost.Press("Ctrl+1");
            // With replacing off, the own comment stays, while the bare else brace below it is
            // still labelled.
            Assert.Contains("} // each letter", Text);
            Assert.Contains("} // else", Text);
        }

        [Fact]
        public void ExistingXmlCommentGetsMissingParamTagsAndLosesStaleOnes()
        {
            Settings("AddXmlCommentParameters=True");
            Open("Finder.cs", Lines("class Finder", "{",
                "\t/// <summary>", "\t/// Finds a key", "\t/// </summary>",
                "\t/// <param name=\"key\">the key</param>", "\t/// <param name=\"old\">gone</param>",
                "\tpublic int Find(string key, int start)", "\t{", "\t\tint found = start;", "\t\tfound++;", "\t\treturn found;", "\t",
                "", "\tvoid Clear()", "\t{", "\t}", "}"), 13, 2);
            EditorHost.Type('}');
            // The summary and key's text are kept and old is dropped. start is added with its name
            // as its text, and a returns tag gives the return type.
            Assert.Contains(Lines("\t/// <summary>", "\t/// Finds a key", "\t/// </summary>",
                "\t/// <param name=\"key\">the key</param>", "\t/// <param name=\"start\">start</param>", "\t/// <returns>int</returns>",
                "\tpublic int Find(string key, int start)"), Text);
        }
    }
}
