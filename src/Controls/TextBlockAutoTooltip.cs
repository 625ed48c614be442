using System;

using Avalonia;
using Avalonia.Controls;

namespace PlasticAvalonia.Controls
{
    /// <summary>
    /// A text block whose tooltip always shows its whole text, so trimmed text can still be read.
    /// </summary>
    internal class TextBlockAutoTooltip : TextBlock
    {
        protected override Type StyleKeyOverride { get { return typeof(TextBlock); } }

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);

            if (change.Property == TextProperty)
                ToolTip.SetTip(this, Text);
        }
    }
}
