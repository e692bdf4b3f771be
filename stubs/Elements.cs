// Stand-in for the editor host (see ../shared/HOST.md): the elements of the source tree that
// the host gives the plug-in. CSharpTree.cs builds them from a C# document.
using System.Collections.Generic;
using DevExpress.CodeRush.Core;

namespace DevExpress.CodeRush.StructuralParser
{
    public enum LanguageElementType
    {
        Root, File, SourceFile, ProjectElement, Namespace, Class, Struct, Interface, Enum, EnumElement,
        UserDefinedType, Method, Function, Constructor, Property, PropertyAccessor, Variable,
        InitializedVariable, Parameter, Conditional, Else, ForLoop, ForeachLoop, WhileLoop, DoLoop, Switch,
        TryBlock, Catch, Finally, UsingStatement, LockStatement, Statement, ReturnStatement, Expression,
        TypeReferenceExpression, CompositeExpression, DelegateReference, Comment, XmlComment, Attribute,
        Region, NestedRegion, RegionTag, RegionStart,
    }

    public enum MemberVisibility { Private, Protected, Internal, ProtectedInternal, Public }

    public class NodeList : List<LanguageElement>
    {
    }

    public class LanguageElement
    {
        /// <summary>The document whose tree holds this element; null for a project's scanned files.</summary>
        internal TextDocument Document;
        internal string Text;

        public LanguageElementType ElementType { get; internal set; }
        public string Name { get; internal set; }
        /// <summary>The declared name, a statement's keyword, or empty.</summary>
        public string PathSegment { get; internal set; } = "";
        public LanguageElement Parent { get; internal set; }
        public int StartLine { get; internal set; }
        public int EndLine { get; internal set; }
        /// <summary>1-based column of the first character.</summary>
        public int StartOffset { get; internal set; }
        /// <summary>1-based column of the last character.</summary>
        public int EndOffset { get; internal set; }
        public NodeList Nodes { get; } = new NodeList();
        public NodeList DetailNodes { get; } = new NodeList();

        public int NodeCount { get { return Nodes.Count; } }
        public int DetailNodeCount { get { return DetailNodes.Count; } }
        public LanguageElement FirstChild { get { return Nodes.Count > 0 ? Nodes[0] : null; } }
        public LanguageElement LastChild { get { return Nodes.Count > 0 ? Nodes[Nodes.Count - 1] : null; } }

        public LanguageElement PreviousNode
        {
            get
            {
                int index = Parent == null ? -1 : Parent.Nodes.IndexOf(this);
                return index > 0 ? Parent.Nodes[index - 1] : null;
            }
        }
        public LanguageElement PreviousSibling { get { return PreviousNode; } }
        public LanguageElement PreviousCodeSibling { get { return PreviousNode; } }

        /// <summary>True for namespaces, types and members: they make up the dotted paths.</summary>
        internal bool IsScope
        {
            get { return ElementType >= LanguageElementType.Namespace && ElementType <= LanguageElementType.InitializedVariable && ElementType != LanguageElementType.PropertyAccessor; }
        }

        /// <summary>Namespace.Class.Member</summary>
        public string Location
        {
            get
            {
                if (!IsScope)
                    return Parent == null ? Name : Parent.Location;
                return string.IsNullOrEmpty(ParentPath) ? Name : ParentPath + "." + Name;
            }
        }

        /// <summary>Namespace.Class for a member of Class.</summary>
        public string ParentPath
        {
            get
            {
                LanguageElement scope = Parent;
                while (scope != null && !scope.IsScope)
                    scope = scope.Parent;
                return scope == null ? "" : scope.Location;
            }
        }

        /// <summary>The name of the innermost type around the element, or of the type itself.</summary>
        public string ClassName
        {
            get
            {
                for (LanguageElement element = this; element != null; element = element.Parent)
                    if (element.ElementType >= LanguageElementType.Class && element.ElementType <= LanguageElementType.Enum)
                        return element.Name;
                return null;
            }
        }

        public RegionDirective ParentRegion
        {
            get { return Document == null ? null : Document.Regions.Around(StartLine, EndLine); }
        }

        /// <summary>A block's outlining, kept by the document under the block's path.</summary>
        internal virtual string OutlineKey { get { return ElementType + ":" + Location; } }
        public bool Collapsed { get { return Document != null && Document.CollapsedKeys.Contains(OutlineKey); } }
        public bool Expanded { get { return !Collapsed; } }

        public void Collapse(bool animated)
        {
            if (Document != null && !Collapsed)
                Document.CollapsedKeys.Add(OutlineKey);
        }

        public void Expand(bool animated)
        {
            if (Document != null)
                Document.CollapsedKeys.Remove(OutlineKey);
        }

        public void Expand()
        {
            Expand(false);
        }

        public void ToggleCollapsedState()
        {
            if (Collapsed)
                Expand(false);
            else
                Collapse(false);
        }

        /// <summary>An expression prints its source text.</summary>
        public override string ToString()
        {
            return Text ?? Name ?? ElementType.ToString();
        }

        internal bool Holds(int line, int column)
        {
            return (line > StartLine || line == StartLine && column >= StartOffset) &&
                (line < EndLine || line == EndLine && column <= EndOffset);
        }
    }

    /// <summary>Elements that may have a block in braces.</summary>
    public class DelimiterCapableBlock : LanguageElement
    {
        public bool HasDelimitedBlock { get; internal set; }
    }

    /// <summary>Namespaces and the block statements other than if.</summary>
    public class Block : DelimiterCapableBlock
    {
    }

    /// <summary>The file node: namespaces, and types outside any namespace.</summary>
    public class SourceFile : DelimiterCapableBlock
    {
    }

    public class ConditionalExpression : DelimiterCapableBlock
    {
        public LanguageElement Condition { get; internal set; }
    }

    /// <summary>An if statement.</summary>
    public class Conditional : ConditionalExpression
    {
    }

    public class AccessSpecifiedElement : DelimiterCapableBlock
    {
        public MemberVisibility Visibility { get; internal set; }
    }

    /// <summary>Types and their members.</summary>
    public class Member : AccessSpecifiedElement
    {
    }

    public class Expression : LanguageElement
    {
    }

    public class CodeExpression : Expression
    {
    }

    /// <summary>Statements without a block, parameters, variables, comments and attributes.</summary>
    public class CodeElement : LanguageElement
    {
    }
}
