/*
 * Extracts the first link from markup of the form [[action|text]]. It returns the text with the
 * link markers and action stripped, the position and length of the link text within that stripped
 * text, and the action. Markup without "[[" comes back unchanged with an empty action. For "See
 * [[open|here]] now" the result is PlainText "See here now", LinkPosition 4, LinkLength 4 and
 * LinkAction "open".
 */
using System;

namespace PlasticGui
{
    /// <summary>
    /// LinkPosition and LinkLength index into PlainText, not the markup; when no link is found they
    /// are left at 0.
    /// </summary>
    public class LinkText
    {
        public string PlainText;
        public int LinkPosition;
        public int LinkLength;
        public string LinkAction;
    }

    public static class LinkParser
    {
        const string LINK_SEPARATOR = "|";
        const string LINK_START = "[[";
        const string LINK_END = "]]";

        public static LinkText ParseString(string markup)
        {
            LinkText result = new LinkText();

            // Only the first "[[" is looked at; any later tags stay in PlainText as literal text.
            int tagPosition = GetTagPosition(markup);

            if (tagPosition == -1)
            {
                result.PlainText = markup;
                result.LinkAction = string.Empty;
                return result;
            }

            int actionPosition = GetActionPosition(tagPosition);
            int actionLength = GetActionLength(markup, actionPosition);

            int linkPosition = GetLinkPosition(tagPosition, actionLength);
            int linkLength = GetLinkLength(markup, linkPosition);

            int tagEnd = GetTagEnd(tagPosition, actionLength, linkLength);

            result.PlainText = RemoveTag(markup, tagPosition, actionLength, tagEnd);
            result.LinkPosition = tagPosition;
            result.LinkLength = linkLength;
            result.LinkAction = GetAction(markup, actionPosition, actionLength);

            return result;
        }

        static string RemoveTag(
            string markup, 
            int tagPosition, 
            int actionLength, 
            int tagEnd)
        {
            // The closing "]]" is removed first because tagEnd was computed on the unmodified
            // string; removing the opening part first would shift it. In the example, tagEnd is 15
            // and the second Remove deletes 7 characters at 4.
            markup = markup.Remove(tagEnd, LINK_END.Length);
            markup = markup.Remove(tagPosition, LINK_START.Length + actionLength + LINK_SEPARATOR.Length);
            return markup;
        }

        static string GetAction(string markup, int actionPosition, int actionLength)
        {
            return markup.Substring(actionPosition, actionLength);
        }

        static int GetActionLength(string markup, int actionPosition)
        {
            // If no "|" follows the "[[", IndexOf gives -1 and this length goes negative, which
            // makes the later Substring and Remove calls throw.
            return markup.IndexOf(LINK_SEPARATOR, actionPosition) - actionPosition;
        }

        static int GetLinkLength(string markup, int linkPosition)
        {
            return markup.IndexOf(LINK_END, linkPosition) - linkPosition;
        }

        static int GetTagPosition(string markup)
        {
            return markup.IndexOf(LINK_START);
        }

        static int GetActionPosition(int tagPosition)
        {
            return tagPosition + LINK_START.Length;
        }

        static int GetLinkPosition(int tagPosition, int actionLength)
        {
            return tagPosition + LINK_START.Length + actionLength + LINK_SEPARATOR.Length;
        }

        static int GetTagEnd(int tagPosition, int actionLength, int linkLength)
        {
            return tagPosition + LINK_START.Length + actionLength + LINK_SEPARATOR.Length + linkLength;
        }
    }
}
