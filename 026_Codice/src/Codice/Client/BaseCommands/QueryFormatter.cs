/*
 * Turns the list of items a query returns into text lines, which go either to the command notifier
 * or into a buffer that is later written to a file. The constructor records which placeholder
 * names each object type allows. It picks a default layout when no format is given, rewrites named
 * placeholders such as {date} into numbered ones for string.Format, and rejects names the type
 * does not allow. PrintQueryResult then picks a formatter for the object type, gets one row of
 * resolved values per item, and formats and emits each row through Dump. XmlQueryFormatter derives
 * from it to wrap the output in an XML root element, build default layouts with one element per
 * allowed field, and escape each value.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Text;
using System.Security;

using Codice.CM.Common;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Common.Threading;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Output is produced through three hooks: PrintPreffix for a header, PrintQueryResult for the
    /// rows, and PrintSuffixAndDump for a trailer and the file write. With a dump file set, nothing
    /// reaches the file until PrintSuffixAndDump runs.
    /// </summary>
    internal class QueryFormatter
    {
        /// <summary>
        /// Allowed placeholder names per object type, all lowercase. A format is checked only
        /// against the list for its own type, so a type with no entry here, such as Merge, accepts
        /// any name. XmlQueryFormatter also reads these lists to build its default layouts.
        /// </summary>
        protected Dictionary<EnumQueryObjectType, List<string>>  mFomatters;

        /// <summary>
        /// Composite format string after ParseFormatString has replaced each "{name" with "{index",
        /// for example "{0, -8} {1}".
        /// </summary>
        string mFormat;
        string mDateFormat;

        /// <summary>
        /// Lowercased placeholder names where position k belongs to placeholder {k}. The same array
        /// is handed to the object formatters, so the value columns follow this order.
        /// </summary>
        string[] mFields;

        EnumQueryObjectType mObjectType;

        protected Encoding mEncoding;

        /// <summary>
        /// Called from the constructor after mFomatters has been filled, so overrides may read it.
        /// Types not listed here, such as MergeContributor, get "", which gives no fields and an
        /// empty line per item.
        /// </summary>
        protected virtual string GetDefaultFormat(EnumQueryObjectType type)
        {
            switch (type)
            {
                case EnumQueryObjectType.Revision: return this.REVISION_FORMAT;
                case EnumQueryObjectType.Branch: return this.BRANCH_FORMAT;
                case EnumQueryObjectType.Marker: return this.MARKER_FORMAT;
                case EnumQueryObjectType.AttributeEntity: return this.ATTRIBUTEENTITY_FORMAT;
                case EnumQueryObjectType.LinkEntity: return this.LINKENTITY_FORMAT;
                case EnumQueryObjectType.Changeset: return this.CHANGESET_FORMAT;
                case EnumQueryObjectType.Shelve: return this.SHELVE_FORMAT;
                case EnumQueryObjectType.User: return this.USER_FORMAT;
                case EnumQueryObjectType.Link: return this.LINK_FORMAT;
                case EnumQueryObjectType.Merge: return this.MERGE_FORMAT;
                case EnumQueryObjectType.Attribute: return this.ATTRIBUTE_FORMAT;
                case EnumQueryObjectType.RemovedRealization: return this.REMOVEDREALIZATION_FORMAT;
                case EnumQueryObjectType.MoveRealization: return this.MOVEDREALIZATION_FORMAT;
                case EnumQueryObjectType.ReplicationSource: return this.REPLICATION_SOURCE_FORMAT;
                case EnumQueryObjectType.ReplicationLog: return this.REPLICATION_LOG_FORMAT;
                case EnumQueryObjectType.Review: return this.REVIEW_FORMAT;
                case EnumQueryObjectType.ReviewComment: return this.REVIEWCOMMENT_FORMAT;
                case EnumQueryObjectType.ChangeReviewComment: return this.CHANGEREVIEWCOMMENT_FORMAT;
                case EnumQueryObjectType.SecuredPath: return this.SECUREDPATH_FORMAT;
            }
            return "";
        }
        /// <summary>
        /// In these layouts a name may be followed by an alignment: "{id, -8}" left-aligns the
        /// value in 8 characters. Only the "{name" part is rewritten, so the alignment survives.
        /// Being instance field initializers, they are set before the constructor body calls
        /// GetDefaultFormat.
        /// </summary>
        protected string REVISION_FORMAT = "{id, -8} {date} {type} {owner, -8} {path}#{branch}#{changeset}   {comment}";
        protected string REMOVEDREALIZATION_FORMAT = "{date} {owner, -8} {changeset, -8} {branch, -20} {path}";
        protected string MOVEDREALIZATION_FORMAT = "{owner, -8} {date} {srcchangeset, -8} {srcbranch, -20} {srcpath} {dstchangeset, -8} {dstbranch, -20} {dstpath}";
        protected string BRANCH_FORMAT = "{id, -8} {date} {name, -8} {owner, -8} {repository} {type}";
        protected string MARKER_FORMAT = "{id, -8} {date} {name, -8} {changeset} {branch, -20} {owner, -8} {repository}";     

        protected string LINKENTITY_FORMAT = "{id, -8} {date} {name, -8} {owner}";

        protected string ATTRIBUTEENTITY_FORMAT = "{id, -8} {date} {name, -8}  {owner, -8} {repository}";

        protected string CHANGESET_FORMAT = "{id, -8} {changesetid, -8} {branch, -20} {date} {owner, -8} {repository} {comment}";

        protected string SHELVE_FORMAT = "{id, -8} {shelveid, -8} {date} {owner, -8} {repository} {comment}";

        protected string USER_FORMAT = "{name, -20} {group}";

        /// <summary>
        /// Merge has no list in mFomatters, so the names in this layout, and in any custom Merge
        /// format, are never validated.
        /// </summary>
        protected string MERGE_FORMAT = "{src} --> {dst}";

        protected string LINK_FORMAT = "objid:{srcid}@repid:{srcrepid}@repserver:{srcrepserver} --> objid:{dstid}@repid:{dstrepid}@repserver:{dstrepserver}";

        protected string ATTRIBUTE_FORMAT = "objid:{srcid}@repid:{srcrepid}@repserver:{srcrepserver} -- {type} --> {value}";

        protected string REPLICATION_SOURCE_FORMAT = "{id, -8} {repository}@{server} {guid, -36}";

        protected string REPLICATION_LOG_FORMAT = "{id, -8} {date} {repository}@{server} {package, -3} {owner}";

        /// <summary>
        /// The title is wrapped in literal quote characters in the output.
        /// </summary>
        protected string REVIEW_FORMAT = "{id, -8} {date} {owner, -8} {status} {assignee} \"{title}\" {targettype} {target}"; 

        protected string REVIEWCOMMENT_FORMAT = "{reviewid} {date} {owner, -8} {comment} [{revisionid}-{location}]";

        protected string CHANGEREVIEWCOMMENT_FORMAT = "{reviewid} {date} {owner, -8} {type, -10} {parent} {comment} [{revisionid}-{location}]";

        protected string SECUREDPATH_FORMAT = "{id, -8} {path, -20} {tag, -20} {branches}";

        /// <summary>
        /// Collects every emitted line when a dump file is set. Only PrintSuffixAndDump writes it
        /// out.
        /// </summary>
        protected StringBuilder sbQuery = new StringBuilder();

        protected string mDumpfile = null;

        /// <summary>
        /// Receives each line directly when there is no dump file, and receives the encoding when
        /// one is given.
        /// </summary>
        private ICmdNotifier mNotifier = null;

        /// <summary>
        /// The order of steps matters. The allowed lists must exist before GetDefaultFormat (the
        /// XML override reads them) and before CheckFormatFields. The format must also be parsed
        /// before it is checked.
        /// </summary>
        internal QueryFormatter(
            ICmdNotifier notifier,
            EnumQueryObjectType type, 
            string format, 
            string dateformat,
            string dumpfile,
            Encoding encoding)
        {
            mEncoding = encoding;
            mDumpfile = dumpfile;

            mNotifier = notifier;

            // The encoding is forwarded only when given; otherwise the notifier keeps whatever
            // encoding it already has.
            if (encoding != null)
            {
                mNotifier.SetEncoding(encoding);
            }

            mFomatters = new Dictionary<EnumQueryObjectType, List<string>>();

            mFomatters.Add(EnumQueryObjectType.Revision, new List<string>(new string[] {
                "id",
                "comment",
                "date",
                "owner",
                "type",
                "size",
                "changeset",
				"parent",
                "item",
                "itemid",
                "branch",   
                "path",
                "repository",
                "repname",
                "repserver",
                "hash"
            }));

            mFomatters.Add(EnumQueryObjectType.Branch, new List<string>(new string[] {
                "id",
                "comment",
                "date",
                "owner",
                "name",
                "parent",
                "repository",
                "repname",
                "repserver",
                "type",
                "changeset",
                "guid"
            }));

            mFomatters.Add(EnumQueryObjectType.Marker, new List<string>(new string[] {
                "id",
                "comment",
                "date",
                "owner",
                "name",
                "changeset",
                "repository",
                "repname",
                "repserver",
                "branch",
                "branchid"
            }));   
             
            mFomatters.Add(EnumQueryObjectType.LinkEntity, new List<string>(
                new string[] {
                    "id",
                    "comment",
                    "date",
                    "owner",
                    "name",
                    "repository",
                    "repname",
                    "repserver"
                }));

            mFomatters.Add(EnumQueryObjectType.AttributeEntity, new List<string>(
                new string[] {
                    "id",
                    "comment",
                    "date",
                    "owner",
                    "name",
                    "repository",
                    "repname",
                    "repserver"
                }));


            mFomatters.Add(EnumQueryObjectType.Changeset, new List<string>(
                new string[] {
                    "id",
                    "changesetid",
                    "comment",
                    "date",
                    "owner",
                    "repository",
                    "repname",
                    "repserver",
                    "branch",
                    "parent",
                    "guid",
                    "rootrev"
                }));

            mFomatters.Add(EnumQueryObjectType.Shelve, new List<string>(
                new string[] {
                    "id",
                    "shelveid",
                    "comment",
                    "date",
                    "owner",
                    "repository",
                    "repname",
                    "repserver",
                    "parent",
                    "guid"
                }));

            mFomatters.Add(EnumQueryObjectType.User, new List<string>(
                new string[]{
                    "name",
                    "code",
                    "group"
                }));

            mFomatters.Add(EnumQueryObjectType.Link, new List<string>(
                new string[]{
                    "id",
                    "comment",
                    "date",
                    "owner",
                    "type",
                    "srcid",
                    "srccomment",
                    "srcdate",
                    "srcowner",
                    "srcrepid",
                    "srcrepname",
                    "srcrepserver",
                    "dstid",
                    "dstcomment",
                    "dstdate",
                    "dstowner",
                    "dstrepid",
                    "dstrepname",
                    "dstrepserver"
                }));

            mFomatters.Add(EnumQueryObjectType.MoveRealization, new List<string>(
                new string[]{
                    "id",
                    "date",
                    "owner",
                    "type",
                    "srcid",
                    "srccomment",
                    "srcdate",
                    "srcowner",
                    "srcchangeset",
                    "srcbranch",
                    "dstid",
                    "dstcomment",
                    "dstdate",
                    "dstowner",
                    "dstchangeset",
                    "dstbranch",
                    "baseid",
                    "basecomment",
                    "basedate",
                    "baseowner",
                    "basechangeset",
                    "basebranch",
                    "src",
                    "dst",
                    "srcpath",
                    "dstpath"
                }));

            mFomatters.Add(EnumQueryObjectType.Attribute, new List<string>(
                new string[]{
                    "id",
                    "comment",
                    "date",
                    "owner",
                    "type",
                    "srcid",
                    "srccomment",
                    "srcdate",
                    "srcowner",
                    "srcrepid",
                    "srcrepname",
                    "srcrepserver",
                    "name",
                    "value"
                }));

            mFomatters.Add(EnumQueryObjectType.MergeContributor, new List<string>(
                new string[]{
                    "itemid",
                    "branch",
                    "dirrevid",
                    "changeset",
                    "item",                    
                    "path",
                    "id",
                    "repid",
                    "repository",
                    "repname",
                    "repserver",
                    "comment",
                    "date",
                    "owner"
                }));

            mFomatters.Add(EnumQueryObjectType.RemovedRealization, new List<string>(
                new string[]{
                    "id",
                    "repid",
                    "repository",
                    "repname",
                    "repserver",
                    "owner",
                    "itemid",
                    "srcbranch",
                    "srcdirrevid",
                    "srcchangeset",
                    "dstbranch",
                    "dstdirrevid",
                    "dstchangeset",
                    "srcpath",
                    "srcitem",
                    "dstpath",
                    "dstitem",
                    "comment",
                    "date",
                    "changeset",
                    "branch",
                    "path"
                }));
            mFomatters.Add(EnumQueryObjectType.ReplicationSource, new List<string>(
                new string[] {
                    "id",
                    "server",
                    "repository",
                    "repname",
                    "guid"
                }));
            mFomatters.Add(EnumQueryObjectType.ReplicationLog, new List<string>(
                new string[] {
                    "id",
                    "owner",
                    "date",
                    "server",
                    "repository",
                    "repname",
                    "package"
                }));
            mFomatters.Add(EnumQueryObjectType.Review, new List<string>(
                new string[] {
                    "id",
                    "owner",
                    "date",
                    "title",
                    "status",
                    "assignee",
                    "targettype",
                    "target"
                }));
            mFomatters.Add(EnumQueryObjectType.ReviewComment, new List<string>(
                new string[] {
                    "id",
                    "owner",
                    "date",
                    "comment",
                    "revisionid",
                    "reviewid",
                    "location"
                }));
            mFomatters.Add(EnumQueryObjectType.ChangeReviewComment, new List<string>(
                new string[] {
                    "id",
                    "owner",
                    "date",
                    "comment",
                    "revisionid",
                    "reviewid",
                    "location",
                    "type",
                    "parent",
                    "changeset",
                    "appliedinchangeset",
                    "guid"
                }));
            mFomatters.Add(EnumQueryObjectType.SecuredPath, new List<string>(
                new string[] {
                    "id",
                    "owner",
                    "date",
                    "path",
                    "tag",
                    "branches"
                }));

            this.mObjectType = type;

            // Only null selects the default layout. An empty string is used as given, which yields
            // no placeholders and empty lines.
            if (format == null)
            {
                format = GetDefaultFormat(type); 
            }

            mDateFormat = dateformat;

            // Builds mFormat and the lowercased mFields that CheckFormatFields validates next.
            ParseFormatString(format);

            // Throws on the first disallowed name, so the instance is never built with an invalid
            // format.
            CheckFormatFields();          
        }

        internal virtual void PrintPreffix()
        {        
        }

        /// <summary>
        /// Without a dump file, every line has already gone to the notifier, so there is nothing to
        /// write. Otherwise the whole buffer is encoded in one go, falling back to Encoding.Default
        /// when no encoding was given.
        /// </summary>
        internal virtual void PrintSuffixAndDump()
        {
            if (mDumpfile != null)
            {
                Encoding encoding = mEncoding;

                if (encoding == null)
                {
                    encoding = Encoding.Default;
                }

                BaseServices.WriteFile(mDumpfile, encoding.GetBytes(sbQuery.ToString()));
            }
        }

        /// <summary>
        /// Picks the object formatter that matches the type fixed at construction. It passes the
        /// result list, the parsed field names and the date format, then formats each resolved row
        /// with mFormat.
        /// </summary>
        internal void PrintQueryResult(RepositoryInfo repInfo, WorkspaceInfo wkInfo, System.Collections.IList result)
        {
            ObjectFormatter formatter = null;

            switch (mObjectType)
            {
                case EnumQueryObjectType.Revision:               
                    // Revision, RemovedRealization and MoveRealization also receive workspace
                    // information. User receives neither repository information nor a date format.
                    formatter = new RevisionFormatter(repInfo, wkInfo, result, mFields, mDateFormat);

                    break;

                case EnumQueryObjectType.Branch:
                    formatter = new BranchFormatter(repInfo, result, mFields, mDateFormat);

                    break;

                case EnumQueryObjectType.Marker:
                    formatter = new MarkerFormatter(repInfo, result, mFields, mDateFormat);

                    break;

                case EnumQueryObjectType.LinkEntity:
                    formatter = new LinkEntityFormatter(repInfo, result, mFields, mDateFormat);

                    break;

                case EnumQueryObjectType.AttributeEntity:
                    formatter = new AttributeEntityFormatter(repInfo, result, mFields, mDateFormat);

                    break;

                case EnumQueryObjectType.Changeset:
                    formatter = new ChangesetFormatter(repInfo, result, mFields, mDateFormat);

                    break;

                case EnumQueryObjectType.Shelve:
                    formatter = new ShelveFormatter(repInfo, result, mFields, mDateFormat);

                    break;

                case EnumQueryObjectType.User:
                    formatter = new UserFormatter(result, mFields);

                    break;

                case EnumQueryObjectType.Link:
                    formatter = new LinkFormatter(repInfo, result, mFields, mDateFormat);

                    break;

                case EnumQueryObjectType.Merge:
                    formatter = new MergeFormatter(repInfo, result, mFields, mDateFormat);

                    break;

                case EnumQueryObjectType.Attribute:
                    formatter = new AttributeFormatter(repInfo, result, mFields, mDateFormat);

                    break;

                case EnumQueryObjectType.RemovedRealization:
                    formatter = new RemovedRealizationFormater(repInfo, wkInfo, result, mFields, mDateFormat);

                    break;

                case EnumQueryObjectType.MoveRealization:
                    formatter = new MoveRealizationFormater(repInfo, wkInfo, result, mFields, mDateFormat);

                    break;

                case EnumQueryObjectType.ReplicationSource:
                    formatter = new ReplicationSourceFormatter(repInfo, result, mFields, mDateFormat);

                    break;

                case EnumQueryObjectType.ReplicationLog:
                    formatter = new ReplicationLogFormatter(repInfo, result, mFields, mDateFormat);

                    break;

                case EnumQueryObjectType.Review:
                    formatter = new ReviewFormatter(repInfo, result, mFields, mDateFormat);

                    break;

                case EnumQueryObjectType.ReviewComment:
                    formatter = new ReviewCommentFormatter(repInfo, result, mFields, mDateFormat);

                    break;

                case EnumQueryObjectType.ChangeReviewComment:
                    formatter = new ChangeReviewCommentFormatter(repInfo, result, mFields, mDateFormat);

                    break;

                case EnumQueryObjectType.SecuredPath:
                    formatter = new SecuredPathFormatter(repInfo, result, mFields, mDateFormat);

                    break;

            }

            // Resolve yields one string array per item. Array element k is used as the argument
            // for placeholder {k} below.
            string[][] formatteditems = formatter.Resolve();
             
            for (int i = 0; i < formatteditems.Length; i++)
            {
                // Values pass through ScapeSolvedFields first, so a derived class can escape them
                // before they are placed into the layout.
                string msg = string.Format(mFormat, ScapeSolvedFields(formatteditems[i]));
                Dump(msg);
            }
        }

        /// <summary>
        /// Some urls like "http://localhost/abc/" have a lot of
        /// characters that have no sense in xml. We have to scape them. 
        /// </summary>
        protected virtual string[] ScapeSolvedFields(string[] solvedFields)
        {
            // Plain text output needs no escaping, so the array is returned unchanged.
            return solvedFields;
        }

        /// <summary>
        /// Example: "{id, -8} {date}" captures "id" and "date". Ordered in reverse, they give "{0,
        /// -8} {1}" with mFields = ["id", "date"].
        /// </summary>
        private void ParseFormatString(string format)
        {
            // regular expression for ex: "-8} {date} {type} {owner" 
            //                            "{repository}"
            string re_format = "[{]([A-Za-z]+)";

            // Names in the order they appear in the format, before sorting. Repeats are kept.
            List<string> fields = new List<string>();

            Regex token_re = new Regex(re_format, RegexOptions.IgnoreCase);

            // The pattern captures the run of letters right after each '{'. It stops at a comma,
            // space or '}', so the alignment part is not captured.
            MatchCollection token_list = token_re.Matches(format);

            foreach (Match token in token_list)
                fields.Add(token.Groups[1].ToString());

            //Stupid sorting to prevent some cases 
            //like {1} being replace before {10}
            fields.Sort();
            // Reverse order puts a longer name before its prefix. For example, "changesetid" comes
            // before "changeset", so "{changesetid" is replaced whole instead of "{changeset"
            // turning it into "{1id".
            fields.Reverse();
            // Replace changes every occurrence. A repeated name is therefore mapped entirely to
            // its first index, and its later copies in mFields match no text.
            for (int i = 0; i < fields.Count; i++)
                format = format.Replace("{" + fields[i], "{"+i);

            // Lowercasing happens after the replacement, because Replace is case sensitive and
            // must match the text as written. "{Date}" is rewritten first and then checked as
            // "date".
            for(int i=0;i<fields.Count;i++)
               fields[i] = fields[i].ToLower();

            mFormat = format;
            mFields = fields.ToArray();
        }
     
        /// <summary>
        /// Each parsed name must appear in the allowed list for the object type, otherwise a
        /// CmClientException carrying that name is thrown. Types with no list skip the check.
        /// </summary>
        private void CheckFormatFields()
        {       
            List<string> formatterFields;

            if (mFomatters.TryGetValue(mObjectType, out formatterFields))
            {
                string field;
                foreach (string field_aux in mFields)
                {
                    field = field_aux;
                    if (!formatterFields.Contains(field))
                        throw new CmClientException("FORMATTER_ERROR", new object[] { field });
                }
            }          
        }

        /// <summary>
        /// Without a dump file the line goes straight to the notifier. Otherwise it is only
        /// buffered in sbQuery.
        /// </summary>
        protected void Dump(string msg)
        {
            if (mDumpfile == null)
            {
                mNotifier.NotifyMessage(msg);

                return;
            }

            sbQuery.Append(msg);
            // Each buffered line ends with CRLF, whatever the platform.
            sbQuery.Append("\r\n");           
        }   
    }

    /// <summary>
    /// Emits the query as an XML document. A &lt;PLASTICQUERY&gt; root wraps one element per item,
    /// and every value is escaped.
    /// </summary>
    internal class XmlQueryFormatter : QueryFormatter
    {
        /// <summary>
        /// For caption "USER" and fields name, code, the result is "  &lt;USER&gt;", then "
        /// &lt;NAME&gt;{name}&lt;/NAME&gt;" and the same for code, then "  &lt;/USER&gt;". The
        /// tripled braces write literal "{name}" so ParseFormatString can number it later. Tag
        /// names hold no '{', so they are not mistaken for placeholders.
        /// </summary>
        protected virtual string GetFormatterString(string caption, List<string> fields)
        {
            StringBuilder content = new StringBuilder();
            
            foreach (string field in fields)
            {                
                content.Append(String.Format("    <{0}>{{{1}}}</{0}>\r\n", 
                    field.ToUpper(), field));
            }

            return string.Format("  <{0}>\r\n{1}  </{0}>", caption, content.ToString());
        }

        /// <summary>
        /// The default layout lists every allowed field of the type, using the type name in upper
        /// case as the element name.
        /// </summary>
        protected override string GetDefaultFormat(EnumQueryObjectType type)
        {
            // When the map has not been built, null is returned.
            if (mFomatters != null)
            {
                string caption = type.ToString().ToUpper();

                List<string> fields;

                // A type without a list, such as Merge, gets an element with no children.
                if (!mFomatters.TryGetValue(type, out fields))
                {
                    fields = new List<string>();
                }

                return GetFormatterString(caption, fields);
            }

            return null;
        }    
      
        /// <summary>
        /// When no date format is given, dates use "yyyy-MM-ddTHH:mm:ssK": a literal T between date
        /// and time, plus the time zone marker from K.
        /// </summary>
        internal XmlQueryFormatter(
            ICmdNotifier notifier,
            EnumQueryObjectType type,
            string format,
            string dateformat,
            string file,
            Encoding encoding)
            : base(notifier, type, format, 
                   string.IsNullOrEmpty(dateformat) ? "yyyy-MM-ddTHH:mm:ssK" : dateformat, 
                   file,
                   encoding)
        {
        }
   
        /// <summary>
        /// The declaration names the chosen encoding by its web name, UTF-8 when none is set, and
        /// opens the root element that PrintSuffixAndDump closes.
        /// </summary>
        internal override void PrintPreffix()
        {
            Encoding encoding = this.mEncoding;

            if (encoding == null)
            {
                encoding = Encoding.UTF8;
            }

            string xml_header = string.Format("<?xml version=\"1.0\" encoding=\"{0}\" ?>\r\n<PLASTICQUERY>", encoding.WebName);
            Dump(xml_header);
        }

        /// <summary>
        /// The closing tag is emitted before the base call, so it lands in the buffer before the
        /// buffer is written to the dump file.
        /// </summary>
        internal override void PrintSuffixAndDump()
        {
            string end = "</PLASTICQUERY>";
            Dump(end);
            base.PrintSuffixAndDump();
        }

        /// <summary>
        /// Builds a new array and escapes each value separately, leaving the formatter's rows
        /// untouched.
        /// </summary>
        protected override string[] ScapeSolvedFields(string[] solvedFields)
        {
            string[] scaped = new string[solvedFields.Length];

            for (int i = 0; i < solvedFields.Length; i++)
            {
                scaped[i] = ScapeTextField(solvedFields[i]);
            }

            return scaped;
        }

        private string ScapeTextField(string text)
        {
            // SecurityElement.Escape replaces <, >, &, " and ' with XML entities, so values cannot
            // break the element structure.
            return SecurityElement.Escape(text);
        }
    }

}
