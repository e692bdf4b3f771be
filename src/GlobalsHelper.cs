/*
 * Reads and writes booleans and string arrays in an EnvDTE.Globals store. Reads return the
 * supplied default when the store is null or the variable does not exist, and writes to a null
 * store do nothing. On write, string arrays are joined into one text and encoded through
 * CodeRush.StrUtil; on read, they are decoded and split back into lines.
 */
using DevExpress.CodeRush.Core;

namespace CR_Commenter
{
    public class GlobalsHelper
    {
        internal static bool ReadBoolean(EnvDTE.Globals globals, string name, bool defaultValue)
        {
            if (globals == null)
                return defaultValue;
            if (!globals.get_VariableExists(name))
                return defaultValue;
            // bool.Parse accepts the "True"/"False" that WriteBoolean stores but throws on any
            // other text. Nothing here catches the exception, so in Options.Load the outer catch
            // ends the rest of the loading.
            return bool.Parse((string)globals[name]);
        }

        internal static string[] ReadStrings(EnvDTE.Globals globals, string name, string[] defaultValue)
        {
            if (globals == null)
                return defaultValue;
            if (!globals.get_VariableExists(name))
                return defaultValue;
            string text = DevExpress.CodeRush.Core.CodeRush.StrUtil.DecodeText((string)globals[name]);
            return StringHelper.SplitMultiLineText(text);
        }

        internal static void WriteBoolean(EnvDTE.Globals globals, string name, bool value)
        {
            if (globals == null)
                return;
            globals[name] = value.ToString();
            // Called after the assignment, so the variable already exists when it is marked to
            // persist.
            globals.set_VariablePersists(name, true);
        }

        internal static void WriteStrings(EnvDTE.Globals globals, string name, string[] value)
        {
            if (globals == null)
                return;
            string encodedText = DevExpress.CodeRush.Core.CodeRush.StrUtil.EncodeText(StringHelper.BuildStringFromLines(value));
            globals[name] = encodedText;
            globals.set_VariablePersists(name, true);
        }
    }
}
