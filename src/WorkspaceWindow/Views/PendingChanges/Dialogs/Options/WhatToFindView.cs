/*
 * Builds the "what to find" section of the pending changes options as a vertical stack of three
 * checkboxes, each followed by its explanation text. The compare-by-content checkbox and its
 * explanation go inside an indented area, so they appear nested under the find-changed option. The
 * view only creates and exposes the checkboxes; the owner reads and writes their state. No
 * handlers are attached, so there is nothing to unhook.
 */
using Avalonia.Controls;
using Avalonia.Layout;

using PlasticGui;

namespace PlasticAvalonia.WorkspaceWindow.Views.PendingChanges.Dialogs.Options
{
    internal class WhatToFindView : StackPanel
    {
        /// <summary>
        /// These getters return the instances created in BuildComponents, so they are non-null once
        /// the constructor has run.
        /// </summary>
        internal CheckBox FindCheckoutsCheckBox { get { return mFindCheckoutsCheckBox; } }
        internal CheckBox FindChangedCheckBox { get { return mFindChangedCheckBox; } }
        internal CheckBox CompareByContentCheckBox { get { return mCompareByContentCheckBox; } }

        internal WhatToFindView()
        {
            BuildComponents();
        }

        void BuildComponents()
        {
            mFindCheckoutsCheckBox = PendingChangesOptionsControlBuilder.CreateDemiBoldCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.FindCheckouts));

            TextBlock findCheckoutsExplanationLabel = PendingChangesOptionsControlBuilder.CreateMultilineIndentedTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.FindCheckoutsExplanation));

            mFindChangedCheckBox = PendingChangesOptionsControlBuilder.CreateDemiBoldCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.FindChanged));

            TextBlock findChangedExplanationLabel = PendingChangesOptionsControlBuilder.CreateMultilineIndentedTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.FindChangedExplanation));

            mCompareByContentCheckBox = PendingChangesOptionsControlBuilder.CreateDemiBoldCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.CompareByContent));

            TextBlock compareByContentExplanationLabel = PendingChangesOptionsControlBuilder.CreateMultilineIndentedTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.CompareByContentExplanation));

            // Only this pair is placed in an indented area; the other two checkbox and label pairs
            // are added directly to the stack.
            Panel compareByContentArea = PendingChangesOptionsControlBuilder.CreateIndentedArea(
                mCompareByContentCheckBox, compareByContentExplanationLabel);

            Children.Add(mFindCheckoutsCheckBox);
            Children.Add(findCheckoutsExplanationLabel);
            Children.Add(mFindChangedCheckBox);
            Children.Add(findChangedExplanationLabel);
            Children.Add(compareByContentArea);
        }

        CheckBox mFindCheckoutsCheckBox;
        CheckBox mFindChangedCheckBox;
        CheckBox mCompareByContentCheckBox;
    }
}
