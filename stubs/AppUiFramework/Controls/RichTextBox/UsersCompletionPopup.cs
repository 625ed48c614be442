// Stands in for the UI framework's user mention completion: typing the trigger ("@") in an
// editor opens the list of known users, narrowed as the name is typed; picking one writes it.
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia.Input;

using AvaloniaEdit.CodeCompletion;
using AvaloniaEdit.Document;
using AvaloniaEdit.Editing;

namespace AppUiFramework.Controls.RichTextBox
{
    public class UsersCompletionPopup
    {
        public interface IDataProvider
        {
            IList<string> GetUsers();
        }

        public static UsersCompletionPopup Install(
            AvaloniaEdit.TextEditor textBox, IDataProvider dataProvider, string trigger)
        {
            return new UsersCompletionPopup(textBox, dataProvider, trigger);
        }

        UsersCompletionPopup(AvaloniaEdit.TextEditor textBox, IDataProvider dataProvider, string trigger)
        {
            mTextBox = textBox;
            mDataProvider = dataProvider;
            mTrigger = trigger;
            mTextBox.TextArea.TextEntered += TextArea_TextEntered;
        }

        public void Dispose()
        {
            mTextBox.TextArea.TextEntered -= TextArea_TextEntered;

            if (mWindow != null)
                mWindow.Close();
        }

        void TextArea_TextEntered(object sender, TextInputEventArgs e)
        {
            if (e.Text != mTrigger || mWindow != null || mDataProvider == null)
                return;

            IList<string> users = mDataProvider.GetUsers();

            if (users == null || users.Count == 0)
                return;

            mWindow = new CompletionWindow(mTextBox.TextArea);

            foreach (string user in users)
                mWindow.CompletionList.CompletionData.Add(new UserCompletionData(user));

            mWindow.Closed += (s, args) => mWindow = null;
            mWindow.Show();
        }

        class UserCompletionData : ICompletionData
        {
            internal UserCompletionData(string user)
            {
                Text = user;
            }

            public Avalonia.Media.IImage Image { get { return null; } }
            public string Text { get; private set; }
            public object Content { get { return Text; } }
            public object Description { get { return null; } }
            public double Priority { get { return 0; } }

            public void Complete(TextArea textArea, ISegment completionSegment, EventArgs insertionRequestEventArgs)
            {
                textArea.Document.Replace(completionSegment, Text + " ");
            }
        }

        CompletionWindow mWindow;

        readonly AvaloniaEdit.TextEditor mTextBox;
        readonly IDataProvider mDataProvider;
        readonly string mTrigger;
    }
}
