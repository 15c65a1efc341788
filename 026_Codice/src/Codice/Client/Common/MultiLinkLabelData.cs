using System;

namespace Codice.Client.Common
{
    /// <summary>
    /// A label whose link text runs an action when clicked, such as the "don't ask again" check
    /// box of a question that links to the settings it changes.
    /// </summary>
    public class MultiLinkLabelData
    {
        public readonly string Text;
        public readonly string LinkText;
        public readonly Action LinkClickAction;

        public MultiLinkLabelData(string text, string linkText, Action linkClickAction)
        {
            Text = text;
            LinkText = linkText;
            LinkClickAction = linkClickAction;
        }
    }
}
