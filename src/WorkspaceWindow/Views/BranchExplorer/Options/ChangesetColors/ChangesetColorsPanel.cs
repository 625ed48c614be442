/*
 * An options panel that switches between colouring Branch Explorer changesets by user and by
 * replication source. On construction it loads the saved user colours and replication-source
 * colours. It gathers every user SEID that owns a changeset, branch or label, adds those already
 * configured, resolves them to names, and builds both sub-panels with the user panel shown first.
 * As listener for both sub-panels, it updates the in-memory config lists, sometimes saves the
 * workspace configuration, and asks the viewer to refresh. The segmented button group chooses
 * which sub-panel fills the content border, and the owner must call Dispose to unhook the segment
 * handler and dispose the children.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Selection;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework.ControlBuilder;
using AppUiFramework.Controls;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;
using BranchExplorerLayout = Codice.Client.BaseCommands.BranchExplorer.Layout;
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Options.ChangesetColors.ByUser;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Options.ChangesetColors.ByReplicationSource;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Configuration;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Options.ChangesetColors
{
    internal class ChangesetColorsPanel : 
        DockPanel,
        ColorByUserPanel.IListener,
        ColorByReplicationSourcePanel.IListener
    {
        internal ChangesetColorsPanel(
            RepositorySpec repSpec, 
            Window parentWindow,
            BranchExplorerViewer brExViewer,
            WorkspaceUIConfiguration config)
        {
            mBrExViewer = brExViewer;
            mConfig = config;
            // This list object is passed to ColorByUserPanel and the viewer, and the listener
            // callbacks change it in place rather than replacing it.
            mUserColorConfig = BrExUserColorSerializer.LoadConfig();

            mReplicationSourcesColorConfig = LoadChangesetColorsData(brExViewer);

            // Users who already have a configured colour are included even if they no longer own
            // anything in the current tree.
            List<ResolvedUser> availableUsers = GetAvailableUsers(
                brExViewer.ExplorerTree,
                mUserColorConfig);

            // The readonly UI fields are filled through out parameters, because readonly fields
            // can only be assigned while the constructor runs.
            BuildComponents(
                repSpec,
                parentWindow,
                config,
                availableUsers,
                mReplicationSourcesColorConfig,
                out mButtonGroup,
                out mContentPanel,
                out mColorByUserPanel,
                out mColorByReplicationSourcePanel);
        }

        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetSelectedSegmentChangedEvent(
                mButtonGroup,
                ButtonGroup_SelectedSegmentChanged);

            mButtonGroup.Dispose();

            mColorByUserPanel.Dispose();
            mColorByReplicationSourcePanel.Dispose();
        }

        void ColorByUserPanel.IListener.OnBrExUserColorsAdded(List<BrExUserColor> userColors)
        {
            // Order matters: update the shared list first, then refresh the sub-panel with the
            // current ByUser flag, then ask the viewer to repaint with the updated list.
            BrExUserColorSerializer.AddUsersToConfig(userColors, mUserColorConfig);

            mColorByUserPanel.SetData(
                mUserColorConfig,
                mConfig.DisplayOptions.ChangesetColorMode.HasFlag(
                    BranchExplorerLayout.ChangesetColorMode.ByUser));

            mBrExViewer.OnUserColorsChanged(mUserColorConfig);
        }

        void ColorByUserPanel.IListener.OnBrExUserColorDeleted(BrExUserColor userColor)
        {
            BrExUserColorSerializer.DeleteUserFromConfig(userColor, mUserColorConfig);

            mColorByUserPanel.SetData(
                mUserColorConfig,
                mConfig.DisplayOptions.ChangesetColorMode.HasFlag(
                    BranchExplorerLayout.ChangesetColorMode.ByUser));

            mBrExViewer.OnUserColorsChanged(mUserColorConfig);
        }

        void ColorByUserPanel.IListener.OnBrExUserColorChanged(BrExUserColor userColor, bool popupClosed)
        {
            BrExUserColorSerializer.UpdateUserInConfig(userColor, mUserColorConfig);

            // Colour changes can arrive repeatedly while the picker is open; the viewer refreshes
            // on each one, but the workspace configuration is saved only once the popup closes.
            if (popupClosed)
                mConfig.Save(mBrExViewer.GetWorkspaceInfo());

            mBrExViewer.OnUserColorsChanged(mUserColorConfig);
        }

        void ColorByUserPanel.IListener.OnPreferenceChanged(bool isEnabled)
        {
            if (isEnabled)
            {
                // ChangesetColorMode is a set of flags, so OR adds ByUser and AND with the
                // complement clears only ByUser. For example, with ByReplicationSource set,
                // enabling gives ByUser | ByReplicationSource, and disabling again leaves
                // ByReplicationSource.
                mConfig.DisplayOptions.ChangesetColorMode |= 
                    BranchExplorerLayout.ChangesetColorMode.ByUser;
            }
            else
            {
                mConfig.DisplayOptions.ChangesetColorMode &=
                    ~BranchExplorerLayout.ChangesetColorMode.ByUser;
            }

            mConfig.Save(mBrExViewer.GetWorkspaceInfo());

            mBrExViewer.OnUserColorsChanged(mUserColorConfig);
        }

        void ColorByReplicationSourcePanel.IListener.OnReplicationSourceColorChanged(
            BrExReplicationSourceColor replicationSource, bool popupClosed)
        {
            // The entry is written back into the config list only once the popup closes, while the
            // viewer is notified on every change.
            if (popupClosed)
            {
                BrExReplicationSourceColorSerializer.UpdateReplicationSourceInConfig(
                    replicationSource,
                    mReplicationSourcesColorConfig.ConfigReplicationSources);
            }

            mBrExViewer.OnReplicationSourceColorsChanged(
                mReplicationSourcesColorConfig.ConfigReplicationSources);
        }

        void ColorByReplicationSourcePanel.IListener.OnReplicationVisibilityChanged(
            BrExReplicationSourceColor replicationSource)
        {
            // Visibility toggles are written into the config list at once, unlike colour changes.
            BrExReplicationSourceColorSerializer.UpdateReplicationSourceInConfig(
                replicationSource,
                mReplicationSourcesColorConfig.ConfigReplicationSources);

            mBrExViewer.OnReplicationSourceColorsChanged(
                mReplicationSourcesColorConfig.ConfigReplicationSources);
        }

        void ColorByReplicationSourcePanel.IListener.OnPreferenceChanged(bool isEnabled)
        {
            if (isEnabled)
            {
                // Same flag arithmetic as the user preference, here on ByReplicationSource,
                // leaving ByUser untouched.
                mConfig.DisplayOptions.ChangesetColorMode |=
                    BranchExplorerLayout.ChangesetColorMode.ByReplicationSource;
            }
            else
            {
                mConfig.DisplayOptions.ChangesetColorMode &=
                    ~BranchExplorerLayout.ChangesetColorMode.ByReplicationSource;
            }

            mConfig.Save(mBrExViewer.GetWorkspaceInfo());

            mBrExViewer.OnReplicationSourceColorsChanged(
                mReplicationSourcesColorConfig.ConfigReplicationSources);
        }

        void ButtonGroup_SelectedSegmentChanged(object sender, EventArgs e)
        {
            // Segment indices follow the order the labels were added in BuildHeaderPanel, and any
            // other index leaves the current child in place.
            if (mButtonGroup.SelectedSegment == BY_USER_SEGMENT)
            {
                mContentPanel.Child = mColorByUserPanel;
                return;
            }

            if (mButtonGroup.SelectedSegment == BY_REPLICATION_SOURCE_SEGMENT)
            {
                mContentPanel.Child = mColorByReplicationSourcePanel;
            }
        }

        void BuildComponents(
            RepositorySpec repSpec, 
            Window parentWindow,
            WorkspaceUIConfiguration config,
            List<ResolvedUser> availableUsers,
            ReplicationSourcesColorConfig replicationSourcesColorConfig,
            out ButtonGroup buttonGroup, 
            out Border contentPanel,
            out ColorByUserPanel colorByUserPanel,
            out ColorByReplicationSourcePanel colorByReplicationSourcePanel)
        {
            // Builds the header first because it produces the button group returned through the
            // out parameter.
            Control header = BuildHeaderPanel(out buttonGroup);
            Control separator = Separators.CreateHorizontalSeparator();

            contentPanel = new Border();

            this.AddChildren(
                new Control[] { header, separator },
                null,
                contentPanel,
                null,
                null);

            // mUserColorConfig is already assigned, since the constructor loads it before calling
            // this method, and this panel is passed as the sub-panel's listener.
            colorByUserPanel = new ColorByUserPanel(
                repSpec,
                parentWindow,
                this,
                availableUsers,
                mUserColorConfig,
                config.DisplayOptions.ChangesetColorMode.HasFlag(
                    BranchExplorerLayout.ChangesetColorMode.ByUser));

            colorByReplicationSourcePanel = new ColorByReplicationSourcePanel(
                repSpec,
                this,
                replicationSourcesColorConfig,
                config.DisplayOptions.ChangesetColorMode.HasFlag(
                    BranchExplorerLayout.ChangesetColorMode.ByReplicationSource));

            // Shows the user panel first, matching the segment preselected in BuildHeaderPanel.
            contentPanel.Child = colorByUserPanel;
        }

        Control BuildHeaderPanel(out ButtonGroup buttonGroup)
        {
            buttonGroup = ButtonGroups.CreateButtonGroup();

            buttonGroup.Margin = new Thickness(0, 5);

            buttonGroup.AddSegments(
                PlasticLocalization.GetString(PlasticLocalization.Name.ColorChangesetBranchUser),
                PlasticLocalization.GetString(PlasticLocalization.Name.ColorChangesetReplicationSource));

            buttonGroup.HorizontalAlignment = HorizontalAlignment.Center;
            buttonGroup.SetButtonsMinHeight(0);

            buttonGroup.SetFontSize(ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.ButtonGroup));

            // The initial segment is set before the handler is attached, so the handler does not
            // run while the content panel has not been built yet.
            buttonGroup.SelectedSegment = BY_USER_SEGMENT;

            mEventExceptionsCatcher.SetSelectedSegmentChangedEvent(
                buttonGroup,
                ButtonGroup_SelectedSegmentChanged);

            return buttonGroup;
        }

        /// <summary>
        /// Combines the replication sources found in the tree with the saved source colours into
        /// one config object.
        /// </summary>
        static ReplicationSourcesColorConfig LoadChangesetColorsData(
            BranchExplorerViewer brExViewer)
        {
            List<RepositorySpec> replicationSpecs = brExViewer.ExplorerTree.GetReplicationSources();

            List<BrExReplicationSourceColor> replicationSourcesColors =
                BrExReplicationSourceColorSerializer.Load();

            return ReplicationSourcesColorConfig.Build(
                replicationSpecs,
                replicationSourcesColors,
                BrExReplicationSourceColor.FromRepSpec);
        }

        static List<ResolvedUser> GetAvailableUsers(
            Codice.Client.BaseCommands.BranchExplorer.ExplorerTree.BrExTree brExTree,
            List<BrExUserColor> userColorsConfig)
        {
            // A set is used so that repeated owners are dropped according to SEID equality before
            // names are resolved.
            HashSet<SEID> seidsSet = new HashSet<SEID>();

            foreach (Codice.Client.BaseCommands.BranchExplorer.BrExChangeset changeset in
                    brExTree.GetChangesetsSortedByDate())
            {
                // Owners that are null or have empty Data are skipped here and in the next two
                // loops, as are config entries with empty SeidData below.
                if (changeset.Owner == null)
                    continue;

                if (string.IsNullOrEmpty(changeset.Owner.Data))
                    continue;

                seidsSet.Add(changeset.Owner);
            }

            foreach (Codice.Client.BaseCommands.BranchExplorer.BrExBranch branch in
                    brExTree.GetBranches())
            {
                if (branch.Owner == null)
                    continue;

                if (string.IsNullOrEmpty(branch.Owner.Data))
                    continue;

                seidsSet.Add(branch.Owner);
            }

            foreach (Codice.Client.BaseCommands.BranchExplorer.BrExLabel label in
                    brExTree.GetLabels())
            {
                if (label.Owner == null)
                    continue;

                if (string.IsNullOrEmpty(label.Owner.Data))
                    continue;

                seidsSet.Add(label.Owner);
            }

            foreach (BrExUserColor userColor in userColorsConfig)
            {
                if (string.IsNullOrEmpty(userColor.SeidData))
                    continue;

                seidsSet.Add(new Codice.CM.Common.SEID(userColor.SeidData, false));
            }

            // Resolves all collected SEIDs to users in a single call against the main repository's
            // server.
            return PlasticGui.Plastic.API.GetUserNames(
                brExTree.GetMainRepInfo().Server, seidsSet.ToList());
        }

        readonly ButtonGroup mButtonGroup;
        readonly Border mContentPanel;
        readonly ColorByUserPanel mColorByUserPanel;
        readonly ColorByReplicationSourcePanel mColorByReplicationSourcePanel;

        readonly BranchExplorerViewer mBrExViewer;
        readonly WorkspaceUIConfiguration mConfig;
        readonly List<BrExUserColor> mUserColorConfig;
        readonly ReplicationSourcesColorConfig mReplicationSourcesColorConfig;

        /// <summary>
        /// These indices match the order of the segments added in BuildHeaderPanel.
        /// </summary>
        const int BY_USER_SEGMENT = 0;
        const int BY_REPLICATION_SOURCE_SEGMENT = 1;

        readonly AppUiFramework.Exceptions.EventExceptionsCatcher mEventExceptionsCatcher =
            new AppUiFramework.Exceptions.EventExceptionsCatcher();
    }
}
