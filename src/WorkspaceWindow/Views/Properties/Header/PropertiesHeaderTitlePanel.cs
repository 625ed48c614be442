/*
 * Shows the selected object's kind and name in a single RepObjectLinkLabel and reacts to clicks on
 * it. The panel keeps the current repository spec and object in fields; the link's callbacks read
 * them when they run, so later updates take effect without rebuilding the label. A click
 * dispatches on the object's type to ILaunchDiffs, and GetObjectSpec builds a textual spec from
 * the same object and repository. UpdateSelectedObject stores the object before drawing it, so the
 * link, the click and the spec always agree on one object.
 */
using System;
using System.Globalization;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;

using AppUiFramework.Theme;

using Codice.CM.Common;

using PlasticGui;
using PlasticGui.WorkspaceWindow.BranchExplorer;

namespace PlasticAvalonia.WorkspaceWindow.Views.Properties.Header
{
    /// <summary>
    /// The title of the properties header: the kind and name of the object, as a link that opens
    /// the diffs of the branch or changeset (a label opens those of its changeset).
    /// </summary>
    internal class PropertiesHeaderTitlePanel : DockPanel, IDisposable
    {
        /// <summary>
        /// May be null; a click then does nothing.
        /// </summary>
        internal interface ILaunchDiffs
        {
            void LaunchBranchDiffs(BranchInfo branchInfo);
            void LaunchChangesetDiffs(long changesetId);
        }

        /// <summary>
        /// Exposed so callers can reach the link label and its text block.
        /// </summary>
        internal RepObjectLinkLabel ObjectLink { get { return mObjectLink; } }

        internal PropertiesHeaderTitlePanel(
            RepositorySpec repSpec, ILaunchDiffs launchDiffs, bool bIsObjectLinkClickable)
        {
            mRepSpec = repSpec;
            mLaunchDiffs = launchDiffs;

            // GetObjectSpec is passed for both spec callbacks; each call reads the fields as they
            // are at that time.
            mObjectLink = new RepObjectLinkLabel(
                ObjectLink_Click, GetObjectSpec, GetObjectSpec, bIsObjectLinkClickable);
            // A zero margin, since the panel itself sits inside the header's text area.
            SetTitleTextBlockStyle(mObjectLink.TextBlock, new Thickness(0));
            Children.Add(mObjectLink);
        }

        /// <summary>
        /// The look of a details header's title, shared with the other headers of the details pane.
        /// </summary>
        internal static void SetTitleTextBlockStyle(TextBlock textBlock, Thickness margin)
        {
            // Semi-bold at the theme's medium size; the margin is left to each caller.
            textBlock.FontWeight = FontWeight.SemiBold;
            textBlock.FontSize = ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.Medium);
            textBlock.Margin = margin;
        }

        /// <summary>
        /// Only stored; the shown text does not change, and the new spec is used the next time
        /// GetObjectSpec runs.
        /// </summary>
        internal void UpdateRepositorySpec(RepositorySpec repSpec)
        {
            mRepSpec = repSpec;
        }

        internal void UpdateSelectedObject(RepObjectInfo repObject)
        {
            // Stored before the null check, so a cleared panel also forgets the object and clicks
            // stop launching diffs.
            mRepObject = repObject;

            if (repObject == null)
            {
                // Both the inlines and the plain text are emptied, so nothing of the previous
                // title remains however it was set.
                mObjectLink.TextBlock.Inlines.Clear();
                mObjectLink.Text = string.Empty;
                return;
            }

            // The kind from GetKind is the prefix and the object's name follows; for a type
            // GetKind does not know, the prefix is empty.
            mObjectLink.SetTextWithPrefix(GetKind(repObject), RepObjectPropertiesView.GetName(repObject));
        }

        public void Dispose()
        {
            mObjectLink.Dispose();
        }

        /// <summary>
        /// Checked in order branch, changeset, label; any other object type falls through with no
        /// launch. A label launches the diffs of the changeset it points to.
        /// </summary>
        void ObjectLink_Click(object sender, RoutedEventArgs e)
        {
            if (mLaunchDiffs == null || mRepObject == null)
                return;

            if (mRepObject is BranchInfo)
            {
                mLaunchDiffs.LaunchBranchDiffs((BranchInfo)mRepObject);
                return;
            }

            if (mRepObject is ChangesetInfo)
            {
                mLaunchDiffs.LaunchChangesetDiffs(((ChangesetInfo)mRepObject).ChangesetId);
                return;
            }

            if (mRepObject is MarkerInfo)
                mLaunchDiffs.LaunchChangesetDiffs(((MarkerInfo)mRepObject).Changeset);
        }

        /// <summary>
        /// Example: changeset 42 gives "cs:42@" followed by the repository's display string, a
        /// label named X gives "lb:X@…", and any other object gets the "br:" prefix with its name.
        /// The changeset number uses the invariant culture so it carries no culture-specific
        /// formatting.
        /// </summary>
        string GetObjectSpec()
        {
            if (mRepObject == null || mRepSpec == null)
                return string.Empty;

            string name = mRepObject is ChangesetInfo ?
                "cs:" + ((ChangesetInfo)mRepObject).ChangesetId.ToString(CultureInfo.InvariantCulture) :
                (mRepObject is MarkerInfo ? "lb:" : "br:") + RepObjectPropertiesView.GetName(mRepObject);

            return name + "@" + mRepSpec.ToDisplayString();
        }

        /// <summary>
        /// Returns the localized column header for the object's kind, or an empty string for other
        /// types.
        /// </summary>
        static string GetKind(RepObjectInfo repObject)
        {
            if (repObject is BranchInfo)
                return PlasticLocalization.GetString(PlasticLocalization.Name.BranchColumn);

            if (repObject is ChangesetInfo)
                return PlasticLocalization.GetString(PlasticLocalization.Name.ChangesetColumn);

            if (repObject is MarkerInfo)
                return PlasticLocalization.GetString(PlasticLocalization.Name.ColumnLabel);

            return string.Empty;
        }

        /// <summary>
        /// Mutable: replaced by UpdateRepositorySpec and UpdateSelectedObject.
        /// </summary>
        RepositorySpec mRepSpec;
        RepObjectInfo mRepObject;

        readonly ILaunchDiffs mLaunchDiffs;
        readonly RepObjectLinkLabel mObjectLink;
    }
}
