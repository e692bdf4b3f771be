/*
 * Drives the plug-in's region commands through simulated key presses on one sample class, then
 * checks the resulting text, the hints shown and the host's list of collapsed items. Expected
 * texts are built from the sample with string Replace, so they depend on its exact tabs and CRLF
 * line breaks. Hints accumulate over a test, so a later assertion can prove that a press added
 * nothing. Each test calls Open first, which resets the host and loads the plug-in again.
 */
using System;
using DevExpress.CodeRush.Core;
using Xunit;

namespace CR_Commenter.Tests
{
    /// <summary>Region generation, the collapse toggles and collapsed regions kept over edits.</summary>
    public class RegionTests : HostTest
    {
        static readonly string Shapes = Lines(
            "using System;",
            "",
            "namespace Demo",
            "{",
            "\tpublic class Shapes",
            "\t{",
            "\t\t// Area of a box.",
            "\t\t/// <summary>",
            "\t\t/// Area",
            "\t\t/// </summary>",
            "\t\t[Obsolete]",
            "\t\tpublic int AreaOfBox(int width, int height)",
            "\t\t{",
            "\t\t\treturn width * height;",
            "\t\t}",
            "",
            "\t\tpublic int Twice(int value)",
            "\t\t{",
            "\t\t\treturn value * 2;",
            "\t\t}",
            "",
            "\t\tpublic class Inner",
            "\t\t{",
            "\t\t\tpublic void Run()",
            "\t\t\t{",
            "\t\t\t}",
            "\t\t}",
            "\t}",
            "}",
            "");

        static readonly string WithRegions = Shapes
            .Replace("\t\t// Area", "\t\t#region AreaOfBox\r\n\t\t// Area")
            .Replace("height;\r\n\t\t}\r\n", "height;\r\n\t\t}\r\n\t\t#endregion\r\n")
            .Replace("\t\tpublic int Twice", "\t\t#region Twice\r\n\t\tpublic int Twice")
            .Replace("2;\r\n\t\t}\r\n", "2;\r\n\t\t}\r\n\t\t#endregion\r\n");

        [Fact]
        public void CtrlThreeWrapsTheMethodWithItsCommentsOnce()
        {
            Open("Shapes.cs", Shapes, 14, 4);
            EditorHost.Select(14, 4, 14, 10);
            // With text selected, Ctrl+3 leaves the document as it was.
            EditorHost.Press("Ctrl+3");
            Assert.Equal(Shapes, Text);

            EditorHost.MoveCaret(14, 4);
            EditorHost.Press("Ctrl+3");
            // The region opens above the leading comment line, so it covers the comment, the doc
            // comment and the attribute, and it closes after the method's brace.
            Assert.Equal(Shapes.Replace("\t\t// Area", "\t\t#region AreaOfBox\r\n\t\t// Area").Replace("height;\r\n\t\t}\r\n", "height;\r\n\t\t}\r\n\t\t#endregion\r\n"), Text);
            Assert.Equal(new[] { "Added new region: AreaOfBox" }, EditorHost.Hints);

            EditorHost.MoveCaret(15, 4);
            EditorHost.Press("Ctrl+3");
            Assert.Single(EditorHost.Hints);
        }

        [Fact]
        public void RegionNamesFollowTheSplitAndParameterOptions()
        {
            Settings("RegionAddMethodParameters=True");
            Open("Shapes.cs", Shapes, 14, 4);
            EditorHost.Press("Ctrl+3");
            Assert.Contains("\t\t#region AreaOfBox(width, height)\r\n\t\t// Area", Text);

            // Each Settings call rewrites the whole options file, so the second Open sees only the
            // split option.
            Settings("RegionSplitMethodNames=True");
            Open("Shapes.cs", Shapes, 14, 4);
            EditorHost.Press("Ctrl+3");
            Assert.Contains("\t\t#region Area Of Box\r\n\t\t// Area", Text);
        }

        [Fact]
        public void CtrlShiftThreeWrapsEveryMethodAndNestedType()
        {
            Open("Shapes.cs", Shapes, 14, 4);
            EditorHost.Press("Ctrl+Shift+3");
            // Run's region nests inside Inner's region at one more tab, and Inner's #endregion
            // follows Inner's closing brace.
            Assert.Equal(WithRegions
                .Replace("\t\tpublic class Inner", "\t\t#region Inner\r\n\t\tpublic class Inner")
                .Replace("\t\t\tpublic void Run()\r\n\t\t\t{\r\n\t\t\t}\r\n\t\t}\r\n", "\t\t\t#region Run\r\n\t\t\tpublic void Run()\r\n\t\t\t{\r\n\t\t\t}\r\n\t\t\t#endregion\r\n\t\t}\r\n\t\t#endregion\r\n"), Text);
            Assert.Equal(new[] { "Added 4 new regions!" }, EditorHost.Hints);
        }

        [Fact]
        public void CtrlFourTogglesTheRegionAtTheCaretOrElseTheBlock()
        {
            Open("Shapes.cs", WithRegions, 21, 4);
            EditorHost.Press("Ctrl+4");
            Assert.Equal(new[] { "Twice" }, EditorHost.Collapsed);
            EditorHost.Press("Ctrl+4");
            Assert.Empty(EditorHost.Collapsed);

            EditorHost.MoveCaret(28, 4);
            EditorHost.Press("Ctrl+4");
            Assert.Equal(new[] { "Demo.Shapes.Inner.Run {...}" }, EditorHost.Collapsed);
        }

        [Fact]
        public void CtrlFiveCollapsesEveryRegionThenExpandsThemOrTogglesAllOutlining()
        {
            Open("Shapes.cs", WithRegions, 21, 4);
            EditorHost.Press("Ctrl+4");
            // One region is already collapsed here, yet the first Ctrl+5 collapses both regions,
            // in document order, instead of expanding.
            EditorHost.Press("Ctrl+5");
            Assert.Equal(new[] { "AreaOfBox", "Twice" }, EditorHost.Collapsed);
            EditorHost.Press("Ctrl+5");
            Assert.Empty(EditorHost.Collapsed);

            // Without regions, Ctrl+5 toggles all outlining of the file: six items collapse, then
            // all of them expand.
            Open("Shapes.cs", Shapes, 1, 1);
            EditorHost.Press("Ctrl+5");
            Assert.Equal(6, EditorHost.Collapsed.Count);
            EditorHost.Press("Ctrl+5");
            Assert.Empty(EditorHost.Collapsed);
        }

        [Fact]
        public void RegionsCollapsedBeforeAnUpdateAreCollapsedAgainAndOnlyThey()
        {
            // Without this wait, names from an earlier test could still be remembered and change
            // which regions end up collapsed here.
            WaitForEarlierRegionNamesToBeForgotten();
            Open("Shapes.cs", WithRegions, 21, 4);
            EditorHost.Press("Ctrl+4");
            EditorHost.MoveCaret(1, 1);
            EditorHost.Press("Ctrl+6");
            Assert.Contains("\t\t#region Twice\r\n\t\t/// <summary>\r\n\t\t/// Twice\r\n", Text);
            Assert.Equal(new[] { "Using directives", "Twice" }, EditorHost.Collapsed);
        }
    }
}
