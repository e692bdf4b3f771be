/*
 * Holds the plugin's settings in static fields, which Load refreshes from three places: CodeRush
 * decoupled storage for global values and hotkeys, the open solution's EnvDTE Globals, and the
 * active project's Globals. Header comment text resolves by precedence, project over solution over
 * global, and missing solution or project text inherits the next level up. Hotkey settings are
 * written straight onto the shared FeatureHotkey.AllHotkeys entries. Until Load runs, the field
 * initializers supply the defaults.
 */
using System;
using DevExpress.CodeRush.Core;

namespace CR_Commenter
{
    internal class Options
    {
        public const int DefaultSectionLengthLowerLimit = 5;
        /// <summary>
        /// Checks the project override, then the solution override, then the global flag. For
        /// example, with the project flag false and the solution flag true it returns
        /// headerCommentSolution, even if the global flag is also on. With no flag set it returns
        /// an empty array, and AddHeaderComment is then false.
        /// </summary>
        public static string[] HeaderComment
        {
            get
            {
                if (overrideHeaderCommentProject) return headerCommentProject;
                if (overrideHeaderCommentSolution) return headerCommentSolution;
                if (addHeaderCommentGlobal) return headerCommentGlobal;
                return new string[0];
            }
        }
        public static bool AddHeaderComment { get { return overrideHeaderCommentProject || overrideHeaderCommentSolution || addHeaderCommentGlobal; } }

        public static bool enabled = true;

        public static bool addHeaderCommentGlobal = true;
        public static string[] headerCommentGlobal = CommenterOptionsPage.DefaultHeaderCommentText;

        public static bool overrideHeaderCommentSolution = false;
        public static string[] headerCommentSolution = CommenterOptionsPage.DefaultHeaderCommentText;

        public static bool overrideHeaderCommentProject = false;
        public static string[] headerCommentProject = CommenterOptionsPage.DefaultHeaderCommentText;

        public static bool enableSectionLengthLowerLimit = false;
        public static int sectionLengthLowerLimit = DefaultSectionLengthLowerLimit;
        /// <summary>
        /// Set only when an active project is found; otherwise it keeps its previous value.
        /// </summary>
        public static string activeProjectName;

        public static void Load()
        {
            // Any exception outside the inner try abandons the rest of Load. Fields already read
            // stay updated, and later ones keep their earlier values.
            try
            {
                EnvDTE._Solution activeSolution = CodeRush.Solution.Active;
                EnvDTE.Globals solutionGlobals = null;
                // With no open solution, solutionGlobals stays null and GlobalsHelper returns the
                // defaults passed in.
                if (activeSolution.IsOpen)
                    solutionGlobals = activeSolution.Globals;
                DevExpress.CodeRush.Core.Project workingProject;
                EnvDTE.Globals projectGlobals = null;
                // A failure locating the project only leaves projectGlobals null, so project
                // values fall back to their defaults while everything else still loads.
                try
                {
                    workingProject = CodeRush.Project.Active;
                    if (workingProject != null)
                    {
                        activeProjectName = workingProject.Name;
                        projectGlobals = CodeRush.Solution.FindEnvDTEProject(activeProjectName).Globals;
                    }
                }
                catch (Exception)
                {
                }

                DevExpress.CodeRush.Core.DecoupledStorage settings = CommenterOptionsPage.Storage;

                enabled = settings.ReadBoolean("CommenterOptions", "Enabled", true);

                addHeaderCommentGlobal = settings.ReadBoolean("CommenterOptions", "AddHeaderCommentGlobal", true);
                headerCommentGlobal = settings.ReadStrings("CommenterOptions", "HeaderCommentGlobal", CommenterOptionsPage.DefaultHeaderCommentText);

                overrideHeaderCommentSolution = GlobalsHelper.ReadBoolean(solutionGlobals, "AddHeaderCommentSolution", false);
                // Each level's default is the level above, so a missing solution text copies the
                // global one and a missing project text copies the solution one.
                headerCommentSolution = GlobalsHelper.ReadStrings(solutionGlobals, "HeaderCommentSolution", headerCommentGlobal);

                overrideHeaderCommentProject = GlobalsHelper.ReadBoolean(projectGlobals, "AddHeaderCommentProject", false);
                headerCommentProject = GlobalsHelper.ReadStrings(projectGlobals, "HeaderCommentProject", headerCommentSolution);

                // Runs global, then solution, then project, so a null at any level is replaced by
                // the level above after that level has been checked.
                ValidateHeaderComment(ref headerCommentGlobal, CommenterOptionsPage.DefaultHeaderCommentText);
                ValidateHeaderComment(ref headerCommentSolution, headerCommentGlobal);
                ValidateHeaderComment(ref headerCommentProject, headerCommentSolution);

                enableSectionLengthLowerLimit = settings.ReadBoolean("CommenterOptions", "EnableSectionLengthLowerLimit", false);
                sectionLengthLowerLimit = settings.ReadInt32("CommenterOptions", "SectionLengthLowerLimit", DefaultSectionLengthLowerLimit);

                // Each setting key is the enum name plus an optional suffix, e.g.
                // "AutogenerateRegion_Shift". The entry's current value serves as the default, so
                // a missing key keeps whatever the entry already holds, such as the
                // InitializeStandardHotkeys default.
                foreach (FeatureHotkey hotkey in FeatureHotkey.AllHotkeys)
                {
                    hotkey.Enabled = settings.ReadBoolean("CommenterOptions", hotkey.Type.ToString(), hotkey.Enabled);
                    hotkey.Ctrl = settings.ReadBoolean("CommenterOptions", hotkey.Type.ToString() + "_Ctrl", hotkey.Ctrl);
                    hotkey.Alt = settings.ReadBoolean("CommenterOptions", hotkey.Type.ToString() + "_Alt", hotkey.Alt);
                    hotkey.Shift = settings.ReadBoolean("CommenterOptions", hotkey.Type.ToString() + "_Shift", hotkey.Shift);
                    hotkey.Hotkey = settings.ReadChar("CommenterOptions", hotkey.Type.ToString() + "_Hotkey", hotkey.Hotkey);
                }
            }
            catch (Exception)
            {
            }
        }

        private static void ValidateHeaderComment(ref string[] commentText, string[] defaultCommentText)
        {
            if (commentText == null)
            {
                commentText = defaultCommentText;
            }
            if (commentText.Length == 0)
                return;
            if (!commentText[0].StartsWith("//") && !commentText[0].StartsWith("/*") && !commentText[0].StartsWith("#") && commentText[0].Length > 0)
            {
                commentText[0] = "// " + commentText[0];
            }
        }
    }
}
