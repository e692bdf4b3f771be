// Stand-in for the editor host (see ../shared/HOST.md): the plug-in base class, its events and
// the hints it shows. EditorHost raises the events.
using System.ComponentModel;
using System.Drawing;
using DevExpress.CodeRush.Core;

namespace DevExpress.CodeRush.Core
{
    public delegate void DefaultHandler();
    public delegate void KeyPressedEventHandler(KeyPressedEventArgs ea);
    public delegate void EditorCharacterTypingEventHandler(EditorCharacterTypingEventArgs ea);
    public delegate void EditorCharacterTypedEventHandler(EditorCharacterTypedEventArgs ea);
    public delegate void EditorMouseEventHandler(EditorMouseEventArgs ea);
    public delegate void EditorIdleEventHandler(EditorIdleEventArgs ea);
    public delegate void OptionsChangedEventHandler(OptionsChangedEventArgs ea);

    public class KeyPressedEventArgs
    {
        internal bool Eaten;

        public int KeyCode { get; internal set; }
        public bool CtrlKeyDown { get; internal set; }
        public bool AltKeyDown { get; internal set; }
        public bool ShiftKeyDown { get; internal set; }
        public bool SendToDXCore { get; set; } = true;

        /// <summary>The key goes no further: no character is typed for it.</summary>
        public void EatKey()
        {
            Eaten = true;
        }
    }

    public class EditorCharacterTypingEventArgs
    {
        public char Character { get; internal set; }
        public bool IsCtrlKeyDown { get; internal set; }
        public bool IsAltKeyDown { get; internal set; }
        public bool IsShiftKeyDown { get; internal set; }
        public bool Cancel { get; set; }
    }

    public class EditorCharacterTypedEventArgs
    {
        public char Character { get; internal set; }
    }

    public class EditorMouseEventArgs
    {
        public TextView TextView { get; internal set; }
    }

    public class EditorIdleEventArgs
    {
    }

    public class OptionsChangedEventArgs
    {
    }
}

namespace DevExpress.CodeRush.PlugInCore
{
    public class StandardPlugIn : Component, ISupportInitialize
    {
        public event KeyPressedEventHandler KeyPressed;
        public event EditorCharacterTypingEventHandler EditorCharacterTyping;
        public event EditorCharacterTypedEventHandler EditorCharacterTyped;
        public event EditorMouseEventHandler EditorMouseUp;
        public event EditorIdleEventHandler EditorIdle;
        public event OptionsChangedEventHandler OptionsChanged;
        public event DefaultHandler SolutionOpened;
        public event DefaultHandler ProjectSelectionChange;

        public virtual void InitializePlugIn()
        {
        }

        public virtual void FinalizePlugIn()
        {
        }

        void ISupportInitialize.BeginInit()
        {
        }

        void ISupportInitialize.EndInit()
        {
        }

        internal void RaiseKeyPressed(KeyPressedEventArgs ea) { KeyPressed?.Invoke(ea); }
        internal void RaiseEditorCharacterTyping(EditorCharacterTypingEventArgs ea) { EditorCharacterTyping?.Invoke(ea); }
        internal void RaiseEditorCharacterTyped(EditorCharacterTypedEventArgs ea) { EditorCharacterTyped?.Invoke(ea); }
        internal void RaiseEditorMouseUp(EditorMouseEventArgs ea) { EditorMouseUp?.Invoke(ea); }
        internal void RaiseEditorIdle() { EditorIdle?.Invoke(new EditorIdleEventArgs()); }
        internal void RaiseOptionsChanged() { OptionsChanged?.Invoke(new OptionsChangedEventArgs()); }
        internal void RaiseSolutionOpened() { SolutionOpened?.Invoke(); }
        internal void RaiseProjectSelectionChange() { ProjectSelectionChange?.Invoke(); }
    }

    /// <summary>A short text shown at the caret. The stand-in writes it to standard output and
    /// keeps it in EditorHost.Hints.</summary>
    public class ActionHint : Component, ISupportInitialize
    {
        public ActionHint(IContainer container)
        {
            container.Add(this);
        }

        public Color Color { get; set; }
        public string Feature { get; set; }
        public string OptionsPath { get; set; }
        public bool ResetDisplayCountOnStartup { get; set; }
        public string Text { get; set; }

        public void PointToCaret()
        {
            EditorHost.ShowHint(Text);
        }

        void ISupportInitialize.BeginInit()
        {
        }

        void ISupportInitialize.EndInit()
        {
        }
    }
}
