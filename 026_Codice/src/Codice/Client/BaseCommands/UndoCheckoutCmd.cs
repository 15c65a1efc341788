/*
 * Implements the undo-checkout console command. It validates options, turns the arguments into
 * paths and modifier flags, and then reverts checkouts inside a locked workspace transaction.
 * Execute builds the flags and the local-change options. DoUndoCheckout applies pending local
 * changes before undoing checkouts, and commits or rolls back both together. If the workspace's
 * changeset was deleted, all changes are discarded from the workspace root and an update follows.
 */
using System.Collections.Generic;

using Codice.Client.Common;
using Codice.Client.Common.EventTracking;
using Codice.Client.Commands;
using Codice.CM.Common;
using Codice.CM.WorkspaceServer;

namespace Codice.Client.BaseCommands
{
	public class UndoCheckoutCmd : BaseConsoleCmd
	{
		protected override string DoGetDescription()
		{
			return CmHelpLocalization.GetString("CMD_DESCRIPTION_UNDOCHECKOUT");
		}

		protected override string DoGetUsage()
		{
			return CmHelpLocalization.GetString("CMD_USAGE_UNDOCHECKOUT");
		}

		protected override string DoGetHelp()
		{
			return CmHelpLocalization.GetString("CMD_HELP_UNDOCHECKOUT");
		}

		public override int Execute(CommandLineArguments cla)
		{
			ICmdNotifier notifier = this;

			string error;
			if (!CheckCommandOptions.Check(cla, GetOptions(), out error))
			{
				notifier.NotifyError(error);
				return 1;
			}

			ReadMachineReadableOptions(cla);

			bool bProcessSymlinks = cla["--symlink"] != null;

			List<string> paths =
				GetUncoPaths(cla, bProcessSymlinks);

			// Having no paths means there is nothing to undo, and that still counts as success.
			if (paths.Count == 0)
				return 0;

			UndoCheckoutModifiers flags =
				UndoCheckoutModifiers.Recurse;

			if (cla["--symlink"] != null)
			{
				flags |= UndoCheckoutModifiers.ProcessSymlinks;
			}

			bool bSilent = cla["--silent"] != null;

			if (bSilent)
				flags |= UndoCheckoutModifiers.Silent;

			ApplyLocalChangesOptions applyLocalOptions =
				GetApplyLocalOptions(cla);

			// Keeping local changes sets the types to apply to None, which makes ApplyChanged skip
			// the apply step entirely.
			if (cla.ContainsOption("-k")
				|| cla.ContainsOption("--keepchanges"))
			{
				flags |= UndoCheckoutModifiers.KeepLocalChanges;
				applyLocalOptions.TypesToApply = ChangeTypes.None;
			}

			WorkspaceInfo wkInfo = GetWorkspaceFromPath(paths[0]);

			if (wkInfo.IsDynamic
				&& (flags & UndoCheckoutModifiers.KeepLocalChanges) != 0)
			{
				notifier.NotifyError(
					BaseCommandsLocalization.GetString(
						BaseCommandsLocalization.Name.CmUncoIncompatibleFlag));
				notifier.NotifyError(GetUsage(cla));
				return 1;
			}

			// A deleted changeset needs either --silent together with --all, or an interactive
			// session where the user confirms. The session is interactive when --force-interactive
			// is given or input is not redirected. Otherwise the command fails with 1, and a
			// declined prompt returns 0.
			if (IsWorkspaceChangesetDeleted.Check(wkInfo))
			{
				bool explicitDiscardAll = bSilent &&
					cla["--all"] != null;
				bool forceInteractive = cla["--force-interactive"] != null ||
					!IsInputRedirected;

				if (!explicitDiscardAll && !forceInteractive)
				{
					notifier.NotifyError(BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.DeleteChangesetDiscardAllChangesNotInteractive));
					return 1;
				}

				if (!explicitDiscardAll && 
					!CliUndoDeletedChangesetChangesQuestion.AllowDiscardAll(GetConsolePrinter(), GetConsoleReader()))
				{
					return 0;
				}

				// The whole workspace is then reverted from its root. The flags are replaced
				// rather than extended, so Silent, ProcessSymlinks and KeepLocalChanges given
				// earlier no longer apply.
				paths.Clear();
				paths.Add(wkInfo.ClientPath);

				flags = UndoCheckoutModifiers.Recurse |
					UndoCheckoutModifiers.HandleDeletedChangesets;

				applyLocalOptions.TypesToApply =
					ChangeTypes.LocallyDeleted |
					ChangeTypes.Changed |
					ChangeTypes.LocallyMoved;
			}

			return DoUndoCheckout(
				notifier,
				wkInfo,
				paths,
				flags,
				applyLocalOptions) ? 0 : 1;
		}

		/// <summary>
		/// Collects the explicit paths plus the directory of every bare "*" wildcard. The current
		/// directory is used only when there are neither. For example, arguments holding only a
		/// wildcard other than "*" give an empty list, so Execute returns 0 without acting.
		/// </summary>
		public static List<string> GetUncoPaths(CommandLineArguments cla, bool bProcessSymlinks)
		{
			List<string> result = CommandLinePaths.ReadAndFilterPaths(cla, bProcessSymlinks);

			List<CommandLineArguments.WildcardArgument> wildcardArguments = cla.GetWildCardArguments();

			foreach (CommandLineArguments.WildcardArgument wildcardArgument in wildcardArguments)
			{
				//uncheckout doesn't accept "-<specific>" wildcard expressions
				if (wildcardArgument.Wildcard != "*")
					continue;

				result.Add(CommandLinePaths.GetPath(wildcardArgument.Directory, bProcessSymlinks));
			}

			if (result.Count > 0 || wildcardArguments.Count > 0)
				return result;

			result.Add(CommandLinePaths.GetPath(CurrentDirectory.Get(), bProcessSymlinks));
			return result;
		}

		/// <summary>
		/// Returns false, after rolling back, when applying local changes fails; any exception also
		/// rolls back and is rethrown. The workspace lock is held until the end, including the
		/// optional update after the commit.
		/// </summary>
		bool DoUndoCheckout(
			ICmdNotifier notifier,
			WorkspaceInfo wkInfo,
			List<string> paths,
			UndoCheckoutModifiers flags,
			ApplyLocalChangesOptions applyLocalOptions)
		{
			ITransactionManager transactionManager =
				TransactionManager.Get();

			transactionManager.LockWorkspace(wkInfo, LockingOperationType.Undo);

			try
			{
				// The working-branch resolver is swapped for the length of the transaction and
				// restored in the finally block even if the undo throws. The update below runs
				// after it has been restored.
				IWorkingBranchIdResolver workingBranchOverride =
					WorkingBranchResolverProvider.SetCustomWorkingBranchResolver(
						wkInfo, new WorkingWithoutBranchResolver());

				try
				{
					transactionManager.CreateMainWorkspaceTransaction(
						wkInfo, LockingOperationType.Undo);

					try
					{
						List<string> skippedLocks;
						if (!ApplyChanged(notifier, wkInfo, paths, applyLocalOptions, out skippedLocks))
						{
							transactionManager.RollbackMainWorkspaceTransaction(wkInfo);
							return false;
						}

						UndoCheckoutCmdImpl cmdImpl = new UndoCheckoutCmdImpl(wkInfo, notifier, null);
						cmdImpl.UndoCheckout(paths, skippedLocks, flags);

						transactionManager.CommitMainWorkspaceTransaction(wkInfo);
					}
					catch
					{
						transactionManager.RollbackMainWorkspaceTransaction(wkInfo);
						throw;
					}
				}
				finally
				{
					WorkingBranchResolverProvider.RestoreCustomWorkingBranchResolver(
						wkInfo, workingBranchOverride);
				}

				if (UndoCheckoutCmdImpl.IsFlagEnabled(flags, UndoCheckoutModifiers.HandleDeletedChangesets))
				{
					// When the update is not allowed, the undo still counts as success. The
					// warning is left out in silent mode.
					if (!UndoCheckoutCmdImpl.IsAllowedUpdateOnDeletedObject(wkInfo, mbMachineReadable))
					{
						if (!UndoCheckoutCmdImpl.IsFlagEnabled(flags
							, UndoCheckoutModifiers.Silent))
						{
							notifier.NotifyError(
								BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.UpdateDeletedSelectorObjectSkipped));
						}

						return true;
					}

					// Update the workspace only in case the object or changeset do exist
					return UpdateWorkspace(wkInfo, flags, notifier);
				}

				return true;
			}
			finally
			{
				transactionManager.UnlockWorkspace(wkInfo);
			}
		}

		/// <summary>
		/// Updates the whole workspace from its client path and passes Silent on. Success means the
		/// update reported no errors.
		/// </summary>
		static bool UpdateWorkspace(
			WorkspaceInfo wkInfo,
			UndoCheckoutModifiers flags,
			ICmdNotifier notifier)
		{
			Codice.Client.Commands.UpdateFlags updateFlags = Codice.Client.Commands.UpdateFlags.None;

			if (UndoCheckoutCmdImpl.IsFlagEnabled(flags, UndoCheckoutModifiers.Silent))
				updateFlags |= Codice.Client.Commands.UpdateFlags.Silent;

			UpdateLauncher updateLauncher = new UpdateLauncher(wkInfo, updateFlags, notifier);
			IUpdateResult updateResult = updateLauncher.Launch(wkInfo.ClientPath);
			return !updateResult.HasErrors();
		}

		static ApplyLocalChangesOptions GetApplyLocalOptions(CommandLineArguments cla)
		{
			ApplyLocalChangesOptions result =
				ApplyLocalChangesCmd.GetApplyLocalChangesOptions(cla);

			result.bTmpChangesToUndo = true;
			result.Operation = DependenciesOperation.UndoCheckout;
			return result;
		}

		static bool ApplyChanged(
			ICmdNotifier notifier,
			WorkspaceInfo wkInfo,
			List<string> paths,
			ApplyLocalChangesOptions options,
			out List<string> skippedLocks)
		{
			// With nothing to apply, skippedLocks stays null and UndoCheckoutCmdImpl.UndoCheckout
			// receives null.
			if (ChangeTypesOperator.IsEmpty(options.TypesToApply))
			{
				skippedLocks = null;
				return true;
			}

			return ApplyLocalChangesCmd.ApplyChanges(
				wkInfo, paths, options, notifier, out skippedLocks);
		}

		/// <summary>
		/// Lists the options accepted by CheckCommandOptions.Check, extended with the shared
		/// apply-local-changes and machine-readable options.
		/// </summary>
		static List<string> GetOptions()
		{
			List<string> result = new List<string>
			{
				"--symlink",
				"--silent",
				"--force-interactive",
				"-k",
				"--keepchanges",
			};

			KnownCommandOptions.ApplyLocalChanges.Add(result);
			KnownCommandOptions.MachineReadable.Add(result);
			return result;
		}
	}
}
