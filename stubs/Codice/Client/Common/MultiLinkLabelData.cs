// Stand-in for the client library's text with links: "{0}", "{1}"... in the text stand for the
// link texts, each running its action when clicked.
using System;
using System.Collections.Generic;

namespace Codice.Client.Common
{
    public class MultiLinkLabelData
    {
        public string Text { get; private set; }
        public List<string> LinkTexts { get; private set; }
        public List<Action> LinkActions { get; private set; }

        public MultiLinkLabelData(string text, string linkText, Action linkAction)
            : this(text, new List<string> { linkText }, new List<Action> { linkAction })
        {
        }

        public MultiLinkLabelData(string text, List<string> linkTexts, List<Action> linkActions)
        {
            Text = text;
            LinkTexts = linkTexts;
            LinkActions = linkActions;
        }
    }
}
