using DevExpress.CodeRush.Core;

namespace CR_Commenter
{
    /// <summary>
    /// The plug-in's options page: the host keeps its settings, and the header written when
    /// neither the solution nor the project sets one comes from here.
    /// </summary>
    public class CommenterOptionsPage
    {
        public static DecoupledStorage Storage
        {
            get { return CodeRush.Options.GetStorage("CommenterOptionsPage"); }
        }

        /// <summary>
        /// CommentHelper.CheckAndAddHeaderComment fills the placeholders. The text before the
        /// first placeholder finds an existing header, and the "// Namespace: " line is dropped
        /// when neither a namespace nor a class is found.
        /// </summary>
        public static string[] DefaultHeaderCommentText
        {
            get
            {
                return new string[]
                {
                    "// File: %file%, Project: %project%",
                    "// Path: %path%, Lines: %lines%, Size: %size of file%",
                    "// Creation date: %creation date%",
                    "// Last modified: %last modified%",
                    "// Namespace: %namespace%, Class: %class%",
                    "",
                };
            }
        }
    }
}
