/*
 * Reads and writes the user's sync view definitions in a plain-text file in the user config
 * folder. Every public read or change holds one static lock and rereads the whole file, and
 * changes then rewrite it in full, so saves and deletes within the process do not lose each
 * other's edits. Reading parses line by line and tracks the current view, source and target, so
 * each line attaches to what came before it; writing emits the same layout. Files in an older
 * format are read by SyncViewOldDataStoreReader, and parse failures become a corrupt-configuration
 * CmClientException.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Codice.CM.Common;
using Codice.Client.Common;
using Codice.LogWrapper;
using Codice.Utils;
using PlasticGui;

#region

namespace PlasticGui.WorkspaceWindow.Sync
{
	public static class SyncViewDataStore
	{
		public static List<SyncView> ReadSyncViews()
		{
			string syncViewFile = UserConfigFolder.GetConfigFile(SYNC_VIEWS_FILE);
			lock (mSyncLock)
			{
				return ReadSyncViews(syncViewFile);
			}
		}

		/// <summary>
		/// Replaces the stored view equal to view, as SyncView's equality decides, or appends it; a
		/// null view is ignored.
		/// </summary>
		public static void SaveSyncView(SyncView view)
		{
			if (view == null)
			{
				return;
			}
			string syncViewFile = UserConfigFolder.GetConfigFile(SYNC_VIEWS_FILE);
			lock (mSyncLock)
			{
				List<SyncView> syncViews = ReadSyncViews(syncViewFile);
				int index = syncViews.IndexOf(view);
				if (index == -1)
				{
					syncViews.Add(view);
				}
				else
				{
					syncViews[index] = view;
				}
				Save(syncViewFile, syncViews);
			}
		}

		/// <summary>
		/// Removes the view equal to view and rewrites the file; the file is left untouched when no
		/// such view is stored.
		/// </summary>
		public static void DeleteSyncView(SyncView view)
		{
			if (view == null)
			{
				return;
			}
			string syncViewFile = UserConfigFolder.GetConfigFile(SYNC_VIEWS_FILE);
			lock (mSyncLock)
			{
				List<SyncView> syncViews = ReadSyncViews(syncViewFile);
				if (!syncViews.Contains(view))
				{
					return;
				}
				syncViews.Remove(view);
				Save(syncViewFile, syncViews);
			}
		}

		/// <summary>
		/// Corruption error naming the config file, thrown by the parser for lines out of order or
		/// missing values.
		/// </summary>
		internal static CmClientException BuildCorruptDataException()
		{
			string configFile = UserConfigFolder.GetConfigFile(SYNC_VIEWS_FILE);
			return new CmClientException("CORRUPT_CONFIGURATION_FILE", new object[]
			{
				configFile
			});
		}

		private static CmClientException BuildCorruptDataException(Exception innerException)
		{
			string configFile = UserConfigFolder.GetConfigFile(SYNC_VIEWS_FILE);
			mLog.ErrorFormat("Error reading the SyncView configuration file {0}. Error:{1} StackTrace:{2}", new object[]
			{
				configFile,
				innerException.Message,
				innerException.StackTrace
			});
			string message = "CORRUPT_CONFIGURATION_FILE";
			object[] args = new object[] { configFile };
			return new CmClientException(innerException, message, args);
		}

		private static List<SyncView> ReadSyncViews(string syncViewFile)
		{
			List<SyncView> result;
			// A missing file reads as no views.
			if (!File.Exists(syncViewFile))
			{
				result = new List<SyncView>();
			}
			else
			{
				StreamReader streamReader = new StreamReader(File.Open(syncViewFile, FileMode.Open, FileAccess.Read, FileShare.Read));
				try
				{
					if (SyncViewOldDataStoreReader.IsOldFormat(streamReader))
					{
						result = SyncViewOldDataStoreReader.ReadSyncViews(streamReader);
					}
					else
					{
						result = Read(streamReader);
					}
				}
				catch (CmClientException)
				{
					// Corruption errors raised by the parser pass through unchanged; any other
					// exception is logged and wrapped as corruption below.
					throw;
				}
				catch (Exception innerException)
				{
					throw SyncViewDataStore.BuildCorruptDataException(innerException);
				}
				finally
				{
					if (streamReader != null)
					{
						((IDisposable)streamReader).Dispose();
					}
				}
			}
			return result;
		}

		/// <summary>
		/// For example, the lines sync: A, then src -&gt; dst, then excluded: followed by a GUID
		/// produce view A with source src and target dst, with that GUID excluded on the target. A
		/// source line before any sync: line throws corruption.
		/// </summary>
		private static List<SyncView> Read(StreamReader reader)
		{
			List<SyncView> syncViews = new List<SyncView>();
			SyncView syncView = null;
			SyncReplicationSource sourceRepositoryName = null;
			SyncReplicationTarget syncReplicationTarget = null;
			string line;
			while ((line = reader.ReadLine()) != null)
			{
				line = line.Trim();
				if (!IsLineNeeded(line))
				{
					continue;
				}
				if (IsNewSyncView(line))
				{
					syncView = new SyncView(GetSyncViewName(line));
					syncViews.Add(syncView);
					continue;
				}
				// Excluded lines apply to the target of the most recent source line, so they must
				// follow a line with a separator.
				if (IsExcludedBranch(line))
				{
					AddExcludedBranch(line, syncReplicationTarget);
					continue;
				}
				// Any other line is a source, optionally followed by -> and a target. A line
				// without a target sets the current target to null.
				sourceRepositoryName = AddSource(line, syncView);
				syncReplicationTarget = AddDestination(line, sourceRepositoryName);
			}
			return syncViews;
		}

		/// <summary>
		/// Skips blank lines and lines starting with # or //; lines are already trimmed.
		/// </summary>
		private static bool IsLineNeeded(string line)
		{
			bool result;
			if (line == string.Empty)
			{
				result = false;
			}
			else if (line.StartsWith(COMMENT_LINE_PREFIX_1))
			{
				result = false;
			}
			else
			{
				result = !line.StartsWith(COMMENT_LINE_PREFIX_2);
			}
			return result;
		}

		private static bool IsNewSyncView(string line)
		{
			return line.StartsWith(SyncViewDataStore.SYNC_VIEW_PREFIX, StringComparison.InvariantCultureIgnoreCase);
		}

		private static string GetSyncViewName(string line)
		{
			// TrimStart with an empty array trims white space, so sync:   A names the view A.
			return line.Substring(SyncViewDataStore.SYNC_VIEW_PREFIX.Length).TrimStart(new char[0]);
		}

		private static bool IsExcludedBranch(string line)
		{
			return line.StartsWith(SyncViewDataStore.EXCLUDED_BRANCH_PREFIX, StringComparison.InvariantCultureIgnoreCase);
		}

		private static void AddExcludedBranch(string line, SyncReplicationTarget destination)
		{
			if (destination == null)
			{
				throw SyncViewDataStore.BuildCorruptDataException();
			}
			string branchGuid = line.Substring(SyncViewDataStore.EXCLUDED_BRANCH_PREFIX.Length).TrimStart(new char[0]);
			if (string.IsNullOrEmpty(branchGuid))
			{
				throw SyncViewDataStore.BuildCorruptDataException();
			}
			// A value that isn't a GUID makes this constructor throw, which ReadSyncViews turns
			// into a corruption error.
			Guid guid = new Guid(branchGuid);
			// An all-zero GUID is ignored, and a GUID already listed is not added twice.
			if (guid == Guid.Empty)
			{
				return;
			}
			foreach (Guid excludedGuid in destination.ExcludedBranches)
			{
				if (excludedGuid == guid)
				{
					return;
				}
			}
			destination.ExcludedBranches.Add(guid);
		}

		private static SyncReplicationSource AddSource(string line, SyncView view)
		{
			if (view == null)
			{
				throw SyncViewDataStore.BuildCorruptDataException();
			}
			int separatorIndex = line.IndexOf(SyncViewDataStore.SOURCE_TARGET_SEPARATOR);
			string sourceRepository;
			if (separatorIndex < 0)
			{
				sourceRepository = line;
			}
			else
			{
				sourceRepository = line.Substring(0, separatorIndex).TrimEnd(new char[0]);
			}
			if (string.IsNullOrEmpty(sourceRepository))
			{
				throw SyncViewDataStore.BuildCorruptDataException();
			}
			RepositorySpec repositorySpec = SyncViewDataStore.GetRepositorySpec(sourceRepository);
			// Sources are matched by RepositorySpec equality, so a repository repeated on several
			// lines keeps one source that collects all its targets.
			foreach (SyncReplicationSource syncReplicationSource in view.ReplicationSources)
			{
				if (syncReplicationSource.Repository.Equals(repositorySpec))
				{
					return syncReplicationSource;
				}
			}
			SyncReplicationSource newSource = new SyncReplicationSource(view, repositorySpec);
			view.ReplicationSources.Add(newSource);
			return newSource;
		}

		private static SyncReplicationTarget AddDestination(string line, SyncReplicationSource source)
		{
			if (source == null)
			{
				throw SyncViewDataStore.BuildCorruptDataException();
			}
			int separatorIndex = line.IndexOf(SyncViewDataStore.SOURCE_TARGET_SEPARATOR);
			SyncReplicationTarget result;
			// No separator means a source with no target. The null returned makes any following
			// excluded line a corruption error.
			if (separatorIndex < 0)
			{
				result = null;
			}
			else
			{
				string repository = line.Substring(separatorIndex + SyncViewDataStore.SOURCE_TARGET_SEPARATOR.Length);
				repository = repository.TrimStart(new char[0]);
				RepositorySpec repositorySpec = SyncViewDataStore.GetRepositorySpec(repository);
				// Targets are also deduplicated by RepositorySpec equality within their source.
				foreach (SyncReplicationTarget syncReplicationTarget in source.Targets)
				{
					if (syncReplicationTarget.Repository.Equals(repositorySpec))
					{
						return syncReplicationTarget;
					}
				}
				SyncReplicationTarget newTarget = new SyncReplicationTarget(source, repositorySpec);
				source.Targets.Add(newTarget);
				result = newTarget;
			}
			return result;
		}

		private static RepositorySpec GetRepositorySpec(string repository)
		{
			return SyncViewDataStore.mSpecGen.GenRepositorySpec(false, repository);
		}

		/// <summary>
		/// The StreamWriter truncates and rewrites the file, so the list passed must hold every
		/// view to keep.
		/// </summary>
		private static void Save(string syncViewsFile, List<SyncView> syncViews)
		{
			using (StreamWriter streamWriter = new StreamWriter(syncViewsFile))
			{
				if (syncViews != null)
				{
					foreach (SyncView view in syncViews)
					{
						SyncViewDataStore.SaveView(streamWriter, view);
					}
				}
			}
		}

		private static void SaveView(StreamWriter writer, SyncView view)
		{
			// This literal matches SYNC_VIEW_PREFIX plus a space, which GetSyncViewName trims when
			// reading back.
			writer.WriteLine("sync: " + view.Name);
			foreach (SyncReplicationSource syncReplicationSource in view.ReplicationSources)
			{
				SyncViewDataStore.SaveSource(writer, syncReplicationSource);
			}
		}

		private static void SaveSource(StreamWriter writer, SyncReplicationSource source)
		{
			// A source without targets is written as a bare indented line, which reads back as a
			// source with no target.
			if (source.Targets.Count == 0)
			{
				writer.WriteLine("    " + source.Repository.ToString());
			}
			else
			{
				foreach (SyncReplicationTarget destination in source.Targets)
				{
					SyncViewDataStore.SaveDestination(writer, destination);
				}
			}
		}

		private static void SaveDestination(StreamWriter writer, SyncReplicationTarget destination)
		{
			writer.Write("    ");
			// Each target repeats its source on the line, as source -> target, and AddSource
			// matches it back to a single source.
			writer.Write(destination.SyncReplicationSource.Repository);
			writer.Write(" ");
			writer.Write(SyncViewDataStore.SOURCE_TARGET_SEPARATOR);
			writer.Write(" ");
			writer.WriteLine(destination.Repository);
			foreach (Guid value in destination.ExcludedBranches)
			{
				writer.Write(SyncViewDataStore.EXCLUDED_INDENTANTION);
				writer.Write(SyncViewDataStore.EXCLUDED_BRANCH_PREFIX);
				writer.Write(" ");
				writer.WriteLine(value);
			}
			// The blank line after excluded entries is skipped on reading.
			if (destination.ExcludedBranches.Count > 0)
			{
				writer.WriteLine();
			}
		}

		/// <summary>
		/// Guards every read-modify-write of the sync views file within this process.
		/// </summary>
		private static object mSyncLock = new object();

		private static SpecGenerator mSpecGen = new SpecGenerator();

		private static ILog mLog = LogManager.GetLogger("SyncViewDataStore");

		private const string SYNC_VIEWS_FILE = "syncviews.conf";

		private const string SYNC_VIEW_PREFIX = "sync:";

		private const string EXCLUDED_BRANCH_PREFIX = "excluded:";

		private const string SOURCE_TARGET_SEPARATOR = "->";

		private const string COMMENT_LINE_PREFIX_1 = "#";

		private const string COMMENT_LINE_PREFIX_2 = "//";

		private const string WRITER_FIELDS_SEPARATOR = " ";

		private const string INDENTANTION_LEVEL = "    ";

		private const string SOURCES_INDENTANTION = "    ";

		private const string EXCLUDED_INDENTANTION = "        ";
	}
}
#endregion
