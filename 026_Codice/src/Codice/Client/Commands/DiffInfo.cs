/*
 * Holds the two sides of a diff, its revision type and optional tool, comparison method and
 * encoding names.
 */
using Codice.CM.Common;

namespace Codice.Client.Commands
{
    public class DiffInfo
    {
        public DiffMember Left;
        public DiffMember Right;
        public EnumRevisionType Type;

		public string Tool;
		public string ComparisonMethod;
		public string TextEncoding;

        /// <summary>
        /// Editable only when the right side is local and has revision info; a null Right throws.
        /// </summary>
        public bool IsEditable()
        {
            return Right.IsLocal() && (Right.revInfo != null);
        }
    }
}
