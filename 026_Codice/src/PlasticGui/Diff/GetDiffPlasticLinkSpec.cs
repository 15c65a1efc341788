/*
 * Turns a diff link URI into one or two object specs of the form prefix, name, then "@rep:" and a
 * repository. It finds the path segment that names the object kind (its Description plus "/"),
 * URL-decodes the segments that follow into a name, and adds the kind prefix such as "br:" or
 * "cs:". The repository spec is derived from the same URI and also used to record a feature-use
 * event. Both methods return null when the kind segment is absent.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;

using Codice.CM.Common;

using Codice.Client.Common.EventTracking;
using Codice.Utils;
using HttpUtility = System.Web.HttpUtility;

namespace PlasticGui.Diff
{
    public static class GetDiffPlasticLinkSpec
    {
        public enum LinkType
        {
            [Description("changesets")]
            Changeset,
            [Description("branches")]
            Branch,
            [Description("labels")]
            Label,
            [Description("shelvesets")]
            Shelveset,
        }

        public static string GetSpec(LinkType type, string argument)
        {
            // new Uri throws UriFormatException when the argument is not an absolute URI.
            var uri = new Uri(argument);
            var sb = new StringBuilder();
            sb.Append(GetTypePrefix(type));

            // Uri.Segments keeps each segment's trailing slash, which is why the kind word is
            // searched with "/" appended.
            var startSegment = Array.IndexOf(
                uri.Segments, GetEnumDescription(type) + "/");
            if (startSegment < 0)
                return null;

            sb.Append(HttpUtility.UrlDecode(uri.Segments[startSegment + 1]).Trim('/'));

            // For the path "/repo/branches/main/task/diff" the segments are "/", "repo/",
            // "branches/", "main/", "task/" and "diff", so startSegment is 2 and the name begins
            // "main". Segment 4 is "task/", not "diff", so the loop runs for i = 4 and stops
            // before the last segment, giving "br:main/task".
            if (!HttpUtility.UrlDecode(uri.Segments[startSegment + 2]).Equals("diff"))
                for (int i = startSegment + 2; i < uri.Segments.Length-1; i++)
                    sb.AppendFormat(
                        "/{0}", 
                        HttpUtility.UrlDecode(uri.Segments[i]).Trim('/'));

            RepositorySpec repspec = 
                CreateRepSpecFromUri.GetRepSpecFromUri(uri, GetEnumDescription(type));

            Codice.Client.Common.EventTracking.TrackFeatureUseEvent.For(
                repspec,
                "click diff plastic link");

            // The repository is appended last, after the full name has been built.
            sb.AppendFormat("@rep:{0}", repspec.ToString());
            return sb.ToString();
        }

        public static string[] GetTwoSpecs(LinkType type, string argument)
        {
            var uri = new Uri(argument);
            string prefix = GetTypePrefix(type);

            var startSegment = Array.IndexOf(
                uri.Segments, GetEnumDescription(type) + "/");
            if (startSegment < 0)
                return null;

            string specList = uri.Segments[startSegment + 1];

            // The split is on "..", so "10..12" becomes "10" and "12". A name
            // that itself contains "-" is kept whole.
            string[] specs = specList.Trim('/').Split(new[] { ".." }, StringSplitOptions.None);
            RepositorySpec repspec =
                CreateRepSpecFromUri.GetRepSpecFromUri(uri, GetEnumDescription(type));

            Codice.Client.Common.EventTracking.TrackFeatureUseEvent.For(
                repspec,
                "click diff plastic link");

            // Decoding runs after the split, so an encoded dot pair in a name does not act as a
            // separator. With the segment "10..12/" and a Changeset link the result is
            // "cs:10@rep:…" and "cs:12@rep:…", both carrying the same repository.
            specs[0] = prefix + HttpUtility.UrlDecode(specs[0]) +
                       "@rep:" + repspec.ToString();
            specs[1] = prefix + HttpUtility.UrlDecode(specs[1]).Trim('/') +
                       "@rep:" + repspec.ToString();

            return specs;
        }

        static string GetTypePrefix(LinkType type)
        {
            // A LinkType with no case yields an empty prefix.
            string result = string.Empty;
            switch (type)
            {
                case LinkType.Changeset:
                    result = "cs:";
                    break;
                case LinkType.Branch:
                    result = "br:";
                    break;
                case LinkType.Label:
                    result = "lb:";
                    break;
                case LinkType.Shelveset:
                    result = "sh:";
                    break;
            }
            return result;
        }

        /// <summary>
        /// Reads the DescriptionAttribute by reflection from the enum field that has this value's
        /// name, returning null when there is none.
        /// </summary>
        static string GetEnumDescription(Enum value)
        {
            System.Type type = value.GetType();
            DescriptionAttribute attribute = type.GetField(
                value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false)
                .FirstOrDefault() as DescriptionAttribute;

            return attribute == null ? null : attribute.Description;
        }
    }
}
