/*
 * Writes a two-project solution to disk, then checks which header comment Ctrl+8 inserts and which
 * using directive Ctrl+2 adds. Header templates come from the project file's user properties, the
 * solution's extensibility globals or the global options. The tests show the project's header
 * winning over the solution's, and the global header applying when the solution switch is not a
 * valid boolean. Ctrl+2 finds a type in the project's own sources, in a referenced project or in
 * an assembly reference. Every test writes the solution before it opens a file of that solution.
 */
using System;
using System.IO;
using DevExpress.CodeRush.Core;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Xunit;

namespace CR_Commenter.Tests
{
    /// <summary>Header overrides of a solution and its projects, and Ctrl+2, which adds the
    /// namespace of a type of the project or of its references.</summary>
    public class SolutionTests : HostTest
    {
        static readonly string Program = Lines("namespace App", "{", "\tpublic class Program", "\t{", "\t\tpublic static void Main()", "\t\t{",
            "\t\t\tWidget widget = null;", "\t\t\tint twice = Helper.Twice(2);", "\t\t\tXmlDocument document = null;",
            "\t\t\tUnknown thing = null;", "\t\t\tList<int> numbers = null;", "\t\t}", "\t}", "}", "");

        /// <summary>App, with a header of its own, refers to Lib, whose dll is built under
        /// Bin\Debug; the solution has a header too.</summary>
        void WriteSolution(string solutionHeaderSwitch)
        {
            Directory.CreateDirectory(Path.Combine(Folder, "App"));
            Directory.CreateDirectory(Path.Combine(Folder, "Lib", "Bin", "Debug"));
            // In the header templates, \n is a literal backslash and n in the file; the plug-in
            // turns it into a line break, and %project% and %file% into the project name and the
            // file name without its folder.
            File.WriteAllText(Path.Combine(Folder, "Demo.sln"), Lines(
                "Project(\"{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}\") = \"App\", \"App\\App.csproj\", \"{11111111-1111-1111-1111-111111111111}\"",
                "EndProject",
                "Project(\"{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}\") = \"Lib\", \"Lib\\Lib.csproj\", \"{22222222-2222-2222-2222-222222222222}\"",
                "EndProject", "Global", "\tGlobalSection(ExtensibilityGlobals) = postSolution",
                "\t\tAddHeaderCommentSolution = " + solutionHeaderSwitch, "\t\tHeaderCommentSolution = // Demo solution: %project%\\n// %file%",
                "\tEndGlobalSection", "EndGlobal"));
            // App's user properties switch on a header of its own. The Reference brings in
            // System.Xml and the ProjectReference links Lib.
            File.WriteAllText(Path.Combine(Folder, "App", "App.csproj"), Lines(
                "<Project xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\">",
                "  <ItemGroup><Reference Include=\"System.Xml\" /><Compile Include=\"Program.cs\" /><Compile Include=\"Widget.cs\" /></ItemGroup>",
                "  <ItemGroup><ProjectReference Include=\"..\\Lib\\Lib.csproj\" /></ItemGroup>",
                "  <ProjectExtensions><VisualStudio>",
                "    <UserProperties AddHeaderCommentProject=\"True\" HeaderCommentProject=\"// App project: %project%\\n// %file%\" />",
                "  </VisualStudio></ProjectExtensions>",
                "</Project>"));
            File.WriteAllText(Path.Combine(Folder, "App", "Widget.cs"), "namespace App.Widgets { public class Widget { } }");
            // Lib's project file is a bare SDK element with no header properties, so files of Lib
            // fall back to the solution header.
            File.WriteAllText(Path.Combine(Folder, "Lib", "Lib.csproj"), "<Project Sdk=\"Microsoft.NET.Sdk\" />");
            string helper = "namespace Lib.Tools { public class Helper { public static int Twice(int value) { return value * 2; } } }";
            File.WriteAllText(Path.Combine(Folder, "Lib", "Helper.cs"), helper);
            // Compiles the same Helper source with Roslyn, against the core library only, and
            // writes the result as Lib.dll into Lib's build folder.
            CSharpCompilation.Create("Lib", new[] { CSharpSyntaxTree.ParseText(helper) },
                new[] { MetadataReference.CreateFromFile(typeof(object).Assembly.Location) }, new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary))
                .Emit(Path.Combine(Folder, "Lib", "Bin", "Debug", "Lib.dll"));
        }

        [Fact]
        public void HeaderOfTheProjectGoesOverTheSolutionsAndIsReloadedWithTheProject()
        {
            WriteSolution("True");
            Open(Path.Combine("App", "Program.cs"), Program, 1, 1, "Demo.sln");
            EditorHost.Press("Ctrl+8");
            Assert.StartsWith(Lines("// App project: App", "// Program.cs", "namespace App"), Text);

            // Opening a file of Lib switches to Lib's settings, which have no header, so the
            // solution's template applies with Lib as the project.
            EditorHost.OpenFile(Path.Combine(Folder, "Lib", "Helper.cs"));
            EditorHost.Press("Ctrl+8");
            Assert.StartsWith(Lines("// Demo solution: Lib", "// Helper.cs", "namespace Lib.Tools"), Text);
        }

        [Fact]
        public void SolutionHeaderComesWithTheSolutionAndABadGlobalLeavesTheGlobalHeader()
        {
            WriteSolution("True");
            // A null text keeps the Helper.cs that WriteSolution wrote. The solution is opened
            // only after the file, which leaves %project% empty.
            Open(Path.Combine("Lib", "Helper.cs"), null);
            EditorHost.OpenSolution(Path.Combine(Folder, "Demo.sln"));
            EditorHost.Press("Ctrl+8");
            Assert.StartsWith(Lines("// Demo solution: ", "// Helper.cs"), Text);

            // "Yes" is not a boolean, so the solution switch is ignored and the header from the
            // global options, in its own format, is used.
            WriteSolution("Yes");
            Open(Path.Combine("Lib", "Helper.cs"), null);
            EditorHost.OpenSolution(Path.Combine(Folder, "Demo.sln"));
            EditorHost.Press("Ctrl+8");
            Assert.StartsWith("// File: Helper.cs, Project: \r\n", Text);
        }

        [Fact]
        public void CtrlTwoAddsTheNamespaceOfATypeOfTheProjectOrItsReferences()
        {
            WriteSolution("True");
            Settings("AddNamespace=True");
            Open(Path.Combine("App", "Program.cs"), Program, 7, 5, "Demo.sln");
            // The using goes above the namespace, and the caret moves down one line so it stays on
            // Widget.
            EditorHost.Press("Ctrl+2");
            Assert.StartsWith(Lines("using App.Widgets;", "namespace App"), Text);
            Assert.Equal(8, EditorHost.ActiveDocument.Selection.ActivePoint.Line);

            EditorHost.MoveCaret(9, 17);
            EditorHost.Press("Ctrl+2");
            EditorHost.MoveCaret(11, 5);
            EditorHost.Press("Ctrl+2");
            Assert.StartsWith(Lines("using App.Widgets;", "using Lib.Tools;", "using System.Xml;", "namespace App"), Text);
            Assert.Equal(new[] { "Adding namespace App.Widgets", "Adding namespace Lib.Tools", "Adding namespace System.Xml" }, EditorHost.Hints);
        }

        [Fact]
        public void CtrlTwoAddsNothingForAnUnknownOrImportedNameAndTheGenericNamespaceForAGeneric()
        {
            WriteSolution("True");
            Settings("AddNamespace=True");
            Open(Path.Combine("App", "Program.cs"), "using App.Widgets;\r\n" + Program, 11, 5, "Demo.sln");
            EditorHost.Press("Ctrl+2");
            EditorHost.MoveCaret(8, 5);
            EditorHost.Press("Ctrl+2");
            Assert.Equal("using App.Widgets;\r\n" + Program, Text);

            EditorHost.MoveCaret(12, 12);
            EditorHost.Press("Ctrl+2");
            Assert.StartsWith(Lines("using App.Widgets;", "using System.Collections.Generic;", "namespace App"), Text);
        }
    }
}
