using System;

using Avalonia.Controls;
using AvaloniaEdit;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using MergetoolGui;
using PlasticGui;

namespace DiffAvalonia
{
    /// <summary>
    /// What the text items of an editor's context menu do: copy, select all, find in the editor's
    /// search panel and go to a line asked in a small dialog.
    /// </summary>
    internal class TextEditorMenuOperations
    {
        internal TextEditorMenuOperations(Window parent, TextEditor textEditor)
        {
            mParent = parent;
            mTextEditor = textEditor;
        }

        internal void Copy()
        {
            mTextEditor.Copy();
        }

        internal void SelectAll()
        {
            mTextEditor.SelectAll();
        }

        internal void Find()
        {
            mTextEditor.SearchPanel.Open();
        }

        /// <summary>
        /// A number outside the document's lines is brought to the first or the last line.
        /// </summary>
        internal void GoToLine()
        {
            int lineCount = mTextEditor.Document.LineCount;

            TextBox lineTextBox = TextBoxes.CreateTextBox(
                mTextEditor.TextArea.Caret.Line.ToString());

            PlasticDialog dialog = new PlasticDialog();
            dialog.SetTitle(MergetoolLocalization.GetString(MergetoolLocalization.Name.GoToLine));
            dialog.SetExplanation(MergetoolLocalization.GetString(
                MergetoolLocalization.Name.GoToLineNumber, lineCount));
            dialog.AddComponents(lineTextBox);

            Button okButton = Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.OkButton));
            okButton.IsDefault = true;
            okButton.Click += (sender, e) => dialog.Close(DialogResult.Ok);
            dialog.AddButtons(okButton);

            if (dialog.ShowDialogSync<DialogResult>(mParent) != DialogResult.Ok)
                return;

            int line;
            if (!int.TryParse(lineTextBox.Text, out line))
                return;

            line = Math.Max(1, Math.Min(lineCount, line));
            mTextEditor.TextArea.Caret.Line = line;
            mTextEditor.TextArea.Caret.Column = 1;
            mTextEditor.ScrollToLine(line);
            mTextEditor.Focus();
        }

        readonly Window mParent;
        readonly TextEditor mTextEditor;
    }
}
