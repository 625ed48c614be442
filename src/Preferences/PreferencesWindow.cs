/*
 * A dialog with three pages of checkboxes, shown one at a time through the toolbar's tab callback.
 * The constructor builds the controls, loads the current values from the GUI and client
 * configuration, then selects the starting tab, which is what leaves exactly one page visible. OK
 * copies every checkbox back into both configurations and saves them; Cancel and closing write
 * nothing. It can be shown modally over a parent or as a window on its own.
 */
using System;
using System.Threading.Tasks;

using Avalonia.Controls;

using AppUiFramework;
using AppUiFramework.Exceptions;
using Codice.Client.Common;
using Codice.Client.Common.WebApi;
using PlasticGui;

using PlasticAvalonia.Preferences.IssueTrackers;

namespace PlasticAvalonia.Preferences
{
    /// <summary>
    /// The client's preferences, a page per tab: diff and merge, comments and shelves. OK saves
    /// every page's settings; Cancel leaves them as they were.
    /// </summary>
    internal class PreferencesWindow : PlasticDialog
    {
        internal interface IWindowHandler
        {
            void LaunchPreferencesWindowInFirstActiveWindow(PreferencesToolbarArea.TabItem tabToSelect);
            void RestartApp();
        }

        internal PreferencesToolbarArea ToolbarArea { get { return mToolbarArea; } }
        internal CheckBox ServerSideMergeCheckBox { get { return mServerSideMergeCheckBox; } }
        internal CheckBox EmptyCommentWarningCheckBox { get { return mEmptyCommentWarningCheckBox; } }
        internal CheckBox EmptyShelveCommentWarningCheckBox { get { return mEmptyShelveCommentWarningCheckBox; } }
        internal CheckBox ShowShelvesViewCheckBox { get { return mShowShelvesViewCheckBox; } }
        internal Button OkButton { get { return mOkButton; } }
        internal Button CancelButton { get { return mCancelButton; } }

        /// <summary>
        /// Opened from the command line, with no window of the client behind it.
        /// </summary>
        internal static void ShowWindow(IPlasticWebRestApi restApi, PlasticFlavor flavor)
        {
            // Always opens on the diff and merge page, with no issue tracker listener.
            PreferencesWindow window = new PreferencesWindow(PreferencesToolbarArea.TabItem.DiffAndMerge, null);
            window.Show();
        }

        internal static async Task ShowAsync(
            IPlasticWebRestApi restApi,
            PlasticFlavor flavor,
            PreferencesToolbarArea.TabItem tabToSelect,
            Window parentWindow,
            IWindowHandler windowHandler,
            IssueTrackersView.IIssueTrackerExtensionListener issueTrackerExtensionListener)
        {
            PreferencesWindow window = new PreferencesWindow(tabToSelect, issueTrackerExtensionListener);

            // With no parent there is nothing to be modal over, so the window opens modeless and
            // the task completes at once instead of when the window closes.
            if (parentWindow == null)
            {
                window.Show();
                return;
            }

            // The result is discarded because OK has already saved before it closes the dialog.
            await window.ShowDialog<DialogResult>(parentWindow);
        }

        PreferencesWindow(
            PreferencesToolbarArea.TabItem tabToSelect,
            IssueTrackersView.IIssueTrackerExtensionListener issueTrackerExtensionListener)
        {
            mIssueTrackerExtensionListener = issueTrackerExtensionListener;

            Title = PlasticLocalization.GetString(PlasticLocalization.Name.PlasticPreferences);
            Width = 600;

            BuildComponents();
            LoadSettings();

            // Must come after BuildComponents because SelectTab calls ShowPage, which uses the
            // page panels; until this call all three pages are visible.
            mToolbarArea.SelectTab(tabToSelect);
        }

        void OkButton_Click(object sender, EventArgs e)
        {
            SaveSettings();
            Close(DialogResult.Ok);
        }

        void CancelButton_Click(object sender, EventArgs e)
        {
            Close(DialogResult.Cancel);
        }

        /// <summary>
        /// The three comparisons test different values, so exactly one page is visible for any tab.
        /// </summary>
        void ShowPage(PreferencesToolbarArea.TabItem tab)
        {
            mDiffAndMergePage.IsVisible = tab == PreferencesToolbarArea.TabItem.DiffAndMerge;
            mCommentsPage.IsVisible = tab == PreferencesToolbarArea.TabItem.CommentsOptions;
            mShelvesPage.IsVisible = tab == PreferencesToolbarArea.TabItem.ShelvesOptions;
        }

        void LoadSettings()
        {
            // Server-side merge comes from the client configuration and the rest from the GUI
            // configuration, the same split SaveSettings writes back.
            PlasticGuiConfigData guiConfig = PlasticGuiConfig.Get().Configuration;

            mServerSideMergeCheckBox.IsChecked = ClientConfig.Get().GetClientConfigData().IsServerSideMergeEnabled();
            mEmptyCommentWarningCheckBox.IsChecked = guiConfig.ShowEmptyCommentWarning;
            mEmptyShelveCommentWarningCheckBox.IsChecked = guiConfig.ShowEmptyShelveCommentWarning;
            mShowShelvesViewCheckBox.IsChecked = guiConfig.ShowShelvesView;
        }

        void SaveSettings()
        {
            PlasticGuiConfig guiConfig = PlasticGuiConfig.Get();
            // IsChecked is a nullable bool; == true turns an unset state into false.
            guiConfig.Configuration.ShowEmptyCommentWarning = mEmptyCommentWarningCheckBox.IsChecked == true;
            guiConfig.Configuration.ShowEmptyShelveCommentWarning = mEmptyShelveCommentWarningCheckBox.IsChecked == true;
            guiConfig.Configuration.ShowShelvesView = mShowShelvesViewCheckBox.IsChecked == true;
            // The GUI configuration is saved first; if this throws, the client configuration is
            // not saved and Close is never reached, so the window stays open.
            guiConfig.Save();

            ClientConfig clientConfig = ClientConfig.Get();
            ClientConfigData clientData = clientConfig.GetClientConfigData();
            // Only this one field is changed on the client data before it is saved.
            clientData.ServerSideMergeEnabled = mServerSideMergeCheckBox.IsChecked == true;
            clientConfig.Save(clientData);
        }

        void BuildComponents()
        {
            SetTitle(PlasticLocalization.GetString(PlasticLocalization.Name.PlasticPreferences));

            // ShowPage is passed in as the callback but runs only when SelectTab is called, after
            // the pages below exist.
            mToolbarArea = new PreferencesToolbarArea(ShowPage);

            mServerSideMergeCheckBox = CreateCheckBox(PlasticLocalization.Name.PreferencesServerSideMerge);
            mEmptyCommentWarningCheckBox = CreateCheckBox(PlasticLocalization.Name.PreferencesEmptyCommentWarning);
            mEmptyShelveCommentWarningCheckBox = CreateCheckBox(PlasticLocalization.Name.PreferencesEmptyShelveCommentWarning);
            mShowShelvesViewCheckBox = CreateCheckBox(PlasticLocalization.Name.PreferencesShowShelvesView);

            mDiffAndMergePage = EntriesPacker.CreateVPanel(mServerSideMergeCheckBox);
            mCommentsPage = EntriesPacker.CreateVPanel(mEmptyCommentWarningCheckBox);
            // The shelves page holds two checkboxes and the other pages one each.
            mShelvesPage = EntriesPacker.CreateVPanel(mEmptyShelveCommentWarningCheckBox, mShowShelvesViewCheckBox);

            // All pages are added at once; their visibility, not their presence, decides which one
            // shows.
            AddComponents(mToolbarArea, mDiffAndMergePage, mCommentsPage, mShelvesPage);

            mOkButton = ControlBuilder.Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.OkButton));
            // IsDefault lets Enter trigger OK, and IsCancel below lets Escape trigger Cancel,
            // through the same handlers as a click.
            mOkButton.IsDefault = true;
            mEventExceptionsCatcher.SetClickEvent(mOkButton, OkButton_Click);

            mCancelButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));
            mCancelButton.IsCancel = true;
            mEventExceptionsCatcher.SetClickEvent(mCancelButton, CancelButton_Click);

            AddButtons(mOkButton, mCancelButton);
        }

        static CheckBox CreateCheckBox(PlasticLocalization.Name text)
        {
            CheckBox result = new CheckBox();
            result.Content = PlasticLocalization.GetString(text);
            return result;
        }

        PreferencesToolbarArea mToolbarArea;
        Panel mDiffAndMergePage;
        Panel mCommentsPage;
        Panel mShelvesPage;
        CheckBox mServerSideMergeCheckBox;
        CheckBox mEmptyCommentWarningCheckBox;
        CheckBox mEmptyShelveCommentWarningCheckBox;
        CheckBox mShowShelvesViewCheckBox;
        Button mOkButton;
        Button mCancelButton;

        readonly IssueTrackersView.IIssueTrackerExtensionListener mIssueTrackerExtensionListener;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
