/*
 * Three modes for unchanged items: hide them, show them or group them; the implicit values are 0,
 * 1 and 2.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

using DiffAvalonia.Semantic.Visual.DrawingObjects;

namespace DiffAvalonia.Semantic.Visual.Controls
{
    internal enum VisualMode
    {
        HideUnchanged,
        ShowUnchanged,
        GroupUnchanged
    }
}
