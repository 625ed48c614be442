/*
 * Flags for which arrow ends get drawn; Both (3) equals Start | End (1 | 2), so it tests true for
 * either end.
 */
using Avalonia.Media;

namespace DiffAvalonia.Semantic.Visual.DrawingObjects
{
    [System.Flags]
    internal enum ArrowEndTypes
    {
        None = 0,
        Start = 1,
        End = 2,
        Both = 3
    }
}
