using System;
using System.Reflection;

namespace PlasticGui.WorkspaceWindow
{
    public class GetAboutDialogData
    {
        public static string CopyrightLabelText() {
            // The year comes from the local clock at call time, so the text changes with the
            // machine date.
            return PlasticLocalization.GetString(
                          PlasticLocalization.Name.CopyrightTextFormat,
                          System.DateTime.Now.Year.ToString());
        }

        public static string ReleaseNotesLink()
        {
            return PlasticLocalization.GetString(PlasticLocalization.Name.ReleaseNotesUrlPreffix) + PlasticSCMVersion();
        }

        public static string PlasticSCMVersion()
        {
            return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        public static string ReleaseName()
        {
            var productAttribute = GetAttribute<AssemblyProductAttribute>();
            if (productAttribute == null || productAttribute.Product == null)
                return string.Empty;

            // The product text is cut at "(build" and then trimmed, so "Name 10 (build 123)"
            // yields "Name 10". A product without that marker is returned whole.
            var index = productAttribute.Product.IndexOf("(build");
            if (index == -1)
                return productAttribute.Product;

            return productAttribute.Product.Substring(0, index).Trim();
        }

        public static string SpotifyLink()
        {
            var songAttribute = GetAttribute<SpotifySongId>();
            if (songAttribute == null || songAttribute.SongID == null)
                return string.Empty;

            // The result is empty when the assembly carries no song attribute or the attribute has
            // no id.
            return string.Format("https://open.spotify.com/track/{0}", songAttribute.SongID);
        }

        static TAttribute GetAttribute<TAttribute>() where TAttribute : Attribute
        {
            // GetCustomAttributes(Type, bool) returns an array of the requested attribute type, so
            // the cast holds. Only the first attribute is used, and when there is none the result
            // is null.
            var attributes = (TAttribute[])Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(TAttribute), false);
            if (attributes.Length == 0)
                return default(TAttribute);

            return attributes[0];
        }
    }

    /// <summary>
    /// This attribute can only be applied to an assembly. SongID comes from the constructor
    /// argument or is set by name in the attribute usage.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    class SpotifySongId : Attribute
    {
        public string SongID { get; set; }

        public SpotifySongId()
        {
        }

        public SpotifySongId(string link)
        {
            SongID = link;
        }
    }
}
