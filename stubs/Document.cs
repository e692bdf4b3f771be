// Stand-in for the editor host (see ../shared/HOST.md): an open text document with its caret
// and selection. Lines and columns are 1-based; the text keeps the line breaks it is given.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using DevExpress.CodeRush.StructuralParser;

namespace DevExpress.CodeRush.Core
{
    /// <summary>
    /// Holds a document's text in memory, read from disk when opened and written back only by Save,
    /// with its lines, region tree and C# tree derived from that text lazily. SetText splices the
    /// text through Offset and drops those caches. It then collapses again any region whose outline
    /// key was collapsed before, so outline state in CollapsedKeys outlives the rebuilt RegionTree.
    /// DocumentSelection keeps a 1-based caret and anchor and clamps both into the new lines after
    /// each edit. TextPoint and Caret read their lines back from a document. DTE turns two
    /// outlining command names into collapse and expand calls on blocks.
    /// </summary>
    public class TextDocument
    {
        string text;
        string[] lines;
        SourceFile fileNode;
        RegionTree regions;
        bool parsed;
        /// <summary>Outlining keys of the collapsed regions and blocks.</summary>
        internal readonly List<string> CollapsedKeys = new List<string>();

        internal TextDocument(string path)
        {
            FullName = Path.GetFullPath(path);
            text = File.ReadAllText(FullName);
            Selection = new DocumentSelection(this);
        }

        public string FullName { get; private set; }
        public string Name { get { return Path.GetFileName(FullName); } }
        public bool IsDisposed { get; internal set; }
        public string Text { get { return text; } }
        public long Size { get { return Encoding.UTF8.GetByteCount(text); } }
        public Project Project { get; internal set; }
        public DocumentSelection Selection { get; private set; }
        public DTE DTE { get { return DTE.Instance; } }
        public int LineCount { get { return Lines.Length; } }
        public TextPoint EndPoint { get { return new TextPoint(this, LineCount, GetLineLength(LineCount) + 1); } }

        internal string[] Lines
        {
            get { return lines ?? (lines = text.Split(new string[] { "\r\n", "\n", "\r" }, StringSplitOptions.None)); }
        }

        /// <summary>The first line break of the text, for lines the host inserts.</summary>
        internal string NewLine
        {
            get
            {
                int index = text.IndexOfAny(new char[] { '\r', '\n' });
                if (index < 0)
                    return "\r\n";
                if (text[index] == '\n')
                    return "\n";
                return index + 1 < text.Length && text[index + 1] == '\n' ? "\r\n" : "\r";
            }
        }

        internal string Language
        {
            get
            {
                switch (Path.GetExtension(FullName).ToLowerInvariant())
                {
                    case ".cs": return "CSharp";
                    case ".c": case ".cpp": case ".h": case ".hpp": return "C/C++";
                    default: return "";
                }
            }
        }

        /// <summary>The tree of a C# document, reparsed after each edit; null for other documents.</summary>
        internal SourceFile FileNode
        {
            get
            {
                ParseIfTextChanged();
                return fileNode;
            }
        }

        internal RegionTree Regions
        {
            get { return regions ?? (regions = new RegionTree(this, Lines)); }
        }

        public string[] GetLines(int first, int last)
        {
            string[] lines = Lines;
            string[] result = new string[last - first + 1];
            Array.Copy(lines, first - 1, result, 0, result.Length);
            return result;
        }

        public int GetLineLength(int line)
        {
            return Lines[line - 1].Length;
        }

        /// <summary>Offset in the text of a line and column; a column past the line's end ends there.</summary>
        internal int Offset(int line, int column)
        {
            string[] lines = Lines;
            line = Math.Max(1, Math.Min(line, lines.Length));
            int offset = 0;
            for (int i = 1; i < line; i++)
            {
                offset += lines[i - 1].Length;
                offset += text[offset] == '\r' && offset + 1 < text.Length && text[offset + 1] == '\n' ? 2 : 1;
            }
            return offset + Math.Max(0, Math.Min(column - 1, lines[line - 1].Length));
        }

        /// <summary>Replaces from (line1, column1) up to, not including, (line2, column2). An edit
        /// inside a collapsed region expands it, as the editor does.</summary>
        public void SetText(int line1, int column1, int line2, int column2, string newText)
        {
            int lastLine = column2 == 1 && line2 > line1 ? line2 - 1 : line2;
            foreach (RegionDirective region in Regions.All)
                if (region.StartLine <= line1 && lastLine <= region.EndLine)
                    region.Expand(false);
            List<string> collapsedRegions = CollapsedKeys.FindAll(key => key.StartsWith("#region "));
            int start = Offset(line1, column1);
            text = text.Substring(0, start) + newText + text.Substring(Math.Max(start, Offset(line2, column2)));
            parsed = false;
            lines = null;
            regions = null;
            // Regions are matched again by name and order.
            CollapsedKeys.RemoveAll(key => key.StartsWith("#region "));
            foreach (RegionDirective region in Regions.All)
                if (collapsedRegions.Contains(region.OutlineKey))
                    region.Collapse(false);
            Selection.Clamp();
        }

        public void ParseIfTextChanged()
        {
            if (parsed)
                return;
            parsed = true;
            fileNode = Language == "CSharp" ? CSharpTree.Build(this, text) : null;
        }

        public void Save()
        {
            File.WriteAllText(FullName, text);
        }
    }

    public class TextPoint
    {
        readonly TextDocument document;

        internal TextPoint(TextDocument document, int line, int column)
        {
            this.document = document;
            Line = line;
            LineCharOffset = column;
        }

        public int Line { get; private set; }
        public int LineCharOffset { get; private set; }
        public int LineLength { get { return document.GetLineLength(Line); } }
    }

    /// <summary>The caret (the active point) and the anchor of a selection.</summary>
    public class DocumentSelection
    {
        readonly TextDocument document;
        int line = 1, column = 1, anchorLine = 1, anchorColumn = 1;

        internal DocumentSelection(TextDocument document)
        {
            this.document = document;
        }

        public TextPoint ActivePoint { get { return new TextPoint(document, line, column); } }
        public bool IsEmpty { get { return line == anchorLine && column == anchorColumn; } }
        public int TopEditLine { get { return Math.Min(line, anchorLine); } }

        public string Text
        {
            get
            {
                int active = document.Offset(line, column), anchor = document.Offset(anchorLine, anchorColumn);
                return document.Text.Substring(Math.Min(active, anchor), Math.Abs(active - anchor));
            }
        }

        public void StartOfLine(EnvDTE.vsStartOfLineOptions where)
        {
            string lineText = document.Lines[line - 1];
            int firstText = lineText.Length - lineText.TrimStart().Length + 1;
            MoveToLineAndOffset(line, where == EnvDTE.vsStartOfLineOptions.vsStartOfLineOptionsFirstText ? firstText : 1);
        }

        public void MoveToLineAndOffset(int line, int column)
        {
            Select(line, column, line, column);
        }

        internal void Select(int anchorLine, int anchorColumn, int line, int column)
        {
            this.anchorLine = anchorLine;
            this.anchorColumn = anchorColumn;
            this.line = line;
            this.column = column;
            Clamp();
        }

        /// <summary>Keeps both points inside the text after an edit.</summary>
        internal void Clamp()
        {
            string[] lines = document.Lines;
            line = Math.Max(1, Math.Min(line, lines.Length));
            column = Math.Max(1, Math.Min(column, lines[line - 1].Length + 1));
            anchorLine = Math.Max(1, Math.Min(anchorLine, lines.Length));
            anchorColumn = Math.Max(1, Math.Min(anchorColumn, lines[anchorLine - 1].Length + 1));
        }
    }

    /// <summary>The host's automation object: the active document and the outlining commands.</summary>
    public class DTE
    {
        internal static readonly DTE Instance = new DTE();

        public TextDocument ActiveDocument { get { return EditorHost.ActiveDocument; } }

        /// <summary>Edit.ToggleOutliningExpansion toggles the block at the caret,
        /// Edit.ToggleAllOutlining collapses every block, or expands them all when all are collapsed.</summary>
        public void ExecuteCommand(string command, string arguments)
        {
            // Only these two command names do anything here, and the arguments string is never
            // read, unlike the host's ExecuteCommand, which runs any named command and passes it
            // the arguments.
            if (command == "Edit.ToggleOutliningExpansion")
            {
                LanguageElement block = Outlining.AtCaret();
                if (block != null)
                    block.ToggleCollapsedState();
            }
            else if (command == "Edit.ToggleAllOutlining")
            {
                List<LanguageElement> blocks = Outlining.All();
                bool allCollapsed = blocks.TrueForAll(block => block.Collapsed);
                foreach (LanguageElement block in blocks)
                    if (allCollapsed)
                        block.Expand(false);
                    else
                        block.Collapse(false);
            }
        }
    }

    /// <summary>The text view that mouse events hand on.</summary>
    public class TextView
    {
        public DTE DTE { get { return DTE.Instance; } }
        public LanguageElement FileNode { get { return EditorHost.ActiveDocument.FileNode; } }
        public Caret Caret { get { return new Caret(); } }
    }

    public class Caret
    {
        public string LineText
        {
            get
            {
                TextDocument document = EditorHost.ActiveDocument;
                return document.Lines[document.Selection.ActivePoint.Line - 1];
            }
        }
    }
}
