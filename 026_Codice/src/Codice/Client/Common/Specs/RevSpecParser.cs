using System.Text.RegularExpressions;

using Codice.CM.Common;
using Codice.Client.Common.Specs;

namespace Codice.Client.Common.Specs
{
    public static class RevSpecParser
    {
        const string REV_BODY_GROUP_NAME = "revbody";
        /// <summary>
        /// Matches any run of characters that does not cross into a "#br:", "#lb:", "#cs:" or
        /// "#sh:" qualifier.
        /// </summary>
        const string REV_PATH_VALID_CHAR_SEQUENCE = @"((?!#br:)(?!#lb:)(?!#cs:)(?!#sh:).)+";

        // may contain everything starting at leftmost character, but:
        //   not starting with "revid:"
        //   not starting with "itemid:"
        //   not containing "#br:"
        //   not containing "#lb:"
        //   not containing "#cs:"
        const string REV_PATH_REGEX =
            @"(?!revid:)(?!itemid:)" + REV_PATH_VALID_CHAR_SEQUENCE;

        const string REV_BODY_PATH_REGEX =
            @"(?<" + REV_BODY_GROUP_NAME + @">" + REV_PATH_REGEX + ")";

        // may contain everything starting at leftmost character except:
        //   anything previous to "serverpath:"
        //
        const string REV_BODY_SERVER_PATH_REGEX =
            @"(?<" + REV_BODY_GROUP_NAME + @">serverpath:" +
            REV_PATH_REGEX + ")";

        const string REV_BRANCH_GROUP_NAME = "brname";

        // may contain everything starting at leftmost character
        // but not containing "#" or "@"
        const string REV_BRANCH_REGEX =
            @"(br:(?<" + REV_BRANCH_GROUP_NAME + @">[^@#]+)(#LAST)?)";

        const string REV_LABEL_GROUP_NAME = "lbname";

        // may contain everything starting at leftmost character
        // but not containing "#" or "@"
        const string REV_LABEL_REGEX =
            @"(lb:(?<" + REV_LABEL_GROUP_NAME + @">[^@#]+))";

        const string REV_CSET_GROUP_NAME = "csnumber";
        const string REV_CSET_REGEX =
            "(cs:(?<" +
            REV_CSET_GROUP_NAME + @">[0-9]+))";

        const string REV_SHELVE_GROUP_NAME = "shnumber";
        /// <summary>
        /// A shelve number is only digits. TryParse stores it as a negative csNumber.
        /// </summary>
        const string REV_SHELVE_REGEX =
            "(sh:(?<" +
            REV_SHELVE_GROUP_NAME + @">[0-9]+))";

        const string REV_REPSPEC_GROUP_NAME = "repspec";

        // may contain everything starting at leftmost character
        const string REV_REPSPEC_REGEX =
            @"(@(?<" + REV_REPSPEC_GROUP_NAME + @">.+))";

        // path/serververpath types
        // may end with: #cs:23 or #sh:123 or #lb:BL001 or #br:/main/task001, optionally followed by @rep:myrep@repserver:localhost:7095
        const string REV_ADDITIONAL_INFO_REGEX =
            @"(\#(" +
                REV_CSET_REGEX + "|" +
                REV_SHELVE_REGEX + "|" +
                REV_LABEL_REGEX + "|" +
                REV_BRANCH_REGEX +
                ")" +
                REV_REPSPEC_REGEX + "?)";

        // rev:/main@rep:myrep@repserver:localhost:8084
        //
        // "rev:"  -> prefix
        // "/main" -> path, required
        // "@"     -> repSpecPrefix, required
        // "rep:myrep@repserver:localhost:8084"  -> repSpec

        const string REV_PATH_SPEC_REGEX =
            REV_BODY_PATH_REGEX +
            REV_ADDITIONAL_INFO_REGEX + "?";

        // rev:revid:120380@rep:myrep@repserver:localhost:8084
        //
        // "rev:"    -> prefix
        // "120380"  -> revId
        // "@"       -> repSpecPrefix
        // "rep:myrep@repserver:localhost:8084"  -> repSpec

        const string REV_BODY_REVID_SPEC_REGEX =
            @"(?<" + REV_BODY_GROUP_NAME + @">" +
            "revid:" + "[0-9]+" + ")";

        const string REV_REVID_SPEC_REGEX =
            REV_BODY_REVID_SPEC_REGEX +
            REV_REPSPEC_REGEX + "?";  // optional

        // rev:itemid:76394#br:/main@rep:myrep@repserver:localhost:8084
        //
        // "rev:"    -> prefix
        // "76394"   -> itemId
        // "#"       -> binarySep
        // "br:"     -> notNumberSpecPrefix
        // "/main"   -> brSpec
        // "@"       -> repSpecPrefix
        // "rep:myrep@repserver:localhost:8084"  -> repSpec

        const string REV_BODY_ITEMID_SPEC_REGEX =
            @"(?<" + REV_BODY_GROUP_NAME + @">" +
            "itemid:" + "[0-9]+" + ")";

        const string REV_ITEMID_SPEC_REGEX =
            REV_BODY_ITEMID_SPEC_REGEX + REV_ADDITIONAL_INFO_REGEX;

        // rev:serverpath:/src/file.txt#cs:86@rep:myrep@repserver:localhost:7000

        const string REV_SERVER_PATH_SPEC_REGEX =
            REV_BODY_SERVER_PATH_REGEX + REV_ADDITIONAL_INFO_REGEX;

        // the whole spec
        const string REV_REGEX = @"^rev:(" +
            REV_PATH_SPEC_REGEX + @"|" +
            REV_BODY_REVID_SPEC_REGEX + REV_REPSPEC_REGEX + @"?|" +  // the "?" makes it optional
            REV_ITEMID_SPEC_REGEX + "|" +
            REV_SERVER_PATH_SPEC_REGEX + ")$";

        public static bool TryParse(string intspec, ref string body,
            ref string brName, ref string lbName, ref string csNumber, ref string repspec)
        {
            // The regex is built again on every call.
            Regex regex = new Regex(REV_REGEX);

            Match match = regex.Match(intspec);
            if (!match.Success)
                return false;

            // Groups that did not match give "", not null. Callers test with IsNullOrEmpty.
            body = match.Groups[REV_BODY_GROUP_NAME].ToString();
            brName = match.Groups[REV_BRANCH_GROUP_NAME].ToString();
            lbName = match.Groups[REV_LABEL_GROUP_NAME].ToString();
            csNumber = match.Groups[REV_CSET_GROUP_NAME].ToString();

            string shNumber = match.Groups[REV_SHELVE_GROUP_NAME].ToString();
            // A shelve becomes csNumber "-N", for example sh:12 gives "-12", so shelves and
            // changesets share one field.
            if (!string.IsNullOrEmpty(shNumber))
                csNumber = "-" + shNumber;

            repspec = match.Groups[REV_REPSPEC_GROUP_NAME].ToString();

            return true;
        }
    }
}
