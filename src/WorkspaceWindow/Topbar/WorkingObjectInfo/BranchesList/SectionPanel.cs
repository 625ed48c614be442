/*
 * Shows a header row whose bold text is the SectionName of the SectionInfo set as DataContext,
 * such as the headers that BranchesListModel inserts.
 */
using Avalonia.Controls;
using Avalonia.Media;


namespace PlasticAvalonia.WorkspaceWindow.Topbar.WorkingObjectInfo.BranchesList
{
    internal class SectionPanel : Panel
    {
        internal SectionPanel()
        {
            Margin = new Avalonia.Thickness(10, 5);

            BuildComponents(out mSectionNameTextBlock);
        }

        protected override void OnDataContextChanged(System.EventArgs e)
        {
            base.OnDataContextChanged(e);

            SectionInfo sectionInfo = this.DataContext as SectionInfo;

            // A DataContext that is null or not a SectionInfo leaves the previous text in place.
            if (sectionInfo == null)
                return;

            mSectionNameTextBlock.Text = sectionInfo.SectionName;
        }

        void BuildComponents(
            out TextBlock sectionNameTextBlock)
        {
            sectionNameTextBlock = new TextBlock();
            sectionNameTextBlock.FontWeight = FontWeight.SemiBold;

            Children.Add(sectionNameTextBlock);
        }

        readonly TextBlock mSectionNameTextBlock;
    }

    internal class SectionInfo
    {
        /// <summary>
        /// Marked required, so every object initializer that creates a SectionInfo must set it.
        /// </summary>
        public required string SectionName { get; set; }
    }
}
