/*
 * Holds one entry of a command report: a severity, a message, the affected item path, its creation
 * time, and flags that mark the item as a file, an unresolved xlink or a bad path. Instances are
 * built either from a text message or from an exception, and any constructor that omits a flag
 * leaves it false. GetSeverityString turns the severity into a localized label.
 */
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class ReportLine
    {
        public bool IsFile { get { return mbIsFile; } }

        public bool IsUnresolvedXlink { get { return mbIsUnresolvedXlink; } }

        public bool IsBadPath { get { return mbIsBadPath; } }

        /// <summary>
        /// Severity is the only property that can change after construction; every other value is
        /// fixed by the constructor.
        /// </summary>
        public ReportSeverity Severity
        {
            get { return mSeverity; }
            set { mSeverity = value; }
        }

        public string Message
        {
            get { return mErrorMessage;}
        }

        public string ItemPath
		{
			get { return mItemPath; }
		}

		public System.DateTime TimeStamp
		{
			get { return mTimeStamp; }
		}

		public ReportLine( ReportSeverity severity, string errorMessage, string itemPath, bool isFile)
		{
			mSeverity = severity;
			mErrorMessage = errorMessage;
			mItemPath = itemPath;
            mbIsFile = isFile;
        }

		/// <summary>
		/// Constructors that take an exception always set Error severity and pass the exception's
		/// message through Localization.GetCorrectExceptionMessage instead of storing it raw.
		/// </summary>
		public ReportLine(System.Exception exception, string itemPath, bool isFile)
		{
            mSeverity = ReportSeverity.Error;
			mErrorMessage = Localization.GetCorrectExceptionMessage(exception.Message);
			mItemPath = itemPath;
            mbIsFile = isFile;
        }

		public ReportLine(string errorMessage, string itemPath, bool isFile)
		{
			mSeverity = ReportSeverity.Error;
			mErrorMessage = errorMessage;
			mItemPath = itemPath;
            mbIsFile = isFile;
        }

        public ReportLine(System.Exception exception, string itemPath, bool isFile, bool isUnresolvedXlink)
        {
            mSeverity = ReportSeverity.Error;
            mErrorMessage = Localization.GetCorrectExceptionMessage(exception.Message);
            mItemPath = itemPath;
            mbIsFile = isFile;
            mbIsUnresolvedXlink = isUnresolvedXlink;
        }

        public ReportLine(ReportSeverity severity, string errorMessage, string itemPath, bool isFile, bool isUnresolvedXlink, bool isBadPath)
        {
            mSeverity = severity;
            mErrorMessage = errorMessage;
            mItemPath = itemPath;
            mbIsFile = isFile;
            mbIsUnresolvedXlink = isUnresolvedXlink;
            mbIsBadPath = isBadPath;
        }

        public ReportLine(System.Exception exception, string itemPath, bool isFile, bool isUnresolvedXlink, bool isBadPath)
        {
            mSeverity = ReportSeverity.Error;
            mErrorMessage = Localization.GetCorrectExceptionMessage(exception.Message);
            mItemPath = itemPath;
            mbIsFile = isFile;
            mbIsUnresolvedXlink = isUnresolvedXlink;
            mbIsBadPath = isBadPath;
        }

        /// <summary>
        /// The severity is cast to a localization name by its underlying number, so Warning (1) is
        /// looked up as the Name member whose value is 1.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string GetSeverityString()
        {
            return BaseCommandsLocalization.GetString((BaseCommandsLocalization.Name)mSeverity);
        }

		private ReportSeverity mSeverity;
		private string mErrorMessage;
		private string mItemPath;
		/// <summary>
		/// Field initializers run before any constructor body, so TimeStamp records when the line
		/// was created.
		/// </summary>
		private System.DateTime mTimeStamp = System.DateTime.Now;
        private bool mbIsFile = false;
        private bool mbIsUnresolvedXlink = false;
        private bool mbIsBadPath = false;
    }

    /// <summary>
    /// Member order fixes the numeric values that GetSeverityString casts, so reordering changes
    /// which label is shown.
    /// </summary>
    public enum ReportSeverity { Info, Warning, Error, Fatal }
}
