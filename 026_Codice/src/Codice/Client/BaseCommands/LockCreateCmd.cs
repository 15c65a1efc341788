/*
 * Console command that locks one or more items on a branch. Execute checks the options, reads the
 * branch spec and then the item specs, and resolves each item to a numeric id. Every item must
 * belong to the branch's repository. It then resolves the branch id and repository info and hands
 * all the ids to CreateSmartLock.Create. An item spec that carries no item id is resolved through
 * the local workspace tree, which supplies both the repository and the item id.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Codice.Client.BaseCommands.Lock;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class LockCreateCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_LOCK_CREATE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_LOCK_CREATE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_LOCK_CREATE");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            // Only the machine-readable option is registered as allowed for this command.
            List<string> availableOptions = new List<string>();

            KnownCommandOptions.MachineReadable.Add(availableOptions);

            string errorMessage;
            if (!CheckCommandOptions.Check(cla, availableOptions, out errorMessage))
            {
                notifier.NotifyError(errorMessage);
                return 1;
            }

            // The first positional argument is the branch, and every remaining argument is an item
            // to lock; ReadArgument returns null once they run out.
            string branch = cla.ReadArgument();

            List<string> itemsToLock = new List<string>();

            string item;
            while ((item = cla.ReadArgument()) != null)
                itemsToLock.Add(item);

            // A missing branch or an empty item list prints the usage text and exits with code 1.
            if (string.IsNullOrEmpty(branch) ||
                itemsToLock.Count == 0)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            SpecGenerator specGenerator = new SpecGenerator(GetCurrentRepository());
            BranchSpec brSpec = GetBranchSpec (branch, specGenerator);

            List<long> itemIds = new List<long>();

            foreach (string itemSpec in itemsToLock)
            {
                ItemSpec iSpec = GetItemSpec(itemSpec, specGenerator);

                // An item from a different repository than the branch throws an exception instead
                // of returning an exit code.
                if (!iSpec.repSpec.Equals(brSpec.repSpec))
                {
                    throw new Exception(BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.DifferentRepositorySpecs));
                }

                itemIds.Add(iSpec.itemId);
            }

            SpecResolver resolver = new SpecResolver();

            long brId = resolver.GetObjectIdFromSpec(brSpec);
            // A branch id of -1 means the branch spec did not resolve to a branch.
            if (brId == -1)
                throw new CmException("BR_NOT_FOUND", branch);

            RepositoryInfo repInfo = resolver.GetRepInfo(brSpec.repSpec);

            // All item ids are locked on the one branch in a single call.
            CreateSmartLock.Create(
                repInfo,
                itemIds,
                brId);

            return 0;
        }

        static ItemSpec GetItemSpec(string item, SpecGenerator specGenerator)
        {
            ItemSpec iSpec = specGenerator.GenItemSpec(false, item);

            // The && binds tighter than ||, so this rejects a null spec, or a spec that has an
            // item id but no repository.
            if (iSpec == null ||
                iSpec.itemId != -1 && iSpec.repSpec == null)
                specGenerator.ExceptIncorrectSpec(item);

            // A spec that already carries an item id also has its repository and is returned
            // unchanged.
            if (iSpec.itemId != -1)
                return iSpec;

            // A relative path is resolved against the current directory before the workspace tree
            // lookup.
            string fullyQualifiedPath = Path.GetFullPath(iSpec.path);

            IWorkspaceTreeHandler wkTreeHandler =
                CmConnection.Get().GetWorkspaceTreeHandler();

            Codice.Client.Commands.WkTree.WorkspaceTreeNode node =
                wkTreeHandler.WkGetWorkspaceTreeNode(fullyQualifiedPath);

            // A path with no workspace node, or a node without revision info, raises
            // ITEM_NOT_FOUND.
            if (node == null || node.RevInfo == null)
            {
                throw new CmException("ITEM_NOT_FOUND", iSpec.path);
            }

            // Both fields are filled from the node, so the repository comparison in Execute uses
            // the workspace's repository.
            iSpec.repSpec = node.RepSpec;
            iSpec.itemId = node.RevInfo.ItemId;

            return iSpec;
        }

        static BranchSpec GetBranchSpec(string branch, SpecGenerator specGenerator)
        {
            BranchSpec brSpec = specGenerator.GenBranchSpec(false, branch);

            // A spec that parses but has no branch name is reported as incorrect.
            if (brSpec == null ||
                string.IsNullOrEmpty(brSpec.brName))
                specGenerator.ExceptIncorrectSpec(branch);

            return brSpec;
        }
    }
}
