/*
 * Keeps one shared list of feature entries, each pairing a HotkeyType with an on/off flag, the
 * required Ctrl/Alt/Shift state, a trigger character and a description. The static constructor
 * fills AllHotkeys with defaults, and Options.Load then overwrites each entry's flag, modifiers
 * and character from stored settings. Callers fetch an entry with Get and test events with one of
 * the two IsPressed overloads. The key-down overload matches through the Windows Forms key code
 * derived from the character, while the typing overload compares the typed character itself.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using DevExpress.CodeRush.Core;

namespace CR_Commenter
{
    internal class FeatureHotkey
    {
        /// <summary>
        /// Public field, not a property; Get matches on it, and Options.Load uses its enum name as
        /// the settings key.
        /// </summary>
        public HotkeyType Type;
        public bool Enabled { get; set; }
        public bool Ctrl { get; set; }
        public bool Alt { get; set; }
        public bool Shift { get; set; }
        /// <summary>
        /// The typing overload of IsPressed compares this as-is, but the key-down overload
        /// translates it through KeyCode.
        /// </summary>
        public char Hotkey { get; set; }
        /// <summary>
        /// Set only through the constructor; Options.Load never changes it.
        /// </summary>
        public string Description { get; private set; }
        /// <summary>
        /// Translates Hotkey into a Keys value for comparison with key-down events. The character
        /// reaches the switch through StringHelper.ToLower, and the cases list only lowercase
        /// letters. Characters on one physical key give one result: '`' and '~' give Oemtilde, and
        /// '/' and '?' give OemQuestion. Anything unlisted, including '}' and ' ', gives Keys.None,
        /// which is 0. For example, the default AddBlockComment entry with '}' matches a key-down
        /// event only if that event's KeyCode is 0; otherwise it can match only through the typing
        /// overload.
        /// </summary>
        private Keys KeyCode
        {
            get
            {
                switch (StringHelper.ToLower(this.Hotkey))
                {
                    case '1': return Keys.D1;
                    case '2': return Keys.D2;
                    case '3': return Keys.D3;
                    case '4': return Keys.D4;
                    case '5': return Keys.D5;
                    case '6': return Keys.D6;
                    case '7': return Keys.D7;
                    case '8': return Keys.D8;
                    case '9': return Keys.D9;
                    case '0': return Keys.D0;
                    case 'a': return Keys.A;
                    case 'b': return Keys.B;
                    case 'c': return Keys.C;
                    case 'd': return Keys.D;
                    case 'e': return Keys.E;
                    case 'f': return Keys.F;
                    case 'g': return Keys.G;
                    case 'h': return Keys.H;
                    case 'i': return Keys.I;
                    case 'j': return Keys.J;
                    case 'k': return Keys.K;
                    case 'l': return Keys.L;
                    case 'm': return Keys.M;
                    case 'n': return Keys.N;
                    case 'o': return Keys.O;
                    case 'p': return Keys.P;
                    case 'q': return Keys.Q;
                    case 'r': return Keys.R;
                    case 's': return Keys.S;
                    case 't': return Keys.T;
                    case 'u': return Keys.U;
                    case 'v': return Keys.V;
                    case 'w': return Keys.W;
                    case 'x': return Keys.X;
                    case 'y': return Keys.Y;
                    case 'z': return Keys.Z;
                    case '\\': return Keys.OemPipe;
                    case '`':
                    case '~': return Keys.Oemtilde;
                    case '-': return Keys.OemMinus;
                    case ',': return Keys.Oemcomma;
                    case '.': return Keys.OemPeriod;
                    case ';': return Keys.OemSemicolon;
                    case '\'': return Keys.OemQuotes;
                    case '/': return Keys.OemQuestion;
                    case '?': return Keys.OemQuestion;
                    default: return Keys.None;
                }
            }
        }
        public FeatureHotkey(HotkeyType setType, bool setEnabled, bool setCtrl, bool setAlt, bool setShift, char setHotkey, string setDescription)
        {
            this.Type = setType;
            this.Enabled = setEnabled;
            this.Ctrl = setCtrl;
            this.Alt = setAlt;
            this.Shift = setShift;
            this.Hotkey = setHotkey;
            this.Description = setDescription;
        }
        /// <summary>
        /// Shared, mutable list of entries. Options.Load changes the entries in place and Get
        /// returns these same objects, so a change made through either is seen by every holder of
        /// the entry.
        /// </summary>
        public static List<FeatureHotkey> AllHotkeys;

        /// <summary>
        /// Runs before the first access to any static member, so AllHotkeys is filled before Get or
        /// Options.Load walk it.
        /// </summary>
        static FeatureHotkey()
        {
            AllHotkeys = new List<FeatureHotkey>();
            InitializeStandardHotkeys();
        }

        /// <summary>
        /// Clearing first makes a second call reset to the defaults instead of adding duplicates.
        /// The entries are new objects, so references obtained earlier from Get still point at the
        /// old ones, and settings applied by Options.Load must be applied again.
        /// </summary>
        public static void InitializeStandardHotkeys()
        {
            AllHotkeys.Clear();
            AllHotkeys.Add(new FeatureHotkey(HotkeyType.AddBlockComment, true, false, false, false, '}', "Automatically add comments after closing blocks with }"));
            AllHotkeys.Add(new FeatureHotkey(HotkeyType.ForceCommentBlock, true, true, false, false, '1', "Same as }, but allows us to comment whole classes and methods easier"));
            AllHotkeys.Add(new FeatureHotkey(HotkeyType.AddNamespace, false, true, false, false, '2', "Add namespace for the current word. Used to support automatically adding a namespace in C# 3.0. Not longer needed since VS supports it on its own now!"));
            AllHotkeys.Add(new FeatureHotkey(HotkeyType.AutogenerateRegion, true, true, false, false, '3', "Autogenerate region around the current block (method, property, constructor, etc.), for selections use Ctrl+R (default CodeRush hotkey)"));
            // Shares '3' with AutogenerateRegion and differs only by Shift. IsPressed demands an
            // exact match of each modifier, so Ctrl+3 fires only the single-region entry and
            // Ctrl+Shift+3 fires only this one.
            AllHotkeys.Add(new FeatureHotkey(HotkeyType.AutogenerateAllRegions, true, true, false, true, '3', "Autogenerate regions for the whole file (all methods)"));
            AllHotkeys.Add(new FeatureHotkey(HotkeyType.ToggleExpandingSelection, true, true, false, false, '4', "Toggle collapsing and expanding current selection (very useful to avoid having to use the mouse for expanding/collapsing)"));
            AllHotkeys.Add(new FeatureHotkey(HotkeyType.ToggleExpandingEverything, true, true, false, false, '5', "Toggle collapsing and expanding everything at top level (first time expands everything, second time everything is collapsed, good for a quick file overview)"));
            AllHotkeys.Add(new FeatureHotkey(HotkeyType.UpdateAllCommentsForWholeFile, true, true, false, false, '6', "Update all comments and xml blocks for the whole file!"));
            AllHotkeys.Add(new FeatureHotkey(HotkeyType.ForceHeaderUpdate, true, true, false, false, '8', "Force updating the header comment, can be useful to test new headers and to remove any old header data. Also updates the created and modified timestamps"));
            AllHotkeys.Add(new FeatureHotkey(HotkeyType.GenerateXUnitTests, true, true, false, false, '9', "Generate xUnit unit tests automatically for us for all methods! All unit tests will be written, but fail. Test them until everything is implemented correctly. Existing test methods will not be overwritten!"));
            // Shares Ctrl+9 with the xUnit entry. It starts disabled, and IsPressed checks Enabled
            // first, so Ctrl+9 does not match both.
            AllHotkeys.Add(new FeatureHotkey(HotkeyType.GenerateNUnitTests, false, true, false, false, '9', "Same, but for NUnit tests. You should only enable either xUnit or NUnit if both have the same hotkey"));
            AllHotkeys.Add(new FeatureHotkey(HotkeyType.ForceRemoveAllComments, true, true, false, false, '0', "Remove All Comments, use this to cleanup a file. It will only remove generated comments (after } blocks)"));
            AllHotkeys.Add(new FeatureHotkey(HotkeyType.ObfuscateWholeFile, true, true, false, false, '\\', "Obfuscate whole file. All code will stay the same, but we will remove ALL comments, Xml Comments, empty lines, headers, etc. to reduce file size and make code harder to read."));
            // From here on the entries use a space with no modifiers; for key-down matching the
            // space maps to Keys.None.
            AllHotkeys.Add(new FeatureHotkey(HotkeyType.AllowReplacingComments, true, false, false, false, ' ', "Allow replacing comments (for updating comments if a method name changes)"));
            AllHotkeys.Add(new FeatureHotkey(HotkeyType.AllowCommentDoubleClick, false, false, false, false, ' ', "Allow double click on comment to jump to the method header. Note: Do not enable if you like to use double click for selecting"));
            AllHotkeys.Add(new FeatureHotkey(HotkeyType.AddParameters, true, false, false, false, ' ', "Add parameters to comments (for blocks, methods, etc.)"));
            AllHotkeys.Add(new FeatureHotkey(HotkeyType.OnlyMethodParameters, true, false, false, false, ' ', "Only add comment parameters for methods, not for any other code blocks"));
            AllHotkeys.Add(new FeatureHotkey(HotkeyType.DoNotUseFullParameterNames, false, false, false, false, ' ', "Instead of showing the parameter names, only show points (e.g. SomeMethod(number, value) becomes SomeMethod(..)"));
            AllHotkeys.Add(new FeatureHotkey(HotkeyType.AutogenerateXmlComments, true, false, false, false, ' ', "Autogenerate XML comments for methods when generating method comments"));
            AllHotkeys.Add(new FeatureHotkey(HotkeyType.OnlyPublicXmlComments, false, false, false, false, ' ', "Only generate XML comments for public methods."));
            AllHotkeys.Add(new FeatureHotkey(HotkeyType.AddXmlCommentParameters, false, false, false, false, ' ', "Also generate XML tags for all parameters."));
            AllHotkeys.Add(new FeatureHotkey(HotkeyType.GenerateUsingDirectives, true, false, false, false, ' ', "Generate Using directives every time we generate some block comment"));
            AllHotkeys.Add(new FeatureHotkey(HotkeyType.RegionSplitMethodNames, false, false, false, false, ' ', "Split method names for regions (use #region Some Method instead of #region SomeMethod)"));
            AllHotkeys.Add(new FeatureHotkey(HotkeyType.RegionAddMethodParameters, false, false, false, false, ' ', "Add method parameters to region names (use #region SomeMethod(number, value) instead of #region SomeMethod)"));
        }

        /// <summary>
        /// Linear search returning the first entry with the given type; in the defaults each type
        /// appears once. When nothing matches it returns a new disabled entry (typed
        /// AddBlockComment and not added to the list), so callers never get null, and that entry's
        /// IsPressed always returns false.
        /// </summary>
        public static FeatureHotkey Get(HotkeyType type)
        {
            foreach (FeatureHotkey hotkey in AllHotkeys)
            {
                if (hotkey.Type == type)
                    return hotkey;
            }
            return new FeatureHotkey(HotkeyType.AddBlockComment, false, false, false, false, ' ', "");
        }

        /// <summary>
        /// Each modifier must equal the stored flag exactly, so holding an extra modifier prevents
        /// a match. The event's integer key code is compared with KeyCode cast to int.
        /// </summary>
        public bool IsPressed(KeyPressedEventArgs ea)
        {
            return this.Enabled &&
                ea.CtrlKeyDown == this.Ctrl &&
                ea.AltKeyDown == this.Alt &&
                ea.ShiftKeyDown == this.Shift &&
                ea.KeyCode == (int)this.KeyCode;
        }
        /// <summary>
        /// Compares the raw character without lowercasing, so a letter hotkey matches here only in
        /// the case stored. '}' and other characters with no KeyCode mapping can match here.
        /// </summary>
        public bool IsPressed(EditorCharacterTypingEventArgs ea)
        {
            return this.Enabled &&
                ea.IsCtrlKeyDown == this.Ctrl &&
                ea.IsAltKeyDown == this.Alt &&
                ea.IsShiftKeyDown == this.Shift &&
                ea.Character == this.Hotkey;
        }
    }
}
