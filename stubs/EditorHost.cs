// Stand-in for the editor host (see ../shared/HOST.md): what the host does around a plug-in.
// It opens a solution and a document, loads plug-ins, and turns typed characters, key
// combinations and clicks into the plug-in's events; after every step the editor goes idle.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DevExpress.CodeRush.PlugInCore;
using DevExpress.CodeRush.StructuralParser;

namespace DevExpress.CodeRush.Core
{
    public static class EditorHost
    {
        static readonly List<StandardPlugIn> plugIns = new List<StandardPlugIn>();
        static HostSolution solution = new HostSolution(null);

        /// <summary>The folder of the options pages' storage files; null gives every option its default.</summary>
        public static string SettingsFolder { get; set; }
        /// <summary>The hints shown, in order.</summary>
        public static readonly List<string> Hints = new List<string>();
        public static TextDocument ActiveDocument { get; private set; }
        internal static HostSolution Solution { get { return solution; } }

        /// <summary>Unloads the plug-ins and closes the document and the solution.</summary>
        public static void Reset()
        {
            foreach (StandardPlugIn plugIn in plugIns)
                plugIn.FinalizePlugIn();
            plugIns.Clear();
            ActiveDocument = null;
            solution = new HostSolution(null);
            SettingsFolder = null;
            Hints.Clear();
        }

        public static void LoadPlugIn(StandardPlugIn plugIn)
        {
            plugIn.InitializePlugIn();
            plugIns.Add(plugIn);
        }

        public static void OpenSolution(string path)
        {
            solution = new HostSolution(path);
            plugIns.ForEach(plugIn => plugIn.RaiseSolutionOpened());
        }

        /// <summary>Opens a file as the active document, with the caret at its start. A document
        /// of another project than the last one raises ProjectSelectionChange.</summary>
        public static TextDocument OpenFile(string path)
        {
            Project lastProject = ActiveDocument == null ? null : ActiveDocument.Project;
            if (ActiveDocument != null)
                ActiveDocument.IsDisposed = true;
            ActiveDocument = new TextDocument(path);
            ActiveDocument.Project = solution.ProjectList.Find(project => project.Documents.Contains(ActiveDocument.FullName));
            if (ActiveDocument.Project != lastProject)
                plugIns.ForEach(plugIn => plugIn.RaiseProjectSelectionChange());
            return ActiveDocument;
        }

        public static void MoveCaret(int line, int column)
        {
            ActiveDocument.Selection.MoveToLineAndOffset(line, column);
        }

        /// <summary>Selects from (anchorLine, anchorColumn) to the caret at (line, column).</summary>
        public static void Select(int anchorLine, int anchorColumn, int line, int column)
        {
            ActiveDocument.Selection.Select(anchorLine, anchorColumn, line, column);
        }

        /// <summary>Tells the plug-ins that the options' storage files were written.</summary>
        public static void ChangeOptions()
        {
            plugIns.ForEach(plugIn => plugIn.RaiseOptionsChanged());
            Idle();
        }

        /// <summary>Types a character at the caret, as the editor does for a key.</summary>
        public static void Type(char character)
        {
            bool shift = Char.IsUpper(character) || "~!@#$%^&*()_+{}|:\"<>?".IndexOf(character) >= 0;
            if (PressKey(character, false, false, shift))
            {
                TextPoint caret = ActiveDocument.Selection.ActivePoint;
                ActiveDocument.SetText(caret.Line, caret.LineCharOffset, caret.Line, caret.LineCharOffset, character.ToString());
                ActiveDocument.Selection.MoveToLineAndOffset(caret.Line, caret.LineCharOffset + 1);
                ActiveDocument.ParseIfTextChanged();
                EditorCharacterTypedEventArgs typed = new EditorCharacterTypedEventArgs { Character = character };
                plugIns.ForEach(plugIn => plugIn.RaiseEditorCharacterTyped(typed));
            }
            Idle();
        }

        /// <summary>Presses a combination such as "Ctrl+6", "Ctrl+Shift+3" or "Ctrl+\".</summary>
        public static void Press(string combination)
        {
            string modifiers = combination.Substring(0, combination.Length - 1);
            PressKey(combination[combination.Length - 1], modifiers.Contains("Ctrl+"), modifiers.Contains("Alt+"), modifiers.Contains("Shift+"));
            Idle();
        }

        /// <summary>KeyPressed, then, unless the key was eaten, EditorCharacterTyping. True when
        /// the character is to be typed.</summary>
        static bool PressKey(char character, bool ctrl, bool alt, bool shift)
        {
            KeyPressedEventArgs pressed = new KeyPressedEventArgs { KeyCode = (int)KeyOf(character), CtrlKeyDown = ctrl, AltKeyDown = alt, ShiftKeyDown = shift };
            foreach (StandardPlugIn plugIn in plugIns)
                if (!pressed.Eaten)
                    plugIn.RaiseKeyPressed(pressed);
            if (pressed.Eaten)
                return false;
            EditorCharacterTypingEventArgs typing = new EditorCharacterTypingEventArgs { Character = character, IsCtrlKeyDown = ctrl, IsAltKeyDown = alt, IsShiftKeyDown = shift };
            plugIns.ForEach(plugIn => plugIn.RaiseEditorCharacterTyping(typing));
            return !typing.Cancel && !ctrl && !alt;
        }

        static Keys KeyOf(char character)
        {
            if (Char.IsLetter(character))
                return (Keys)Char.ToUpperInvariant(character);
            if (Char.IsDigit(character))
                return Keys.D0 + (character - '0');
            string[] keys = { "  Space", "\\|OemPipe", "`~Oemtilde", "-_OemMinus", "=+Oemplus", ",<Oemcomma", ".>OemPeriod", ";:OemSemicolon",
                "'\"OemQuotes", "/?OemQuestion", "[{OemOpenBrackets", "]}OemCloseBrackets", "\r\nEnter" };
            foreach (string key in keys)
                if (key.Substring(0, 2).IndexOf(character) >= 0)
                    return (Keys)Enum.Parse(typeof(Keys), key.Substring(2).Trim());
            return Keys.None;
        }

        /// <summary>A click: the caret moves there, then EditorMouseUp. Two clicks close together
        /// make a double click.</summary>
        public static void Click(int line, int column)
        {
            MoveCaret(line, column);
            EditorMouseEventArgs mouse = new EditorMouseEventArgs { TextView = new TextView() };
            plugIns.ForEach(plugIn => plugIn.RaiseEditorMouseUp(mouse));
            Idle();
        }

        static void Idle()
        {
            plugIns.ForEach(plugIn => plugIn.RaiseEditorIdle());
        }

        internal static void ShowHint(string text)
        {
            Console.WriteLine("Hint: " + text);
            Hints.Add(text);
        }

        /// <summary>What the editor shows of the collapsed outlining: a region's name, or the
        /// path of a collapsed namespace, type or member.</summary>
        public static List<string> Collapsed
        {
            get
            {
                List<string> collapsed = new List<string>();
                if (ActiveDocument != null)
                    foreach (LanguageElement block in Outlining.All())
                        if (block.Collapsed)
                            collapsed.Add(block is RegionDirective ? block.Name : block.Location + " {...}");
                return collapsed;
            }
        }
    }
}
