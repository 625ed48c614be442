/*
 * Shows one contributor's text read-only in a monospace editor with line numbers, under a header
 * docked on top. GoToDeclaration turns a declaration's line span into a character selection and
 * then scrolls to its first line through the scroll-navigator interface.
 */
using Avalonia.Controls;
using Avalonia.Media;

using AvaloniaEdit;

using AppUiFramework.ControlBuilder;

using Codice.Tree;

namespace SemanticMergeAvalonia
{
    /// <summary>
    /// A read-only pane with one contributor's text under a header; it scrolls to and selects a
    /// declaration's lines.
    /// </summary>
    internal class ContributorEditor : DockPanel, Scroll.IScrollNavigator
    {
        internal TextEditor Editor { get { return mEditor; } }

        internal ContributorEditor(string header, string text)
        {
            mEditor = new TextEditor();
            mEditor.IsReadOnly = true;
            mEditor.ShowLineNumbers = true;
            mEditor.FontFamily = new FontFamily("monospace");
            // A null text becomes empty here, while SetText passes its value straight to the
            // editor.
            mEditor.Text = text ?? string.Empty;

            TextBlock headerBlock = TextBlocks.CreateTextBlock(header);
            headerBlock.Margin = AppUiFramework.ControlBuilder.Margin.DefaultAll;
            SetDock(headerBlock, Avalonia.Controls.Dock.Top);

            Children.Add(headerBlock);
            Children.Add(mEditor);
        }

        internal void SetText(string text)
        {
            mEditor.Text = text;
        }

        internal void GoToDeclaration(Declaration declaration)
        {
            // With no declaration the selection is cleared and the scroll position is left where
            // it was.
            if (declaration == null)
            {
                mEditor.SelectionLength = 0;
                return;
            }

            int startLine = System.Math.Min(declaration.LocationSpan.StartLine, mEditor.Document.LineCount);
            int endLine = System.Math.Min(declaration.LocationSpan.EndLine, mEditor.Document.LineCount);

            int start = mEditor.Document.GetLineByNumber(startLine).Offset;
            // EndOffset is the end of the last line's text, so the selection stops before that
            // line's delimiter.
            int end = mEditor.Document.GetLineByNumber(endLine).EndOffset;
            mEditor.Select(start, end - start);

            ((Scroll.IScrollNavigator)this).GoToLine(startLine);
        }

        void Scroll.IScrollNavigator.GoToLine(int line)
        {
            mEditor.ScrollToLine(line);
        }

        readonly TextEditor mEditor;
    }
}
