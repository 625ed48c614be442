/*
 * Shows a modal dialog for the pending changes options and saves what the user changed.
 * ChangeOptionsAsync creates the dialog, whose constructor loads the stored options, builds four
 * tabbed views and copies the options onto their controls. When the dialog closes with Ok, the
 * code reads the controls back into a new options object. It saves that object only if it differs
 * from the one loaded at opening, and then refreshes the given view. The save and cancel buttons
 * only close the dialog with a result. Disposal detaches their handlers and those of two child
 * views.
 */
using System;
using System.Threading.Tasks;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;

using AppUiFramework;
using AppUiFramework.Exceptions;

using PlasticGui.WorkspaceWindow.PendingChanges;

using PlasticGui;
using PlasticAvalonia.WorkspaceWindow.Views;
using Codice.Client.Common.Threading;
using AppUiFramework.ControlBuilder;
using Codice.Client.Commands;
using System.Reactive;

namespace PlasticAvalonia.WorkspaceWindow.Views.PendingChanges.Dialogs.Options
{
    /// <summary>
    /// The internal check box properties pass through to controls owned by the four child views, so
    /// they work only after BuildComponents has created those views.
    /// </summary>
    internal class PendingChangesOptionsDialog : PlasticDialog, IDisposable
    {
        internal Button SaveButton { get { return mSaveButton; } }
        internal Button CancelButton { get { return mCancelButton; } }

        internal CheckBox FindCheckoutCheckBox { get { return mWhatToFindView.FindCheckoutsCheckBox; } }
        internal CheckBox FindChangedCheckBox { get { return mWhatToFindView.FindChangedCheckBox; } }
        internal CheckBox CompareByContentCheckBox { get { return mWhatToFindView.CompareByContentCheckBox; } }
        internal CheckBox AutoRefreshCheckBox { get { return mWhatToShowView.AutoRefreshCheckBox; } }
        internal CheckBox GroupInChangeListsCheckBox { get { return mVisualizationView.GroupInChangeListsCheckBox; } }
        internal CheckBox GroupInCategoriesCheckBox { get { return mVisualizationView.GroupInCategoriesCheckBox; } }
        internal CheckBox ViewAsATreeCheckBox { get { return mVisualizationView.ViewAsATreeCheckBox; } }

        internal CheckBox ShowHiddenChangesCheckBox { get { return mWhatToShowView.ShowHiddenChangesCheckBox; } }
        internal CheckBox ShowIgnoredFilesCheckBox { get { return mWhatToShowView.ShowIgnoredFilesCheckBox; } }
        internal CheckBox ShowCloakedFilesCheckBox { get { return mWhatToShowView.ShowCloakedFilesCheckBox; } }
        internal CheckBox ShowDeletedFilesCheckBox { get { return mWhatToShowView.ShowDeletedFilesCheckBox; } }
        internal CheckBox ShowPrivateFilesCheckBox { get { return mWhatToShowView.ShowPrivateFilesCheckBox; } }
        internal CheckBox AlwaysSelectPrivateFilesCheckBox { get { return mWhatToShowView.AlwaysSelectPrivateFilesCheckBox; } }

        internal CheckBox FindMovedCheckBox { get { return mMoveDetectionView.FindMovedCheckBox; } }
        internal CheckBox MatchBinaryFilesCheckBox { get { return mMoveDetectionView.MatchBinaryFilesCheckBox; } }
        internal CheckBox MatchTextFilesCheckBox { get { return mMoveDetectionView.MatchTextFilesCheckBox; } }
        internal CheckBox PreferSameNameMatchCheckBox { get { return mMoveDetectionView.PreferSameNameMatchCheckBox; } }

        /// <summary>
        /// A cancelled dialog or unchanged options return inside the try, which skips both the save
        /// and the refresh. Any exception from showing, comparing or saving goes to
        /// ExceptionsHandler and is not passed to the caller.
        /// </summary>
        internal static async Task ChangeOptionsAsync(
            Avalonia.Controls.Window window, PlasticGui.IRefreshableView view)
        {
            try
            {
                // The using block calls the explicit IDisposable.Dispose on each way out, after
                // the dialog has returned its result.
                using (var dialog = new PendingChangesOptionsDialog())
                {
                    DialogResult result = await dialog.ShowDialog<DialogResult>(window);
                    if (result != DialogResult.Ok)
                        return;

                    // Compares against the options loaded in the constructor, so pressing Ok
                    // without changing anything writes nothing and refreshes nothing.
                    if (!dialog.IsDirty())
                        return;

                    PendingChangesOptions currentOptions = dialog.GetOptions();
                    currentOptions.SavePreferences();
                }

                // Runs after the dialog has been disposed, and only when options were saved.
                view.Refresh();
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Private, so dialogs are made through ChangeOptionsAsync. mInitialOptions must be loaded
        /// before SetOptions runs, and it stays the baseline that IsDirty compares against.
        /// </summary>
        private PendingChangesOptionsDialog()
        {
            mInitialOptions = new PendingChangesOptions();
            mInitialOptions.LoadPendingChangesOptions();

            Title = PlasticLocalization.GetString(
                PlasticLocalization.Name.PendingChangesOptionsTitle);

            Width = DIALOG_WIDTH;

            BuildComponents();
            // Must follow BuildComponents, which creates the views whose controls this writes.
            SetOptions(mInitialOptions);
        }

        /// <summary>
        /// Builds a new options object from the current control states on each call; both IsDirty
        /// and the save path in ChangeOptionsAsync use it.
        /// </summary>
        PendingChangesOptions GetOptions()
        {
            WorkspaceStatusOptions statusOptions = WorkspaceStatusOptions.None;

            // One check box stands for three flags, while SetOptions reads back only Locks. For
            // example, Find checkouts plus Find changed gives Locks | LocksInfo |
            // LogPendingChanges | Changed.
            if (mWhatToFindView.FindCheckoutsCheckBox.IsChecked.Value)
            {
                statusOptions |= WorkspaceStatusOptions.Locks;
                statusOptions |= WorkspaceStatusOptions.LocksInfo;
                statusOptions |= WorkspaceStatusOptions.LogPendingChanges;
            }

            if (mWhatToFindView.FindChangedCheckBox.IsChecked.Value)
                statusOptions |= WorkspaceStatusOptions.Changed;

            if (mWhatToShowView.ShowPrivateFilesCheckBox.IsChecked.Value)
                statusOptions |= WorkspaceStatusOptions.Private;

            if (mWhatToShowView.ShowDeletedFilesCheckBox.IsChecked.Value)
                statusOptions |= WorkspaceStatusOptions.Deleted;

            if (mWhatToShowView.ShowIgnoredFilesCheckBox.IsChecked.Value)
                statusOptions |= WorkspaceStatusOptions.Ignored;

            if (mWhatToShowView.ShowCloakedFilesCheckBox.IsChecked.Value)
                statusOptions |= WorkspaceStatusOptions.ViewCloaked;

            if (mWhatToShowView.ShowHiddenChangesCheckBox.IsChecked.Value)
                statusOptions |= WorkspaceStatusOptions.ShowHiddenChanges;

            if (mMoveDetectionView.FindMovedCheckBox.IsChecked.Value)
                statusOptions |= WorkspaceStatusOptions.FindMoved;

            var movedMatchingOptions = new MovedMatchingOptions();

            // The slider holds similarity in percent, and the options hold the allowed change as a
            // fraction. A slider value of 80 gives (100 - 80) / 100 = 0.2, and the slider minimum
            // of 40 gives 0.6.
            movedMatchingOptions.AllowedChangesPerUnit =
                (100 - mMoveDetectionView.Slider.Value) / 100;

            movedMatchingOptions.bBinMatchingOnlySameExtension =
                mMoveDetectionView.MatchBinaryFilesCheckBox.IsChecked.Value;
            movedMatchingOptions.bTxtMatchingOnlySameExtension =
                mMoveDetectionView.MatchTextFilesCheckBox.IsChecked.Value;
            movedMatchingOptions.bPreferSameNameMatch =
                mMoveDetectionView.PreferSameNameMatchCheckBox.IsChecked.Value;

            PendingChangesOptions currentOptions = new PendingChangesOptions(
                statusOptions,
                movedMatchingOptions,

                mVisualizationView.GroupInChangeListsCheckBox.IsChecked.Value,
                mVisualizationView.GroupInCategoriesCheckBox.IsChecked.Value,
                mVisualizationView.ViewAsATreeCheckBox.IsChecked.Value,

                mWhatToShowView.AutoRefreshCheckBox.IsChecked.Value,
                mWhatToShowView.AlwaysSelectPrivateFilesCheckBox.IsChecked.Value,
                mWhatToFindView.CompareByContentCheckBox.IsChecked.Value);

            return currentOptions;
        }

        /// <summary>
        /// Writes each stored setting onto its control. Order matters where an enabled state is
        /// derived from a check box, which must be set first.
        /// </summary>
        void SetOptions(PendingChangesOptions options)
        {
            mWhatToFindView.FindCheckoutsCheckBox.IsChecked =
                IsOptionIncluded(
                    WorkspaceStatusOptions.Locks,
                    options.WorkspaceStatusOptions);

            mWhatToFindView.FindChangedCheckBox.IsChecked =
                IsOptionIncluded(
                    WorkspaceStatusOptions.Changed,
                    options.WorkspaceStatusOptions);

            mWhatToShowView.ShowPrivateFilesCheckBox.IsChecked =
                IsOptionIncluded(
                    WorkspaceStatusOptions.Private,
                    options.WorkspaceStatusOptions);

            mWhatToShowView.AlwaysSelectPrivateFilesCheckBox.IsChecked =
                options.AlwaysSelectPrivateFiles;

            // Reads the Show private value set just above, so the dependent box starts disabled
            // when private files are not shown.
            AlwaysSelectPrivateFilesCheckBox.IsEnabled =
                mWhatToShowView.ShowPrivateFilesCheckBox.IsChecked.Value;

            mWhatToShowView.ShowDeletedFilesCheckBox.IsChecked =
                IsOptionIncluded(
                    WorkspaceStatusOptions.Deleted,
                    options.WorkspaceStatusOptions);

            mWhatToShowView.ShowIgnoredFilesCheckBox.IsChecked =
                IsOptionIncluded(
                    WorkspaceStatusOptions.Ignored,
                    options.WorkspaceStatusOptions);

            mWhatToShowView.ShowCloakedFilesCheckBox.IsChecked =
                IsOptionIncluded(
                    WorkspaceStatusOptions.ViewCloaked,
                    options.WorkspaceStatusOptions);

            mMoveDetectionView.FindMovedCheckBox.IsChecked =
                IsOptionIncluded(
                    WorkspaceStatusOptions.FindMoved,
                    options.WorkspaceStatusOptions);

            mWhatToShowView.ShowHiddenChangesCheckBox.IsChecked =
                IsOptionIncluded(
                    WorkspaceStatusOptions.ShowHiddenChanges,
                    options.WorkspaceStatusOptions);

            // Inverse of the conversion in GetOptions: a stored 0.2 gives (1 - 0.2) * 100 = 80.
            mMoveDetectionView.Slider.Value =
                (1 - options.MovedMatchingOptions.AllowedChangesPerUnit) * 100;

            // Setting Value in code moves no pointer, so the label is refreshed here explicitly.
            mMoveDetectionView.UpdateSliderLabelValue(mMoveDetectionView.Slider.Value);

            mMoveDetectionView.MatchBinaryFilesCheckBox.IsChecked =
                options.MovedMatchingOptions.bBinMatchingOnlySameExtension;

            mMoveDetectionView.MatchTextFilesCheckBox.IsChecked =
                options.MovedMatchingOptions.bTxtMatchingOnlySameExtension;

            mMoveDetectionView.PreferSameNameMatchCheckBox.IsChecked =
                options.MovedMatchingOptions.bPreferSameNameMatch;

            mWhatToShowView.AutoRefreshCheckBox.IsChecked =
                options.AutoRefresh;

            mVisualizationView.GroupInChangeListsCheckBox.IsChecked =
                options.UseChangeLists;

            mVisualizationView.GroupInCategoriesCheckBox.IsChecked =
                options.GroupInCategories;

            mVisualizationView.ViewAsATreeCheckBox.IsChecked =
                options.ViewAsATree;

            mWhatToFindView.CompareByContentCheckBox.IsChecked =
                options.CheckFileContentForChanged;

            // Comes last so the enabled state of the matching options follows the Find moved state
            // loaded above.
            mMoveDetectionView.EnableFindMovedOptions(
                mMoveDetectionView.FindMovedCheckBox.IsChecked.Value);
        }

        /// <summary>
        /// Detaches the handlers that BuildComponents set on the two buttons, then lets the show
        /// and move-detection views detach theirs. The using block in ChangeOptionsAsync calls
        /// this.
        /// </summary>
        void IDisposable.Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mSaveButton, OkButton_Clicked);
            mEventExceptionsCatcher.UnsetClickEvent(mCancelButton, CancelButton_Clicked);

            mWhatToShowView.Dispose();
            mMoveDetectionView.Dispose();
        }

        /// <summary>
        /// True when the options rebuilt from the controls differ from the loaded ones, as judged
        /// by AreSameOptions.
        /// </summary>
        bool IsDirty()
        {
            return !mInitialOptions.AreSameOptions(GetOptions());
        }

        /// <summary>
        /// The result passed to Close becomes the value that ShowDialog&lt;DialogResult&gt; returns
        /// in ChangeOptionsAsync.
        /// </summary>
        void OkButton_Clicked(object sender, EventArgs e)
        {
            Close(DialogResult.Ok);
        }

        void CancelButton_Clicked(object sender, EventArgs e)
        {
            Close(DialogResult.Cancel);
        }

        /// <summary>
        /// True only when every bit of option is set in options, e.g. Locks is found in Locks |
        /// Changed but not in Changed alone.
        /// </summary>
        static bool IsOptionIncluded(
            WorkspaceStatusOptions option, WorkspaceStatusOptions options)
        {
            return (options & option) == option;
        }

        /// <summary>
        /// Creates the four views before CreateTabView places them in tabs. The pass-through
        /// properties, GetOptions and SetOptions all depend on these fields being set here.
        /// </summary>
        void BuildComponents()
        {
            Padding = new Thickness(0);

            DockPanel contentPanel = new DockPanel();

            mWhatToFindView = new WhatToFindView();
            mWhatToShowView = new WhatToShowView();
            mVisualizationView = new VisualizationView();
            mMoveDetectionView = new MoveDetectionView();

            mTabView = CreateTabView(
                mWhatToFindView,
                mWhatToShowView,
                mVisualizationView,
                mMoveDetectionView);
            mTabView.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch;

            var tabHeader = AppUiFramework.ControlBuilder.TabView.
                CreateHeaderPanel(mTabView);

            mSaveButton = Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.AcceptButton));
            // IsDefault lets Enter activate Save, and IsCancel lets Escape activate Cancel.
            mSaveButton.IsDefault = true;
            mEventExceptionsCatcher.SetClickEvent(mSaveButton, OkButton_Clicked);

            mCancelButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));
            mCancelButton.IsCancel = true;
            mEventExceptionsCatcher.SetClickEvent(mCancelButton, CancelButton_Clicked);

            mSaveButton.MinWidth = mCancelButton.MinWidth = 100;

            Panel buttonsPanel = EntriesPacker.CreateRightAlignedButtonsPanel();
            buttonsPanel.Margin = AppUiFramework.ControlBuilder.Margin.DialogButtonsMargin;
            AddButtonsToPanel(buttonsPanel, mSaveButton, mCancelButton, null);

            contentPanel.AddChildren(
                tabHeader,
                null,
                mTabView,
                null,
                buttonsPanel);

            Content = contentPanel;
        }

        /// <summary>
        /// The tabs appear in argument order: find, show, visualization, then move detection, and
        /// each view becomes its tab's content.
        /// </summary>
        static TabControl CreateTabView(
            WhatToFindView whatToFindView,
            WhatToShowView whatToShowView,
            VisualizationView visualizationView,
            MoveDetectionView moveDetectionView)
        {
            var tabWhatToFindViewItem = AppUiFramework.ControlBuilder.TabView.
                CreateTabItem(PlasticLocalization.GetString(
                    PlasticLocalization.Name.
                        PendingChangesOptionsTabPageWhatToFindTitle));
            tabWhatToFindViewItem.Content = whatToFindView;

            var tabWhatToShowViewItem = AppUiFramework.ControlBuilder.TabView.
                CreateTabItem(PlasticLocalization.GetString(
                    PlasticLocalization.Name.
                        PendingChangesOptionsTabPageWhatToShowTitle));
            tabWhatToShowViewItem.Content = whatToShowView;

            var tabVisualizationViewItem = AppUiFramework.ControlBuilder.TabView.
                CreateTabItem(PlasticLocalization.GetString(
                    PlasticLocalization.Name.
                        PendingChangesOptionsTabPageVisualizationTitle));
            tabVisualizationViewItem.Content = visualizationView;

            var tabMoveDetectionViewItem = AppUiFramework.ControlBuilder.TabView.
                CreateTabItem(PlasticLocalization.GetString(
                    PlasticLocalization.Name.
                        PendingChangesOptionsTabPageMatchingTitle));
            tabMoveDetectionViewItem.Content = moveDetectionView;

            return AppUiFramework.ControlBuilder.TabView.CreateTabControl(
                tabWhatToFindViewItem,
                tabWhatToShowViewItem,
                tabVisualizationViewItem,
                tabMoveDetectionViewItem);
        }

        private readonly EventExceptionsCatcher mEventExceptionsCatcher =
           new EventExceptionsCatcher();

        const int DIALOG_WIDTH = 600;

        WhatToFindView mWhatToFindView;
        WhatToShowView mWhatToShowView;
        VisualizationView mVisualizationView;
        MoveDetectionView mMoveDetectionView;

        TabControl mTabView;

        Button mSaveButton;
        Button mCancelButton;

        /// <summary>
        /// Set once in the constructor from the stored preferences; IsDirty compares the current
        /// controls against this object.
        /// </summary>
        readonly PendingChangesOptions mInitialOptions;
    }
}
