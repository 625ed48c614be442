/*
 * Builds the AvaloniaEdit editors that the diff views use, plus small layout and scrolling
 * helpers. Create sets up an editor with line numbers, the theme's monospace font, automatic
 * scroll bars and the caller's background renderer, then picks highlighting from the file name.
 * SetSyntaxHighlighting can be called again when new text is loaded.
 */
using System;
using System.IO;

using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Media;
using AvaloniaEdit;
using AvaloniaEdit.Document;
using AvaloniaEdit.Highlighting;

using AppUiFramework.Theme;
using Codice.CM.Client.Differences.Graphic;

namespace XMergeAvalonia
{
    /// <summary>
    /// The text editors the diff and merge windows show: line numbers, the theme's fixed-width
    /// font and the syntax highlighting that the file's extension names.
    /// </summary>
    internal static class DiffEditors
    {
        /// <summary>
        /// Static readonly, so each brush is made once, when the class is first used, and is shared
        /// by every renderer.
        /// </summary>
        internal static readonly IBrush AddedBrush = new SolidColorBrush(ColorConfiguration.Value.AddedColor);
        internal static readonly IBrush DeletedBrush = new SolidColorBrush(ColorConfiguration.Value.DeletedColor);
        internal static readonly IBrush ChangedBrush = new SolidColorBrush(ColorConfiguration.Value.ChangedColor);
        internal static readonly IBrush ConflictBrush = new SolidColorBrush(ColorConfiguration.Value.ConflictColor);

        internal static TextEditor Create(
            string text, string fileName, bool isReadOnly, DiffLinesRenderer renderer)
        {
            TextEditor result = new TextEditor();
            result.Document = new TextDocument(text);
            result.IsReadOnly = isReadOnly;
            result.ShowLineNumbers = true;
            result.FontFamily = ThemeFontFamilies.GetFontFamily(ThemeFontFamilies.Name.Monospace);
            result.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            result.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            // Background renderers paint beneath the text, so the diff colors sit behind the
            // glyphs.
            result.TextArea.TextView.BackgroundRenderers.Add(renderer);

            SetSyntaxHighlighting(result, fileName);
            return result;
        }

        internal static void SetSyntaxHighlighting(TextEditor editor, string fileName)
        {
            try
            {
                // A null file name, which TextDiffPanel passes when it first builds its editors,
                // becomes an empty string before the extension is taken.
                editor.SyntaxHighlighting = HighlightingManager.Instance.GetDefinitionByExtension(
                    Path.GetExtension(fileName ?? string.Empty));
            }
            catch (Exception ex)
            {
                // A failed lookup goes to the TextMate handler instead of escaping; the assignment
                // never ran, so the editor keeps its earlier highlighting.
                AvaloniaEdit.TextMate.TextMate.HandleException(ex);
            }
        }

        internal static DockPanel WithTitle(string title, Control content)
        {
            // The title must stay the first child, because TextDiffPanel reads Children[0] to
            // rename it.
            TextBlock titleBlock = AppUiFramework.ControlBuilder.TextBlocks.CreateTextBlock(title);
            titleBlock.Margin = new Avalonia.Thickness(4);
            DockPanel.SetDock(titleBlock, Dock.Top);

            DockPanel result = new DockPanel();
            result.Children.Add(titleBlock);
            result.Children.Add(content);
            return result;
        }

        internal static void ScrollToLine(TextEditor editor, int zeroBasedLine)
        {
            int line = Math.Max(1, Math.Min(zeroBasedLine + 1, editor.Document.LineCount));
            editor.ScrollToLine(line);
        }
    }
}
