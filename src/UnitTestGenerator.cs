/*
 * Generates unit test stubs for a class in the active document through the CodeRush editor API.
 * GenerateAllUnitTests finds the class around the active element, then GetAllPublicMethods walks
 * its syntax tree to split members into existing test names and candidate methods, updating the
 * insertion line as it goes. The document text is then scanned backwards for the class's closing
 * brace. If no tests exist yet, a nested Tests class wrapped in a region and a DEBUG block is
 * inserted first. Then one stub is inserted per untested candidate, each insertion shifting the
 * tracked line, and a hint reports the outcome.
 */
using System;
using System.Collections.Generic;
using DevExpress.CodeRush.Core;
using DevExpress.CodeRush.StructuralParser;
using DevExpress.CodeRush.PlugInCore;
using System.Windows.Forms;

namespace CR_Commenter
{
	class UnitTestGenerator
	{
		//================================
		#region GetAllPublicMethods( activeSection, testMethodNames, ref lastLineOfClass)
		static void GetAllPublicMethods( LanguageElement activeSection, List<string> publicMethodNames, List<string> testMethodNames, ref int lastLineOfClass)
		{
			// Recursion descends into every child except methods and functions, so method bodies
			// are never searched.
			foreach( LanguageElement element in activeSection.Nodes)
			{
				if( element.ElementType == LanguageElementType.Namespace)
				{
					// A nested namespace whose name doesn't end in Test or Tests is skipped whole.
					// Otherwise the insertion line moves to the end of the section that holds it.
					if( element.Parent.ElementType == LanguageElementType.Namespace && element.Name.EndsWith("Tests")==false &&  element.Name.EndsWith("Test")==false)
						continue; 
					lastLineOfClass = activeSection.EndLine;
				}
				// Comparing the name with the class name excludes constructors. Requiring an
				// AccessSpecifiedElement subclass makes the later visibility cast valid.
				if( (element.ElementType == LanguageElementType.Function || element.ElementType == LanguageElementType.Method) && element.Name != element.ClassName && 
					element.GetType().IsSubclassOf(typeof(AccessSpecifiedElement)))
				{
					// Members of a class ending in Test or Tests, and any member whose name
					// contains "Test", count as existing tests rather than candidates.
					if( (element.Parent.ElementType == LanguageElementType.Class && 
						  (element.Parent.Name.EndsWith("Tests") || element.Parent.Name.EndsWith("Test"))) || element.Name.Contains("Test"))
					{
						testMethodNames.Add( element.Name );
						continue;
					}
					else
					if(CodeRush.Selection.Exists && 
						CodeRush.Selection.Active.TopEditLine >= element.StartLine &&
						CodeRush.Selection.Active.TopEditLine <= element.EndLine)
					{
						// The method under the selection's top line is taken whatever its size or
						// visibility.
						publicMethodNames.Add(element.Name);
						continue;
					}

					if( (element.EndLine - element.StartLine) > (element.ElementType == LanguageElementType.Method ? 6 : 3) && 
						((AccessSpecifiedElement)element).Visibility == MemberVisibility.Public && element.NodeCount > 1 &&
						(element.ElementType != LanguageElementType.Method || (element.FirstChild != null && element.FirstChild.NodeCount > 1)) )
						publicMethodNames.Add(element.Name);
					continue;
				}
				
				GetAllPublicMethods( element, publicMethodNames, testMethodNames, ref lastLineOfClass);
			}
		}
		#endregion	
		//================================
		#region GenerateAllUnitTests( document, activeSection)
		public static void GenerateAllUnitTests( TextDocument document, LanguageElement activeSection, ActionHint namespaceHint)
		{
			if( document == null)
				return;
			// With no usable section, fall back to the active namespace, then to the first class
			// directly under the active element.
			if( activeSection == null || activeSection.ElementType == LanguageElementType.Root)
			{
				activeSection = CodeRush.Source.ActiveNamespace;
				if( activeSection == null)
				{
					activeSection = CodeRush.Source.Active;
					if( activeSection != null)
					{
						for( int i = 0; i < activeSection.Nodes.Count; i++)
						{
							LanguageElement childElement = activeSection.Nodes[i];
							if( childElement.ElementType == LanguageElementType.Class)
							{
								activeSection = childElement;
								break;
							}
						}
					}
				}
			}
			if( activeSection == null)
				return;

			// Climbs to the enclosing class and gives up if there is none.
			while( activeSection.ElementType != LanguageElementType.Class)
			{
				activeSection = activeSection.Parent;
				if( activeSection == null)
					return;
			}
			string[] lines = StringHelper.SplitMultiLineText( document.Text );
			List<string> testMethodNames = new List<string>();
			List<string> publicMethodNames = new List<string>();
			int lastLineOfClass = activeSection.EndLine;
			GetAllPublicMethods( activeSection, publicMethodNames, testMethodNames, ref lastLineOfClass);
			if( publicMethodNames.Count == 0)
			{
				return;
			}

			int countFunctions = 0;
			// Walks back to the nearest line starting with one tab and a brace. An end line past
			// the text stops the loop at once and fails the check below.
			for( ; lastLineOfClass > 0 && lastLineOfClass < lines.Length && !lines[ lastLineOfClass].StartsWith("\t}"); lastLineOfClass--);
			if( lastLineOfClass >= lines.Length || !lines[ lastLineOfClass].StartsWith("\t}"))
			{
				namespaceHint.Text = "Sorry, unable to add unit tests. File is not formated correctly!";
				namespaceHint.PointToCaret();
				return;
			} // then

			if( testMethodNames.Count == 0)
			{
				// The NUnit hotkey's enabled state picks NUnit over xUnit, both here and for the
				// test attribute.
				CodeRush.Source.DeclareNamespaceReference(FeatureHotkey.Get(HotkeyType.GenerateNUnitTests).Enabled? "NUnit.Framework" : "Xunit");
			
				if( document.LineCount > lines.Length)
					lastLineOfClass++;
				
				document.SetText( lastLineOfClass+1, 1, lastLineOfClass+1, 1, 
				                 "\r\n\t#region Unit Testing\r\n"+
				                 "\t#if DEBUG\r\n" +
				                 "\t/// <summary>\r\n" +
				                 "\t/// Tests for " + activeSection.Name + "\r\n" +
				                 "\t/// </summary>\r\n" +
				                 "\tpublic class Tests\r\n" +
				                 "\t{\r\n" +
				                 "\t} // class Tests\r\n" +
				                 "\t#endif\r\n" +
				                 "\t#endregion\r\n\t" );
				// Moves the insertion point so that following stubs land inside the newly inserted
				// Tests class.
				lastLineOfClass += 8;
			} // then
			else
			{
				int endOfTestClass = lastLineOfClass-5;
				// With tests already present, this finds the last line starting with two tabs and
				// a brace, or ending in Tests. If that lies more than five lines above, it falls
				// back to five above, stepping down at most twice toward a line containing a
				// brace.
				for( ; lastLineOfClass > 0 && !lines[ lastLineOfClass].StartsWith("\t\t}") && !lines[ lastLineOfClass].EndsWith("Tests") ; lastLineOfClass--);
				if( lastLineOfClass < endOfTestClass)
				{
					lastLineOfClass = endOfTestClass;
					if(!lines[ lastLineOfClass ].Contains( "}" ))
						lastLineOfClass++;
					if(!lines[ lastLineOfClass ].Contains( "}" ))
						lastLineOfClass++;
				} // then
				if(!lines[ lastLineOfClass ].Contains( "}" ))
				{
					namespaceHint.Text = "Sorry, unable to find Tests class at the end of this file.";
					namespaceHint.PointToCaret();
					return;
				} // then
			} // else

			// Adding the class name keeps a same-named method from getting a stub. While the list
			// holds only this entry, the first stub gets no leading blank line.
			testMethodNames.Add( activeSection.Name );
			
			foreach( string name in publicMethodNames)
			{
				if( StringHelper.Contains( testMethodNames, name))
					continue;
				countFunctions ++;
				string newText = (countFunctions == 1 && testMethodNames.Count <= 1 ? "" : "\r\n") +
				                 "\t\t\t#region "+StringHelper.SplitFunctionNameToWordString(name)+"\r\n" +
					             "\t/// <summary>\r\n" +
					             "\t/// Test "+StringHelper.SplitFunctionNameToWordString(name)+"\r\n" +
					             "\t/// </summary>\r\n" +
											"\t" + (FeatureHotkey.Get(HotkeyType.GenerateNUnitTests).Enabled? "[Test]": "[Fact]") + "\r\n" +
					             "\tpublic void "+name+"()\r\n" +
					             "\t{\r\n" +
					             "\t\tthrow new NotImplementedException();" +
					             "\r\n\t} // "+name+"()" +
					             "\r\n\t#endregion\r\n\t";
				document.SetText( lastLineOfClass+1, 1, lastLineOfClass+1, 1, newText);
					// Advances past the inserted lines so the next stub follows this one.
					lastLineOfClass += StringHelper.SplitMultiLineText( newText).Length-1;
				// Recording the name prevents a second stub for overloads sharing it.
				testMethodNames.Add( name );
			} // foreach
			if( countFunctions > 0)
			{
				namespaceHint.Text = "Added " + countFunctions +" new unit tests at the end of this file!";
				namespaceHint.PointToCaret();
			} // then
			
			activeSection.LastChild.Expand();
		}
		#endregion
	} // UnitTestGenerator
} // CR_Commenter
