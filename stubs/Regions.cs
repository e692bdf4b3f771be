// Stand-in for the editor host (see ../shared/HOST.md): the tree of a document's #region and
// #pragma region blocks, read from its lines.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using DevExpress.CodeRush.Core;

namespace DevExpress.CodeRush.StructuralParser
{
    /// <summary>A region; its collapsed state is kept under its name and its order among the
    /// regions of that name, so that it survives reparses.</summary>
    public class RegionDirective : LanguageElement
    {
        internal int Ordinal;

        internal override string OutlineKey { get { return "#region " + Name + "#" + Ordinal; } }
    }

    internal class RegionTree
    {
        static readonly Regex start = new Regex(@"^#\s*(pragma\s+)?region\b\s*(.*)$");
        static readonly Regex end = new Regex(@"^#\s*(pragma\s+)?endregion\b");

        public readonly LanguageElement Root = new LanguageElement { ElementType = LanguageElementType.Root };
        public readonly List<RegionDirective> All = new List<RegionDirective>();

        public RegionTree(TextDocument document, string[] lines)
        {
            Stack<LanguageElement> open = new Stack<LanguageElement>();
            open.Push(Root);
            for (int i = 0; i < lines.Length; i++)
            {
                string text = lines[i].Trim();
                Match match = start.Match(text);
                if (match.Success)
                {
                    string name = match.Groups[2].Value.Trim();
                    RegionDirective region = new RegionDirective
                    {
                        ElementType = LanguageElementType.RegionTag, Name = name, PathSegment = name, Document = document,
                        Parent = open.Peek(), StartLine = i + 1, StartOffset = lines[i].IndexOf('#') + 1,
                        EndLine = lines.Length, Ordinal = All.FindAll(r => r.Name == name).Count,
                    };
                    open.Peek().Nodes.Add(region);
                    open.Push(region);
                    All.Add(region);
                }
                else if (end.IsMatch(text) && open.Count > 1)
                {
                    LanguageElement region = open.Pop();
                    region.EndLine = i + 1;
                    region.EndOffset = lines[i].TrimEnd().Length;
                }
            }
        }

        /// <summary>The innermost region whose lines hold lines first to last.</summary>
        public RegionDirective Holding(int first, int last)
        {
            RegionDirective found = null;
            foreach (RegionDirective region in All)
                if (region.StartLine <= first && last <= region.EndLine)
                    found = region;
            return found;
        }

        /// <summary>The innermost region around an element on lines first to last.</summary>
        public RegionDirective Around(int first, int last)
        {
            return Holding(first - 1, last + 1);
        }
    }
}
