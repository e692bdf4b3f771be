/*
 * Connects a CodeRush editor plug-in to key presses, typed characters, mouse clicks, idle time and
 * solution and project events, and passes each one to helper classes. Those helpers add or update
 * block comments, declare namespace references, generate regions and unit tests, and toggle
 * outlining. Most hotkey branches get the active document through GetAndParseTextDocument, save
 * the caret line and offset, call a helper, and then move the caret back. Options are reloaded
 * when the plug-in is built, when options change, when a solution opens and when the active
 * project name differs from the stored one. Collapsed region names are saved before edits and
 * restored by the idle handler.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using DevExpress.CodeRush.Core;
using DevExpress.CodeRush.PlugInCore;
using DevExpress.CodeRush.StructuralParser;
using System.Reflection;
using System.IO;
using System.Timers;

namespace CR_Commenter
{
	public class CommenterPlugIn : StandardPlugIn
	{
		#region Declarations
		private ActionHint namespaceHint;
		private ActionHint commentingHint;
		private ActionHint regionHint;
		private IContainer components;
		/// <summary>
		/// The time and trimmed text of the previous mouse-up, which EditorMouseUp uses to detect a
		/// second click on the same line within one second.
		/// </summary>
		private DateTime lastMouseClickTime = DateTime.Now;
		private string lastMouseClickText = "";
		/// <summary>
		/// Tells CheckActiveSectionAndAddComments and CommentHelper where the caret sits: at the
		/// closing brace that was just typed, anywhere inside the section (hotkey-forced), or Keep.
		/// </summary>
		public enum ActiveSectionCommentMode { CursorAtEndOfSection, CursorSomewhereInTheSection, Keep };
		#endregion

		#region PlugIn Constructor and Overrides
		public CommenterPlugIn()
		{
			InitializeComponent();

			// Options are loaded once here; later reloads come from the OptionsChanged,
			// SolutionOpened and ProjectSelectionChange handlers.
			Options.Load();
		}

		public override void InitializePlugIn()
		{
 			base.InitializePlugIn();


		}

		public override void FinalizePlugIn()
		{
 			base.FinalizePlugIn();

		}
		#endregion

		#region Component Designer Generated Code
		//Required by the Visual Designer
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.namespaceHint = new DevExpress.CodeRush.PlugInCore.ActionHint(this.components);
			this.commentingHint = new DevExpress.CodeRush.PlugInCore.ActionHint(this.components);
			this.regionHint = new DevExpress.CodeRush.PlugInCore.ActionHint(this.components);
			((System.ComponentModel.ISupportInitialize)(this.namespaceHint)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.commentingHint)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.regionHint)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
			//
			// namespaceHint
			// 
			this.namespaceHint.Color = System.Drawing.Color.Blue;
			this.namespaceHint.Feature = null;
			this.namespaceHint.OptionsPath = null;
			this.namespaceHint.ResetDisplayCountOnStartup = false;
			this.namespaceHint.Text = "Adding namespace";
			//
			// commentingHint
			//
			this.commentingHint.Color = System.Drawing.Color.Gray;
			this.commentingHint.Feature = null;
			this.commentingHint.OptionsPath = null;
			this.commentingHint.ResetDisplayCountOnStartup = false;
			this.commentingHint.Text = "Adding comment";
			//
			// regionHint
			//
			this.regionHint.Color = System.Drawing.Color.BlueViolet;
			this.regionHint.Feature = null;
			this.regionHint.OptionsPath = null;
			this.regionHint.ResetDisplayCountOnStartup = false;
			this.regionHint.Text = "Adding region";
			//
			// CommenterPlugIn
			//
			this.EditorCharacterTyping += new DevExpress.CodeRush.Core.EditorCharacterTypingEventHandler(this.CommenterPlugIn_EditorCharacterTyping);
			this.OptionsChanged += new OptionsChangedEventHandler(this.CommenterPlugIn_OptionsChanged);
			this.EditorCharacterTyped += new EditorCharacterTypedEventHandler(this.CommenterPlugIn_EditorCharacterTyped);
			this.EditorIdle += new EditorIdleEventHandler(this.CommenterPlugIn_EditorIdle);
			this.KeyPressed += new KeyPressedEventHandler(this.CommenterPlugIn_KeyPressed);
			this.SolutionOpened += new DefaultHandler(this.CommenterPlugIn_SolutionOpened);
			this.EditorMouseUp += new EditorMouseEventHandler(this.CommenterPlugIn_EditorMouseUp);
			this.ProjectSelectionChange += new DefaultHandler(this.CommenterPlugIn_ProjectSelectionChange);
			((System.ComponentModel.ISupportInitialize)(this.namespaceHint)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.commentingHint)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.regionHint)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this)).EndInit();
		}
		#endregion

		#region My Routines
		/// <summary>
		/// Returns null when there is no active document, the document is disposed, CodeRush.Source
		/// is null, or StringHelper.Compare rejects the extension against the listed source types.
		/// Otherwise it reparses changed text so that CodeRush.Source.Active matches what is on
		/// screen.
		/// </summary>
		private TextDocument GetAndParseTextDocument()
		{
			if (CodeRush.Documents.ActiveTextDocument == null) return null;
			TextDocument document = CodeRush.Documents.ActiveTextDocument;
			if (document.IsDisposed || CodeRush.Source == null) return null;
			string ext = StringHelper.GetExtension(document.Name);
			if (!StringHelper.Compare(ext, "cs", "c", "cpp", "h", "hpp", "java", "fx", "py", "js", "lua")) return null;
			document.ParseIfTextChanged();
			return document;
		}

		private void CheckActiveSectionAndAddComments(TextDocument document, ActiveSectionCommentMode cursorMode)
		{
			if (document == null) return;
			// Line and offset are passed by ref so CommentHelper can shift them when it inserts
			// lines; the finally block then puts the caret at the adjusted place, while
			// newLineNumber keeps the unadjusted line.
			int orgLineNumber = document.Selection.ActivePoint.Line;
			int orgLineOffset = document.Selection.ActivePoint.LineCharOffset;
			int newLineNumber = orgLineNumber;
			try
			{
				// BeginUpdate is paired with EndUpdate in the finally block, so the update is
				// ended even if comment generation throws.
				CodeRush.Source.BeginUpdate();
				if (CodeRush.Source.Active != null)
				{
					if (CodeRush.Source.Active.ElementType == LanguageElementType.Region || CodeRush.Source.Active.ElementType == LanguageElementType.NestedRegion)
					{
						// When the caret is on a region, collapsed region names are saved so the
						// idle handler can collapse them again after the edit.
						RegionHelper.RememberAllCollapsedRegionNames();
					}
				}

				if (cursorMode == ActiveSectionCommentMode.CursorAtEndOfSection)
				{
					// After a '}' is typed, the caret moves to the first text on that line so that
					// CodeRush.Source.Active is read at the closing brace.
					document.Selection.StartOfLine(EnvDTE.vsStartOfLineOptions.vsStartOfLineOptionsFirstText);
				}
				LanguageElement activeElement = CodeRush.Source.Active;
				if (cursorMode == ActiveSectionCommentMode.CursorSomewhereInTheSection && activeElement != null
					&& activeElement.Parent != null && Math.Abs(activeElement.Parent.EndLine - orgLineNumber) <= 5)
				{
					activeElement = activeElement.Parent;
				}

				CommentHelper.ParseAndCommentSection(document, activeElement, ref orgLineNumber, ref orgLineOffset, newLineNumber, cursorMode);
			}
			finally
			{
				CodeRush.Source.EndUpdate();
				try
				{
					// Any exception while moving the caret back is swallowed by the empty catch.
					document.Selection.MoveToLineAndOffset(orgLineNumber, orgLineOffset);
				}
				catch { }
			}
		}
		#endregion

		#region Event Handlers
		private void CommenterPlugIn_KeyPressed(KeyPressedEventArgs ea)
		{
			// The hotkey checks below are separate ifs, not else-ifs, so a key that matches
			// several hotkeys runs each matching branch in order; a return inside any branch skips
			// the checks that follow it.
			if (!Options.enabled) return;

			if (FeatureHotkey.Get(HotkeyType.ForceCommentBlock).IsPressed(ea))
			{
				CheckActiveSectionAndAddComments(GetAndParseTextDocument(), ActiveSectionCommentMode.CursorSomewhereInTheSection);
				// commentWasAdded is a static flag on CommentHelper, read right after the call
				// that sets it.
				if (CommentHelper.commentWasAdded) commentingHint.PointToCaret();
			}

			if (FeatureHotkey.Get(HotkeyType.AddNamespace).IsPressed(ea)
				&& CodeRush.Selection != null && CodeRush.Selection.Exists && CodeRush.Source != null)
			{
				int orgLineNumber = CodeRush.Selection.Active.ActivePoint.Line;
				int orgLineOffset = CodeRush.Selection.Active.ActivePoint.LineCharOffset;
				try
				{
					CodeRush.Selection.SelectWord();
					string selectedText = CodeRush.Selection.Text;
					if (string.IsNullOrEmpty(selectedText) && CodeRush.Selection.Exists) selectedText = CodeRush.Selection.Active.Text;
					// A selected word ending in '>' is treated as a generic type use, so
					// System.Collections.Generic is the namespace declared.
					if (selectedText == ">" || selectedText.EndsWith(">"))
					{
						string namespaceName = "System.Collections.Generic";
						if (!CodeRush.Source.ReferenceDeclared(namespaceName))
						{
							CodeRush.Source.DeclareNamespaceReference(namespaceName);
							namespaceHint.Text = "Adding namespace " + namespaceName;
							namespaceHint.PointToCaret();
							// Advanced by one to allow for the using line added above the caret,
							// so the finally block returns to the same code line.
							orgLineNumber++;
							// The key is eaten only when a namespace was actually declared;
							// otherwise it passes on.
							ea.EatKey();
						}
					}
					else if (selectedText != null && selectedText.Length > 1)
					{
						string namespaceName = SearchNamespaceFromClassName(selectedText);
						if (namespaceName != null && namespaceName.Length > 1 && !CodeRush.Source.ReferenceDeclared(namespaceName))
						{
							CodeRush.Source.DeclareNamespaceReference(namespaceName);
							namespaceHint.Text = "Adding namespace " + namespaceName;
							namespaceHint.PointToCaret();
							orgLineNumber++;
							ea.EatKey();
						}
					}
				}
				finally
				{
					// Collapses the selection to an empty range at the saved position, undoing
					// SelectWord whether or not anything was added.
					CodeRush.Selection.SelectRange(orgLineNumber, orgLineOffset, orgLineNumber, orgLineOffset);
				}
			}

			if (FeatureHotkey.Get(HotkeyType.AutogenerateRegion).IsPressed(ea) || FeatureHotkey.Get(HotkeyType.AutogenerateAllRegions).IsPressed(ea))
			{
				TextDocument doc = GetAndParseTextDocument();
				// Regions are generated only with an empty selection; otherwise the handler
				// returns and skips all later hotkey checks.
				if (doc == null || doc.Selection == null || !doc.Selection.IsEmpty) return;
				int orgLineNumber = doc.Selection.ActivePoint.Line;
				int orgLineOffset = doc.Selection.ActivePoint.LineCharOffset;
				RegionHelper.GenerateRegionBlocks(doc, CodeRush.Source.ActiveMethodOrProperty, ea.ShiftKeyDown, regionHint);
				doc.Selection.MoveToLineAndOffset(orgLineNumber, orgLineOffset);
				ea.EatKey();
				// Along with EatKey, this stops DXCore from processing the key any further.
				ea.SendToDXCore = false;
			}

			if (FeatureHotkey.Get(HotkeyType.ToggleExpandingSelection).IsPressed(ea))
			{
				// Tries the CodeRush region first, then Visual Studio's outlining toggle on the
				// active document, then CodeRush's outline collapse.
				if (CodeRush.Source.ActiveRegion != null)
				{
					CodeRush.Source.ActiveRegion.ToggleCollapsedState();
				}
				else if (CodeRush.Editor.Active != null && CodeRush.Editor.Active.DTE.ActiveDocument != null)
				{
					CodeRush.Editor.Active.DTE.ActiveDocument.DTE.ExecuteCommand("Edit.ToggleOutliningExpansion", "");
				}
				else
				{
					CodeRush.Outline.CollapseSelection();
				}
			}
			if (FeatureHotkey.Get(HotkeyType.ToggleExpandingEverything).IsPressed(ea))
			{
				// If collapsed regions were saved, all of them are expanded when every region is
				// collapsed, and all expanded ones are collapsed otherwise; if none were saved,
				// Visual Studio's toggle-all command is used.
				if (RegionHelper.RememberAllCollapsedRegions())
				{
					if (RegionHelper.AreAllRegionsCollapsed) RegionHelper.ExpandAllCollapsedRegions();
					else RegionHelper.CollapseAllExpandedRegions();
				}
				else if (CodeRush.Editor.Active != null && CodeRush.Editor.Active.DTE.ActiveDocument != null)
				{
					CodeRush.Editor.Active.DTE.ActiveDocument.DTE.ExecuteCommand("Edit.ToggleAllOutlining", "");
				}
			}

			bool forceRemoveAllComments = FeatureHotkey.Get(HotkeyType.ForceRemoveAllComments).IsPressed(ea);
			if (FeatureHotkey.Get(HotkeyType.UpdateAllCommentsForWholeFile).IsPressed(ea) || forceRemoveAllComments)
			{
				TextDocument document = GetAndParseTextDocument();
				if (document == null) return;
				// The static removal flag is set only for this whole-file pass and cleared
				// afterwards, so later passes behave normally.
				if (forceRemoveAllComments) CommentHelper.ForceRemoveAllComments = true;
				RegionHelper.RememberAllCollapsedRegionNames();
				int orgLineNumber = document.Selection.ActivePoint.Line;
				int orgLineOffset = document.Selection.ActivePoint.LineCharOffset;
				// The whole-file pass starts from the active namespace with zeroed ref positions;
				// the caret is restored from the values saved before the pass, not from the
				// adjusted ones.
				int newLineNumber = 0;
				int newLineOffset = 0;
				CommentHelper.ParseAndCommentSection(document, CodeRush.Source.ActiveNamespace,
					ref newLineNumber, ref newLineOffset, 0, ActiveSectionCommentMode.CursorSomewhereInTheSection);
				if (CommentHelper.commentWasAdded) commentingHint.PointToCaret();
				document.Selection.MoveToLineAndOffset(orgLineNumber, orgLineOffset);
				if (forceRemoveAllComments) CommentHelper.ForceRemoveAllComments = false;
			}

			if (FeatureHotkey.Get(HotkeyType.ForceHeaderUpdate).IsPressed(ea))
			{
				TextDocument document = GetAndParseTextDocument();
				if (document == null) return;
				RegionHelper.RememberAllCollapsedRegionNames();
				int orgLineNumber = document.Selection.ActivePoint.Line;
				int orgLineOffset = document.Selection.ActivePoint.LineCharOffset;
				// All document lines are read and passed by ref together with the caret line, so
				// the header helper can replace the lines and move the line number if it inserts
				// text.
				string[] lines = document.GetLines(1, document.LineCount);
				CommentHelper.CheckAndAddHeaderComment(document, ref lines, ref orgLineNumber);
				document.Selection.MoveToLineAndOffset(orgLineNumber, orgLineOffset);
			}

			if (FeatureHotkey.Get(HotkeyType.GenerateXUnitTests).IsPressed(ea) ||
				FeatureHotkey.Get(HotkeyType.GenerateNUnitTests).IsPressed(ea))
			{
				TextDocument document = GetAndParseTextDocument();
				if (document == null) return;
				int orgLineNumber = document.Selection.ActivePoint.Line;
				int orgLineOffset = document.Selection.ActivePoint.LineCharOffset;
				// Unit-test generation starts from CodeRush.Source.Active and reports through
				// namespaceHint.
				UnitTestGenerator.GenerateAllUnitTests(document, CodeRush.Source.Active, namespaceHint);
				document.Selection.MoveToLineAndOffset(orgLineNumber, orgLineOffset);
			}

			if (FeatureHotkey.Get(HotkeyType.ObfuscateWholeFile).IsPressed(ea))
			{
				TextDocument document = GetAndParseTextDocument();
				if (document == null) return;
				RegionHelper.RememberAllCollapsedRegionNames();
				int orgLineNumber = document.Selection.ActivePoint.Line;
				int orgLineOffset = document.Selection.ActivePoint.LineCharOffset;
				string[] lines = document.GetLines(1, document.LineCount);
				string newText = CommentHelper.ObfuscateCode(lines);
				document.SetText(1, 1, lines.Length, document.EndPoint.LineLength + 1, newText);
				document.Selection.MoveToLineAndOffset(orgLineNumber, orgLineOffset);
			}
		}

		/// <summary>
		/// Looks first for an interface, class, struct or enum of the same name in the active
		/// project and returns its ParentPath. Next it reflects over referenced assemblies, System*
		/// files first, and returns "" if nothing matches. For example, "StringBuilder" not
		/// declared in the project is found in a System assembly and gives "System.Text".
		/// </summary>
		private string SearchNamespaceFromClassName(string className)
		{
			foreach (LanguageElement node in CodeRush.Source.ActiveProject.AllTypes)
			{
				if (node.ElementType == LanguageElementType.Interface || node.ElementType == LanguageElementType.Class ||
					node.ElementType == LanguageElementType.Struct || node.ElementType == LanguageElementType.Enum)
				{
					if (node.Name == className) return node.ParentPath;
				}
			}
			// Two passes: pass 0 takes only assemblies whose file name starts with "System", pass 1
			// takes all the others.
			for (int loop = 0; loop < 2; loop++)
			{
				// Search first System assemblies and the other like packages afterwards
				foreach (AssemblyReference assemblyReference in CodeRush.Source.ActiveProject.AssemblyReferences)
				{
					// A project reference without an assembly model is looked up at <project
					// dir>\Bin\Debug\<project name>.dll and then at Bin\Release; if neither
					// exists, the reference is skipped.
					string assemblyPath = "";
					if (assemblyReference.AssemblyModel == null)
					{
						string projectFile = assemblyReference.SourceProjectFullName;
						assemblyPath = StringHelper.GetDirectory(projectFile) + "\\Bin\\Debug\\" + StringHelper.ExtractFilename(projectFile, true) + ".dll";
						if (!File.Exists(assemblyPath))
						{
							assemblyPath = StringHelper.GetDirectory(projectFile) + "\\Bin\\Release\\" + StringHelper.ExtractFilename(projectFile, true) + ".dll";
							if (!File.Exists(assemblyPath)) continue;
						}
					}
					// If file was not searched from bin -folder, get it from model
					if (string.IsNullOrEmpty(assemblyPath)) assemblyPath = assemblyReference.AssemblyModel.Assembly.FilePath;
					// First round search System assemblies and the second round other libraries
					if (Path.GetFileName(assemblyPath).StartsWith("System") == (loop == 0))
					{
						// LoadFrom loads the assembly into the running process; the first type
						// whose simple name matches wins, so the order of the references decides
						// between duplicate names.
						Assembly assembly = Assembly.LoadFrom(assemblyPath);
						foreach (Type type in assembly.GetTypes())
						{
							if (type.Name == className) return type.Namespace;
						}
					}
				}
			}
			return "";
		}

		private void CommenterPlugIn_EditorCharacterTyped(EditorCharacterTypedEventArgs ea)
		{
			if (!Options.enabled) return;

			// Runs when AddBlockComment is enabled and '}' is typed, and only for documents that
			// CodeRushHelper.IsDocumentCSLike accepts.
			if (FeatureHotkey.Get(HotkeyType.AddBlockComment).Enabled && ea.Character == '}')
			{
				TextDocument document = GetAndParseTextDocument();
				if (CodeRushHelper.IsDocumentCSLike(document))
				{
					try
					{
						// Any failure is rethrown as an ApplicationException that carries the
						// original exception as its inner exception.
						CheckActiveSectionAndAddComments(document, ActiveSectionCommentMode.CursorAtEndOfSection);
						if (CommentHelper.commentWasAdded) commentingHint.PointToCaret();
					}
					catch (Exception e) { throw new ApplicationException("Generating comments failed", e); }
				}
			}
		}

		private bool SearchFunctionAndSelectIt(string methodName, LanguageElement fileNode)
		{
			// When the element is found, the caret is placed at its start as a zero-length
			// selection.
			LanguageElement methodNode = CodeRushHelper.FindLanguageElement(fileNode, methodName);
			if (methodNode != null)
			{
				// Select method signature
				CodeRush.Selection.SelectRange(methodNode.StartLine, methodNode.StartOffset, methodNode.StartLine, methodNode.StartOffset);
				return true;
			}
			return false;
		}

		private void CommenterPlugIn_EditorMouseUp(EditorMouseEventArgs ea)
		{
			if (!Options.enabled) return;
			if (!FeatureHotkey.Get(HotkeyType.AllowCommentDoubleClick).Enabled) return;
			if (ea.TextView == null || ea.TextView.FileNode == null) return;
			if (ea.TextView.Caret == null || ea.TextView.Caret.LineText == null || ea.TextView.Caret.LineText.Length == 0) return;
			string thisLineText = ea.TextView.Caret.LineText.Trim();
			// A double-click is a second click on the same trimmed line within 1000 ms where the
			// line starts with "} //". For example, "} // Foo(int x)" split on space and '(' gives
			// "}", "//", "Foo", "int", "x)", so words[2] is "Foo".
			if ((DateTime.Now - lastMouseClickTime).TotalMilliseconds < 1000 &&
				lastMouseClickText == thisLineText && thisLineText.StartsWith("} //"))
			{
				try
				{
					string[] words = thisLineText.Split(new char[] { ' ', '(' });
					string methodName = words[2]; // The name will be in the 3rd word
					if (!SearchFunctionAndSelectIt(methodName, ea.TextView.FileNode))
					{
						methodName = words[3]; // Try once more on 4th word (in the case of "else")
						SearchFunctionAndSelectIt(methodName, ea.TextView.FileNode);
					}
				}
				catch { }
			}
			// Saved after every click, matched or not, so a further quick click on the same line
			// also counts as a double-click.
			lastMouseClickTime = DateTime.Now;
			lastMouseClickText = thisLineText;
		}

		private void CommenterPlugIn_OptionsChanged(OptionsChangedEventArgs ea)
		{
			Options.Load();
		}

		private void CommenterPlugIn_EditorCharacterTyping(EditorCharacterTypingEventArgs ea)
		{
			if (!Options.enabled) return;

			if (FeatureHotkey.Get(HotkeyType.AddNamespace).IsPressed(ea))
			{
				// Cancelling the typed character keeps the hotkey's character out of the text
				// while KeyPressed performs the action.
				ea.Cancel = true;
			}
			if (FeatureHotkey.Get(HotkeyType.AutogenerateRegion).IsPressed(ea) ||
				FeatureHotkey.Get(HotkeyType.AutogenerateAllRegions).IsPressed(ea))
			{
				ea.Cancel = true;
			}
		}

		private void CommenterPlugIn_EditorIdle(EditorIdleEventArgs ea)
		{
			// Restores collapsed regions by their saved names on every idle event.
			RegionHelper.RestoreCollapsedRegionsByNames();
		}

		private void CommenterPlugIn_ProjectSelectionChange()
		{
			Project project = CodeRush.Project.Active;
			if (project == null)
			{
				// With no active project, options are reloaded only while a project name is still
				// stored; otherwise they are reloaded when the active project's name differs from
				// the stored one.
				if (Options.activeProjectName == "") return;
				Options.Load();
				return;
			}
			if (project.Name != Options.activeProjectName) Options.Load();
		}

		private void CommenterPlugIn_SolutionOpened()
		{
			Options.Load();
		}
		#endregion
	}
}
