/*
 * Collects App Store app links. The source's own path is tested first. Then each line of the form
 * add.adnetworks.apple.<name> = <url> has its URL tested, and every URL matching the app-link
 * pattern adds its matched part to the returned set.
 */
#pragma warning disable 105

namespace UnityEngine.Advertisements.Editor {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text.RegularExpressions;

    internal class SkAdNetworkUrlParser : ISkAdNetworkParser {
        public string GetExtension() {
            return SkAdNetworkFileExtension.NONE;
        }

        public HashSet<string> ParseSource(ISkAdNetworkSource source) {
            var foundIds = new HashSet<string>();

            var cleanIds = new Action<string> ((url) => {
                if (string.IsNullOrWhiteSpace(url))
                    return;

                var match = Regex.Match(url, "^https://(itunes|apps)\\.apple\\.com/app(/.*?)?/id\\d+");
                if (match.Success)
                    foundIds.Add(match.Value);
            });

            using (var fs = source.Open())
            using (var sr = new StreamReader(fs)) {

            cleanIds(source.Path);

            string line;
            // The first group captures everything from http or https to the end of the line, after
            // the equals sign and any spaces.
            var adnRegex = new Regex("^add\\.adnetworks\\.apple\\..*?=\\s*?(https?.*)$");
            while ((line = sr.ReadLine()) != null) {
                var match = adnRegex.Match(line);
                if (!match.Success)
                    continue;

                var url = match.Groups[1];
                if (url == null)
                    continue;

                cleanIds(url.Value);
            }
            }

            return foundIds;
        }
    }
}
