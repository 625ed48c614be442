/*
 * Shows a preview descriptor's properties at once and then its image, produced on a background
 * thread. mDescriptor holds the descriptor being shown. Each background completion compares it
 * with the descriptor it was started for, so setting a new descriptor, cleaning or disposing makes
 * pending results be discarded. The image and the "no data" text overlap in the same panel, and
 * ShowPreview keeps just one of them visible.
 */
using System.IO;

using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework.ControlBuilder;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using ImagesAvalonia.ItemPreview.Factories;
using ImagesGui.ItemPreview.Descriptors;
using ImagesGui.ItemPreview.PreviewGenerators;
using PlasticGui;

namespace PlasticAvalonia.WorkspaceWindow.Views.Details
{
    /// <summary>
    /// The preview of the selected item (the image of an image file, read in the background)
    /// and, in the properties panel, its file system attributes.
    /// </summary>
    internal class PreviewPanel : Panel
    {
        internal Image PreviewImage { get { return mPreviewImage; } }

        internal PreviewPanel(WorkspaceInfo wkInfo, PropertiesPanel propertiesPanel)
        {
            mPropertiesPanel = propertiesPanel;

            mPreviewImage = new Image();
            mPreviewImage.Stretch = Stretch.Uniform;
            mPreviewImage.Margin = new Avalonia.Thickness(10);

            mNoPreviewText = TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.NoDataAvailable));
            mNoPreviewText.HorizontalAlignment = HorizontalAlignment.Center;
            mNoPreviewText.VerticalAlignment = VerticalAlignment.Center;

            Children.Add(mPreviewImage);
            Children.Add(mNoPreviewText);
        }

        /// <summary>
        /// Only the last descriptor set shows its preview; one read late is dropped.
        /// </summary>
        internal void SetPreviewDescriptorFSAttributesMode(PreviewDescriptor descriptor)
        {
            // Set before the background work starts so that its completion can tell whether it is
            // still current.
            mDescriptor = descriptor;
            mPropertiesPanel.SetProperties(descriptor.Properties);
            // Clears the previous image while the new one loads.
            ShowPreview(null);

            // There is no generator when the descriptor has no file path or the factory has none
            // for the file's extension; the "no data" text then stays.
            IPreviewGenerator<IImage> generator = descriptor.FilePath == null ?
                null : PreviewGeneratorFactory.Get().GetPreviewGenerator(
                    Path.GetExtension(descriptor.FilePath));

            if (generator == null)
                return;

            IImage preview = null;
            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate
                {
                    preview = generator.GeneratePreview(descriptor.FilePath);
                },
                delegate
                {
                    // A reference check: a later call replaced mDescriptor, so this image belongs
                    // to an item no longer shown.
                    if (mDescriptor != descriptor)
                        return;

                    ShowPreview(preview);
                });
        }

        internal void CleanPreviewDescriptor()
        {
            mDescriptor = null;
            mPropertiesPanel.Clear();
            ShowPreview(null);
        }

        internal void Dispose()
        {
            // Makes any pending completion drop its result.
            mDescriptor = null;
        }

        void ShowPreview(IImage preview)
        {
            mPreviewImage.Source = preview;
            mPreviewImage.IsVisible = preview != null;
            mNoPreviewText.IsVisible = preview == null;
        }

        PreviewDescriptor mDescriptor;

        readonly Image mPreviewImage;
        readonly TextBlock mNoPreviewText;
        readonly PropertiesPanel mPropertiesPanel;
    }
}
