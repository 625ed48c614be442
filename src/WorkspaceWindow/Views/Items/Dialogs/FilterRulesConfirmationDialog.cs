/*
 * AskForConfirmation builds the dialog, shows it modally and, on OK, returns the rules read back
 * from the text box together with whether Remove was pressed. The rules go in joined one per line
 * and come out split, trimmed and without blank lines. The buttons' click handlers are attached
 * through an exception catcher in BuildComponents and detached in Dispose, which the using block
 * runs after the result has been read.
 */
using System;
using System.Linq;

using Avalonia.Controls;

using AppUiFramework;
using AppUiFramework.Exceptions;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Items;

namespace PlasticAvalonia.WorkspaceWindow.Views.Items.Dialogs
{
    /// <summary>
    /// Shows the files filter rules about to be written, one a line, for the user to check (and
    /// edit) before they are added to the list, or removed from it when that is offered.
    /// </summary>
    internal class FilterRulesConfirmationDialog : PlasticDialog, IDisposable
    {
        /// <summary>
        /// Blocks until the dialog closes; null when the user cancelled.
        /// </summary>
        internal static FilterRulesConfirmationData AskForConfirmation(
            Window window, string[] rules, bool bCanRemove, bool bCanEditRules)
        {
            // The result is read inside the using block, so the text box is read before Dispose
            // detaches the handlers.
            using (FilterRulesConfirmationDialog dialog =
                new FilterRulesConfirmationDialog(rules, bCanRemove, bCanEditRules))
            {
                // Any result other than Ok, whether from Cancel or from closing the window, yields
                // null.
                if (dialog.ShowDialogSync<DialogResult>(window) != DialogResult.Ok)
                    return null;

                return new FilterRulesConfirmationData(
                    dialog.GetRules(), dialog.mbRemoveClicked);
            }
        }

        FilterRulesConfirmationDialog(string[] rules, bool bCanRemove, bool bCanEditRules)
        {
            Title = PlasticLocalization.GetString(PlasticLocalization.Name.FilterRulesConfirmationTitle);
            Width = DIALOG_WIDTH;

            BuildComponents(rules, bCanRemove, bCanEditRules);
        }

        void IDisposable.Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mApplyButton, ApplyButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mCancelButton, CancelButton_Click);

            if (mRemoveButton != null)
                mEventExceptionsCatcher.UnsetClickEvent(mRemoveButton, RemoveButton_Click);
        }

        /// <summary>
        /// Example: "a\r\n\n  b " splits into "a\r", "" and "  b "; trimming removes the carriage
        /// return and the spaces, and the empty line is dropped, giving ["a", "b"].
        /// </summary>
        string[] GetRules()
        {
            return (mRulesText.Text ?? string.Empty)
                .Split('\n')
                .Select(rule => rule.Trim())
                .Where(rule => rule.Length > 0)
                .ToArray();
        }

        void ApplyButton_Click(object sender, EventArgs e)
        {
            Close(DialogResult.Ok);
        }

        void RemoveButton_Click(object sender, EventArgs e)
        {
            // Remove also closes with Ok, so this flag is what tells the caller to remove the
            // rules instead of adding them; it is set before closing.
            mbRemoveClicked = true;
            Close(DialogResult.Ok);
        }

        void CancelButton_Click(object sender, EventArgs e)
        {
            Close(DialogResult.Cancel);
        }

        void BuildComponents(string[] rules, bool bCanRemove, bool bCanEditRules)
        {
            SetTitle(PlasticLocalization.GetString(PlasticLocalization.Name.FilterRulesConfirmationTitle));
            SetExplanation(PlasticLocalization.GetString(
                PlasticLocalization.Name.FilterRulesConfirmationExplanation));

            mRulesText = ControlBuilder.TextBoxes.CreateTextBoxMultiline(string.Empty);
            // One rule per line, the form that GetRules splits back apart.
            mRulesText.Text = string.Join("\n", rules);
            mRulesText.Height = RULES_TEXTBOX_HEIGHT;
            // Read-only only blocks edits; the shown rules are still returned through GetRules.
            mRulesText.IsReadOnly = !bCanEditRules;

            AddComponents(mRulesText);

            mApplyButton = ControlBuilder.Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.AddButton));
            // Enter triggers Apply and, below, Escape triggers Cancel.
            mApplyButton.IsDefault = true;
            mEventExceptionsCatcher.SetClickEvent(mApplyButton, ApplyButton_Click);

            mCancelButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));
            mCancelButton.IsCancel = true;
            mEventExceptionsCatcher.SetClickEvent(mCancelButton, CancelButton_Click);

            // Without removal there are only two buttons, and mRemoveButton stays null, which
            // Dispose checks.
            if (!bCanRemove)
            {
                AddButtons(mApplyButton, mCancelButton);
                return;
            }

            mRemoveButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.Remove));
            mEventExceptionsCatcher.SetClickEvent(mRemoveButton, RemoveButton_Click);

            AddButtons(mApplyButton, mRemoveButton, mCancelButton);
        }

        bool mbRemoveClicked;
        TextBox mRulesText;
        Button mApplyButton;
        Button mRemoveButton;
        Button mCancelButton;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        const int DIALOG_WIDTH = 500;
        const int RULES_TEXTBOX_HEIGHT = 150;
    }
}
