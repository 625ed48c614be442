/*
 * Selects which adorner, if any, is drawn: none, left or right, one at a time rather than
 * combined.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.LogicalTree;
using Avalonia.Media;

namespace DiffAvalonia.Semantic.Visual.Controls
{
    internal enum DrawingAdornerType
    {
        None,
        LeftAdorner,
        RightAdorner
    }
}
