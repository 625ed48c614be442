/*
 * Shows one row of the color-by-user list: a color strip, the user's avatar and name, and a delete
 * button. The row gets its BrExUserColor through DataContext, resolves the display name from the
 * server, and reports color edits and deletions to an IUserColorPanelListener. Color changes from
 * the picker are passed on as they happen with popupClosed false, and once more with true when the
 * picker popup closes. The owner must call Dispose to release the picker and the delete handler.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Media;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Interactivity;

using PlasticGui;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Controls;
using static AppUiFramework.Controls.ColorPickerButton;
using AppUiFramework.Exceptions;

using Codice.CM.Common;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Options.ChangesetColors.ByUser
{
    internal class BrExUserColorPanel :
        DockPanel,
        IColorChangedListener,
        IPopupClosedListener
    {
        internal BrExUserColorPanel(string server, IUserColorPanelListener listener)
        {
            mServer = server;
            mListener = listener;

            BuildComponents();
        }

        /// <summary>
        /// Can be called even if SetData never ran: the click handler is only unset if it was set,
        /// and the flag is cleared so that a later SetData can hook it again.
        /// </summary>
        internal void Dispose()
        {
            mChangeColorButton.Dispose();

            if (!mAreEventsSet)
                return;
            
            mEventExceptionsCatcher.UnsetClickEvent(mDeleteButton, DeleteButton_Click);
            mAreEventsSet = false;
        }

        void IColorChangedListener.OnColorChanged(Color color)
        {
            // The stored BrExUserColor is updated in place, so the listener receives the same
            // object already carrying the new color.
            mBrExUserColor.Color = color;

            mListener.OnColorChanged(mBrExUserColor, false);
        }

        void IPopupClosedListener.OnPopupClosed()
        {
            // The final color is read back from the picker button rather than taken from the last
            // change event.
            mBrExUserColor.Color = mChangeColorButton.Color;

            mListener.OnColorChanged(mBrExUserColor, true);
        }

        protected override void OnDataContextChanged(System.EventArgs e)
        {
            base.OnDataContextChanged(e);

            // Any DataContext that is not a BrExUserColor, including null, leaves the row as it
            // was.
            if (!(DataContext is BrExUserColor brExUserColor))
                return;

            SetData(brExUserColor);
        }

        void SetData(BrExUserColor brExUserColor)
        {
            // The name is looked up on the server on every data context change, using a SEID built
            // from the stored data.
            string userName = PlasticGui.Plastic.API.GetUserName(
                mServer,
                new SEID(brExUserColor.SeidData));

            mBrExUserColor = brExUserColor;
            mAvatarImage.UserName = userName;
            mUserNameTextBlock.Text = userName;
            mChangeColorButton.SetColor(brExUserColor.Color);

            // SetData can run many times for one panel, so the flag keeps the delete handler from
            // being attached more than once.
            if (mAreEventsSet)
                return;

            mEventExceptionsCatcher.SetClickEvent(mDeleteButton, DeleteButton_Click);
            mAreEventsSet = true;
        }

        void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            mListener.OnDeleteButtonClicked(mBrExUserColor);
        }

        void BuildComponents()
        {
            mUserNameTextBlock = TextBlocks.CreateTextBlock();
            mUserNameTextBlock.TextTrimming = TextTrimming.CharacterEllipsis;
            mUserNameTextBlock.VerticalAlignment = VerticalAlignment.Center;

            mDeleteButton = Buttons.CreateSmallFlatButton(
                PlasticImages.GetImage(PlasticImages.Name.Trash),
                PlasticLocalization.GetString(PlasticLocalization.Name.DeleteButton));
            mDeleteButton.Margin = AppUiFramework.ControlBuilder.Margin.DefaultRight;
            mDeleteButton.Cursor = Cursors.Hand;

            mAvatarImage = new AvatarImage();
            mAvatarImage.Margin = new Avalonia.Thickness(8, 6, 8, 6);
            mAvatarImage.Width = mAvatarImage.Height = 24;

            mChangeColorButton = new ColorPickerButton(this, this);
            mChangeColorButton.CornerRadius = new Avalonia.CornerRadius(0);
            mChangeColorButton.BorderThickness = new Avalonia.Thickness(0);
            mChangeColorButton.VerticalAlignment = VerticalAlignment.Stretch;
            mChangeColorButton.Cursor = Cursors.Hand;
            // Kept 10 pixels wide and stretched vertically, so the picker appears as a thin color
            // bar rather than a full button.
            mChangeColorButton.Width = 10;

            this.AddChildren(
                new[] { Separators.CreateHorizontalSeparator() },                
                new Control[] { mChangeColorButton, mAvatarImage },
                mUserNameTextBlock,
                new[] { mDeleteButton });
        }

        ColorPickerButton mChangeColorButton;
        AvatarImage mAvatarImage;
        TextBlock mUserNameTextBlock;
        Button mDeleteButton;
        BrExUserColor mBrExUserColor;
        bool mAreEventsSet;

        readonly string mServer;
        readonly IUserColorPanelListener mListener;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();


        internal interface IUserColorPanelListener
        {
            void OnDeleteButtonClicked(BrExUserColor userColor);
            void OnColorChanged(BrExUserColor userColor, bool popupClosed);
        }
    }
}
