/*
 * Turns a repository URI into a spec, taking the server from the authority and the name from the
 * path segments.
 */
using System;

using Codice.CM.Common;
using Codice.Utils;
using HttpUtility = System.Web.HttpUtility;

namespace PlasticGui
{
    public static class CreateRepSpecFromUri
    {
        public static RepositorySpec GetRepSpecFromUri(Uri uri, string type)
        {
            return new RepositorySpec
            {
                Server = GetServerNameFromUri(uri),
                Name = GetRepNameFromUri(uri, type)
            };
        }

        /// <summary>
        /// The segments between "repos/" and the type segment are URL-decoded and joined with '/'.
        /// For /repos/a/b/branch/ with type "branch" this gives "a/b". If either segment is
        /// missing, the result is null.
        /// </summary>
        static string GetRepNameFromUri(Uri uri, string type)
        {
            int reposSegmentIndex = Array.IndexOf(uri.Segments, "repos/");
            if (reposSegmentIndex < 0)
                return null;

            int typeSegmentIndex = Array.IndexOf(uri.Segments, type + "/");
            if (typeSegmentIndex < 0)
                return null;

            string repName = HttpUtility.UrlDecode(uri.Segments[reposSegmentIndex + 1].Trim('/'));

            for (int i = reposSegmentIndex + 2; i < typeSegmentIndex; ++i)
            {
                repName += '/' + HttpUtility.UrlDecode(uri.Segments[i].Trim('/'));
            }

            return repName;
        }

        static string GetServerNameFromUri(Uri uri)
        {
            string serverName = string.Empty;

            // An authority of "ssl" or "udt" marks a prefixed form. The marker is cut out and the
            // URI reparsed so the real host becomes the authority, and the matching prefix is kept
            // for the result.
            if (uri.Authority == "ssl")
            {
                serverName = "ssl://";
                uri = new Uri(uri.AbsoluteUri.Replace("ssl//", ""));
            }

            if (uri.Authority == "udt")
            {
                serverName = "udt://";
                uri = new Uri(uri.AbsoluteUri.Replace("udt//", ""));
            }

            // When the port is not positive and the authority contains a dot, its last dot becomes
            // '@', so "a.b.c" turns into "a.b@c". Otherwise the authority is kept as it is.
            serverName += uri.Port <= 0 && uri.Authority.Contains(".") 
                ? uri.Authority.Remove(uri.Authority.LastIndexOf("."), 1)
                    .Insert(uri.Authority.LastIndexOf("."), "@")
                : uri.Authority;
            return serverName;
        }
    }
}
