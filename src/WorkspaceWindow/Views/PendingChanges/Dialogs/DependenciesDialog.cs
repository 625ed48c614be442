/*
 * Shows a modal dialog that lists the change dependencies of the pending changes as a tree and
 * asks whether to go ahead with an operation that must include them. The static
 * IncludeDependencies entry point builds the dialog, blocks until it closes and turns the result
 * into a yes/no answer. The constructor builds the controls and only then fills the tree, and
 * Dispose unhooks the click handlers registered during building.
 */
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.DataGrid;
using AppUiFramework.DataGrid.Tree;
using AppUiFramework.Exceptions;

using Codice.Client.BaseCommands;
using Codice.CM.Common;

using PlasticGui;
using PlasticGui.WorkspaceWindow.PendingChanges;

namespace PlasticAvalonia.WorkspaceWindow.Views.PendingChanges.Dialogs
{
    internal class DependenciesDialog : PlasticDialog, IDisposable
    {
        internal Button OkButton { get { return mOkButton; } }
        internal Button CancelButton { get { return mCancelButton; } }

        /// <summary>
        /// Returns true only when the dialog's result equals DialogResult.Ok. Cancel or any other
        /// result gives false. The using block disposes the dialog once ShowDialogSync returns,
        /// which releases the tree and detaches the button handlers.
        /// </summary>
        internal static bool IncludeDependencies(
            WorkspaceInfo wkInfo,
            Window window,
            IList<ChangeDependencies> dependencies,
            string operation)
        {
            using (DependenciesDialog dlg = new DependenciesDialog(wkInfo, dependencies, operation))
            {
                DialogResult dialogResult = dlg.ShowDialogSync<DialogResult>(window);
                return dialogResult == DialogResult.Ok;
            }
        }

        /// <summary>
        /// Each UnsetClickEvent here mirrors a SetClickEvent in BuildComponents on the same catcher
        /// instance, so any new button handler needs a matching line here.
        /// </summary>
        void IDisposable.Dispose()
        {
            mDependenciesTree.Dispose();
            mEventExceptionsCatcher.UnsetClickEvent(
                mOkButton, OkButton_Clicked);
            mEventExceptionsCatcher.UnsetClickEvent(
                mCancelButton, CancelButton_Clicked);
        }

        /// <summary>
        /// BuildComponents must run before FillItemsAndSelectRows because it is what creates
        /// mDependenciesTree. The flat dependency list is turned into tree nodes by
        /// DependencyTree.Build.
        /// </summary>
        private DependenciesDialog(
            WorkspaceInfo wkInfo,
            IList<ChangeDependencies> dependencies,
            string operation)
        {
            Title = PlasticLocalization.GetString(
                PlasticLocalization.Name.DependenciesDialogTitle);
            Width = DIALOG_WIDTH;

            BuildComponents(wkInfo.ClientPath, operation);

            mDependenciesTree.FillItemsAndSelectRows(
                DependencyTree.Build(dependencies),
                null,
                null);
        }

        /// <summary>
        /// Unlike Cancel, OK closes through the IPlasticDialogCloser interface instead of passing a
        /// DialogResult to Close directly.
        /// </summary>
        private void OkButton_Clicked(object sender, EventArgs e)
        {
            ((IPlasticDialogCloser)this).CloseDialog();
        }

        private void CancelButton_Clicked(object sender, EventArgs e)
        {
            Close(DialogResult.Cancel);
        }

        private void BuildComponents(string wkPath, string operation)
        {
            SetTitle(PlasticLocalization.GetString(
                PlasticLocalization.Name.DependenciesDialogTitle));
            SetExplanation(PlasticLocalization.GetString(
                PlasticLocalization.Name.DependenciesDialogExplanation,
                operation));

            // The workspace path is handed to the render, search and column-comparer builders, so
            // cells, filtering and sorting all work from that path. Only single-row selection is
            // allowed.
            mDependenciesTree = new PlasticTree<DependencyNode>(
                DependenciesTreeDefinition.BuildColumns(),
                DependenciesTreeDefinition.BuildCellRenderFunction(wkPath),
                DependenciesTreeDefinition.BuildSearchValueFunction(wkPath),
                TreeOperations.BuildExpandAllFunction(),
                null,
                null,
                EqualityComparer<IPlasticTreeNode>.Default,
                DependenciesTreeDefinition.BuildColumnComparers(wkPath),
                SelectionType.Single,
                PlasticLocalization.GetString(PlasticLocalization.Name.TreeEmptyLabel),
                true,
                "DependenciesTree",
                new Thickness(1),
                null,
                null);

            mDependenciesTree.Tree.Height = TREE_AREA_HEIGHT;

            AddComponents(mDependenciesTree.Tree);

            // The OK caption is the operation text itself, so the button names the action being
            // confirmed.
            mOkButton = Buttons.CreatePrimaryButton(operation);
            mOkButton.IsDefault = true;
            mEventExceptionsCatcher.SetClickEvent(
                mOkButton, OkButton_Clicked);

            mCancelButton = Buttons.CreateButton(PlasticLocalization.GetString(
                PlasticLocalization.Name.NoButton));
            // IsDefault and IsCancel map Enter to OK and Escape to the "No" button.
            mCancelButton.IsCancel = true;
            mEventExceptionsCatcher.SetClickEvent(
                mCancelButton, CancelButton_Clicked);

            AddButtons(mOkButton, mCancelButton);
        }

        PlasticTree<DependencyNode> mDependenciesTree;
        Button mOkButton;
        Button mCancelButton;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        const int DIALOG_WIDTH = 750;
        const int TREE_AREA_HEIGHT = 200;
    }
}
