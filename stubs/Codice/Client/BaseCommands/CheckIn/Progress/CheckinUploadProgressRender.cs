// Stands in for the client library's texts of a checkin upload progress: the sizes sent, the
// speed and remaining time, and the file of the block being uploaded.
using System;
using System.IO;

using static Codice.Client.BaseCommands.BuildProgressSpeedAndRemainingTime;
using Codice.Client.Commands.CheckIn;

namespace Codice.Client.BaseCommands.CheckIn.Progress
{
    public class CheckinUploadProgressRender
    {
        public CheckinUploadProgressRender(
            string updatingViewText,
            string resolvingChangesText,
            string newChangesFoundText,
            string uploadSpeedText,
            string remainingText,
            string uploadResumedText)
        {
            mUploadSpeedText = uploadSpeedText;
            mRemainingText = remainingText;
            mUploadResumedText = uploadResumedText;
        }

        public string GetUploadSize(long transferredSize, long totalSize, ProgressData progressData)
        {
            string result = string.Format("{0} / {1}", SizeText(transferredSize), SizeText(totalSize));

            if (progressData == null)
                return result;

            if (progressData.IsResumed)
                return string.Format("{0} - {1}", result, mUploadResumedText);

            if (progressData.BytesPerSecond <= 0)
                return result;

            return string.Format("{0} - {1}: {2}/s - {3}: {4:hh\\:mm\\:ss}",
                result, mUploadSpeedText, SizeText((long)progressData.BytesPerSecond),
                mRemainingText, progressData.RemainingTime);
        }

        /// <summary>
        /// A block is worth showing once it has been uploading for a while and is not finished.
        /// </summary>
        public bool NeedShowCurrentBlockForCheckinStatus(CheckinStatus status, int time)
        {
            CheckinBlock block = status.CurrentCheckinBlock;

            if (block == null || block.BlockSize <= 0 || block.UploadedSize >= block.BlockSize)
            {
                mBlockPath = null;
                return false;
            }

            if (block.FilePath != mBlockPath)
            {
                mBlockPath = block.FilePath;
                mBlockStartTime = time;
            }

            return time - mBlockStartTime >= SHOW_BLOCK_DELAY_MS;
        }

        public string GetCurrentFileInfo(CheckinBlock block, string wkPath)
        {
            if (block == null || string.IsNullOrEmpty(block.FilePath))
                return string.Empty;

            return Path.GetRelativePath(wkPath, block.FilePath);
        }

        public string GetCurrentBlockUploadSize(CheckinBlock block, int time)
        {
            if (block == null)
                return string.Empty;

            return string.Format("{0} / {1}", SizeText(block.UploadedSize), SizeText(block.BlockSize));
        }

        static string SizeText(long bytes)
        {
            string[] units = { "bytes", "KB", "MB", "GB", "TB" };
            double size = bytes;
            int unit = 0;

            while (size >= 1024 && unit < units.Length - 1)
            {
                size /= 1024;
                unit++;
            }

            return unit == 0 ?
                string.Format("{0} {1}", bytes, units[0]) :
                string.Format("{0:0.##} {1}", size, units[unit]);
        }

        string mBlockPath;
        int mBlockStartTime;

        readonly string mUploadSpeedText;
        readonly string mRemainingText;
        readonly string mUploadResumedText;

        const int SHOW_BLOCK_DELAY_MS = 1000;
    }
}
