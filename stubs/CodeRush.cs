// Stand-in for the editor host (see ../shared/HOST.md): the services the plug-in reaches
// through the static CodeRush class, all acting on EditorHost's active document.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using DevExpress.CodeRush.StructuralParser;

namespace DevExpress.CodeRush.Core
{
    public static class CodeRush
    {
        public static readonly DocumentServices Documents = new DocumentServices();
        public static readonly SourceServices Source = new SourceServices();
        public static readonly SelectionServices Selection = new SelectionServices();
        public static readonly EditorServices Editor = new EditorServices();
        public static readonly OutlineServices Outline = new OutlineServices();
        public static readonly ProjectServices Project = new ProjectServices();
        public static readonly SolutionServices Solution = new SolutionServices();
        public static readonly StrUtilServices StrUtil = new StrUtilServices();
        public static readonly LanguageServices Language = new LanguageServices();
        public static readonly OptionsServices Options = new OptionsServices();
    }

    public class DocumentServices
    {
        public TextDocument ActiveTextDocument { get { return EditorHost.ActiveDocument; } }
    }

    public class SourceServices
    {
        static TextDocument Document { get { return EditorHost.ActiveDocument; } }

        /// <summary>The innermost block (namespace, type, member or block statement) that holds the
        /// caret; the file node outside all of them.</summary>
        public LanguageElement Active
        {
            get
            {
                LanguageElement element = Document == null ? null : Document.FileNode;
                if (element == null)
                    return null;
                TextPoint caret = Document.Selection.ActivePoint;
                return Innermost(element, caret.Line, caret.LineCharOffset);
            }
        }

        static LanguageElement Innermost(LanguageElement element, int line, int column)
        {
            foreach (LanguageElement child in element.Nodes)
                if (child.Holds(line, column))
                {
                    LanguageElement inner = Innermost(child, line, column);
                    if (inner is DelimiterCapableBlock)
                        return inner;
                    if (child is DelimiterCapableBlock)
                        return child;
                }
            return element is DelimiterCapableBlock ? element : null;
        }

        LanguageElement Enclosing(params LanguageElementType[] types)
        {
            for (LanguageElement element = Active; element != null; element = element.Parent)
                if (Array.IndexOf(types, element.ElementType) >= 0)
                    return element;
            return null;
        }

        public LanguageElement ActiveNamespace { get { return Enclosing(LanguageElementType.Namespace); } }
        public LanguageElement ActiveMethodOrProperty { get { return Enclosing(LanguageElementType.Method, LanguageElementType.Property); } }
        public LanguageElement ActiveFileNode { get { return Document == null ? null : Document.FileNode; } }
        public LanguageElement RegionRootNode { get { return Document == null ? null : Document.Regions.Root; } }
        public Project ActiveProject { get { return Document == null ? null : Document.Project; } }

        public string ActiveNamespaceName
        {
            get { return ActiveNamespace == null ? "" : ActiveNamespace.Name; }
        }

        public string ActiveClassName
        {
            get
            {
                LanguageElement type = Enclosing(LanguageElementType.Class, LanguageElementType.Struct, LanguageElementType.Interface, LanguageElementType.Enum);
                return type == null ? "" : type.Name;
            }
        }

        public RegionDirective ActiveRegion
        {
            get
            {
                if (Document == null)
                    return null;
                int line = Document.Selection.ActivePoint.Line;
                return Document.Regions.Holding(line, line);
            }
        }

        public void BeginUpdate()
        {
        }

        public void EndUpdate()
        {
        }

        static bool IsUsingDirective(string line, string namespaceName)
        {
            return Regex.IsMatch(line, @"^\s*using\s+" + (namespaceName == null ? @"[\w.]+" : Regex.Escape(namespaceName)) + @"\s*;");
        }

        public bool ReferenceDeclared(string namespaceName)
        {
            return Array.Exists(Document.Lines, line => IsUsingDirective(line, namespaceName));
        }

        /// <summary>Inserts "using namespaceName;" after the last using directive at the top of
        /// the file, or at line 1 where there is none.</summary>
        public void DeclareNamespaceReference(string namespaceName)
        {
            if (ReferenceDeclared(namespaceName))
                return;
            string[] lines = Document.Lines;
            int after = 0;
            for (int i = 0; i < lines.Length; i++)
            {
                string text = lines[i].Trim();
                if (IsUsingDirective(lines[i], null))
                    after = i + 1;
                else if (text.Length > 0 && !text.StartsWith("//") && !text.StartsWith("#"))
                    break;
            }
            Document.SetText(after + 1, 1, after + 1, 1, "using " + namespaceName + ";" + Document.NewLine);
        }
    }

    public class SelectionServices
    {
        public bool Exists { get { return EditorHost.ActiveDocument != null; } }
        public DocumentSelection Active { get { return Exists ? EditorHost.ActiveDocument.Selection : null; } }
        public string Text { get { return Exists ? Active.Text : null; } }

        /// <summary>Selects the word at the caret, or before it at the end of a word: a run of
        /// identifier characters, or of other characters that are not white space.</summary>
        public void SelectWord()
        {
            TextPoint caret = Active.ActivePoint;
            string line = EditorHost.ActiveDocument.Lines[caret.Line - 1];
            Func<int, int> kind = i => i < 0 || i >= line.Length || Char.IsWhiteSpace(line[i]) ? 0 : Char.IsLetterOrDigit(line[i]) || line[i] == '_' ? 1 : 2;
            int start = caret.LineCharOffset - 1;
            if (kind(start) == 0)
                start--;
            int end = start, wordKind = kind(start);
            if (wordKind == 0)
                return;
            while (kind(start - 1) == wordKind)
                start--;
            while (kind(end + 1) == wordKind)
                end++;
            Active.Select(caret.Line, start + 1, caret.Line, end + 2);
        }

        public void SelectRange(int anchorLine, int anchorColumn, int activeLine, int activeColumn)
        {
            Active.Select(anchorLine, anchorColumn, activeLine, activeColumn);
        }
    }

    public class EditorServices
    {
        public TextView Active { get { return EditorHost.ActiveDocument == null ? null : new TextView(); } }
    }

    /// <summary>Outlining: the regions and the blocks of namespaces, types and members.</summary>
    public class OutlineServices
    {
        public void CollapseSelection()
        {
            LanguageElement block = Outlining.AtCaret();
            if (block != null)
                block.Collapse(false);
        }
    }

    internal static class Outlining
    {
        public static List<LanguageElement> All()
        {
            List<LanguageElement> blocks = new List<LanguageElement>(EditorHost.ActiveDocument.Regions.All);
            Collect(EditorHost.ActiveDocument.FileNode, blocks);
            return blocks;
        }

        static void Collect(LanguageElement element, List<LanguageElement> blocks)
        {
            if (element == null)
                return;
            foreach (LanguageElement child in element.Nodes)
            {
                if (child.IsScope && child is DelimiterCapableBlock && ((DelimiterCapableBlock)child).HasDelimitedBlock)
                    blocks.Add(child);
                Collect(child, blocks);
            }
        }

        /// <summary>The innermost block that holds the caret line.</summary>
        public static LanguageElement AtCaret()
        {
            int line = EditorHost.ActiveDocument.Selection.ActivePoint.Line;
            LanguageElement found = null;
            foreach (LanguageElement block in All())
                if (block.StartLine <= line && line <= block.EndLine &&
                    (found == null || block.StartLine >= found.StartLine && block.EndLine <= found.EndLine))
                    found = block;
            return found;
        }
    }

    public class ProjectServices
    {
        public Project Active { get { return EditorHost.ActiveDocument == null ? null : EditorHost.ActiveDocument.Project; } }
    }

    public class SolutionServices
    {
        public EnvDTE._Solution Active { get { return EditorHost.Solution; } }

        public Project FindEnvDTEProject(string name)
        {
            return EditorHost.Solution.ProjectList.Find(project => project.Name == name);
        }
    }

    /// <summary>Multi-line text in one line: backslash, CR and LF are escaped.</summary>
    public class StrUtilServices
    {
        public string EncodeText(string text)
        {
            return text.Replace("\\", "\\\\").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        public string DecodeText(string text)
        {
            StringBuilder decoded = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\\' && i + 1 < text.Length)
                {
                    char next = text[++i];
                    decoded.Append(next == 'r' ? '\r' : next == 'n' ? '\n' : next);
                }
                else
                    decoded.Append(text[i]);
            }
            return decoded.ToString();
        }
    }

    public class LanguageServices
    {
        /// <summary>"CSharp", "C/C++", or empty for other documents.</summary>
        public string Active { get { return EditorHost.ActiveDocument == null ? "" : EditorHost.ActiveDocument.Language; } }
    }

    public class OptionsServices
    {
        /// <summary>The storage of an options page: pageName.ini in EditorHost.SettingsFolder.</summary>
        public DecoupledStorage GetStorage(string pageName)
        {
            return new DecoupledStorage(EditorHost.SettingsFolder == null ? null : Path.Combine(EditorHost.SettingsFolder, pageName + ".ini"));
        }
    }

    /// <summary>Settings in a plain text file: "[Section]" lines, then "Key=Value" lines. A key
    /// given on several lines holds several strings.</summary>
    public class DecoupledStorage
    {
        readonly List<string[]> entries = new List<string[]>();

        internal DecoupledStorage(string path)
        {
            if (path == null || !File.Exists(path))
                return;
            string section = "";
            foreach (string line in File.ReadAllLines(path))
            {
                if (line.StartsWith("[") && line.TrimEnd().EndsWith("]"))
                    section = line.Trim().Trim('[', ']');
                else if (line.IndexOf('=') > 0)
                    entries.Add(new string[] { section, line.Substring(0, line.IndexOf('=')).Trim(), line.Substring(line.IndexOf('=') + 1) });
            }
        }

        List<string> Values(string section, string key)
        {
            return entries.FindAll(entry => entry[0] == section && entry[1] == key).ConvertAll(entry => entry[2]);
        }

        string Read(string section, string key)
        {
            List<string> values = Values(section, key);
            return values.Count == 0 ? null : values[0].Trim();
        }

        public bool ReadBoolean(string section, string key, bool defaultValue)
        {
            bool value;
            return bool.TryParse(Read(section, key), out value) ? value : defaultValue;
        }

        public int ReadInt32(string section, string key, int defaultValue)
        {
            int value;
            return int.TryParse(Read(section, key), out value) ? value : defaultValue;
        }

        public char ReadChar(string section, string key, char defaultValue)
        {
            List<string> values = Values(section, key);
            return values.Count == 1 && values[0].Length == 1 ? values[0][0] : defaultValue;
        }

        public string[] ReadStrings(string section, string key, string[] defaultValue)
        {
            List<string> values = Values(section, key);
            return values.Count == 0 ? defaultValue : values.ToArray();
        }
    }
}
