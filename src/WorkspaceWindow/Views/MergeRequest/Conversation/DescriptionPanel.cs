/*
 * Provides the description area of a merge request conversation: a bordered container whose single
 * child is switched between three views. The views are an empty placeholder with an add button, a
 * read-only view of the saved description with an edit button, and an editor with Cancel and
 * Update buttons. DescriptionPanelOperations is created with this panel as its view and decides
 * which view to show by calling back through the IDescriptionPanel members; every button click
 * here is forwarded straight to it. Each view is built on first use, wired through the shared
 * mEventExceptionsCatcher and cached in a field, so later switches reuse the same instance.
 * Dispose unwires only the views that were actually built.
 */
using System;

using Avalonia;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Metadata;
using AvaloniaEdit.TextMate;
using AvaloniaEdit.Highlighting;

using Codice.CM.Common;
using Codice.Client.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow.MergeRequest.Conversation;
using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.Controls.RichTextBox;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;
using PlasticAvalonia.Ui;
using AppUiFramework.ControlBuilder;

namespace PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.Conversation
{
    internal class DescriptionPanel :
        Border,
        DescriptionPanelOperations.IDescriptionPanel
    {
        internal DescriptionPanel(
            RepositorySpec repSpec,
            long reviewId,
            Window parentWindow,
            UsersCompletionPopup.IDataProvider usersProvider)
        {
            // Stored for later because the editor view is built lazily, and only then installs the
            // mention popup with this provider.
            mUsersProvider = usersProvider;
            BuildComponents();

            // The operations object receives this panel as its view, a message helper bound to the
            // parent window, and the repository and review it works on.
            mOperations = new DescriptionPanelOperations(
                this, new PlasticGuiMessage(parentWindow), repSpec, reviewId);
        }

        /// <summary>
        /// No state is kept here; the comment goes straight to the operations object, which drives
        /// the view through the IDescriptionPanel members below.
        /// </summary>
        internal void SetDescription(ConversationComment description)
        {
            mOperations.Initialize(description);
        }


        /// <summary>
        /// The cancel flag is set entirely by the operations object; this panel adds no checks of
        /// its own.
        /// </summary>
        internal void HandleUnsavedDescription(out bool cancel)
        {
            mOperations.HandleUnsavedDescription(out cancel);
        }

        /// <summary>
        /// Any of the three views may never have been built, so each unwiring is guarded by a null
        /// check. Only the editor owns further resources (its text-changed handler and mention
        /// popup), so only it gets its own Dispose call.
        /// </summary>
        internal void Dispose()
        {
            if (mDescriptionContentPanel != null)
            {
                mEventExceptionsCatcher.UnsetClickEvent(mDescriptionContentPanel.EditDescriptionButton,
                    EditDescriptionButton_Click);
            }

            if (mEmptyDescriptionPanel != null)
            {
                mEventExceptionsCatcher.UnsetClickEvent(mEmptyDescriptionPanel.AddDescriptionButton,
                    AddDescriptionButton_Click);
            }

            if (mAddDescriptionPanel != null)
            {
                mEventExceptionsCatcher.UnsetClickEvent(mAddDescriptionPanel.SaveButton, AddDescription_SaveButton);
                mEventExceptionsCatcher.UnsetClickEvent(mAddDescriptionPanel.CancelButton, AddDescription_CancelButton);

                mAddDescriptionPanel.Dispose();
            }
        }

        /// <summary>
        /// Precondition: the editor view must already exist, since mAddDescriptionPanel is only
        /// created by ShowAddDescriptionPanel.
        /// </summary>
        string DescriptionPanelOperations.IDescriptionPanel.GetDescription()
        {
            return mAddDescriptionPanel.EditedDescription;
        }

        void DescriptionPanelOperations.IDescriptionPanel.ShowNoDescriptionPanel()
        {
            BuildEmptyDescriptionPanel();

            // The placeholder gets a fixed height of 94. The other two views set Height back to
            // NaN so the border sizes to its content again; without that reset, 94 would stick
            // after leaving the empty state.
            Height = EMPTY_DESCRIPTION_HEIGHT;

            Child = mEmptyDescriptionPanel;
        }

        void DescriptionPanelOperations.IDescriptionPanel.ShowDescriptionPanel(ConversationComment description)
        {
            BuildDescriptionContentPanel();

            Height = double.NaN;
            // The content view is reused, so its text and header are refreshed on every show
            // rather than only at construction.
            mDescriptionContentPanel.SetDescription(description);

            Child = mDescriptionContentPanel;
        }

        void DescriptionPanelOperations.IDescriptionPanel.ShowAddDescriptionPanel(string description)
        {
            BuildAddDescriptionPanel();

            Height = double.NaN;
            // This records the starting text as the baseline that the editor's Update button is
            // compared against.
            mAddDescriptionPanel.SetDescription(description);

            Child = mAddDescriptionPanel;
        }

        /// <summary>
        /// Like DisableButtons, this assumes the editor view exists. It enables Update
        /// unconditionally; the text-differs rule is only applied again on the next text change or
        /// SetDescription.
        /// </summary>
        void DescriptionPanelOperations.IDescriptionPanel.EnableButtons()
        {
            mAddDescriptionPanel.SaveButton.IsEnabled = true;
            mAddDescriptionPanel.CancelButton.IsEnabled = true;
        }

        void DescriptionPanelOperations.IDescriptionPanel.DisableButtons()
        {
            mAddDescriptionPanel.SaveButton.IsEnabled = false;
            mAddDescriptionPanel.CancelButton.IsEnabled = false;
        }

        /// <summary>
        /// These click handlers are attached through mEventExceptionsCatcher in the Build methods
        /// below and only forward to the operations object.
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
            // MinHeight matches the placeholder height, so the border never shrinks below 94 even
            // while Child is still null or a view is shorter.
            MinHeight = EMPTY_DESCRIPTION_HEIGHT;

            CornerRadius = ThemeCornerRadius.GetCornerRadius(ThemeCornerRadius.Name.Default);
            BorderBrush = ThemeBrushes.GetBrush(ThemeBrushes.Name.BackgroundTertiary);
            BorderThickness = new Thickness(1);
        }

        void BuildDescriptionContentPanel()
        {
            // The guard makes repeated Show calls reuse one instance, so its click handler is
            // attached exactly once and Dispose has exactly one to remove.
            if (mDescriptionContentPanel != null)
                return;

            mDescriptionContentPanel = new DescriptionContentPanel();

            mEventExceptionsCatcher.SetClickEvent(mDescriptionContentPanel.EditDescriptionButton,
                EditDescriptionButton_Click);
        }

        void BuildEmptyDescriptionPanel()
        {
            if (mEmptyDescriptionPanel != null)
                return;

            mEmptyDescriptionPanel = new EmptyDescriptionPanel();

            mEventExceptionsCatcher.SetClickEvent(mEmptyDescriptionPanel.AddDescriptionButton,
                AddDescriptionButton_Click);
        }

        void BuildAddDescriptionPanel()
        {
            if (mAddDescriptionPanel != null)
                return;

            mAddDescriptionPanel = new AddDescriptionPanel(mUsersProvider);

            mEventExceptionsCatcher.SetClickEvent(mAddDescriptionPanel.SaveButton, AddDescription_SaveButton);
            mEventExceptionsCatcher.SetClickEvent(mAddDescriptionPanel.CancelButton, AddDescription_CancelButton);
        }

        /// <summary>
        /// Read-only view: a header row with avatar, author name, relative time and an edit button,
        /// then a separator, then the description as selectable multiline text.
        /// </summary>
        class DescriptionContentPanel : StackPanel
        {
            internal Button EditDescriptionButton { get { return mEditDescriptionButton; } }

            internal DescriptionContentPanel()
            {
                BuildComponents();
            }

            internal void SetDescription(ConversationComment description)
            {
                // The inlines must be cleared because this view is reused; otherwise every show
                // would append another name and time after the previous ones.
                mHeaderTextBlock.Inlines.Clear();
                mHeaderTextBlock.Inlines.Add(new Run(description.Owner.Name)
                {
                    FontWeight = FontWeight.DemiBold,
                });

                // The relative time is inserted into a localized "authored" template, and the
                // result is spaced off the bold name run by PrependWhitespace before being
                // appended in the secondary text colour.
                string timeAgo = PlasticLocalization.GetString(PlasticLocalization.Name.DescriptionPanelAuthoredStatus,
                    Codice.Client.Common.Time.GetTimeAgoString(
                        description.Info.UtcTimeStamp)).PrependWhitespace();

                mHeaderTextBlock.Inlines.Add(new Run(timeAgo)
                {
                    Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.TextSecondary),
                });

                mAvatarImage.UserName = description.Owner.Name;
                mDescriptionTextBox.Text = description.GetText();
            }

            void BuildComponents()
            {
                DockPanel headerPanel = new DockPanel
                {
                    Margin = new Thickness(20, 10)
                };

                mAvatarImage = new AvatarImage();
                mAvatarImage.Width = 32;

                mHeaderTextBlock = TextBlocks.CreateSelectableTextBlock();
                mHeaderTextBlock.VerticalAlignment = VerticalAlignment.Center;
                mHeaderTextBlock.Margin = AppUiFramework.ControlBuilder.Margin.DefaultLeft;

                mEditDescriptionButton = Buttons.CreateButton(
                    PlasticLocalization.GetString(PlasticLocalization.Name.EditDescriptionButton));

                headerPanel.AddChildren(
                    null,
                    new Control[]
                    {
                        mAvatarImage,
                        mHeaderTextBlock
                    },
                    null,
                    new Button[]
                    {
                        mEditDescriptionButton
                    });

                mDescriptionTextBox = TextBoxes.CreateSelectableMultilineLabel();
                mDescriptionTextBox.Margin = new Thickness(20, 5);

                Children.Add(headerPanel);
                Children.Add(Separators.CreateHorizontalSeparator());
                Children.Add(mDescriptionTextBox);
            }

            Avalonia.Controls.SelectableTextBlock mHeaderTextBlock;
            AvatarImage mAvatarImage;
            Button mEditDescriptionButton;
            TextBox mDescriptionTextBox;
        }

        /// <summary>
        /// Editor view: header, rich text box with @-mention completion, and Cancel/Update buttons.
        /// Update is enabled only while the text differs from the text last given to
        /// SetDescription.
        /// </summary>
        class AddDescriptionPanel : DockPanel
        {
            internal Button SaveButton { get { return mSaveButton; } }
            internal Button CancelButton { get { return mCancelButton; } }
            internal string EditedDescription { get { return mDescriptionTextBox.Text; } }

            internal AddDescriptionPanel(UsersCompletionPopup.IDataProvider usersProvider)
            {
                BuildComponents(usersProvider);
            }

            /// <summary>
            /// This undoes the two hookups made in BuildComponents: the text-changed handler and
            /// the mention popup.
            /// </summary>
            internal void Dispose()
            {
                mEventExceptionsCatcher.UnsetTextChangedEvent(mDescriptionTextBox, TextBox_TextChanged);
                mUsersCompletionPopup.Dispose();
            }

            internal void SetDescription(string description)
            {
                // The baseline is stored before Text is assigned, so the comparison in
                // OnTextChanged uses the new original. The explicit call on the next lines
                // recomputes the button state whether or not assigning Text raises the change
                // event.
                mOriginalDescription = description;
                mDescriptionTextBox.Text = description;
                OnTextChanged();

                // The focus request is asynchronous and is not awaited, so SetDescription returns
                // before focus is actually applied.
                mDescriptionTextBox.FocusTextAreaAsync();
            }

            void TextBox_TextChanged(object sender, EventArgs e)
            {
                OnTextChanged();
            }

            void OnTextChanged()
            {
                // Plain string inequality: with an original of "Fix", typing "Fixed" enables
                // Update, and deleting back to "Fix" disables it again.
                mSaveButton.IsEnabled = mDescriptionTextBox.Text != mOriginalDescription;
            }

            void BuildComponents(UsersCompletionPopup.IDataProvider usersProvider)
            {
                TextBlock lblDescription = AppUiFramework.ControlBuilder.TextBlocks.CreateTextBlock(
                    PlasticLocalization.GetString(PlasticLocalization.Name.DescriptionPanelHeader));

                lblDescription.FontWeight = FontWeight.DemiBold;
                lblDescription.Margin = new Thickness(20, 10);

                lblDescription.AddH4Class();

                mDescriptionTextBox = RichTextBoxes.CreateTextBoxMultiline(
                    PlasticLocalization.GetString(PlasticLocalization.Name.DescriptionPlaceholder));
                // The box grows with its content between 200 and 350 units of height.
                mDescriptionTextBox.MaxHeight = 350;
                mDescriptionTextBox.Margin = new Thickness(20, 10, 20, 0);
                mDescriptionTextBox.MinHeight = 200;

                mEventExceptionsCatcher.SetTextChangedEvent(mDescriptionTextBox, TextBox_TextChanged);

                // "@" is the character that opens the user completion popup; the returned instance
                // is kept so Dispose can release it.
                mUsersCompletionPopup = UsersCompletionPopup.Install(
                    mDescriptionTextBox,
                    usersProvider,
                    "@");

                mSaveButton = Buttons.CreatePrimaryButton(
                    PlasticLocalization.GetString(PlasticLocalization.Name.UpdateButton));
                mSaveButton.HorizontalAlignment = HorizontalAlignment.Right;

                // Update starts disabled; SetDescription recomputes it against the supplied text.
                mSaveButton.IsEnabled = false;

                mCancelButton = Buttons.CreateButton(PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));
                mCancelButton.HorizontalAlignment = HorizontalAlignment.Right;

                StackPanel panelButtons = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(20, 10),
                    Spacing = 5
                };

                // Cancel is added before Update, so in this horizontal row Cancel sits to the left
                // of Update.
                panelButtons.Children.Add(mCancelButton);
                panelButtons.Children.Add(mSaveButton);

                this.AddChildren(
                    new Control[]
                    {
                        lblDescription,
                        Separators.CreateHorizontalSeparator()
                    },
                    null,
                    mDescriptionTextBox,
                    null,
                    new StackPanel[]
                    {
                        panelButtons
                    });

                // Both buttons get the same width, so differing label lengths don't make them
                // uneven.
                UniformControlWidth.MakeUniformWidths(
                    new Button[]
                    {
                        mCancelButton,
                        mSaveButton
                    });
            }

            Button mSaveButton;
            Button mCancelButton;

            RichTextBox mDescriptionTextBox;

            string mOriginalDescription;
            UsersCompletionPopup mUsersCompletionPopup;

            readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
        }

        /// <summary>
        /// Placeholder view: an icon, a title with an explanation, and an add button aligned right.
        /// The button's label uses the same localized header string as the editor.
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

                mImage = Images.CreateImage(PlasticImages.GetImage(PlasticImages.Name.IconMergeRequestConversation));
                mImage.Width = 80;

                StackPanel textStackPanel = new StackPanel
                {
                    Orientation = Orientation.Vertical,
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(20,0),
                    Spacing = 5
                };

                TextBlock descriptionTitle = AppUiFramework.ControlBuilder.TextBlocks.CreateTextBlock(
                    PlasticLocalization.GetString(PlasticLocalization.Name.DescriptionTitle));
                descriptionTitle.FontWeight = FontWeight.DemiBold;
                descriptionTitle.AddH4Class();
                descriptionTitle.VerticalAlignment = VerticalAlignment.Center;

                TextBlock description = AppUiFramework.ControlBuilder.TextBlocks.CreateTextBlock(
                    PlasticLocalization.GetString(PlasticLocalization.Name.EmptyDescriptionExplanation));
                description.VerticalAlignment = VerticalAlignment.Center;

                textStackPanel.Children.Add(descriptionTitle);
                textStackPanel.Children.Add(description);

                mAddDescriptionButton = Buttons.CreateButton(
                    PlasticLocalization.GetString(PlasticLocalization.Name.DescriptionPanelHeader));
                mAddDescriptionButton.HorizontalAlignment = HorizontalAlignment.Right;
                mAddDescriptionButton.VerticalAlignment = VerticalAlignment.Center;

                this.AddChildren(null, mImage, textStackPanel, mAddDescriptionButton);
            }

            Image mImage;
            Button mAddDescriptionButton;
        }

        /// <summary>
        /// This single catcher sets and unsets the click handlers of all three views; the editor
        /// view has its own catcher for its text-changed event.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        DescriptionPanelOperations mOperations;

        /// <summary>
        /// Fixed height of the placeholder, which is also the container's minimum height.
        /// </summary>
        const int EMPTY_DESCRIPTION_HEIGHT = 94;

        /// <summary>
        /// Each of these fields is null until its view is first shown, then kept for reuse.
        /// </summary>
        EmptyDescriptionPanel mEmptyDescriptionPanel;
        DescriptionContentPanel mDescriptionContentPanel;
        AddDescriptionPanel mAddDescriptionPanel;

        readonly AppUiFramework.Controls.RichTextBox.UsersCompletionPopup.IDataProvider mUsersProvider;
    }
}
