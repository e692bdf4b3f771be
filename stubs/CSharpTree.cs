// Stand-in for the editor host (see ../shared/HOST.md): the source tree of a C# document.
// Microsoft.CodeAnalysis.CSharp parses the text; this only maps its syntax tree onto
// LanguageElements.
using System.Collections.Generic;
using System.Linq;
using DevExpress.CodeRush.Core;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;

namespace DevExpress.CodeRush.StructuralParser
{
    internal class CSharpTree
    {
        static readonly CSharpParseOptions options = new CSharpParseOptions(LanguageVersion.Latest, preprocessorSymbols: new[] { "DEBUG", "TRACE" });

        readonly SyntaxTree tree;
        readonly TextDocument document;

        CSharpTree(SyntaxTree tree, TextDocument document)
        {
            this.tree = tree;
            this.document = document;
        }

        public static SourceFile Build(TextDocument document, string text)
        {
            SyntaxTree tree = CSharpSyntaxTree.ParseText(text, options);
            CompilationUnitSyntax root = (CompilationUnitSyntax)tree.GetRoot();
            CSharpTree builder = new CSharpTree(tree, document);
            SourceFile file = builder.Make(new SourceFile(), LanguageElementType.SourceFile, null, null, 0, text.Length);
            file.StartLine = file.StartOffset = 1;
            builder.Members(file, root.Members);
            return file;
        }

        /// <summary>Sets what every element has; the span runs from start to end, not included.</summary>
        T Make<T>(T element, LanguageElementType type, string name, LanguageElement parent, int start, int end) where T : LanguageElement
        {
            FileLinePositionSpan first = tree.GetLineSpan(new TextSpan(start, 0)), last = tree.GetLineSpan(new TextSpan(System.Math.Max(start, end - 1), 0));
            element.ElementType = type;
            element.Name = name;
            element.PathSegment = name ?? "";
            element.Parent = parent;
            element.Document = document;
            element.StartLine = first.StartLinePosition.Line + 1;
            element.StartOffset = first.StartLinePosition.Character + 1;
            element.EndLine = last.StartLinePosition.Line + 1;
            element.EndOffset = last.StartLinePosition.Character + 1;
            return element;
        }

        T Add<T>(T element, LanguageElementType type, string name, LanguageElement parent, SyntaxNode node) where T : LanguageElement
        {
            parent.Nodes.Add(Make(element, type, name, parent, node.SpanStart, node.Span.End));
            return element;
        }

        void Members(LanguageElement parent, IEnumerable<MemberDeclarationSyntax> members)
        {
            foreach (MemberDeclarationSyntax member in members)
                Member(parent, member);
        }

        static LanguageElementType? TypeOf(MemberDeclarationSyntax member)
        {
            switch (member.Kind())
            {
                case SyntaxKind.NamespaceDeclaration: case SyntaxKind.FileScopedNamespaceDeclaration: return LanguageElementType.Namespace;
                case SyntaxKind.ClassDeclaration: case SyntaxKind.RecordDeclaration: return LanguageElementType.Class;
                case SyntaxKind.StructDeclaration: case SyntaxKind.RecordStructDeclaration: return LanguageElementType.Struct;
                case SyntaxKind.InterfaceDeclaration: return LanguageElementType.Interface;
                case SyntaxKind.EnumDeclaration: return LanguageElementType.Enum;
                case SyntaxKind.EnumMemberDeclaration: return LanguageElementType.EnumElement;
                case SyntaxKind.PropertyDeclaration: case SyntaxKind.IndexerDeclaration: case SyntaxKind.EventDeclaration: return LanguageElementType.Property;
                case SyntaxKind.FieldDeclaration: case SyntaxKind.EventFieldDeclaration: return LanguageElementType.Variable;
                default: return member is BaseMethodDeclarationSyntax ? LanguageElementType.Method : (LanguageElementType?)null;
            }
        }

        /// <summary>A namespace, type or member, after the comments and attribute lists before it,
        /// which are its siblings. It starts on its declaration line.</summary>
        void Member(LanguageElement parent, MemberDeclarationSyntax member)
        {
            LanguageElementType? type = TypeOf(member);
            if (type == null)
                return;
            int start = (member.AttributeLists.Count > 0 ? member.AttributeLists.Last().GetLastToken().GetNextToken() : member.GetFirstToken()).SpanStart;
            List<LanguageElement> before = new List<LanguageElement>();
            foreach (SyntaxTrivia trivia in member.DescendantTrivia(TextSpan.FromBounds(member.FullSpan.Start, start)))
            {
                bool xml = trivia.IsKind(SyntaxKind.SingleLineDocumentationCommentTrivia) || trivia.IsKind(SyntaxKind.MultiLineDocumentationCommentTrivia);
                if (xml || trivia.IsKind(SyntaxKind.SingleLineCommentTrivia) || trivia.IsKind(SyntaxKind.MultiLineCommentTrivia))
                {
                    string text = trivia.ToFullString();
                    int first = trivia.FullSpan.Start + text.Length - text.TrimStart().Length;
                    before.Add(Make(new CodeElement(), xml ? LanguageElementType.XmlComment : LanguageElementType.Comment, null, parent, first, first + text.Trim().Length));
                }
            }
            foreach (AttributeListSyntax attributes in member.AttributeLists)
                before.Add(Make(new CodeElement(), LanguageElementType.Attribute, attributes.ToString(), parent, attributes.SpanStart, attributes.Span.End));
            parent.Nodes.AddRange(before.OrderBy(element => element.StartLine * 100000 + element.StartOffset));

            SyntaxTokenList modifiers = member.Modifiers;
            if (member is BaseFieldDeclarationSyntax)
            {
                foreach (VariableDeclaratorSyntax variable in ((BaseFieldDeclarationSyntax)member).Declaration.Variables)
                {
                    Member element = Make(new Member(), variable.Initializer == null ? LanguageElementType.Variable : LanguageElementType.InitializedVariable,
                        variable.Identifier.Text, parent, start, member.Span.End);
                    element.Visibility = Visibility(modifiers, parent);
                    parent.Nodes.Add(element);
                    if (variable.Initializer != null)
                        Expression(element, variable.Initializer.Value);
                }
                return;
            }
            DelimiterCapableBlock block = Make(type == LanguageElementType.Namespace ? (DelimiterCapableBlock)new Block() : new Member(), type.Value, Name(member), parent, start, member.Span.End);
            parent.Nodes.Add(block);
            if (block is Member)
                ((Member)block).Visibility = Visibility(modifiers, parent);
            if (member is BaseNamespaceDeclarationSyntax)
            {
                block.HasDelimitedBlock = member is NamespaceDeclarationSyntax;
                Members(block, ((BaseNamespaceDeclarationSyntax)member).Members);
            }
            else if (member is BaseTypeDeclarationSyntax)
            {
                block.HasDelimitedBlock = !((BaseTypeDeclarationSyntax)member).OpenBraceToken.IsMissing;
                Members(block, member is EnumDeclarationSyntax ? ((EnumDeclarationSyntax)member).Members : (IEnumerable<MemberDeclarationSyntax>)((TypeDeclarationSyntax)member).Members);
            }
            else if (member is BaseMethodDeclarationSyntax)
            {
                BaseMethodDeclarationSyntax method = (BaseMethodDeclarationSyntax)member;
                TypeSyntax returnType = member is MethodDeclarationSyntax ? ((MethodDeclarationSyntax)member).ReturnType
                    : member is OperatorDeclarationSyntax ? ((OperatorDeclarationSyntax)member).ReturnType
                    : member is ConversionOperatorDeclarationSyntax ? ((ConversionOperatorDeclarationSyntax)member).Type : null;
                Function(block, method.ParameterList, returnType, method.Body, method.ExpressionBody);
            }
            else if (member is BasePropertyDeclarationSyntax)
            {
                BasePropertyDeclarationSyntax property = (BasePropertyDeclarationSyntax)member;
                if (member is IndexerDeclarationSyntax)
                    Parameters(block, ((IndexerDeclarationSyntax)member).ParameterList);
                block.HasDelimitedBlock = property.AccessorList != null;
                if (member is PropertyDeclarationSyntax && ((PropertyDeclarationSyntax)member).ExpressionBody != null)
                    Expression(block, ((PropertyDeclarationSyntax)member).ExpressionBody.Expression);
                foreach (AccessorDeclarationSyntax accessor in property.AccessorList == null ? Enumerable.Empty<AccessorDeclarationSyntax>() : property.AccessorList.Accessors)
                {
                    Member element = Add(new Member(), LanguageElementType.PropertyAccessor, accessor.Keyword.Text, block, accessor);
                    element.Visibility = accessor.Modifiers.Count > 0 ? Visibility(accessor.Modifiers, block) : ((Member)block).Visibility;
                    Function(element, null, null, accessor.Body, accessor.ExpressionBody);
                }
            }
        }

        static string Name(MemberDeclarationSyntax member)
        {
            switch (member)
            {
                case BaseNamespaceDeclarationSyntax ns: return ns.Name.ToString();
                case BaseTypeDeclarationSyntax type: return type.Identifier.Text;
                case MethodDeclarationSyntax method: return method.Identifier.Text;
                case ConstructorDeclarationSyntax constructor: return constructor.Identifier.Text;
                case DestructorDeclarationSyntax destructor: return "~" + destructor.Identifier.Text;
                case OperatorDeclarationSyntax op: return "operator " + op.OperatorToken.Text;
                case ConversionOperatorDeclarationSyntax conversion: return "operator " + conversion.Type;
                case PropertyDeclarationSyntax property: return property.Identifier.Text;
                case EventDeclarationSyntax e: return e.Identifier.Text;
                case EnumMemberDeclarationSyntax value: return value.Identifier.Text;
                default: return "this";
            }
        }

        static MemberVisibility Visibility(SyntaxTokenList modifiers, LanguageElement parent)
        {
            bool isProtected = modifiers.Any(SyntaxKind.ProtectedKeyword), isInternal = modifiers.Any(SyntaxKind.InternalKeyword);
            if (modifiers.Any(SyntaxKind.PublicKeyword) || parent.ElementType == LanguageElementType.Interface)
                return MemberVisibility.Public;
            if (isProtected)
                return isInternal ? MemberVisibility.ProtectedInternal : MemberVisibility.Protected;
            return isInternal || parent.ClassName == null && !modifiers.Any(SyntaxKind.PrivateKeyword) ? MemberVisibility.Internal : MemberVisibility.Private;
        }

        void Parameters(LanguageElement element, BaseParameterListSyntax parameters)
        {
            foreach (ParameterSyntax parameter in parameters.Parameters)
                element.DetailNodes.Add(Make(new CodeElement(), LanguageElementType.Parameter, parameter.Identifier.Text, element, parameter.SpanStart, parameter.Span.End));
        }

        /// <summary>Parameters and return type are details; the body's statements are nodes.</summary>
        void Function(DelimiterCapableBlock element, BaseParameterListSyntax parameters, TypeSyntax returnType, BlockSyntax body, ArrowExpressionClauseSyntax expressionBody)
        {
            if (parameters != null)
                Parameters(element, parameters);
            if (returnType != null)
                element.DetailNodes.Add(Make(new CodeExpression(), LanguageElementType.TypeReferenceExpression, returnType.ToString(), element, returnType.SpanStart, returnType.Span.End));
            element.HasDelimitedBlock = body != null;
            if (body != null)
                Statements(element, body.Statements);
            else if (expressionBody != null)
                Expression(element, expressionBody.Expression);
        }

        void Statements(LanguageElement parent, IEnumerable<StatementSyntax> statements)
        {
            foreach (StatementSyntax statement in statements)
                Statement(parent, statement);
        }

        /// <summary>The statement of a loop, if, else, ...: a block's statements, or the one statement.</summary>
        void Body(DelimiterCapableBlock element, StatementSyntax statement)
        {
            element.HasDelimitedBlock = statement is BlockSyntax;
            Statement(element, statement);
        }

        Block Block(LanguageElementType type, string keyword, LanguageElement parent, SyntaxNode node, StatementSyntax body, int end = 0)
        {
            Block block = Make(new Block(), type, null, parent, node.SpanStart, end > 0 ? end : body.Span.End);
            block.PathSegment = keyword;
            parent.Nodes.Add(block);
            Body(block, body);
            return block;
        }

        void Detail(LanguageElement element, LanguageElementType type, string name, SyntaxNode node)
        {
            element.DetailNodes.Add(Make(new CodeElement(), type, name, element, node.SpanStart, node.Span.End));
        }

        void Statement(LanguageElement parent, StatementSyntax statement)
        {
            switch (statement)
            {
                case BlockSyntax block:
                    Statements(parent, block.Statements);
                    break;
                case IfStatementSyntax ifStatement:
                    Conditional conditional = Make(new Conditional(), LanguageElementType.Conditional, null, parent, ifStatement.SpanStart, ifStatement.Statement.Span.End);
                    conditional.PathSegment = "if";
                    conditional.Condition = Make(new CodeExpression { Text = ifStatement.Condition.ToString() }, LanguageElementType.Expression, null, conditional, ifStatement.Condition.SpanStart, ifStatement.Condition.Span.End);
                    parent.Nodes.Add(conditional);
                    Body(conditional, ifStatement.Statement);
                    if (ifStatement.Else != null)
                        Block(LanguageElementType.Else, "else", parent, ifStatement.Else, ifStatement.Else.Statement);
                    break;
                case ForStatementSyntax forStatement:
                    Block forLoop = Block(LanguageElementType.ForLoop, "for", parent, forStatement, forStatement.Statement);
                    if (forStatement.Declaration != null)
                        foreach (VariableDeclaratorSyntax variable in forStatement.Declaration.Variables)
                            Detail(forLoop, LanguageElementType.Variable, variable.Identifier.Text, variable);
                    break;
                case CommonForEachStatementSyntax forEach:
                    Block foreachLoop = Block(LanguageElementType.ForeachLoop, "foreach", parent, forEach, forEach.Statement);
                    ForEachStatementSyntax simple = forEach as ForEachStatementSyntax;
                    Detail(foreachLoop, LanguageElementType.Variable, simple != null ? simple.Identifier.Text : ((ForEachVariableStatementSyntax)forEach).Variable.ToString(), forEach);
                    Detail(foreachLoop, LanguageElementType.Variable, forEach.Expression.ToString(), forEach.Expression);
                    break;
                case WhileStatementSyntax whileStatement:
                    Block(LanguageElementType.WhileLoop, "while", parent, whileStatement, whileStatement.Statement);
                    break;
                case DoStatementSyntax doStatement:
                    Block(LanguageElementType.DoLoop, "do", parent, doStatement, doStatement.Statement, doStatement.Span.End);
                    break;
                case SwitchStatementSyntax switchStatement:
                    Block switchBlock = Add(new Block(), LanguageElementType.Switch, null, parent, switchStatement);
                    switchBlock.PathSegment = "switch";
                    switchBlock.HasDelimitedBlock = true;
                    foreach (SwitchSectionSyntax section in switchStatement.Sections)
                        Statements(switchBlock, section.Statements);
                    break;
                case TryStatementSyntax tryStatement:
                    Block(LanguageElementType.TryBlock, "", parent, tryStatement, tryStatement.Block);
                    foreach (CatchClauseSyntax catchClause in tryStatement.Catches)
                    {
                        Block catchBlock = Block(LanguageElementType.Catch, "catch", parent, catchClause, catchClause.Block);
                        if (catchClause.Declaration != null && catchClause.Declaration.Identifier.Text.Length > 0)
                            Detail(catchBlock, LanguageElementType.Parameter, catchClause.Declaration.Identifier.Text, catchClause.Declaration);
                    }
                    if (tryStatement.Finally != null)
                        Block(LanguageElementType.Finally, "finally", parent, tryStatement.Finally, tryStatement.Finally.Block);
                    break;
                case UsingStatementSyntax usingStatement:
                    Block(LanguageElementType.UsingStatement, "", parent, usingStatement, usingStatement.Statement);
                    break;
                case LockStatementSyntax lockStatement:
                    Block(LanguageElementType.LockStatement, "lock", parent, lockStatement, lockStatement.Statement);
                    break;
                case LocalDeclarationStatementSyntax declaration:
                    foreach (VariableDeclaratorSyntax variable in declaration.Declaration.Variables)
                    {
                        CodeElement element = Add(new CodeElement(), variable.Initializer == null ? LanguageElementType.Variable : LanguageElementType.InitializedVariable, variable.Identifier.Text, parent, declaration);
                        Expression(element, declaration.Declaration.Type);
                        if (variable.Initializer != null)
                            Expression(element, variable.Initializer.Value);
                    }
                    break;
                case LocalFunctionStatementSyntax localFunction:
                    Member function = Add(new Member(), LanguageElementType.Method, localFunction.Identifier.Text, parent, localFunction);
                    Function(function, localFunction.ParameterList, localFunction.ReturnType, localFunction.Body, localFunction.ExpressionBody);
                    break;
                case ExpressionStatementSyntax expression:
                    Expression(parent, expression.Expression);
                    break;
                default:
                    Children(Add(new CodeElement(), statement is ReturnStatementSyntax ? LanguageElementType.ReturnStatement : LanguageElementType.Statement, null, parent, statement), statement);
                    break;
            }
        }

        /// <summary>An expression and the expressions in it; parentheses, argument lists and other
        /// pure syntax are skipped.</summary>
        void Expression(LanguageElement parent, ExpressionSyntax expression)
        {
            if (expression is ParenthesizedExpressionSyntax)
            {
                Expression(parent, ((ParenthesizedExpressionSyntax)expression).Expression);
                return;
            }
            CodeExpression element = Add(new CodeExpression { Text = expression.ToString() }, LanguageElementType.Expression,
                expression is SimpleNameSyntax ? ((SimpleNameSyntax)expression).Identifier.Text : null, parent, expression);
            Children(element, expression);
        }

        void Children(LanguageElement element, SyntaxNode node)
        {
            foreach (SyntaxNode child in node.ChildNodes())
            {
                if (child is ExpressionSyntax)
                    Expression(element, (ExpressionSyntax)child);
                else if (child is StatementSyntax)
                    Statement(element, (StatementSyntax)child);
                else
                    Children(element, child);
            }
        }
    }
}
