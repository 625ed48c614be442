// Stands in for the GUI library's find-in-files: what to look for and where, each hit handed to
// the listener when a result is chosen, and the search of one text.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.FindInFiles
{
    public enum FindResultType
    {
        // the older side of a diff, searched when the item has no newer one
        From,
        To
    }

    public enum FindInFilesScope
    {
        AllFiles,
        VisibleFiles,
        CurrentFile
    }

    public class FindInFilesOptions
    {
        public string Text { get; set; }
        public bool MatchCase { get; set; }
        public bool WholeWord { get; set; }
        public FindInFilesScope Scope { get; set; }
    }

    public class FindMatch
    {
        // zero-based line; columns within it, the end one past the match
        public int Line { get; set; }
        public int StartColumn { get; set; }
        public int EndColumn { get; set; }
        public string LineText { get; set; }
    }

    public class FindInFileResult
    {
        public DiffViewEntry Entry { get; set; }
        public FindResultType Type { get; set; }
        public FindMatch Match { get; set; }
    }

    public static class FindInText
    {
        public static List<FindMatch> Find(string text, FindInFilesOptions options)
        {
            List<FindMatch> result = new List<FindMatch>();

            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(options.Text))
                return result;

            string pattern = Regex.Escape(options.Text);
            if (options.WholeWord)
                pattern = @"\b" + pattern + @"\b";

            Regex regex = new Regex(pattern, options.MatchCase ? RegexOptions.None : RegexOptions.IgnoreCase);
            string[] lines = text.Replace("\r\n", "\n").Split('\n');

            for (int i = 0; i < lines.Length; i++)
            {
                foreach (Match match in regex.Matches(lines[i]))
                {
                    result.Add(new FindMatch
                    {
                        Line = i,
                        StartColumn = match.Index,
                        EndColumn = match.Index + match.Length,
                        LineText = lines[i]
                    });
                }
            }

            return result;
        }
    }
}
