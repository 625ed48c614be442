/*
 * The two static entry points build the dialog for an object spec or a path spec and show it
 * modally through ShowAsync. ShowAsync disposes the dialog afterwards and sends any exception to
 * the global handler. The constructor builds the controls and starts LoadPermissions, which
 * fetches entries in the background and adds one PermissionPanel for each. The panels call back
 * into this dialog to collapse and move focus, and the user/group popup toggles members through
 * it. OK collects every panel's checked boxes and saves them in the background, and the dialog
 * closes only when that succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;

using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.CM.Common;

using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow.Security;

namespace PlasticAvalonia.WorkspaceWindow.Security
{
    /// <summary>
    /// Edits the permissions of a repository object (branch, label, attribute) or of a path: a
    /// panel per user or group with the permissions allowed and denied to it. For a path, the
    /// branch group the permissions apply to is edited too.
    /// </summary>
    internal class PermissionsDialog :
        PlasticDialog,
        IPermissionsPanel,
        SelectUserGroupPopup.IListener,
        IDisposable
    {
        internal Button OkButton { get { return mOkButton; } }
        internal List<PermissionPanel> Panels { get { return mPanels; } }

        /// <summary>
        /// The object's string is the displayed name. No workspace or secured path is passed, so no
        /// branch group line is built.
        /// </summary>
        internal static Task ShowPermissions(
            RepositorySpec repSpec,
            RepObjectInfo repObject,
            string server,
            GuiHelpEvents guiHelpEvents,
            Window window,
            GuiMessage.IGuiMessage guiMessage)
        {
            return ShowAsync(new PermissionsDialog(
                repSpec, PermissionsOperations.GetObjectSpec(repObject), repObject.ToString(),
                server, null, null, guiHelpEvents, guiMessage), window);
        }

        /// <summary>
        /// The path serves as both the displayed name and the secured path, which makes
        /// BuildComponents add the branch group controls. The server comes from the repository
        /// spec.
        /// </summary>
        internal static Task ShowPathPermissions(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            string path,
            GuiHelpEvents guiHelpEvents,
            Window window,
            GuiMessage.IGuiMessage guiMessage)
        {
            return ShowAsync(new PermissionsDialog(
                repSpec, PermissionsOperations.GetPathSpec(path), path,
                repSpec.Server, wkInfo, path, guiHelpEvents, guiMessage), window);
        }

        /// <summary>
        /// The using block disposes the dialog after it closes, which detaches its handlers and
        /// those of its panels. Exceptions raised while showing or disposing go to
        /// ExceptionsHandler rather than faulting the returned task.
        /// </summary>
        static async Task ShowAsync(PermissionsDialog dialog, Window window)
        {
            try
            {
                using (dialog)
                    await dialog.ShowDialog<DialogResult>(window);
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        PermissionsDialog(
            RepositorySpec repSpec,
            string objectSpec,
            string objectName,
            string server,
            WorkspaceInfo wkInfo,
            string securedPath,
            GuiHelpEvents guiHelpEvents,
            GuiMessage.IGuiMessage guiMessage)
        {
            mRepSpec = repSpec;
            mObjectSpec = objectSpec;
            mServer = server;
            mWkInfo = wkInfo;
            mSecuredPath = securedPath;
            mGuiHelpEvents = guiHelpEvents;
            mGuiMessage = guiMessage;

            Title = PlasticLocalization.GetString(PlasticLocalization.Name.PermissionsTitle, objectName);
            Width = DIALOG_WIDTH;

            // BuildComponents must run first. It creates mSecuredPathsViewLogic and the branch
            // group text block, which LoadPermissions checks and fills.
            BuildComponents(objectName);
            LoadPermissions();
        }

        void IDisposable.Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mOkButton, OkButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mCancelButton, CancelButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mAddButton, AddButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mRemoveButton, RemoveButton_Click);

            // The branch group button exists only for path permissions, so it may be null here.
            if (mEditBranchGroupButton != null)
                mEventExceptionsCatcher.UnsetClickEvent(mEditBranchGroupButton, EditBranchGroupButton_Click);

            foreach (PermissionPanel panel in mPanels)
                panel.Dispose();

            mUserGroupPopup.Dispose();
        }

        void IPermissionsPanel.CollapseAllPanels()
        {
            foreach (PermissionPanel panel in mPanels)
                panel.Collapse();
        }

        void IPermissionsPanel.MoveToPrevious(PermissionPanel permissionPanel)
        {
            // IndexOf returns -1 for a panel not in the list. The index > 0 test skips that case
            // and also the first panel, which has no previous panel.
            int index = mPanels.IndexOf(permissionPanel);

            if (index > 0)
                mPanels[index - 1].SetFocus();
        }

        void IPermissionsPanel.MoveToNext(PermissionPanel permissionPanel)
        {
            int index = mPanels.IndexOf(permissionPanel);

            // index >= 0 excludes unknown panels, and the upper bound stops at the last panel. For
            // example, with 3 panels, index 2 does nothing.
            if (index >= 0 && index < mPanels.Count - 1)
                mPanels[index + 1].SetFocus();
        }

        void SelectUserGroupPopup.IListener.OnUserToggled(SEID user, bool isSelected)
        {
            // The toggled id becomes a SecurityMember so it can be matched against the panels'
            // members with Equals. The two checks keep one panel per member: selecting a member
            // already shown, or unselecting one not shown, does nothing.
            SecurityMember member = new SecurityMember(user.Data, user.IsGroup);
            PermissionPanel panel = mPanels.FirstOrDefault(p => p.Member.Equals(member));

            if (isSelected && panel == null)
            {
                // A newly added member is expanded right away so its permissions can be set.
                AddPanel(new PermissionEntry { Member = member }).Expand();
                return;
            }

            if (!isSelected && panel != null)
                RemovePanel(panel);
        }

        void AddButton_Click(object sender, EventArgs e)
        {
            // The popup receives the members already shown, as ids built from name and group flag,
            // before the attached flyout opens.
            mUserGroupPopup.OnPopupOpened(mPanels.Select(p => new SEID(p.Member.Name, p.Member.IsGroup)));
            FlyoutBase.ShowAttachedFlyout(mAddButton);
        }

        void RemoveButton_Click(object sender, EventArgs e)
        {
            // ToList copies the list first because RemovePanel changes mPanels during the loop.
            // Every expanded panel is removed, and there can be several, since members added
            // through the popup are each expanded without collapsing the others.
            foreach (PermissionPanel panel in mPanels.Where(p => p.IsExpanded).ToList())
                RemovePanel(panel);
        }

        void EditBranchGroupButton_Click(object sender, EventArgs e)
        {
            // This relies on the secured path that LoadPermissions registered. First throws when
            // no path matches.
            SecuredPathInfo securedPath = mSecuredPathsViewLogic.GetSecuredPaths()
                .First(p => p.Path == mSecuredPath);

            SecuredPathsViewLogic.EditBranchGroupDialogResult result = EditBranchGroupDialog.Show(
                mSecuredPathsViewLogic,
                mWkInfo,
                PlasticGui.Plastic.API.GetRepositoryInfo(mRepSpec),
                securedPath,
                mGuiHelpEvents,
                this);

            // The edit dialog's result is applied to the secured path, and the label is rebuilt
            // from its new branch count.
            mSecuredPathsViewLogic.ApplyBranchGroup(securedPath, result);
            UpdateBranchGroupText(securedPath);
        }

        void OkButton_Click(object sender, EventArgs e)
        {
            // Entries are collected on the UI thread, where the check boxes can be read, and only
            // the plain list goes to the background call. Panels with nothing checked are sent
            // too.
            List<PermissionEntry> entries = mPanels.Select(p => new PermissionEntry
            {
                Member = p.Member,
                Allowed = p.GetAllowed(),
                Denied = p.GetDenied()
            }).ToList();

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    PermissionsOperations.SetPermissions(mRepSpec, mObjectSpec, entries);
                },
                /*afterOperationDelegate*/ delegate
                {
                    // On failure the message is shown and the dialog stays open with its edits, so
                    // the user can retry or cancel.
                    if (waiter.Exception != null)
                    {
                        mGuiMessage.ShowMessage(Title, waiter.Exception.Message, GuiMessage.GuiMessageType.Critical);
                        return;
                    }

                    Close(DialogResult.Ok);
                });
        }

        void CancelButton_Click(object sender, EventArgs e)
        {
            Close(DialogResult.Cancel);
        }

        void LoadPermissions()
        {
            // Both locals are filled on the background thread and read in the completion delegate.
            List<PermissionEntry> entries = null;
            SecuredPathInfo securedPath = null;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    entries = PermissionsOperations.GetPermissions(mRepSpec, mObjectSpec);

                    // mSecuredPathsViewLogic exists only for path permissions. For objects the
                    // work stops after fetching entries, and securedPath stays null.
                    if (mSecuredPathsViewLogic == null)
                        return;

                    // The path is registered as a secured path before it is looked up by exact
                    // path string.
                    mSecuredPathsViewLogic.AddSecuredPath(mSecuredPath);
                    securedPath = mSecuredPathsViewLogic.GetSecuredPaths().First(p => p.Path == mSecuredPath);
                },
                /*afterOperationDelegate*/ delegate
                {
                    // If loading fails, no panels are added and the branch group text stays empty.
                    if (waiter.Exception != null)
                    {
                        mGuiMessage.ShowMessage(Title, waiter.Exception.Message, GuiMessage.GuiMessageType.Critical);
                        return;
                    }

                    foreach (PermissionEntry entry in entries)
                        AddPanel(entry);

                    if (securedPath != null)
                        UpdateBranchGroupText(securedPath);
                });
        }

        PermissionPanel AddPanel(PermissionEntry entry)
        {
            // Every panel lists the full set of permission names. The entry's Allowed and Denied
            // only decide which boxes start checked.
            PermissionPanel panel = new PermissionPanel(
                this, entry.Member, PermissionsOperations.GetPermissionNames(), entry.Allowed, entry.Denied);

            mPanels.Add(panel);
            mPanelsBox.Children.Add(panel);
            return panel;
        }

        void RemovePanel(PermissionPanel panel)
        {
            // The panel is disposed before removal so its header handlers are detached. It then
            // leaves both the list used for navigation and the visible stack.
            panel.Dispose();
            mPanels.Remove(panel);
            mPanelsBox.Children.Remove(panel);
        }

        void UpdateBranchGroupText(SecuredPathInfo securedPath)
        {
            // The text carries the number of branch ids in the group, so a group of 3 branches
            // passes 3.
            mBranchGroupTextBlock.Text = PlasticLocalization.GetString(
                PlasticLocalization.Name.PermissionsBranchGroup, securedPath.BranchIds.Count);
        }

        void BuildComponents(string objectName)
        {
            SetTitle(Title);
            SetExplanation(PlasticLocalization.GetString(
                PlasticLocalization.Name.PermissionsExplanation, objectName));

            // The popup gets this dialog as its listener, so member toggles come back to
            // OnUserToggled.
            mUserGroupPopup = new SelectUserGroupPopup(mServer, this);

            mAddButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.PermissionsAddMember));
            // The popup lives in a flyout attached to the Add button, which AddButton_Click opens
            // with ShowAttachedFlyout.
            FlyoutBase.SetAttachedFlyout(mAddButton, new Flyout { Content = mUserGroupPopup });
            mEventExceptionsCatcher.SetClickEvent(mAddButton, AddButton_Click);

            mRemoveButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.PermissionsRemoveMember));
            mEventExceptionsCatcher.SetClickEvent(mRemoveButton, RemoveButton_Click);

            mPanelsBox = new StackPanel { Spacing = 2 };
            // The panels scroll inside a fixed-height area, so the dialog keeps its size as
            // members are added.
            ScrollViewer scrollViewer = new ScrollViewer { Content = mPanelsBox, Height = PANELS_HEIGHT };

            List<Control> components = new List<Control>
            {
                EntriesPacker.CreateHPanel(5, mAddButton, mRemoveButton),
                scrollViewer
            };

            // mSecuredPath is set only by ShowPathPermissions, so the branch group logic, text and
            // button exist only for paths.
            if (mSecuredPath != null)
            {
                mSecuredPathsViewLogic = new SecuredPathsViewLogic(mRepSpec);
                mBranchGroupTextBlock = TextBlocks.CreateTextBlock(string.Empty);
                mBranchGroupTextBlock.VerticalAlignment = VerticalAlignment.Center;

                mEditBranchGroupButton = Buttons.CreateButton(
                    PlasticLocalization.GetString(PlasticLocalization.Name.PermissionsEditBranchGroup));
                mEventExceptionsCatcher.SetClickEvent(mEditBranchGroupButton, EditBranchGroupButton_Click);

                components.Add(EntriesPacker.CreateHPanel(5, mBranchGroupTextBlock, mEditBranchGroupButton));
            }

            AddComponents(components.ToArray());

            mOkButton = Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.OkButton));
            mOkButton.IsDefault = true;
            mEventExceptionsCatcher.SetClickEvent(mOkButton, OkButton_Click);

            mCancelButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));
            mCancelButton.IsCancel = true;
            mEventExceptionsCatcher.SetClickEvent(mCancelButton, CancelButton_Click);

            AddButtons(mOkButton, mCancelButton);
        }

        Button mAddButton;
        Button mRemoveButton;
        Button mEditBranchGroupButton;
        Button mOkButton;
        Button mCancelButton;
        StackPanel mPanelsBox;
        TextBlock mBranchGroupTextBlock;
        SelectUserGroupPopup mUserGroupPopup;
        SecuredPathsViewLogic mSecuredPathsViewLogic;

        readonly List<PermissionPanel> mPanels = new List<PermissionPanel>();
        readonly RepositorySpec mRepSpec;
        readonly string mObjectSpec;
        readonly string mServer;
        readonly WorkspaceInfo mWkInfo;
        readonly string mSecuredPath;
        readonly GuiHelpEvents mGuiHelpEvents;
        readonly GuiMessage.IGuiMessage mGuiMessage;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        const int DIALOG_WIDTH = 600;
        const int PANELS_HEIGHT = 300;
    }
}
