// Stands in for the UI framework's percentage of a transfer for its progress bars.
namespace AppUiFramework.Forms.Controls
{
    public static class GetProgressBarPercent
    {
        public static int ForTransfer(long transferred, long total)
        {
            if (total <= 0)
                return 0;

            return (int)System.Math.Min(100, transferred * 100 / total);
        }
    }
}
