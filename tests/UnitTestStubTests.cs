/*
 * Checks Ctrl+9, which appends test stubs for a class inside a Unit Testing region, and the double
 * click that jumps from a closing-brace label to its declaration. The sample ends blocks with
 * labels such as "// Add(first, second)", which the double-click test clicks on. Stub counts come
 * from counting literal text in the document, and the hints report how many stubs each press
 * added.
 */
using System;
using System.Text.RegularExpressions;
using DevExpress.CodeRush.Core;
using Xunit;

namespace CR_Commenter.Tests
{
    /// <summary>Unit test stubs (Ctrl+9) and the double click on a label.</summary>
    public class UnitTestStubTests : HostTest
    {
        static readonly string Calculator = Lines(
            "using System;",
            "",
            "namespace Demo",
            "{",
            "\tpublic class Calculator",
            "\t{",
            "\t\tprivate int total;",
            "",
            "\t\tpublic Calculator(int start)",
            "\t\t{",
            "\t\t\ttotal = start;",
            "\t\t\ttotal++;",
            "\t\t\ttotal--;",
            "\t\t\ttotal++;",
            "\t\t\ttotal--;",
            "\t\t} // Calculator(start)",
            "",
            "\t\tpublic int Add(int first, int second)",
            "\t\t{",
            "\t\t\tint sum = first + second;",
            "\t\t\ttotal += sum;",
            "\t\t\tConsole.WriteLine(sum);",
            "\t\t\tConsole.WriteLine(total);",
            "\t\t\treturn sum;",
            "\t\t} // Add(first, second)",
            "",
            "\t\tpublic int Short(int value)",
            "\t\t{",
            "\t\t\treturn value;",
            "\t\t}",
            "",
            "\t\tprivate int Hidden(int value)",
            "\t\t{",
            "\t\t\tint result = value * 2;",
            "\t\t\tresult++;",
            "\t\t\tresult--;",
            "\t\t\tresult++;",
            "\t\t\treturn result;",
            "\t\t}",
            "\t} // class Calculator",
            "}",
            "");

        static int Count(string text)
        {
            // Regex.Escape makes the text match literally, so "[Fact]" is not read as a character
            // class; matches are counted without overlap.
            return Regex.Matches(Text, Regex.Escape(text)).Count;
        }

        [Fact]
        public void CtrlNineWritesStubsForLongPublicMethodsAndTheOneAtTheCaretOnce()
        {
            Open("Calculator.cs", Calculator, 29, 4);
            EditorHost.Press("Ctrl+9");
            // The using Xunit directive is added right after the existing using.
            Assert.StartsWith("using System;\r\nusing Xunit;\r\n", Text);
            // Stub lines sit at one tab, while the #region line of each stub has three.
            Assert.Contains(Lines("\t#region Unit Testing", "\t#if DEBUG", "\t/// <summary>", "\t/// Tests for Calculator", "\t/// </summary>", "\tpublic class Tests", "\t{",
                "\t\t\t#region Add", "\t/// <summary>", "\t/// Test Add", "\t/// </summary>", "\t[Fact]", "\tpublic void Add()", "\t{", "\t\tthrow new NotImplementedException();", "\t} // Add()", "\t#endregion"), Text);
            Assert.Contains("\t[Fact]\r\n\tpublic void Short()", Text);
            Assert.Equal(2, Count("[Fact]"));
            Assert.Equal(new[] { "Added 2 new unit tests at the end of this file!" }, EditorHost.Hints);

            EditorHost.MoveCaret(7, 3);
            EditorHost.Press("Ctrl+9");
            Assert.Equal(2, Count("[Fact]"));
        }

        [Fact]
        public void MethodWithATestGetsNoSecondStubAndNewOnesGoIntoTheTestsClass()
        {
            string withTests = Calculator.Replace("\t} // class Calculator", Lines(
                "",
                "\t\t#region Unit Testing",
                "\t\tpublic class Tests",
                "\t\t{",
                "\t\t\t[Fact]",
                "\t\t\tpublic void Add()",
                "\t\t\t{",
                "\t\t\t\tthrow new NotImplementedException();",
                "\t\t\t}",
                "\t\t} // class Tests",
                "\t\t#endregion",
                "\t} // class Calculator"));
            Open("Calculator.cs", withTests, 33, 4);
            EditorHost.Press("Ctrl+9");
            Assert.Equal(1, Count("public void Add()"));
            // Private Hidden gets a stub because the caret is in it. The stub lands before the
            // Tests class's closing line, which then begins with three tabs.
            Assert.Contains("\t[Fact]\r\n\tpublic void Hidden()\r\n\t{\r\n\t\tthrow new NotImplementedException();\r\n\t} // Hidden()\r\n\t#endregion\r\n\t\t\t} // class Tests", Text);
            Assert.Equal(new[] { "Added 1 new unit tests at the end of this file!" }, EditorHost.Hints);
        }

        [Fact]
        public void NUnitStubsWhenOnlyNUnitIsOn()
        {
            // With xUnit off and NUnit on, stubs use NUnit's using directive and its [Test]
            // attribute.
            Settings("GenerateXUnitTests=False", "GenerateNUnitTests=True");
            Open("Calculator.cs", Calculator, 7, 3);
            EditorHost.Press("Ctrl+9");
            Assert.StartsWith("using System;\r\nusing NUnit.Framework;\r\n", Text);
            Assert.Contains("\t[Test]\r\n\tpublic void Add()", Text);
            Assert.Equal(0, Count("[Fact]"));
        }

        [Fact]
        public void ClassNotClosedWithABraceAfterOneTabGetsAMessageAndNoChange()
        {
            // Four spaces replace every tab, so no line closes the class with a brace after one
            // tab, and Ctrl+9 shows a message and changes nothing. Column 9 lands on the field,
            // past eight spaces.
            string spaces = Calculator.Replace("\t", "    ");
            Open("Calculator.cs", spaces, 7, 9);
            EditorHost.Press("Ctrl+9");
            Assert.Equal(spaces, Text);
            Assert.Equal(new[] { "Sorry, unable to add unit tests. File is not formated correctly!" }, EditorHost.Hints);
        }

        [Fact]
        public void DoubleClickOnALabelGoesToTheDeclaration()
        {
            Settings("AllowCommentDoubleClick=True");
            Open("Calculator.cs", Calculator);
            EditorHost.Click(25, 5);
            EditorHost.Click(25, 5);
            Assert.Equal(new[] { 18, 3 }, Caret());

            EditorHost.Click(40, 5);
            EditorHost.Click(40, 5);
            Assert.Equal(new[] { 5, 2 }, Caret());

            // Clicks at two different points are not a double click, so the caret just stays where
            // the second click put it.
            EditorHost.Click(16, 5);
            EditorHost.Click(25, 5);
            Assert.Equal(new[] { 25, 5 }, Caret());
        }

        static int[] Caret()
        {
            // Line and offset go into one array so that Assert.Equal checks both at once.
            TextPoint caret = EditorHost.ActiveDocument.Selection.ActivePoint;
            return new[] { caret.Line, caret.LineCharOffset };
        }
    }
}
