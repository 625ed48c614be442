using AvaloniaEdit;

namespace PlasticAvalonia.Common.Avalonia
{
    /// <summary>
    /// Scrolling one of the editors scrolls the others to the same offset.
    /// </summary>
    internal static class TextEditorScrollSync
    {
        internal static void Join(params TextEditor[] editors)
        {
            bool isSyncing = false;

            foreach (TextEditor editor in editors)
            {
                TextEditor source = editor;
                source.TextArea.TextView.ScrollOffsetChanged += (sender, e) =>
                {
                    if (isSyncing)
                        return;

                    isSyncing = true;
                    try
                    {
                        foreach (TextEditor other in editors)
                        {
                            if (other == source)
                                continue;
                            other.ScrollToVerticalOffset(source.VerticalOffset);
                            other.ScrollToHorizontalOffset(source.HorizontalOffset);
                        }
                    }
                    finally
                    {
                        isSyncing = false;
                    }
                };
            }
        }
    }
}
