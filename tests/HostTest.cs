using System;
using System.IO;
using CR_Commenter;
using DevExpress.CodeRush.Core;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CR_Commenter.Tests
{
    /// <summary>
    /// Opens a file in the host stand-in and loads the plug-in as the host does. The host, the
    /// options and the remembered region names are static: each test starts them afresh.
    /// </summary>
    public abstract class HostTest : IDisposable
    {
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "commenter-tests", Guid.NewGuid().ToString("N"));

        protected HostTest()
        {
            Directory.CreateDirectory(Folder);
        }

        public void Dispose()
        {
            EditorHost.Reset();
            Directory.Delete(Folder, true);
        }

        protected static string Lines(params string[] lines)
        {
            return string.Join("\r\n", lines);
        }

        protected void Settings(params string[] lines)
        {
            File.WriteAllText(Path.Combine(Folder, "CommenterOptionsPage.ini"), "[CommenterOptions]\n" + string.Join("\n", lines));
        }

        /// <summary>Writes the file, opens it (in the solution, when one is named), puts the caret
        /// there and loads the plug-in.</summary>
        protected void Open(string name, string text, int line = 1, int column = 1, string solution = null)
        {
            EditorHost.Reset();
            FeatureHotkey.InitializeStandardHotkeys();
            RegionHelper.RememberAllCollapsedRegionNames();
            EditorHost.SettingsFolder = Folder;
            if (solution != null)
                EditorHost.OpenSolution(Path.Combine(Folder, solution));
            string path = Path.Combine(Folder, name);
            if (text != null)
                File.WriteAllText(path, text);
            EditorHost.OpenFile(path);
            EditorHost.MoveCaret(line, column);
            EditorHost.LoadPlugIn(new CommenterPlugIn());
        }

        /// <summary>The plug-in forgets remembered region names 2.2 s after it restored them; a
        /// test that needs them waits until an earlier test's names are forgotten.</summary>
        protected static void WaitForEarlierRegionNamesToBeForgotten()
        {
            System.Threading.Thread.Sleep(2300);
        }

        protected static string Text
        {
            get { return EditorHost.ActiveDocument.Text; }
        }

        protected static string[] TextLines
        {
            get { return StringHelper.SplitMultiLineText(Text); }
        }
    }
}
