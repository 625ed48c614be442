// Stands in for the UI framework's label with links: the text runs in a wrapping row, each
// "{n}" in it becoming a flat button with the n-th link text that runs the n-th action.
using System.Linq;
using System.Text.RegularExpressions;

using Avalonia.Controls;
using Avalonia.Interactivity;

using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using Codice.Client.Common;

namespace AppUiFramework.Controls
{
    public class MultiLinkLabel : WrapPanel
    {
        public MultiLinkLabel(MultiLinkLabelData data)
        {
            string[] parts = Regex.Split(data.Text, @"\{(\d+)\}");

            // Split keeps the captured link numbers at the odd positions.
            for (int i = 0; i < parts.Length; i++)
            {
                if (i % 2 == 0)
                {
                    if (parts[i].Length > 0)
                        Children.Add(TextBlocks.CreateTextBlock(parts[i]));
                    continue;
                }

                int link = int.Parse(parts[i]);
                Button button = Buttons.CreateFlatButton(data.LinkTexts[link]);
                button.Tag = data.LinkActions[link];
                mEventExceptionsCatcher.SetClickEvent(button, LinkButton_Click);
                Children.Add(button);
            }
        }

        public static Control BuildForMessageBox(MultiLinkLabelData data)
        {
            return new MultiLinkLabel(data);
        }

        public void Dispose()
        {
            foreach (Button button in Children.OfType<Button>())
                mEventExceptionsCatcher.UnsetClickEvent(button, LinkButton_Click);
        }

        void LinkButton_Click(object sender, RoutedEventArgs e)
        {
            ((System.Action)((Button)sender).Tag)();
        }

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
