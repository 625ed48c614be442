// Stands in for the HTML renderer's panel: the HTML's text without its markup.
using System.Net;
using System.Text.RegularExpressions;

using Avalonia.Controls;
using Avalonia.Media;

namespace TheArtOfDev.HtmlRenderer.Avalonia
{
    public class HtmlPanel : Border
    {
        public string Text
        {
            get { return mText; }
            set
            {
                mText = value;
                // Only line-break and paragraph-end tags become newlines here; the real panel lays
                // out all the markup.
                mTextBlock.Text = value == null ? null : WebUtility.HtmlDecode(
                    Regex.Replace(Regex.Replace(value, @"<br\s*/?>|</p>", "\n"), "<[^>]*>", string.Empty)).Trim();
            }
        }

        public HtmlPanel()
        {
            mTextBlock = new TextBlock();
            mTextBlock.TextWrapping = TextWrapping.Wrap;
            Child = mTextBlock;
        }

        string mText;
        readonly TextBlock mTextBlock;
    }
}
