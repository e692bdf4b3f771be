using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DevExpress.CodeRush.Core;
using DevExpress.CodeRush.PlugInCore;
using DevExpress.CodeRush.StructuralParser;

namespace CR_Commenter
{
    class RegionHelper
    {
        /// <summary>
        /// Puts alias directives, those containing "=", after all plain ones. Within a group, a
        /// string that begins with the other sorts after it, and anything else falls to the
        /// culture-aware string.Compare. For example, "using Z" comes before "using A = B".
        /// </summary>
        private class UsingComparer: IComparer<string>
        {
            public int Compare(string s1, string s2)
            {
                bool isAlias1 = s1.Contains("=");
                bool isAlias2 = s2.Contains("=");
                if (isAlias1 && !isAlias2) return 1;
                if (!isAlias1 && isAlias2) return -1;

                if (s1.StartsWith(s2)) return 1;
                if (s2.StartsWith(s1)) return -1;
                return string.Compare(s1, s2);
            }
        }

        /// <summary>
        /// An indented line ending in a semicolon, such as the rest of a directive split over lines.
        /// </summary>
        private static bool IsIndentedStatementEnd(string line)
        {
            // A tab or at least two spaces count as indentation, so a line with a single leading
            // space is not treated as a continuation.
            return (line.StartsWith("\t") || line.StartsWith("  ")) && line.Trim().EndsWith(";");
        }

        public static void AddUsingDirectivesRegion(string[] lines, TextDocument document, ref int remLine)
        {
            try
            {
                // Set when a #region appears before the first directive, meaning the directives
                // already seem to sit inside a region whose old #region and #endregion lines must
                // be replaced too.
                bool regionStart = false;
                int firstUsingLine = -1;
                int lastUsingLine = -1;
                for (int i = 0; i < lines.Length; i++)
                {
                    string text = lines[i].Trim();
                    if (text.StartsWith("using") ||
                        text.StartsWith("#include"))
                    {
                        if (firstUsingLine == -1) firstUsingLine = i;
                        lastUsingLine = i;
                    }
                    else if (IsIndentedStatementEnd(lines[i]) && firstUsingLine >= 0)
                    {
                        lastUsingLine = i;
                    }
                    else if (text.StartsWith("#region") && firstUsingLine == -1)
                    {
                        regionStart = true;
                    }
                    else if (text.StartsWith("#endregion"))
                    {
                        // An #endregion reached before any directive clears regionStart, because
                        // that region closed without covering the directives.
                        if (lastUsingLine == -1 || lastUsingLine + 1 > i)
                        {
                            regionStart = false;
                        }
                    }
                    else
                    {
                        if (text.StartsWith("namespace") ||
                            text.StartsWith("{") ||
                            text.StartsWith("["))
                            break;
                    }
                }

                // Rearrange using statements alphabeticaly
                List<string> usingDirectives = new List<string>();
                for (int i = firstUsingLine; i <= lastUsingLine; i++)
                {
                    string text = lines[i].Trim();
                    // A line that only continues a directive is skipped here, because the while
                    // below has already appended it to its directive.
                    if (!text.StartsWith("using ") &&
                        !text.StartsWith("#include")) continue;
                    // Indented lines ending in a semicolon that the scan counted in go on the
                    // directive above them, as they do when it is split over lines.
                    while (i < lastUsingLine && !lines[i + 1].Trim().StartsWith("using") && IsIndentedStatementEnd(lines[i + 1]))
                        text += " " + lines[++i].Trim();

                    // Avoid comparing semi-colons
                    string directiveText = text.EndsWith(";") ? text.Substring(0, text.Length - 1) : text;
                    // Duplicates are compared after the semicolon is stripped, so "using System;"
                    // appearing twice yields a single entry.
                    if (!usingDirectives.Contains(directiveText))
                        usingDirectives.Add(directiveText);
                }
                // Make sure alias directives don't get to the top
                usingDirectives.Sort(new UsingComparer());

                bool isCpp = CodeRush.Language != null && (CodeRush.Language.Active == "C/C++");
                string fullUsingCommentText = (isCpp ? "#pragma region Includes" : "#region Using directives") + "\r\n";
                foreach (string directive in usingDirectives)
                {
                    // The semicolon is put back on using lines unless they end in a quote, and
                    // #include lines are written as they are.
                    fullUsingCommentText += (directive.StartsWith("using") && !directive.EndsWith("\"") ? directive + ";" : directive) + "\r\n";
                }
                fullUsingCommentText += (isCpp ? "#pragma endregion" : "#endregion") + "\r\n";
                // A rewrite is skipped when the lines from one above the first directive to one
                // below the last equal the rebuilt text. For example, "#region Using directives"
                // at index 2, directives at 3 and 4 and "#endregion" at 5 are compared with
                // regionLines 0 to 3. This check needs a line above the block, hence
                // firstUsingLine > 0.
                bool equal = false;
                if (firstUsingLine > 0)
                {
                    equal = true;
                    string[] regionLines = StringHelper.SplitMultiLineText(fullUsingCommentText);
                    for (int j = firstUsingLine - 1; j <= lastUsingLine + 1; ++j)
                    {
                        if (lines[j] != regionLines[j - (firstUsingLine - 1)])
                        {
                            equal = false;
                            break;
                        }
                    }
                }

                if (!equal)
                {
                    // For an existing region with more than one directive line, a blank or "#if
                    // DEBUG" line just above and a blank or "#endif" line just below are absorbed
                    // first. The range then widens by one line on each side so the old #region and
                    // #endregion lines are replaced as well.
                    if (regionStart && firstUsingLine > 0 && lastUsingLine > firstUsingLine)
                    {
                        if (lines[firstUsingLine - 1].Length == 0 || lines[firstUsingLine - 1] == "#if DEBUG")
                        {
                            --remLine;
                            --firstUsingLine;
                        }
                        if (lines[lastUsingLine + 1].Length == 0 || lines[lastUsingLine + 1] == "#endif")
                        {
                            --remLine;
                            ++lastUsingLine;
                        }
                        --firstUsingLine;
                        ++lastUsingLine;
                    }
                    // A region that did not exist before is remembered by name, so
                    // RestoreCollapsedRegionsByNames collapses it. The name "Using directives" is
                    // used even when the header written was the C/C++ "Includes".
                    if (!regionStart)
                        remCollapsedRegionNames.Add("Using directives");
                    // SetText takes 1-based lines, hence firstUsingLine + 1. The end is
                    // lastUsingLine + 2 so the whole last line, including its line break, is replaced.
                    document.SetText(firstUsingLine + 1, 1, lastUsingLine + 2, 1, fullUsingCommentText);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// A region waiting to be inserted. It holds the 1-based first and last lines to wrap, the
        /// indentation copied from the element's first line, and the name.
        /// </summary>
        private class RegionCode
        {
            public int startLine;
            public int endLine;
            public string tabsText;
            public string regionName;
            public RegionCode(int setStartLine, int setEndLine, string setTabsText, string setRegionName)
            {
                startLine = setStartLine;
                endLine = setEndLine;
                tabsText = setTabsText;
                regionName = setRegionName;
            }
        }

        /// <summary>
        /// Records a region for the section when it is one of the listed kinds and is not a direct
        /// child of a namespace, so types declared straight in a namespace get none while their
        /// members do. It then recurses into child classes, enums, interfaces, methods and
        /// constructors. New regions are only collected here, but the trailing-comment rewrite
        /// below edits the document immediately.
        /// </summary>
        private static void GenerateRegions(TextDocument document, LanguageElement section, string[] lines, List<RegionCode> rememberToAddRegions)
        {
            if (section.ElementType == LanguageElementType.Class ||
                section.ElementType == LanguageElementType.Enum ||
                section.ElementType == LanguageElementType.Interface ||
                section.ElementType == LanguageElementType.Method ||
                section.ElementType == LanguageElementType.Constructor ||
                section.ElementType == LanguageElementType.UserDefinedType)
            {
                if (section.Parent == null || section.Parent.ElementType != LanguageElementType.Namespace)
                {
                    try
                    {
                        // StartLine is 1-based, which is why 1 is subtracted to index lines.
                        string tabsText = StringHelper.GetAllSpacesAndTabsAtBeginning(lines[section.StartLine - 1]);
                        int newStartLine = section.StartLine;
                        LanguageElement prevStatement = section;
                        while (prevStatement.PreviousNode != null &&
                              !lines[prevStatement.PreviousNode.StartLine - 1].Trim().StartsWith("}") &&
                              !lines[prevStatement.PreviousNode.StartLine - 1].StartsWith(tabsText + "\t") &&
                              (prevStatement.PreviousNode.ElementType == LanguageElementType.Comment ||
                              prevStatement.PreviousNode.ElementType.ToString().StartsWith("Attribute") ||
                              prevStatement.PreviousNode.ElementType.ToString().StartsWith("Xml")))
                        {
                            prevStatement = prevStatement.PreviousNode;
                            newStartLine = prevStatement.StartLine;
                        }

                        // A class whose name contains "Tests" gets no region of its own, though
                        // its members are still visited below.
                        if (section.ElementType != LanguageElementType.Class ||
                            !section.Name.Contains("Tests"))
                        {
                            // No region is added when the element already has one. That is either
                            // a region starting at most one line above and ending at most one line
                            // below it, or an enclosing region whose name StringHelper.Contains
                            // matches against the element name, its class name ("ctor" when null),
                            // "Constructor", "Constructors" or the name split into words.
                            if ((prevStatement.ParentRegion != null) &&
                                ((prevStatement.ParentRegion.StartLine >= (newStartLine - 1) && prevStatement.ParentRegion.EndLine <= section.EndLine + 1) ||
                                (prevStatement.ParentRegion.StartLine <= newStartLine && prevStatement.ParentRegion.EndLine >= section.EndLine &&
                                 StringHelper.Contains(prevStatement.ParentRegion.Name, new string[] { section.Name,
                                                                                                  section.ClassName == null ? "ctor" : section.ClassName,
                                                                                                  "Constructor",
                                                                                                  "Constructors",
                                                                                                  StringHelper.SplitFunctionNameToWordString(section.Name) }))))
                            {
                                // ParentRegion.EndLine is 1-based, so EndLine - 1 indexes the
                                // #endregion line and EndLine - 2 the line above it. A trailing
                                // "// name" is moved to that upper line unless it already has a
                                // comment, for example "}" and "#endregion // Foo" become "} //
                                // Foo" and "#endregion". Two lines are replaced by two, so the
                                // line numbers already collected stay valid.
                                string endRegionLine = lines[prevStatement.ParentRegion.EndLine - 1];
                                if (endRegionLine.Trim().StartsWith("#endregion //"))
                                {
                                    string regionNameInComment = endRegionLine.Trim().Substring("#endregion ".Length);
                                    string regionEnd = lines[prevStatement.ParentRegion.EndLine - 2];
                                    endRegionLine = endRegionLine.Replace(regionNameInComment, "").TrimEnd();
                                    if (!regionEnd.Contains("//")) regionEnd += " " + regionNameInComment;
                                    document.SetText(prevStatement.ParentRegion.EndLine - 1, 1, prevStatement.ParentRegion.EndLine + 1, 1, regionEnd + "\r\n" + endRegionLine + "\r\n");
                                }
                                return;
                            }

                            string regionName = section.Name;
                            // Non-expression detail nodes are joined by
                            // StringHelper.WriteArrayData inside parentheses. When
                            // RegionSplitMethodNames is enabled it takes precedence below, and
                            // this list is not used.
                            if (FeatureHotkey.Get(HotkeyType.RegionAddMethodParameters).Enabled)
                            {
                                List<string> parameterNames = new List<string>();
                                foreach (LanguageElement le in section.DetailNodes)
                                    if (le.Name != null && !le.GetType().IsSubclassOf(typeof(Expression)))
                                        parameterNames.Add(le.Name);
                                regionName += "(" + StringHelper.WriteArrayData(parameterNames) + ")";
                            }

                            rememberToAddRegions.Add(new RegionCode(newStartLine, section.EndLine, tabsText,
                                FeatureHotkey.Get(HotkeyType.RegionSplitMethodNames).Enabled ? StringHelper.SplitFunctionNameToWordString(section.Name) : regionName));
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure is logged for this element only, and the walk still goes on
                        // into its children.
                        Log.Write("Failed to generate region: " + ex.ToString());
                    }
                }
            }
            foreach (LanguageElement looseBlock in section.Nodes)
            {
                if (looseBlock.ElementType == LanguageElementType.Class ||
                    looseBlock.ElementType == LanguageElementType.Enum ||
                    looseBlock.ElementType == LanguageElementType.Interface ||
                    looseBlock.ElementType == LanguageElementType.Method ||
                    looseBlock.ElementType == LanguageElementType.Constructor)
                {
                    GenerateRegions(document, looseBlock, lines, rememberToAddRegions);
                }
            }
        }

        /// <summary>
        /// A missing or file-level section is replaced by the active namespace, or else by the
        /// first namespace node of the active file. With processWholeFile the section climbs to its
        /// namespace, and otherwise to the nearest namespace, method, constructor or user-defined
        /// type. If no such ancestor exists, the method returns without changes, as a file with no
        /// namespace node does.
        /// </summary>
        public static void GenerateRegionBlocks(TextDocument document, LanguageElement activeSection, bool processWholeFile, ActionHint regionHint)
        {
            if (!FeatureHotkey.Get(HotkeyType.AutogenerateRegion).Enabled) return;
            if (document == null) return;

            if (activeSection == null || activeSection.ElementType == LanguageElementType.File)
            {
                activeSection = CodeRush.Source.ActiveNamespace;
                if (activeSection == null && CodeRush.Source.Active != null)
                {
                    activeSection = CodeRush.Source.Active;
                    for (int i = 0; i < activeSection.Nodes.Count; ++i)
                    {
                        LanguageElement elem = activeSection.Nodes[i];
                        if (elem.ElementType == LanguageElementType.Namespace)
                        {
                            activeSection = elem;
                            break;
                        }
                    }
                }
            }
            if (activeSection == null) return;

            if (processWholeFile)
            {
                while (activeSection.ElementType != LanguageElementType.Namespace)
                {
                    activeSection = activeSection.Parent;
                    if (activeSection == null) return;
                }
            }
            else
            {
                while (activeSection.ElementType != LanguageElementType.Namespace &&
                       activeSection.ElementType != LanguageElementType.Method &&
                       activeSection.ElementType != LanguageElementType.Constructor &&
                       activeSection.ElementType != LanguageElementType.UserDefinedType)
                {
                    activeSection = activeSection.Parent;
                    if (activeSection == null) return;
                }
            }

            // The lines are read once, before any edits, and GenerateRegions indexes them with the
            // 1-based lines of the parse tree.
            string[] documentLines = StringHelper.SplitMultiLineText(document.Text);

            List<RegionCode> rememberToAddRegions = new List<RegionCode>();
            GenerateRegions(document, activeSection, documentLines, rememberToAddRegions);

            bool isCpp = CodeRush.Language != null && (CodeRush.Language.Active == "C/C++");
            // The lines are inserted from the bottom up, so that no insertion moves the place of
            // one still to come, also for regions nested in others. Keys are twice the line that
            // gets the new text in front of it, less one for an #endregion, which so goes above a
            // #region in front of the same line.
            List<KeyValuePair<int, string>> insertions = new List<KeyValuePair<int, string>>();
            foreach (RegionCode rc in rememberToAddRegions)
            {
                insertions.Add(new KeyValuePair<int, string>(rc.startLine * 2,
                    rc.tabsText + (isCpp ? "#pragma region " : "#region ") + rc.regionName + "\r\n"));
                // The #endregion goes in front of the line after the element's last line.
                insertions.Add(new KeyValuePair<int, string>((rc.endLine + 1) * 2 - 1,
                    rc.tabsText + (isCpp ? "#pragma endregion" : "#endregion") + "\r\n"));
            }
            foreach (KeyValuePair<int, string> insertion in insertions.OrderByDescending(insertion => insertion.Key))
                document.SetText((insertion.Key + 1) / 2, 1, (insertion.Key + 1) / 2, 1, insertion.Value);
            // A hint is shown only when at least one region was recorded, and it names the region
            // when there was exactly one.
            if (rememberToAddRegions.Count > 1)
            {
                regionHint.Text = "Added " + rememberToAddRegions.Count + " new regions!";
                regionHint.PointToCaret();
            }
            else if (rememberToAddRegions.Count == 1)
            {
                regionHint.Text = "Added new region: " + rememberToAddRegions[0].regionName;
                regionHint.PointToCaret();
            }
        }

        //////////////////////////////////////////////////////////////////////////
        // Collapsing regions
        //////////////////////////////////////////////////////////////////////////

        static List<LanguageElement> remCollapsedRegions = new List<LanguageElement>();
        /// <summary>
        /// This list and remCollapsedRegions are filled by RememberAllCollapsedRegions and hold the
        /// element objects found by that call. ExpandAllCollapsedRegions,
        /// CollapseAllExpandedRegions and AreAllRegionsCollapsed read them without scanning again.
        /// </summary>
        static List<LanguageElement> remExpandedRegions = new List<LanguageElement>();
        /// <summary>
        /// These names are filled by RememberAllCollapsedRegionNames and AddUsingDirectivesRegion
        /// and are read by RestoreCollapsedRegionsByNames. The remember, restore and delayed
        /// clearing steps lock on this list.
        /// </summary>
        static List<string> remCollapsedRegionNames = new List<string>();
        /// <summary>
        /// Set by RememberAllCollapsedRegionNames, so only the first restore after it starts the
        /// delayed clearing.
        /// </summary>
        static bool removeRememberedRegions = true;

        // Returns true if any regions were found
        static internal bool RememberAllCollapsedRegions()
        {
            remCollapsedRegions.Clear();
            remExpandedRegions.Clear();
            foreach (LanguageElement r in CollectRegions())
            {
                if (r.Collapsed) remCollapsedRegions.Add(r);
                else remExpandedRegions.Add(r);
            }
            return remCollapsedRegions.Count + remExpandedRegions.Count > 0;
        }

        /// <summary>
        /// Collects regions depth-first in tree order, keeping each RegionTag node that has a name
        /// and whose parent is not the file node.
        /// </summary>
        static void CollectRegions(LanguageElement elem, List<LanguageElement> regions)
        {
            if (elem == null) return;
            if (elem.ElementType == LanguageElementType.RegionTag)
            {
                if (elem.Parent == null || elem.Parent.ElementType != LanguageElementType.File)
                {
                    if (elem.Name != null)
                    {
                        regions.Add(elem);
                    }
                }
            }
            foreach (LanguageElement child in elem.Nodes)
            {
                CollectRegions(child, regions);
            }
        }

        static List<LanguageElement> CollectRegions()
        {
            List<LanguageElement> regions = new List<LanguageElement>();
            // Starts at CodeRush.Source.RegionRootNode, so regions are gathered from whatever
            // source is active at the time of the call.
            CollectRegions(CodeRush.Source.RegionRootNode, regions);
            return regions;
        }

        public static void RememberAllCollapsedRegionNames()
        {
            lock (remCollapsedRegionNames)
            {
                remCollapsedRegionNames.Clear();
                removeRememberedRegions = true;
                foreach (LanguageElement r in CollectRegions())
                {
                    if (r.Collapsed) remCollapsedRegionNames.Add(r.Name);
                }
            }
        }

        public static void RestoreCollapsedRegionsByNames()
        {
            // Names are matched by plain equality, so every expanded region sharing a remembered
            // name is collapsed.
            if (remCollapsedRegionNames.Count == 0) return;
            lock (remCollapsedRegionNames)
            {
                foreach (LanguageElement r in CollectRegions())
                {
                    if (r.Expanded)
                    {
                        foreach (string name in remCollapsedRegionNames)
                        {
                            if (name == r.Name)
                            {
                                r.Collapse(false);
                                break;
                            }
                        }
                    }
                }
            }
            // A new thread sleeps 2222 ms and then clears the names under the lock. Restores
            // within that window still use the names, and later ones find the list empty and
            // return early.
            if (removeRememberedRegions)
            {
                removeRememberedRegions = false;
                Thread thread = new Thread(() =>
                {
                    Thread.Sleep(2222);
                    lock (remCollapsedRegionNames)
                    {
                        remCollapsedRegionNames.Clear();
                    }
                });
                thread.Start();
            }
        }

        internal static bool AreAllRegionsCollapsed
        {
            // This is also true when the last scan found no regions at all.
            get { return remExpandedRegions.Count == 0; }
        }

        public static void ExpandAllCollapsedRegions()
        {
            // Acts on the elements from the last RememberAllCollapsedRegions call, not on a fresh
            // scan.
            foreach (LanguageElement le in remCollapsedRegions) le.Expand(false);
        }

        public static void CollapseAllExpandedRegions()
        {
            foreach (LanguageElement le in remExpandedRegions) le.Collapse(false);
        }
    }
}
