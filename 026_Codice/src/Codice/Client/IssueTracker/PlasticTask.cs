using System;
using System.Text.RegularExpressions;
using System.IO;

using Codice.Utils;
using HttpUtility = System.Web.HttpUtility;

namespace Codice.Client.IssueTracker
{
    /// <summary>
    /// Task data shown from an issue tracker; text properties are stored with HTML removed and
    /// entities decoded.
    /// </summary>
    public class PlasticTask
    {
        public string Id;
        public string RepName;
        public bool CanBeLinked = true;

        private string mTitle;
        private string mDescription;
        private string mStatus;
        private string mOwner;

        public override string ToString()
        {
            // Title may be empty, giving "id - ".
            return String.Concat(Id, " - ", Title);
        }

        public string Title
        {
            get { return mTitle; }
            set { mTitle = StripHtmlTags(value); }
        }

        public string Description
        {
            get { return mDescription; }
            set { mDescription = StripHtmlTags(value); }
        }

        public string Status
        {
            get { return mStatus; }
            set { mStatus = StripHtmlTags(value); }
        }

        public virtual string Owner
        {
            get { return mOwner; }
            set { mOwner = StripHtmlTags(value); }
        }

        /// <summary>
        /// Equality here is by Id only and is ordinal; otherTask must not be null.
        /// </summary>
        public bool IsEqualTo(PlasticTask otherTask)
        {
            return otherTask.Id == Id;
        }

        /// <summary>
        /// Keeps reference hashing, so hash-based collections do not group tasks by Id.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Null and empty both give empty, so these properties never store null.
        /// </summary>
        private string StripHtmlTags(string text)
        {
            if (text == null)
                return String.Empty;

            if (text == String.Empty)
                return String.Empty;

            // Explanation for the Regex is:
            // < = literal opening (
            // (     start of a capture group
            // .     match any character
            // |     or
            // \n    a new line character
            // )     end of the capture group
            // *     0 or many groups
            // ?     lazy match rather than greedy
            // > = literal closing )


            string strippedText = Regex.Replace(text, "<(.|\\n)*?>", String.Empty);

            // Decoding runs after tag removal, so an encoded "&lt;b&gt;" comes out as "<b>" and is
            // kept as text.
            return DecodeHTMLSpecialChars(strippedText);
        }

        string DecodeHTMLSpecialChars(string text)
        {
            StringWriter writer = new StringWriter();

            try
            {
                HttpUtility.HtmlDecode(text, writer);
                return writer.ToString();
            }
            finally
            {
                writer.Close();
            }
        }
    }
}
