/*
 * Builds a non-modal window with the left and right images in two columns split by a vertical
 * splitter, each image under its symbolic name, and a PropertiesView toolbar docked on top. The
 * window is handed to PropertiesView and implements IImageDiffToolbarPropertiesListener, whose
 * callback shows or hides the two property blocks that AddImagePanel creates hidden. Each image is
 * decoded once through the preview generator for its extension, and that one result feeds both the
 * Image control and the size text. Closing the window disposes the toolbar.
 */
using System.IO;

using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;

using AppUiFramework.ControlBuilder;

using Codice.CM.Client.Differences;

using ImagesGui;
using ImagesGui.ImageDiff;

using ImagesAvalonia.ItemPreview.Factories;
using PlasticAvalonia.ImageDiff.Toolbar;

namespace ImagesAvalonia.ImageDiff
{
    /// <summary>
    /// Two images side by side under their names; the toolbar's properties toggle shows each
    /// image's size, file size and format below it.
    /// </summary>
    internal class ImageDiffWindow : Window, IImageDiffToolbarPropertiesListener
    {
        internal PropertiesView PropertiesView { get { return mPropertiesView; } }
        internal TextBlock LeftProperties { get { return mLeftProperties; } }
        internal TextBlock RightProperties { get { return mRightProperties; } }

        /// <summary>
        /// itemPath names the item both revisions belong to; the images are read from leftFile
        /// and rightFile.
        /// </summary>
        internal static ImageDiffWindow Show(
            string itemPath,
            string leftFile,
            string rightFile,
            string leftSymbolicName,
            string rightSymbolicName,
            ComparisonMethod comparisonMethod)
        {
            ImageDiffWindow window = new ImageDiffWindow(
                itemPath, leftFile, rightFile, leftSymbolicName, rightSymbolicName);
            // Non-modal, so the method returns the window while it stays open.
            window.Show();
            return window;
        }

        ImageDiffWindow(
            string itemPath,
            string leftFile,
            string rightFile,
            string leftSymbolicName,
            string rightSymbolicName)
        {
            Title = ImagesLocalization.GetString(
                ImagesLocalization.Name.ImageDiffWindowTitle, leftSymbolicName, rightSymbolicName);
            Width = 1000;
            Height = 700;

            BuildComponents(leftFile, rightFile, leftSymbolicName, rightSymbolicName);

            // Ties the toolbar's disposal to the window closing.
            Closed += (sender, e) => mPropertiesView.Dispose();
        }

        void IImageDiffToolbarPropertiesListener.PropertiesButtonClicked(bool isChecked)
        {
            // Both blocks share one state: checked shows both, unchecked hides both.
            mLeftProperties.IsVisible = isChecked;
            mRightProperties.IsVisible = isChecked;
        }

        void BuildComponents(
            string leftFile,
            string rightFile,
            string leftSymbolicName,
            string rightSymbolicName)
        {
            mPropertiesView = new PropertiesView(this);
            mPropertiesView.Margin = AppUiFramework.ControlBuilder.Margin.DefaultAll;

            Grid images = new Grid();
            // Columns 0 and 2 split the width equally; column 1 is a fixed 4 units for the
            // splitter.
            images.ColumnDefinitions = new ColumnDefinitions("*,4,*");

            // The out parameters fill the two fields that the toolbar callback toggles.
            AddImagePanel(images, 0, leftFile, leftSymbolicName, out mLeftProperties);
            Control splitter = Splitters.CreateVerticalSplitter();
            Grid.SetColumn(splitter, 1);
            images.Children.Add(splitter);
            AddImagePanel(images, 2, rightFile, rightSymbolicName, out mRightProperties);

            DockPanel root = new DockPanel();
            DockPanel.SetDock(mPropertiesView, Avalonia.Controls.Dock.Top);
            root.Children.Add(mPropertiesView);
            root.Children.Add(images);

            Content = root;
        }

        static void AddImagePanel(
            Grid grid,
            int column,
            string file,
            string symbolicName,
            out TextBlock properties)
        {
            // Null when the extension has no generator; the Image control is then empty and the
            // properties report 0 by 0.
            IImage image = PreviewGeneratorFactory.Get()
                .GetPreviewGenerator(Path.GetExtension(file))?.GeneratePreview(file);

            TextBlock header = TextBlocks.CreateTextBlock(symbolicName);
            header.Margin = AppUiFramework.ControlBuilder.Margin.DefaultAll;

            properties = TextBlocks.CreateMultilineTextBlock(GetProperties(file, image));
            properties.Margin = AppUiFramework.ControlBuilder.Margin.DefaultAll;
            properties.IsVisible = false;

            Image imageControl = new Image();
            imageControl.Source = image;
            imageControl.Stretch = Stretch.Uniform;
            // Uniform with DownOnly shrinks a large image to fit and keeps its aspect ratio, but
            // never enlarges a small one.
            imageControl.StretchDirection = StretchDirection.DownOnly;

            DockPanel panel = new DockPanel();
            // Header and properties dock first, so the image, added last, fills the space between
            // them.
            DockPanel.SetDock(header, Avalonia.Controls.Dock.Top);
            DockPanel.SetDock(properties, Avalonia.Controls.Dock.Bottom);
            panel.Children.Add(header);
            panel.Children.Add(properties);
            panel.Children.Add(imageControl);

            Grid.SetColumn(panel, column);
            grid.Children.Add(panel);
        }

        static string GetProperties(string file, IImage image)
        {
            // Pixel size is read only from a Bitmap, so a null image or any other IImage reports 0
            // by 0.
            Bitmap bitmap = image as Bitmap;

            // The format is the extension without its dot, in upper case: photo.jpeg gives JPEG.
            // FileInfo.Length throws if the file does not exist.
            return ImagesLocalization.GetString(
                ImagesLocalization.Name.ImageProperties,
                Path.GetFileName(file),
                bitmap == null ? 0 : bitmap.PixelSize.Width,
                bitmap == null ? 0 : bitmap.PixelSize.Height,
                new FileInfo(file).Length,
                Path.GetExtension(file).TrimStart('.').ToUpperInvariant());
        }

        PropertiesView mPropertiesView;
        TextBlock mLeftProperties;
        TextBlock mRightProperties;
    }
}
