// Stands in for the semantic tool's request: the contributor files, their names, the result file and the windowless options, read from the command line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Codice.Tree;

namespace Codice.CM.SemanticMerge.Gui.Model
{
    public class ItemContributor
    {
        /// <summary>The source (the changes merged in), the left file of a diff.</summary>
        public string SrcFile;
        /// <summary>The destination, the right file of a diff.</summary>
        public string DstFile;
        public string BaseFile;
        public string ResultFile;
        public string SrcName;
        public string DstName;
        public string BaseName;
    }

    public class SemanticToolInfo
    {
        public List<ItemContributor> ItemContributors = new List<ItemContributor>();
        public Language FileLanguage;
        public bool IsAutomatic;
        public bool IsSilent;
        /// <summary>Resolve every conflict this way and save, without a window.</summary>
        public ResolveConflictAction? AutomaticConflictResolution;
        /// <summary>Write the conflicts to this file, without a window.</summary>
        public string ConflictsReportFile;

        public bool IsSemanticDiff()
        {
            ItemContributor item = ItemContributors[0];
            return item.BaseFile == null && item.ResultFile == null;
        }
    }

    /// <summary>
    /// The arguments after the program's own first ones (skipped): --left, --right, --base,
    /// --result and names as the text merge tool reads them, plus --autoresolve=src|dst|base and
    /// --conflictsreport=FILE; --help shows usage.
    /// </summary>
    public class SemanticCommandLineArguments
    {
        public bool IsDisplayUsage { get; private set; }
        public bool HasArguments { get { return mArgs.Length > 0; } }

        public SemanticCommandLineArguments(string[] args, int programArgumentsCount)
        {
            mArgs = (args ?? new string[0]).Skip(programArgumentsCount).ToArray();
            IsDisplayUsage = mArgs.Contains("--help") || mArgs.Contains("-h");
        }

        /// <summary>
        /// The arguments the text merge tool understands too (without the semantic-only ones).
        /// </summary>
        public string[] GetArgsAsArray()
        {
            return mArgs.Where(a => !SEMANTIC_ONLY.Contains(GetKey(a))).ToArray();
        }

        internal string Get(string key)
        {
            string arg = mArgs.LastOrDefault(a => GetKey(a) == key && a.Contains('='));
            if (arg == null)
                return null;
            string value = arg.Substring(arg.IndexOf('=') + 1);
            return value.Length > 0 ? value : null;
        }

        internal bool Has(string flag)
        {
            return mArgs.Contains("--" + flag);
        }

        static string GetKey(string arg)
        {
            if (!arg.StartsWith("--"))
                return null;
            int separator = arg.IndexOf('=');
            return separator < 0 ? arg.Substring(2) : arg.Substring(2, separator - 2);
        }

        readonly string[] mArgs;

        static readonly string[] SEMANTIC_ONLY = new string[] { "autoresolve", "conflictsreport" };
    }

    public static class CommandLineInfoParser
    {
        /// <summary>
        /// Missing --left or --right, a bad --autoresolve, or a windowless run without the files
        /// it needs, give null, or an ArgumentException when throwOnError is set. The language
        /// comes from the extension of the destination.
        /// </summary>
        public static SemanticToolInfo GetSemanticToolInfo(
            SemanticCommandLineArguments args,
            string defaultResultFile,
            bool throwOnError)
        {
            ItemContributor item = new ItemContributor
            {
                SrcFile = args.Get("left"),
                DstFile = args.Get("right"),
                BaseFile = args.Get("base"),
                ResultFile = args.Get("result") ?? defaultResultFile,
                SrcName = args.Get("leftname"),
                DstName = args.Get("rightname"),
                BaseName = args.Get("basename")
            };

            if (item.SrcFile == null || item.DstFile == null)
                return Fail(throwOnError, "--left and --right are required");

            SemanticToolInfo result = new SemanticToolInfo
            {
                FileLanguage = LanguageFromFile.Get(item.DstFile),
                IsAutomatic = args.Has("automatic"),
                IsSilent = args.Has("silent"),
                ConflictsReportFile = args.Get("conflictsreport")
            };

            string resolution = args.Get("autoresolve");
            if (resolution != null)
            {
                if (!RESOLUTIONS.TryGetValue(resolution, out ResolveConflictAction action))
                    return Fail(throwOnError, "--autoresolve takes src, dst or base");
                result.AutomaticConflictResolution = action;
            }

            if ((result.AutomaticConflictResolution != null || result.ConflictsReportFile != null) &&
                item.BaseFile == null)
                return Fail(throwOnError, "--autoresolve and --conflictsreport need a --base");

            if (result.AutomaticConflictResolution != null && item.ResultFile == null)
                return Fail(throwOnError, "--autoresolve needs a --result");

            item.SrcName = item.SrcName ?? Path.GetFileName(item.SrcFile);
            item.DstName = item.DstName ?? Path.GetFileName(item.DstFile);
            item.BaseName = item.BaseName ?? (item.BaseFile == null ? null : Path.GetFileName(item.BaseFile));

            result.ItemContributors.Add(item);
            return result;
        }

        static SemanticToolInfo Fail(bool throwOnError, string message)
        {
            if (throwOnError)
                throw new ArgumentException(message);
            return null;
        }

        static readonly Dictionary<string, ResolveConflictAction> RESOLUTIONS =
            new Dictionary<string, ResolveConflictAction>
            {
                { "src", ResolveConflictAction.KeepSource },
                { "dst", ResolveConflictAction.KeepDestination },
                { "base", ResolveConflictAction.KeepBase }
            };
    }
}
