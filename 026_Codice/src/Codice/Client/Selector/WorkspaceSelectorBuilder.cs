/*
 * Accumulates the repository rules of a workspace selector from a sequence of calls:
 * CreateRepositorySelector opens a rule, CreateItemSelector adds an item to a pending list, the
 * branch, label, checkout and shelve calls fill in the latest item, and AddItemSelectors moves the
 * pending items into the latest rule. BuildWorkspaceSelector hands over the collected rules and
 * starts a new set.
 */
using System.Collections.Generic;

using Codice.CM.Common.Selectors;
using Codice.Client.Common;

namespace Codice.Client.Selector
{
    public class WorkspaceSelectorBuilder
    {
        public WorkspaceSelector BuildWorkspaceSelector()
        {
            WorkspaceSelector result = new WorkspaceSelector ();
            result.Selectors = mRepositorySelectors.ToArray();
            // Rules are cleared so the next build starts empty; pending item selectors are not
            // cleared here.
            mRepositorySelectors.Clear();
            return result;
        }

        public void CreateRepositorySelector( string name )
        {
            // Each repository name may appear in one rule only, compared exactly.
            if (ContainsRepository(name))
            {
                throw new CmClientException("ONLY_ONE_REP_RULE_BY_REP",
                            name);
            }

            RepositorySelector rule = new RepositorySelector();
            rule.name = name;
            mRepositorySelectors.Add( rule );
        }

        private bool ContainsRepository(string name)
        {
            foreach (RepositorySelector rule in mRepositorySelectors)
            {
                if (rule.name == name)
                    return true;
            }

            return false;
        }

        public RepositorySelector GetCurrentRepositorySelector()
        {
            int currentIndex = mRepositorySelectors.Count - 1;

            // With no rules the index is -1 and null is returned.
            if (currentIndex >= mRepositorySelectors.Count || currentIndex < 0)
                return null;

            return mRepositorySelectors[currentIndex];
        }

        public void CreateItemSelector( string path )
        {
            ItemSelector item_selector = new ItemSelector();
            item_selector.path = path;
            // Every item selector is created recursive.
            item_selector.recursive = true;
            mItemSelectors.Add( item_selector );
        }

        public ItemSelector GetCurrentItemSelector(  )
        {
            // Throws when no item selector is pending, so the branch, label, checkout and shelve
            // calls need CreateItemSelector first.
            return mItemSelectors[mItemSelectors.Count - 1];
        }

        public void CreateBranchSelector( string name )
        {
            BranchSelector repository_branch = new BranchSelector();
            repository_branch.name = name;
            repository_branch.smart = false;
            GetCurrentItemSelector().branch = repository_branch;
        }


        public void CreateSmartBranchSelector( string name )
        {
            BranchSelector repository_branch = new BranchSelector();
            repository_branch.name = name;
            // A smart branch also sets a checkout branch of the same name, replacing any checkout
            // set earlier on this item.
            repository_branch.smart = true;
            GetCurrentItemSelector().branch = repository_branch;

            CheckoutBranch checkout = new CheckoutBranch();
            checkout.name = name;
            GetCurrentItemSelector().checkout = checkout;
        }

        public void CreateLabelSelector( string name )
        {
            LabelSelector repository_label = new LabelSelector();
            repository_label.name = name;
            GetCurrentItemSelector().label = repository_label;
        }

        public void CreateCheckoutBranch( string name )
        {
            CheckoutBranch checkout = new CheckoutBranch();
            checkout.name = name;
            GetCurrentItemSelector().checkout = checkout;
        }

        public void AddItemSelectors()
        {
            RepositorySelector rs = GetCurrentRepositorySelector();
            // With no rule yet, the pending items are kept and go to the rule that the next
            // AddItemSelectors call finds.
            if (rs == null)
                return;

            // Replaces any items the rule already had, then empties the pending list.
            rs.items = mItemSelectors.ToArray();
            mItemSelectors.Clear();
        }

        internal void CreateShelveSelector(string name)
        {
            ShelveSelector shelve = new ShelveSelector();
            shelve.name = name;
            GetCurrentItemSelector().shelve = shelve;
        }

        List<RepositorySelector> mRepositorySelectors =
            new List<RepositorySelector>();

        List<ItemSelector> mItemSelectors =
            new List<ItemSelector>();
    }
}
