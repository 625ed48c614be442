/*
 * Builds the dash patterns used to stroke dashed Branch Explorer lines: relevant parent links,
 * pending merge links and checked-out changesets. Each pattern is created once in a static field
 * and shared.
 */
using System.Collections.Generic;

using Avalonia.Media;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Colors
{
    internal static class BrExDashes
    {
        /// <summary>
        /// Wraps a dash/gap sequence in a DashStyle whose offset is 0, so every pattern starts with
        /// a dash.
        /// </summary>
        static IDashStyle Create(IEnumerable<double> dashArray)
        {
            return new DashStyle(dashArray , 0);
        }

        /// <summary>
        /// Three units on, one off. The checkout changeset outline uses the same pattern.
        /// </summary>
        internal static IDashStyle RelevantParentLink = Create(new double[] { 3, 1 });

        /// <summary>
        /// Even one-on, one-off dotting sets pending merges apart from the longer parent-link
        /// dashes.
        /// </summary>
        internal static IDashStyle PendingMergeLink = Create(new double[] { 1, 1 });

        internal static IDashStyle CheckoutChangeset = Create(new double[] { 3, 1 });
    }
}
