/*
 * SectionInfo carries a section header name. SectionPanel shows that name in a bold text block
 * whenever its data context becomes a SectionInfo.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace PlasticAvalonia.WorkspaceWindow.BranchesList
{
    internal class SectionInfo
    {
        /// <summary>
        /// The property is required, so every SectionInfo must be created with a name set.
        /// </summary>
        public required string SectionName { get; set; }
    }

    internal class SectionPanel : Panel
    {
        protected override void OnDataContextChanged(
            EventArgs e)
        {
            base.OnDataContextChanged(e);

            SectionInfo section = DataContext as SectionInfo;

            // Any other data context, including null, leaves the previously shown name in place.
            if (section == null)
                return;

            mSectionNameTextBlock.Text = section.SectionName;
        }

        internal SectionPanel()
        {
            Margin = new Thickness(10, 5);

            BuildComponents(
                out mSectionNameTextBlock);
        }

        void BuildComponents(
            out TextBlock sectionNameTextBlock)
        {
            sectionNameTextBlock = new TextBlock();
            sectionNameTextBlock.FontWeight = FontWeight.DemiBold;

            Children.Add(sectionNameTextBlock);
        }

        readonly TextBlock mSectionNameTextBlock;
    }
}
