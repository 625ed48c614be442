// Stands in for the merge tools' saved-result check: a merge counts as saved once its result file was written after it started.
using System;
using System.IO;

namespace MergetoolGui.Merge
{
    public static class ResultSavedStatus
    {
        /// <summary>
        /// DateTime.MinValue when the result file does not exist yet.
        /// </summary>
        public static DateTime GetResultFileLastWriteTime(string resultFile)
        {
            if (string.IsNullOrEmpty(resultFile) || !File.Exists(resultFile))
                return DateTime.MinValue;

            return File.GetLastWriteTimeUtc(resultFile);
        }

        public static bool HasSavedResultFile(string resultFile, DateTime lastWriteTimeAtStart)
        {
            if (string.IsNullOrEmpty(resultFile) || !File.Exists(resultFile))
                return false;

            return File.GetLastWriteTimeUtc(resultFile) > lastWriteTimeAtStart;
        }
    }
}
