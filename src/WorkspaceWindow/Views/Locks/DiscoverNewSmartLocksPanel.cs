/*
 * Builds a horizontal notice with an info icon, a sentence, a link text and an external link
 * image, all pointing to the smart locks documentation. Releasing the pointer on the link text or
 * on the image records a feature use event for the repository and opens the documentation in a
 * browser. Dispose unhooks both handlers.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;

using Codice.Client.Common.EventTracking;
using Codice.CM.Common;

using PlasticGui;

using Codice.Utils;

using AppUiFramework;
using AppUiFramework.Exceptions;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Theme;

namespace PlasticAvalonia.WorkspaceWindow.Views.Locks
{
    internal class DiscoverNewSmartLocksPanel : StackPanel
    {
        internal DiscoverNewSmartLocksPanel(RepositorySpec repSpec)
        {
            mRepSpec = repSpec;
            BuildComponents();
        }

        /// <summary>
        /// Unhooks the two handlers hooked in BuildComponents.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetPointerReleasedEvent(
                mLinkTextBlock, Link_PointerReleased);

            mEventExceptionsCatcher.UnsetPointerReleasedEvent(
                mOpenImageBorder, Link_PointerReleased);
        }

        void BuildComponents()
        {
            Orientation = Orientation.Horizontal;
            VerticalAlignment = VerticalAlignment.Center;

            Avalonia.Controls.Control iconInfo = Notifications.CreateIcon(
                Notifications.IconType.Info);
            iconInfo.Margin = AppUiFramework.ControlBuilder.Margin.DefaultRight * 2;

            // The trailing space separates the sentence from the link text that follows it.
            TextBlock text = Notifications.CreateTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.SmartLocksDocumentationToReadMore) + " ");

            mLinkTextBlock = Notifications.CreateLinkTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.LearnMore));

            mLinkTextBlock.Cursor = Cursors.Hand;

            mEventExceptionsCatcher.SetPointerReleasedEvent(
                mLinkTextBlock, Link_PointerReleased);

            mOpenImageBorder = new Border();

            // The transparent background makes the whole border area receive pointer events, not
            // only the image pixels.
            mOpenImageBorder.Background = Brushes.Transparent;
            mOpenImageBorder.Cursor = Cursors.Hand;

            IImage openImage = PlasticImages.GetImage(PlasticImages.Name.LinkExternal);

            Avalonia.Controls.Image openImageControl = Notifications.CreateImage();
            openImageControl.Source = openImage;
            openImageControl.Width = 14;
            openImageControl.Margin = AppUiFramework.ControlBuilder.Margin.DefaultLeft * 2;

            mEventExceptionsCatcher.SetPointerReleasedEvent(
                mOpenImageBorder, Link_PointerReleased);

            mOpenImageBorder.Child = openImageControl;

            Children.Add(iconInfo);
            Children.Add(text);
            Children.Add(mLinkTextBlock);
            Children.Add(mOpenImageBorder);
        }

        /// <summary>
        /// Shared by the link text and the image, so both record the same event and open the same
        /// page.
        /// </summary>
        void Link_PointerReleased(object sender, PointerReleasedEventArgs e)
        {
            TrackFeatureUseEvent.For(
                mRepSpec, "open smart locks documentation");

            OpenBrowser.TryOpen(UnityUrl.Documentation.SmartLocks());
        }

        TextBlock mLinkTextBlock;
        Border mOpenImageBorder;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
        readonly RepositorySpec mRepSpec;
    }
}
