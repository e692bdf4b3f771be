using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace CR_Commenter
{
    /// <summary>
    /// Text helpers shared by all helpers of the plug-in. Lines and columns given to them are
    /// 0-based indexes into string arrays.
    /// </summary>
    public class StringHelper
    {
        /// <summary>
        /// Extension of a file name without the dot, e.g. "cs" for "Form1.cs".
        /// </summary>
        public static string GetExtension(string path)
        {
            return Path.GetExtension(path).TrimStart('.');
        }

        /// <summary>
        /// True when text equals any of the candidates, ignoring case.
        /// </summary>
        public static bool Compare(string text, params string[] candidates)
        {
            foreach (string candidate in candidates)
                if (String.Compare(text, candidate, true) == 0)
                    return true;
            return false;
        }

        /// <summary>
        /// Splits at \r\n, \n or \r. Empty lines are kept, also a last empty one after a final
        /// line break.
        /// </summary>
        public static string[] SplitMultiLineText(string text)
        {
            return text.Split(new string[] { "\r\n", "\n", "\r" }, StringSplitOptions.None);
        }

        public static string BuildStringFromLines(string[] lines)
        {
            return BuildStringFromLines(lines, 0, lines.Length - 1, "\r\n");
        }

        /// <summary>
        /// Joins the lines from fromLine to toLine, both included.
        /// </summary>
        public static string BuildStringFromLines(string[] lines, int fromLine, int toLine, string separator)
        {
            return String.Join(separator, lines, fromLine, toLine - fromLine + 1);
        }

        /// <summary>
        /// Text from (fromLine, fromColumn) up to, not including, (toLine, toColumn).
        /// </summary>
        public static string BuildStringFromLines(string[] lines, int fromLine, int fromColumn, int toLine, int toColumn, string separator)
        {
            StringBuilder text = new StringBuilder();
            for (int line = fromLine; line <= toLine; line++)
            {
                int start = line == fromLine ? Math.Min(fromColumn, lines[line].Length) : 0;
                int end = line == toLine ? Math.Min(toColumn, lines[line].Length) : lines[line].Length;
                text.Append(lines[line].Substring(start, Math.Max(0, end - start)));
                if (line < toLine)
                    text.Append(separator);
            }
            return text.ToString();
        }

        public static string GetDirectory(string path)
        {
            return Path.GetDirectoryName(path);
        }

        public static string ExtractFilename(string path, bool cutExtension)
        {
            return cutExtension ? Path.GetFileNameWithoutExtension(path) : Path.GetFileName(path);
        }

        /// <summary>
        /// A size in bytes written for people, e.g. "512 Bytes", "1.5 KB" or "2.0 MB".
        /// </summary>
        public static string WriteKbMbGbNumber(long size)
        {
            if (size < 1024)
                return size + " Bytes";
            string[] units = { "KB", "MB", "GB" };
            double value = size / 1024.0;
            int unit = 0;
            for (; value >= 1024 && unit < units.Length - 1; unit++)
                value /= 1024;
            return value.ToString("0.0") + " " + units[unit];
        }

        /// <summary>
        /// True when the list holds the text, ignoring case.
        /// </summary>
        public static bool Contains(List<string> list, string text)
        {
            foreach (string entry in list)
                if (Compare(entry, text))
                    return true;
            return false;
        }

        /// <summary>
        /// True when the text holds any of the candidates, ignoring case.
        /// </summary>
        public static bool Contains(string text, string[] candidates)
        {
            foreach (string candidate in candidates)
                if (text.IndexOf(candidate, StringComparison.OrdinalIgnoreCase) >= 0)
                    return true;
            return false;
        }

        /// <summary>
        /// Splits an identifier into words: "SomeMethod" becomes "Some Method" and "HTTPServer"
        /// "HTTP Server". "_" and a generic arity such as "`1" come out as words of their own,
        /// digits stay with their letters ("x1").
        /// </summary>
        public static string SplitFunctionNameToWordString(string name)
        {
            StringBuilder words = new StringBuilder();
            for (int i = 0; i < name.Length; i++)
            {
                char ch = name[i];
                char previous = i > 0 ? name[i - 1] : ' ';
                bool newWord = ch == '_' || ch == '`' || previous == '_' ||
                    (Char.IsUpper(ch) && (Char.IsLower(previous) || Char.IsDigit(previous) ||
                    Char.IsUpper(previous) && i + 1 < name.Length && Char.IsLower(name[i + 1])));
                if (newWord && words.Length > 0 && words[words.Length - 1] != ' ')
                    words.Append(' ');
                words.Append(ch);
            }
            return words.ToString();
        }

        public static string GetLastWord(string text)
        {
            string[] words = text.Trim().Split(' ');
            return words[words.Length - 1];
        }

        public static char ToLower(char ch)
        {
            return Char.ToLower(ch);
        }

        public static char ToUpper(char ch)
        {
            return Char.ToUpper(ch);
        }

        public static string GetAllSpacesAndTabsAtBeginning(string line)
        {
            return line.Substring(0, line.Length - line.TrimStart(' ', '\t').Length);
        }

        /// <summary>
        /// Comma separated, e.g. "number, value".
        /// </summary>
        public static string WriteArrayData(List<string> list)
        {
            return String.Join(", ", list.ToArray());
        }

        public static bool IsSpaceOrPunctuation(char ch)
        {
            return Char.IsWhiteSpace(ch) || Char.IsPunctuation(ch);
        }
    }
}
