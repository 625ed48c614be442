/*
 * Builds the "what to show" section of the pending changes options as a vertical stack of seven
 * areas, each holding a checkbox and its explanation. The view only exposes the checkboxes so the
 * owner can load and save their state. The one behavior it adds is tying the
 * always-select-private-files checkbox's enabled state to the show-private-files checkbox. That
 * link is wired through an EventExceptionsCatcher, and the owner must remove it by calling
 * Dispose.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;

using AppUiFramework.Exceptions;

using PlasticGui;

namespace PlasticAvalonia.WorkspaceWindow.Views.PendingChanges.Dialogs.Options
{
    internal class WhatToShowView : StackPanel
    {
        /// <summary>
        /// Each getter returns the checkbox created by the matching Create*Area method, so all
        /// seven are non-null after construction.
        /// </summary>
        internal CheckBox AutoRefreshCheckBox { get { return mAutoRefreshCheckBox; } }
        internal CheckBox ShowPrivateFilesCheckBox { get { return mShowPrivateFilesCheckbox; } }
        internal CheckBox AlwaysSelectPrivateFilesCheckBox { get { return mAlwaysSelectPrivateFilesCheckBox; } }
        internal CheckBox ShowIgnoredFilesCheckBox { get { return mShowIgnoredFilesCheckBox; } }
        internal CheckBox ShowHiddenChangesCheckBox { get { return mShowHiddenChangesCheckBox; } }
        internal CheckBox ShowCloakedFilesCheckBox { get { return mShowCloakedFilesCheckBox; } }
        internal CheckBox ShowDeletedFilesCheckBox { get { return mShowDeletedFilesCheckBox; } }

        internal WhatToShowView()
        {
            BuildComponents();
        }

        /// <summary>
        /// Only the show-private-files checkbox has a handler, so this is the only one to unhook.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mShowPrivateFilesCheckbox, ShowPrivateFilesButton_Click);
        }

        /// <summary>
        /// Enables the always-select checkbox only while show-private-files is checked. It runs
        /// only on a click, so if the owner sets ShowPrivateFilesCheckBox.IsChecked in code, it
        /// must also set AlwaysSelectPrivateFilesCheckBox.IsEnabled to keep the two consistent.
        /// Reading IsChecked.Value requires the nullable value to be set, so the checkbox is
        /// expected to stay two-state.
        /// </summary>
        void ShowPrivateFilesButton_Click(object sender, System.EventArgs e)
        {
            mAlwaysSelectPrivateFilesCheckBox.IsEnabled = mShowPrivateFilesCheckbox.IsChecked.Value;
        }

        /// <summary>
        /// The order of the calls is the on-screen order. The always-select area follows directly
        /// after the private files area so its indentation reads as a sub-option; the cloaked area
        /// is shown before the hidden changes area.
        /// </summary>
        void BuildComponents()
        {
            Children.Add(CreateAutoRefreshArea());
            Children.Add(CreatePrivateFilesArea());
            Children.Add(CreateAlwaysSelectPrivateFilesArea());

            Children.Add(CreateShowIgnoredFilesArea());
            Children.Add(CreateShowCloakedFilesArea());
            Children.Add(CreateShowHiddenChangesArea());
            Children.Add(CreateShowDeletedFilesArea());
        }

        Panel CreateAutoRefreshArea()
        {
            mAutoRefreshCheckBox = PendingChangesOptionsControlBuilder.CreateDemiBoldCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.ShowAutoRefreshPreference));

            TextBlock explanationLabel = PendingChangesOptionsControlBuilder.CreateMultilineIndentedTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.ShowAutoRefreshPreferenceExplanation));

            return PendingChangesOptionsControlBuilder.CreateNonIndentedArea(
                mAutoRefreshCheckBox, explanationLabel);
        }

        /// <summary>
        /// Hooks the click handler that controls the always-select checkbox.
        /// CreateAlwaysSelectPrivateFilesArea runs later, but the handler only fires after
        /// construction, when both fields are set.
        /// </summary>
        Panel CreatePrivateFilesArea()
        {
            mShowPrivateFilesCheckbox = PendingChangesOptionsControlBuilder.CreateDemiBoldCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.ShowPrivateFilesPreference));

            TextBlock explanationLabel = PendingChangesOptionsControlBuilder.CreateMultilineIndentedTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.ShowPrivateFilesPreferenceExplanation));

            mEventExceptionsCatcher.SetClickEvent(mShowPrivateFilesCheckbox,
                ShowPrivateFilesButton_Click);

            return PendingChangesOptionsControlBuilder.CreateNonIndentedArea(
                mShowPrivateFilesCheckbox, explanationLabel);
        }

        /// <summary>
        /// The only area in this view built with CreateIndentedArea, which marks it as dependent on
        /// the show-private-files option above it.
        /// </summary>
        Panel CreateAlwaysSelectPrivateFilesArea()
        {
            mAlwaysSelectPrivateFilesCheckBox = PendingChangesOptionsControlBuilder.CreateDemiBoldCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.AlwaysSelectPrivateFilesPreference));

            TextBlock explanationLabel = PendingChangesOptionsControlBuilder.CreateMultilineIndentedTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.AlwaysSelectPrivateFilesPreferenceExplanation));

            return PendingChangesOptionsControlBuilder.CreateIndentedArea(
                mAlwaysSelectPrivateFilesCheckBox, explanationLabel);
        }

        Panel CreateShowIgnoredFilesArea()
        {
            mShowIgnoredFilesCheckBox = PendingChangesOptionsControlBuilder.CreateDemiBoldCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.ShowIgnoredFilesPreference));

            TextBlock explanationLabel = PendingChangesOptionsControlBuilder.CreateMultilineIndentedTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.ShowIgnoredFilesPreferenceExplanation));

            return PendingChangesOptionsControlBuilder.CreateNonIndentedArea(
                mShowIgnoredFilesCheckBox, explanationLabel);
        }

        Panel CreateShowCloakedFilesArea()
        {
            mShowCloakedFilesCheckBox = PendingChangesOptionsControlBuilder.CreateDemiBoldCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.ShowCloakedFilesPreference));

            TextBlock explanationLabel = PendingChangesOptionsControlBuilder.CreateMultilineIndentedTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.ShowCloakedFilesPreferenceExplanation));

            return PendingChangesOptionsControlBuilder.CreateNonIndentedArea(
                mShowCloakedFilesCheckBox, explanationLabel);
        }

        Panel CreateShowHiddenChangesArea()
        {
            mShowHiddenChangesCheckBox = PendingChangesOptionsControlBuilder.CreateDemiBoldCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.ShowHiddenChangesPreference));

            TextBlock explanationLabel = PendingChangesOptionsControlBuilder.CreateMultilineIndentedTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.ShowHiddenChangesPreferenceExplanation));

            return PendingChangesOptionsControlBuilder.CreateNonIndentedArea(
                mShowHiddenChangesCheckBox, explanationLabel);
        }

        Panel CreateShowDeletedFilesArea()
        {
            mShowDeletedFilesCheckBox = PendingChangesOptionsControlBuilder.CreateDemiBoldCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.ShowDeletedFilesPreference));

            TextBlock explanationLabel = PendingChangesOptionsControlBuilder.CreateMultilineIndentedTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.ShowDeletedFilesPreferenceExplanation));

            return PendingChangesOptionsControlBuilder.CreateNonIndentedArea(
                mShowDeletedFilesCheckBox, explanationLabel);
        }

        /// <summary>
        /// The catcher holds the click registration made in CreatePrivateFilesArea until Dispose
        /// removes it.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        /// <summary>
        /// Field order differs from layout order; mShowCloakedFilesCheckBox is declared last but
        /// shown before the hidden changes option.
        /// </summary>
        CheckBox mAutoRefreshCheckBox;
        CheckBox mShowPrivateFilesCheckbox;
        CheckBox mAlwaysSelectPrivateFilesCheckBox;
        CheckBox mShowIgnoredFilesCheckBox;
        CheckBox mShowHiddenChangesCheckBox;
        CheckBox mShowDeletedFilesCheckBox;
        CheckBox mShowCloakedFilesCheckBox;
    }
}
