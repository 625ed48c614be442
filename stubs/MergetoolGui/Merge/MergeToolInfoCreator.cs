// Stands in for the merge tools' command-line reader: --left, --right, --base, --result, names and options into a tool request.
using System;
using System.Collections.Generic;
using System.IO;

using Codice.CM.Client.Differences;
using Codice.CM.Client.Differences.Merge;

namespace MergetoolGui.Merge
{
    public static class MergeToolInfoCreator
    {
        /// <summary>
        /// Reads --left=FILE --right=FILE [--base=FILE] [--result=FILE] [--leftname=NAME]
        /// [--rightname=NAME] [--basename=NAME] [--ignore=eol|whitespace|all] [--automatic]
        /// [--silent]. Other options without a value are the program's own and are skipped.
        /// Bad arguments give null, or an ArgumentException when throwOnError is set; a missing
        /// input file gives a FileNotFoundException.
        /// </summary>
        public static MergeToolInfo BuildMergeToolInfo(string[] args, bool throwOnError)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            bool isAutomatic = false;
            bool isSilent = false;

            foreach (string arg in args ?? new string[0])
            {
                if (!arg.StartsWith("--"))
                    return Fail(throwOnError, arg);

                int separator = arg.IndexOf('=');
                if (separator < 0)
                {
                    isAutomatic |= arg == "--automatic";
                    isSilent |= arg == "--silent";
                    continue;
                }

                string key = arg.Substring(2, separator - 2);
                if (Array.IndexOf(KEYS, key) < 0)
                    return Fail(throwOnError, arg);

                values[key] = arg.Substring(separator + 1);
            }

            string left = Get(values, "left");
            string right = Get(values, "right");
            string baseFile = Get(values, "base");
            string result = Get(values, "result");

            if (left == null || right == null || (baseFile != null && result == null))
                return Fail(throwOnError, string.Join(" ", args ?? new string[0]));

            ComparisonMethod method;
            if (!TryGetComparisonMethod(Get(values, "ignore"), out method))
                return Fail(throwOnError, Get(values, "ignore"));

            CheckExists(left);
            CheckExists(right);
            if (baseFile != null)
                CheckExists(baseFile);

            return new MergeToolInfo(
                new MergeToolInfo.Revision(left, Get(values, "leftname")),
                new MergeToolInfo.Revision(right, Get(values, "rightname")),
                baseFile == null ? null : new MergeToolInfo.Revision(baseFile, Get(values, "basename")),
                result,
                method,
                isAutomatic,
                isSilent);
        }

        static bool TryGetComparisonMethod(string value, out ComparisonMethod method)
        {
            switch (value)
            {
                case null:
                    method = ComparisonMethod.IgnoreNone;
                    return true;
                case "eol":
                    method = ComparisonMethod.IgnoreEol;
                    return true;
                case "whitespace":
                    method = ComparisonMethod.IgnoreWhitespace;
                    return true;
                case "all":
                    method = ComparisonMethod.IgnoreEolAndWhitespace;
                    return true;
                default:
                    method = ComparisonMethod.IgnoreNone;
                    return false;
            }
        }

        static string Get(Dictionary<string, string> values, string key)
        {
            string value;
            return values.TryGetValue(key, out value) && value.Length > 0 ? value : null;
        }

        static void CheckExists(string path)
        {
            if (!File.Exists(path))
                throw new FileNotFoundException(string.Format("File not found: {0}", path), path);
        }

        static MergeToolInfo Fail(bool throwOnError, string arg)
        {
            if (throwOnError)
                throw new ArgumentException(string.Format("Wrong merge tool argument: {0}", arg));
            return null;
        }

        static readonly string[] KEYS = new string[] {
            "left", "right", "base", "result", "leftname", "rightname", "basename", "ignore" };
    }
}
