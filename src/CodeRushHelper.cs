/*
 * Builds readable labels for code blocks from the CodeRush structural parser's element tree, and
 * adds tree searches and file-type checks. GetSectionName makes the label: it starts from the
 * block's path segment or its lowercased element type, puts the names of enclosing brace-less
 * control blocks from GetParentSectionNames in front, and, under three FeatureHotkey switches,
 * appends parameter or condition names. When the parser's details look wrong, it reads them from
 * the raw source lines instead. ReturnChildElementName and FindLanguageElement search the tree
 * recursively, and the Is* methods classify documents by file extension; all members are static
 * and share no state.
 */
using System;
using System.Collections.Generic;

using DevExpress.CodeRush;
using DevExpress.CodeRush.PlugInCore;
using DevExpress.CodeRush.Core;
using DevExpress.CodeRush.StructuralParser;

namespace CR_Commenter
{
    public class CodeRushHelper
    {
        /// <summary>
        /// Walks up the parent chain while each parent is a control block written without braces,
        /// and returns their lowercased type names with the outermost first. For example, an if
        /// nested directly under a brace-less for gives "forloop". The walk stops at the first
        /// parent that has braces or is not one of the listed control kinds. An empty string means
        /// no such parent.
        /// </summary>
        internal static String GetParentSectionNames(DelimiterCapableBlock section)
        {
            String parentSectionNames = "";

            // If this section has a parent that is a different type of a parent section than add the sections to the output
            if (section.Parent != null && section.Parent.GetType().IsSubclassOf(typeof(DelimiterCapableBlock))
                && !((DelimiterCapableBlock)section.Parent).HasDelimitedBlock) // also only one bracket set only
            {
                // Don't output parents that are below the allowed object hierarchy, or same type
                if (section.Parent.ElementType == LanguageElementType.Conditional
                    || section.Parent.ElementType == LanguageElementType.Else
                    || section.Parent.ElementType == LanguageElementType.DoLoop
                    || section.Parent.ElementType == LanguageElementType.WhileLoop
                    || section.Parent.ElementType == LanguageElementType.ForLoop
                    || section.Parent.ElementType == LanguageElementType.ForeachLoop
                    || section.Parent.ElementType == LanguageElementType.UsingStatement
                    || section.Parent.ElementType == LanguageElementType.LockStatement)
                {
                    // An else whose parent is also an else adds nothing and ends the walk, so an
                    // else-if chain does not repeat the word "else".
                    if (section.Parent.ElementType != LanguageElementType.Else
                        || section.ElementType != LanguageElementType.Else)
                    {
                        // Recursing before appending puts outer names first, so the result reads
                        // from the outside in.
                        parentSectionNames += GetParentSectionNames((DelimiterCapableBlock)section.Parent);

                        parentSectionNames += (parentSectionNames.Length > 0 ? " " : "") + section.Parent.ElementType.ToString().ToLower();
                    }
                }
            }

            return parentSectionNames;
        }

        /// <summary>
        /// Returns "" for null or for anything that is not a DelimiterCapableBlock, so callers can
        /// test the length. The lines array is the document text split into lines, indexed from
        /// zero. It is only read when the parser's parameter details are judged unreliable.
        /// </summary>
        internal static String GetSectionName(LanguageElement section, String[] lines)
        {
            if (section == null || !section.GetType().IsSubclassOf(typeof(DelimiterCapableBlock)))
            {
                return "";
            }

            DelimiterCapableBlock dcSection = (DelimiterCapableBlock)section;

            String sectionName = section.PathSegment;

            // Add element type infront of type for whitelisted elements
            if (section.ElementType == LanguageElementType.Namespace
                || section.ElementType == LanguageElementType.Class
                || section.ElementType == LanguageElementType.Interface
                || section.ElementType == LanguageElementType.Enum
                || section.ElementType == LanguageElementType.TryBlock)
            {
                // Adds the kind as a prefix for these container kinds, so a class Foo becomes
                // "class Foo" rather than a bare "Foo".
                sectionName = section.ElementType.ToString().ToLower() + " " + sectionName;
            }

            if (sectionName.Length == 0)
            {
                sectionName = section.ElementType.ToString().ToLower(); // If there is no name just take the type
            }

            // Strips the backtick-and-arity marker of a single-parameter generic, so "List`1"
            // becomes "List".
            sectionName = sectionName.Replace("`1", "");

            if (sectionName.StartsWith("propertyaccessor")) // Remove the name 'propertyaccessor' for the accessors and set elements
            {
                sectionName = sectionName.Remove(0, "propertyaccessor".Length);
            }

            if (sectionName.StartsWith("usingstatement")) // Remove the name 'statement' from using statement
            {
                // Cuts "statement" out of the middle, turning "usingstatement..." into "using...".
                // Anything after the prefix is kept.
                sectionName = sectionName.Remove("using".Length, "statement".Length);
            }

            // The parent names go in front after the kind prefix and clean-ups have run, so those
            // steps only see this block's own name.
            String parentSectionNames = GetParentSectionNames(dcSection);

            if (parentSectionNames.Length > 0)
            {
                sectionName = parentSectionNames + " " + sectionName;
            }

            // Parameters are appended only when AddParameters is on. OnlyMethodParameters then
            // limits this to methods, and DoNotUseFullParameterNames switches between real names
            // and dots.
            if (FeatureHotkey.Get(HotkeyType.AddParameters).Enabled) // Add method / constructor parameters
            {
                if (!FeatureHotkey.Get(HotkeyType.OnlyMethodParameters).Enabled || section.ElementType == LanguageElementType.Method)
                {
                    // This branch is for an if whose node is a ConditionalExpression, with full
                    // names on. It labels the if with the first token of its condition text; for
                    // example, "count > 0" splits on the space and gives " (count)".
                    if (section.ElementType == LanguageElementType.Conditional &&
                        !FeatureHotkey.Get(HotkeyType.DoNotUseFullParameterNames).Enabled &&
                        section.GetType().IsSubclassOf(typeof(ConditionalExpression)))
                    {
                        // Get the full condition for the if clause
                        ConditionalExpression conditional = (ConditionalExpression)section;

                        char[] separators = new char[] { ' ', '=', '<', '>', '!', '(', ')', '\n', '\r' };
                        String parameterName = conditional.Condition.ToString().Split(separators)[0];

                        if (parameterName.Length > 0)
                        {
                            sectionName = sectionName + " (" + parameterName + ")";
                        }
                    }
                    else
                    {
                        // A method with no details still gets "()". Other blocks with no details
                        // are left unchanged.
                        if (section.DetailNodeCount == 0) // There are no parameters
                        {
                            if (section.ElementType == LanguageElementType.Method)
                            {
                                sectionName += "()"; // a methods needs () for being more familiar
                            }
                        }
                        else // There are parameters
                        {
                            if (FeatureHotkey.Get(HotkeyType.DoNotUseFullParameterNames).Enabled)
                            {
                                // Shows one dot for each parameter, up to three: five parameters
                                // give "(...)". Methods get no space before the parenthesis, while
                                // other blocks get one.
                                int paramCount = section.DetailNodeCount;

                                if (paramCount > 3)
                                {
                                    paramCount = 3;
                                }

                                // add dots as instead of the parameter names
                                sectionName += (section.ElementType == LanguageElementType.Method ? "" : " ") + "(" + new String('.', paramCount) + ")";
                            }
                            else
                            {
                                // Collects up to three non-expression detail nodes that have a
                                // name. The array is sized to DetailNodeCount and the count stops
                                // at three, so the index stays inside the array.
                                int detailCount = 0;
                                String[] detailNames = new String[section.DetailNodeCount];
                                foreach (LanguageElement node in section.DetailNodes)
                                {
                                    if (!node.GetType().IsSubclassOf(typeof(Expression)) && node.Name != null)
                                    {
                                        detailNames[detailCount] = node.Name;
                                        detailCount++;

                                        if (detailCount >= 3) // only 3 parameter names are needed
                                        {
                                            break;
                                        }
                                    }
                                }

                                // No usable names, or a single name of at most two characters, is
                                // treated as a parse artifact. The name is then taken from the
                                // source text instead. StartLine counts from one and the lines
                                // array from zero, hence the minus one.
                                if (detailCount == 0 || (detailCount == 1 && detailNames[0].Length <= 2)) // Parser thinks that there is a parameter, but actually isn't
                                {
                                    // Get the first detail part manually by reading the line
                                    if (section.StartLine - 1 >= 0 && section.StartLine - 1 < lines.Length)
                                    {
                                        // The reset throws away the short name the parser found.
                                        // If none of the branches below matches the line, the
                                        // block ends up with no details.
                                        detailCount = 0;

                                        // For "if (x == 1)", the steps below give "(x == 1)", then
                                        // drop the first character to get "x == 1)". Splitting on
                                        // the separators then yields "x".
                                        if (section.ElementType == LanguageElementType.Conditional &&
                                            lines[section.StartLine - 1].Trim().StartsWith("if") && lines[section.StartLine - 1].Trim().Length > 2)
                                        {
                                            detailNames = new string[1];
                                            // Skips past the "if" keyword, then Substring(1) drops
                                            // the next character, assumed to be the opening
                                            // parenthesis; extra leading parentheses are stripped
                                            // by the loop below. A keyword alone on its line, with
                                            // the condition on the next, is left without details.
                                            string parameterName = lines[section.StartLine - 1].Trim().Substring(2).Trim().Substring(1).Trim();

                                            // Removes any further opening parentheses, so "if ((a
                                            // && b))" gives "a" and not an empty token.
                                            while (parameterName.StartsWith("("))
                                            {
                                                parameterName = parameterName.Substring(1);
                                            }

                                            char[] separators = new char[] { ' ', '=', '<', '>', '!', '(', ')', '\n', '\r' };
                                            detailNames[detailCount] = parameterName.Split(separators)[0];
                                            detailCount++;
                                        }
                                        else if (section.ElementType == LanguageElementType.ForLoop &&
                                            lines[section.StartLine - 1].Trim().StartsWith("for") && lines[section.StartLine - 1].Trim().Length > 3)
                                        {
                                            detailNames = new string[1];
                                            char[] separators = new char[] { ' ', '=', '<', '>', '!', '(', ')', '\n', '\r' };
                                            // The same steps after "for". For "for (int i = 0; i <
                                            // n; i++)" the first token is the declared type,
                                            // "int", not the loop variable.
                                            detailNames[detailCount] = lines[section.StartLine - 1].Trim().Substring(3).Trim().Substring(1).Trim().Split(separators)[0];
                                            detailCount++;
                                        }
                                        else if (section.ElementType == LanguageElementType.WhileLoop &&
                                            lines[section.StartLine - 1].Trim().StartsWith("while") && lines[section.StartLine - 1].Trim().Length > 5)
                                        {
                                            detailNames = new string[1];
                                            char[] separators = new char[] { ' ', '=', '<', '>', '!', '(', ')', '\n', '\r' };
                                            // The same steps after "while": "while (running)"
                                            // gives "running".
                                            detailNames[detailCount] = lines[section.StartLine - 1].Trim().Substring(5).Trim().Substring(1).Trim().Split(separators)[0];
                                            detailCount++;
                                        }
                                    }
                                }

                                // A foreach with exactly two details is shown as "(item in
                                // items)". This uses the first two collected names in the order
                                // the parser gave them.
                                if (section.ElementType == LanguageElementType.ForeachLoop && detailCount == 2)
                                {
                                    sectionName += " (" + detailNames[0] + " in " + detailNames[1] + ")";
                                }
                                else if (detailCount > 0)
                                {
                                    // Joins the collected names with commas inside parentheses.
                                    // Only methods have no space before the opening parenthesis.
                                    sectionName += (section.ElementType == LanguageElementType.Method ? "" : " ") + "(";
                                    for (int i = 0; i < detailCount; i++)
                                    {
                                        String fullName = detailNames[i];
                                        // Closes up dotted names that come back with spaces, so "a
                                        // . b" becomes "a.b".
                                        fullName = fullName.Replace(" . ", ".");

                                        sectionName += fullName + (i < detailCount - 1 ? ", " : "");
                                    }
                                    sectionName += ")";
                                }
                                else if (detailCount == 0 && section.ElementType == LanguageElementType.Method)
                                {
                                    // A method whose only details were expressions, or were
                                    // discarded above, still ends with "()".
                                    sectionName += "()"; // a methods needs () for being more familiar
                                }
                            }
                        }
                    }
                }
            }

            return sectionName;
        }

        /// <summary>
        /// Treats a method as a constructor when the last two dot-separated parts of its Location
        /// are equal, for example "Ns.Foo.Foo". A Location with fewer than two parts, or any
        /// non-method element, returns false.
        /// </summary>
        public static bool IsConstructor(LanguageElement element)
        {
            if (element.ElementType == LanguageElementType.Method) // A method can also be a constructor
            {
                String[] locationParts = element.Location.Split(new char[] { '.' });
                if (locationParts.Length >= 2 &&
                    locationParts[locationParts.Length - 1] == locationParts[locationParts.Length - 2])
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Find the name for the detailed element type, all details/parameter-methods
        /// </summary>
        internal static String ReturnChildElementName(LanguageElement node, LanguageElementType elementType)
        {
            // First check the direct children of the node
            foreach (LanguageElement childNode in node.Nodes)
            {
                // Direct children are checked first, so a matching child at this level wins over
                // any deeper match.
                if (childNode.ElementType == elementType)
                {
                    return childNode.Name;
                }
            }

            // Not found, then try to dig deeper inside the nodes structure
            foreach (LanguageElement childNode in node.Nodes)
            {
                // Methods and classes are not searched inside unless they are themselves the
                // requested kind. This keeps the search out of member bodies and nested types.
                if ((childNode.ElementType != LanguageElementType.Method
                     && childNode.ElementType != LanguageElementType.Class)
                   || childNode.ElementType == elementType)
                {
                    // When looking for a class, the search only goes down through namespaces. So
                    // the class found is a top-level one, not one inside another class.
                    if (elementType != LanguageElementType.Class || childNode.ElementType == LanguageElementType.Namespace)
                    {
                        // An empty result means that branch had no match, and the loop goes on to
                        // the next child.
                        String elementName = ReturnChildElementName(childNode, elementType);

                        if (elementName.Length > 0)
                        {
                            return elementName;
                        }
                    }
                }
            }

            return ""; // All cases are tested, still no element found return an empty name
        }

        /// <summary>
        /// Depth-first search in document order that returns the first namespace, class, method,
        /// property or struct whose name matches elementName, ignoring case. The search only goes
        /// down through those same five kinds, so elements inside other node kinds are never
        /// reached. Returns null when nothing matches.
        /// </summary>
        internal static LanguageElement FindLanguageElement(LanguageElement rootNode, String elementName)
        {
            for (int i = 0; i < rootNode.Nodes.Count; i++)
            {
                LanguageElement childNode = rootNode.Nodes[i];
                if (childNode.ElementType == LanguageElementType.Namespace
                   || childNode.ElementType == LanguageElementType.Class
                   || childNode.ElementType == LanguageElementType.Method
                   || childNode.ElementType == LanguageElementType.Property
                   || childNode.ElementType == LanguageElementType.Struct)
                {
                    // Check the element
                    if (String.Compare(childNode.Name, elementName, true) == 0)
                    {
                        return childNode;
                    }

                    // Search inside also
                    LanguageElement result = FindLanguageElement(childNode, elementName);
                    // A null from the subtree means no match there, and the search continues with
                    // the next sibling.
                    if (result != null)
                    {
                        return result;
                    }
                }
            }

            return null; // No element found yet
        }

        /// <summary>
        /// A null document counts as not C-like, as it does in the two checks below. The extension
        /// is compared against a fixed list of languages with C-style syntax.
        /// </summary>
        public static bool IsDocumentCSLike(TextDocument document)
        {
            if (document == null)
            {
                return false;
            }

            String fileExt = StringHelper.GetExtension(document.Name);

            String[] csExtensions = new String[] { "cs", "c", "cpp", "h", "hpp", "java", "fx", "js" };

            return StringHelper.Compare(fileExt, csExtensions);
        }

        public static bool IsPyFile(TextDocument document)
        {
            if (document == null)
            {
                return false;
            }

            // The extension is lowercased here, so "PY" and "py" both match.
            return StringHelper.GetExtension(document.Name).ToLower() == "py";
        }

        public static bool IsLuaFile(TextDocument document)
        {
            if (document == null)
            {
                return false;
            }

            // Same check as IsPyFile, for the "lua" extension.
            return StringHelper.GetExtension(document.Name).ToLower() == "lua";
        }
    }
}
