/*
 * Shows a code review's description in one of three child views inside a bordered frame: an empty
 * placeholder with an add button, a read-only view with owner, relative time and an edit button,
 * or an editor with save and cancel buttons. DescriptionPanelOperations decides which view appears
 * and calls back through the IDescriptionPanel methods. This class only builds views, swaps Child
 * and forwards button clicks to the operations object. Each view is built once, on first request,
 * with its click handlers attached at that moment, and is then reused; Dispose detaches handlers
 * only from views that were built.
 */
using System;

using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using AvaloniaEdit;
using Codice.Client.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow.CodeReview.Conversation;

using AppUiFramework.ControlBuilder;
using AppUiFramework.Controls.RichTextBox;
using AppUiFramework.Controls;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;
using Codice.CM.Common;
using Codice.Client.Common.GuiMessage;
using PlasticAvalonia.Ui;
using AppUiFramework;
using AvaloniaEdit.TextArea;

namespace PlasticAvalonia.WorkspaceWindow.Views.CodeReview.Conversation
{
    internal class DescriptionPanel : Border,
        DescriptionPanelOperations.IDescriptionPanel
    {
        internal DescriptionPanel(
            RepositorySpec repSpec,
            long reviewId,
            Window parentWindow,
            UsersCompletionPopup.IDataProvider usersProvider)
        {
            // Stored before anything else because the editor view is built lazily and needs this
            // provider whenever it is first shown, not only at construction.
            mUsersProvider = usersProvider;

            BuildComponents();

            // Created after the frame styling is applied and given this panel as its
            // IDescriptionPanel, so its later callbacks swap the views below.
            mOperations = new DescriptionPanelOperations(
                this,
                new PlasticGuiMessage(parentWindow),
                repSpec,
                reviewId);
        }

        /// <summary>
        /// Which view ends up as Child is chosen by the operations object from the given comment.
        /// </summary>
        internal void SetDescription(ConversationComment description)
        {
            mOperations.Initialize(description);
        }

        /// <summary>
        /// The operations object sets cancel; callers read it to decide whether to continue.
        /// </summary>
        internal void HandleUnsavedDescription(out bool cancel)
        {
            mOperations.HandleUnsavedDescription(out cancel);
        }

        /// <summary>
        /// Each view may still be null because it is built only when first shown, so only the
        /// handlers that were actually attached are removed. The editor additionally releases its
        /// own text-change handler and completion popup.
        /// </summary>
        internal void Dispose()
        {
            if (mDescriptionContentPanel != null)
            {
                EventExceptionsCatcher.UnsetClickEvent(
                    mDescriptionContentPanel.EditDescriptionButton, EditDescriptionButton_Click, mEventsTranslator);
            }

            if (mEmptyDescriptionPanel != null)
            {
                EventExceptionsCatcher.UnsetClickEvent(
                    mEmptyDescriptionPanel.AddDescriptionButton, AddDescriptionButton_Click, mEventsTranslator);
            }

            if (mAddDescriptionPanel != null)
            {
                EventExceptionsCatcher.UnsetClickEvent(
                    mAddDescriptionPanel.SaveButton, AddDescription_SaveButton, mEventsTranslator);
                EventExceptionsCatcher.UnsetClickEvent(
                    mAddDescriptionPanel.CancelButton, AddDescription_CancelButton, mEventsTranslator);

                mAddDescriptionPanel.Dispose();
            }
        }

        /// <summary>
        /// Precondition: the editor view must already exist, meaning ShowAddDescriptionPanel has
        /// run, since mAddDescriptionPanel is read without a null check.
        /// </summary>
        string DescriptionPanelOperations.IDescriptionPanel.GetDescription()
        {
            return mAddDescriptionPanel.EditedDescription;
        }

        void DescriptionPanelOperations.IDescriptionPanel.ShowNoDescriptionPanel()
        {
            BuildEmptyDescriptionPanel();

            // Replacing Child removes the previous view from the frame, but its field keeps it
            // alive for reuse on the next switch.
            Child = mEmptyDescriptionPanel;
        }

        void DescriptionPanelOperations.IDescriptionPanel.ShowDescriptionPanel(
            ConversationComment description)
        {
            BuildDescriptionContentPanel();

            // Content is filled before the view is attached, so it never appears with stale text.
            mDescriptionContentPanel.SetDescription(description);

            Child = mDescriptionContentPanel;
        }

        void DescriptionPanelOperations.IDescriptionPanel.ShowAddDescriptionPanel(
            string description)
        {
            BuildAddDescriptionPanel();

            // This resets the editor's baseline text, so the Save state is measured against the
            // newly loaded description.
            mAddDescriptionPanel.SetDescription(description);

            Child = mAddDescriptionPanel;
        }

        /// <summary>
        /// Save is enabled here even when the text equals the loaded baseline; the next text change
        /// recomputes it.
        /// </summary>
        void DescriptionPanelOperations.IDescriptionPanel.EnableButtons()
        {
            mAddDescriptionPanel.SaveButton.IsEnabled = true;
            mAddDescriptionPanel.CancelButton.IsEnabled = true;
        }

        /// <summary>
        /// Both buttons are disabled together, so neither a second save nor a cancel can start
        /// while the operations object holds them off.
        /// </summary>
        void DescriptionPanelOperations.IDescriptionPanel.DisableButtons()
        {
            mAddDescriptionPanel.SaveButton.IsEnabled = false;
            mAddDescriptionPanel.CancelButton.IsEnabled = false;
        }

        /// <summary>
        /// Each click handler only forwards to the matching operation; the view to show next is
        /// decided there.
        /// </summary>
        void AddDescriptionButton_Click(object sender, RoutedEventArgs e)
        {
            mOperations.AddDescription();
        }

        void EditDescriptionButton_Click(object sender, RoutedEventArgs e)
        {
            mOperations.EditDescription();
        }

        void AddDescription_SaveButton(object sender, RoutedEventArgs e)
        {
            mOperations.UpdateDescription();
        }

        void AddDescription_CancelButton(object sender, RoutedEventArgs e)
        {
            mOperations.DiscardChanges();
        }

        void BuildComponents()
        {
            MinHeight = 50;
            CornerRadius = ThemeCornerRadius.GetCornerRadius(ThemeCornerRadius.Name.Secondary);
            BorderBrush = ThemeBrushes.GetBrush(ThemeBrushes.Name.BorderPrimary);
            BorderThickness = new Thickness(1);
        }

        void BuildDescriptionContentPanel()
        {
            // The early return makes the builder idempotent, so repeated switches to this view
            // never attach a second click handler.
            if (mDescriptionContentPanel != null)
                return;

            mDescriptionContentPanel = new DescriptionContentPanel();

            EventExceptionsCatcher.SetClickEvent(
                mDescriptionContentPanel.EditDescriptionButton, EditDescriptionButton_Click, mEventsTranslator);
        }

        void BuildEmptyDescriptionPanel()
        {
            if (mEmptyDescriptionPanel != null)
                return;

            mEmptyDescriptionPanel = new EmptyDescriptionPanel();

            EventExceptionsCatcher.SetClickEvent(
                mEmptyDescriptionPanel.AddDescriptionButton, AddDescriptionButton_Click, mEventsTranslator);
        }

        void BuildAddDescriptionPanel()
        {
            if (mAddDescriptionPanel != null)
                return;

            mAddDescriptionPanel = new AddDescriptionPanel(mUsersProvider);

            EventExceptionsCatcher.SetClickEvent(
                mAddDescriptionPanel.SaveButton, AddDescription_SaveButton, mEventsTranslator);

            EventExceptionsCatcher.SetClickEvent(
                mAddDescriptionPanel.CancelButton, AddDescription_CancelButton, mEventsTranslator);
        }

        /// <summary>
        /// These three view fields stay null until first shown; the Dispose and builder null checks
        /// depend on that.
        /// </summary>
        DescriptionContentPanel mDescriptionContentPanel;
        AddDescriptionPanel mAddDescriptionPanel;
        EmptyDescriptionPanel mEmptyDescriptionPanel;
        DescriptionPanelOperations mOperations;
        /// <summary>
        /// The same translator instance is passed to every set and unset call, so detaching matches
        /// the attached handlers.
        /// </summary>
        readonly ProtectedEventsTranslator mEventsTranslator = new ProtectedEventsTranslator();
        readonly UsersCompletionPopup.IDataProvider mUsersProvider;

        /// <summary>
        /// Read-only view: a header with avatar, owner and relative time, plus the edit button, a
        /// separator and the selectable description text.
        /// </summary>
        class DescriptionContentPanel : StackPanel
        {
            internal Button EditDescriptionButton { get { return mEditDescriptionButton; } }

            internal DescriptionContentPanel()
            {
                BuildComponents();
            }

            internal void SetDescription(
                ConversationComment description)
            {
                ((AvaloniaList<Inline>)mHeaderTextBlock.Inlines).Clear();

                // The header inlines were cleared just above, so calling this again replaces the
                // header instead of appending another name and date. The owner's name is shown in
                // semibold.
                mHeaderTextBlock.Inlines.Add(new Run(description.Owner.Name) { FontWeight = FontWeight.SemiBold});

                // The localized label wraps the relative time, and the prepended whitespace
                // separates it from the owner name in the same line.
                string date = PlasticLocalization.GetString(PlasticLocalization.Name.DescriptionAddedTimeStampLabel,
                    Time.GetTimeAgoString(description.Info.UtcTimeStamp)).PrependWhitespace();

                mHeaderTextBlock.Inlines.Add(new Run(date)
                {
                    Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.FontSecondary)
                });

                // The avatar, header and body all come from the same comment, so they stay
                // consistent after each call.
                mAvatarImage.UserName = description.Owner.Name;
                mDescriptionTextBox.Text = description.GetText();
            }

            void BuildComponents()
            {
                var headerPanel = new DockPanel { Margin = new Thickness(20, 10) };

                mAvatarImage = new AvatarImage { Width = 32 };

                mHeaderTextBlock = TextBlocks.CreateSelectableTextBlock();
                mHeaderTextBlock.VerticalAlignment = VerticalAlignment.Center;
                mHeaderTextBlock.Margin = AppUiFramework.ControlBuilder.Margin.DefaultLeft;

                mEditDescriptionButton = Buttons.CreateButton(
                    PlasticLocalization.GetString(PlasticLocalization.Name.EditButton));

                headerPanel.AddChildren(
                    null,
                    new Control[] { mAvatarImage, mHeaderTextBlock },
                    null,
                    new Button[] { mEditDescriptionButton },
                    null);

                // A selectable multiline label lets readers copy the description without being
                // able to edit it.
                mDescriptionTextBox = TextBoxes.CreateSelectableMultilineLabel();
                mDescriptionTextBox.Margin = new Thickness(20, 5);

                Children.Add(headerPanel);
                Children.Add(Separators.CreateHorizontalSeparator());
                Children.Add(mDescriptionTextBox);
            }

            SelectableTextBlock mHeaderTextBlock;
            AvatarImage mAvatarImage;
            Button mEditDescriptionButton;
            TextBox mDescriptionTextBox;
        }

        /// <summary>
        /// Editor view: a heading, a rich text editor with user completion, and right-aligned
        /// Cancel and Save buttons.
        /// </summary>
        class AddDescriptionPanel : DockPanel
        {
            internal Button SaveButton { get { return mSaveButton; } }
            internal Button CancelButton { get { return mCancelButton; } }
            /// <summary>
            /// This returns the live editor text, not the loaded baseline.
            /// </summary>
            internal string EditedDescription { get { return mDescriptionTextBox.Text; } }

            internal AddDescriptionPanel(UsersCompletionPopup.IDataProvider usersProvider)
            {
                BuildComponents(usersProvider);
            }

            /// <summary>
            /// Uses this view's own translator, the one the text-change handler was registered
            /// with.
            /// </summary>
            internal void Dispose()
            {
                EventExceptionsCatcher.UnsetTextChangedEvent(
                    mDescriptionTextBox, TextBox_TextChanged, mEventsTranslator);

                mUsersCompletionPopup.Dispose();
            }

            internal void SetDescription(string description)
            {
                // The baseline is stored before the text is assigned. For example, after loading
                // "abc" Save is disabled, typing "abcd" enables it, and deleting back to "abc"
                // disables it again.
                mOriginalDescription = description;

                mDescriptionTextBox.Text = description;

                // Called explicitly so the Save state is recomputed against the new baseline
                // whether or not the assignment raised TextChanged.
                OnTextChanged();

                mDescriptionTextBox.FocusTextAreaAsync();
            }

            void TextBox_TextChanged(object sender, EventArgs e)
            {
                OnTextChanged();
            }

            void OnTextChanged()
            {
                // Plain string inequality decides the state, so any edit that returns the text to
                // the baseline counts as no change.
                mSaveButton.IsEnabled = mDescriptionTextBox.Text != mOriginalDescription;
            }

            void BuildComponents(UsersCompletionPopup.IDataProvider usersProvider)
            {
                var label = TextBlocks.CreateTextBlock(
                    PlasticLocalization.GetString(PlasticLocalization.Name.EditDescriptionName));

                label.FontWeight = FontWeight.SemiBold;
                label.Margin = new Thickness(20, 10);

                TextBlocks.AddH4Class(label);

                mDescriptionTextBox = RichTextBoxes.CreateTextBoxMultiline(
                    PlasticLocalization.GetString(PlasticLocalization.Name.EditDescriptionWatermark));

                // The minimum and maximum heights keep the editor between 200 and 350 units tall
                // as the text grows.
                mDescriptionTextBox.MaxHeight = 350;
                mDescriptionTextBox.Margin = new Thickness(20, 10, 20, 0);
                mDescriptionTextBox.MinHeight = 200;

                EventExceptionsCatcher.SetTextChangedEvent(
                    mDescriptionTextBox, TextBox_TextChanged, mEventsTranslator);

                // The popup is installed on the editor with the users provider and the "@" string.
                // It is kept in a field so Dispose can release it.
                mUsersCompletionPopup = UsersCompletionPopup.Install(
                    mDescriptionTextBox, usersProvider, "@");

                mSaveButton = Buttons.CreatePrimaryButton(PlasticLocalization.GetString(
                    PlasticLocalization.Name.SaveButton));
                mSaveButton.HorizontalAlignment = HorizontalAlignment.Right;
                // Save starts disabled and is enabled only by OnTextChanged or EnableButtons.
                mSaveButton.IsEnabled = false;

                mCancelButton = Buttons.CreateButton(PlasticLocalization.GetString(
                    PlasticLocalization.Name.CancelButton));
                mCancelButton.HorizontalAlignment = HorizontalAlignment.Right;

                var buttonsPanel = new StackPanel() { Orientation = Orientation.Horizontal, Spacing = 5 };

                buttonsPanel.HorizontalAlignment = HorizontalAlignment.Right;
                buttonsPanel.VerticalAlignment = VerticalAlignment.Center;
                buttonsPanel.Margin = new Thickness(20, 10);
                // Cancel is added first, so Save sits at the right end of the row.
                buttonsPanel.Children.Add(mCancelButton);
                buttonsPanel.Children.Add(mSaveButton);

                this.AddChildren(
                    new Control[] { label, Separators.CreateHorizontalSeparator() },
                    null,
                    mDescriptionTextBox,
                    null,
                    new StackPanel[] { buttonsPanel });

                // Both buttons get one shared width whatever the length of their localized labels.
                UniformControlWidth.MakeUniformWidths(new Button[]
                {
                    mCancelButton,
                    mSaveButton
                });
            }

            string mOriginalDescription;
            Button mSaveButton;
            Button mCancelButton;
            RichTextBox mDescriptionTextBox;
            UsersCompletionPopup mUsersCompletionPopup;

            /// <summary>
            /// Separate from the outer panel's translator, because this view registers and removes
            /// its own text-change handler.
            /// </summary>
            readonly ProtectedEventsTranslator mEventsTranslator = new ProtectedEventsTranslator();
        }

        /// <summary>
        /// Placeholder view shown when there is no description: an image, a title with body text,
        /// and the add button.
        /// </summary>
        class EmptyDescriptionPanel : DockPanel
        {
            internal Button AddDescriptionButton { get { return mAddDescriptionButton; } }

            internal EmptyDescriptionPanel()
            {
                BuildComponents();
            }

            void BuildComponents()
            {
                Margin = new Thickness(20, 10);

                mImage = Images.CreateImage(PlasticImages.GetImage(
                    PlasticImages.Name.ProjectBlankSlate));

                mImage.Width = 80;

                var messageLayout = new StackPanel()
                {
                    Orientation = Orientation.Vertical,
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(20, 0),
                    Spacing = 5
                };

                var title = TextBlocks.CreateTextBlock(PlasticLocalization.GetString(
                    PlasticLocalization.Name.DescriptionEmptyTitle));

                title.FontWeight = FontWeight.SemiBold;

                TextBlocks.AddH4Class(title);

                title.VerticalAlignment = VerticalAlignment.Center;

                var description = TextBlocks.CreateTextBlock(PlasticLocalization.GetString(
                    PlasticLocalization.Name.DescriptionEmptyBody));

                description.VerticalAlignment = VerticalAlignment.Center;

                messageLayout.Children.Add(title);
                messageLayout.Children.Add(description);

                // The button is labelled with the same localized string as the editor's heading,
                // which it opens through the outer panel's handler.
                mAddDescriptionButton = Buttons.CreateButton(PlasticLocalization.GetString(
                    PlasticLocalization.Name.EditDescriptionName));

                mAddDescriptionButton.HorizontalAlignment = HorizontalAlignment.Right;
                mAddDescriptionButton.VerticalAlignment = VerticalAlignment.Center;

                // The image, the message and the button are passed in that order, which sets their
                // left-to-right layout in this dock panel.
                this.AddChildren(
                    null,
                    mImage,
                    messageLayout,
                    mAddDescriptionButton,
                    null);
            }

            Image mImage;
            Button mAddDescriptionButton;
        }
    }
}
