/*
 * Adapts SpecGenerator to the ISpecGenerator interface for one repository. Each Gen method
 * forwards the spec text with false as the first argument. When the generator yields null, the
 * method hands the text to ExceptIncorrectSpec before returning the result. GetObjectSpec instead
 * accepts only repository object specs and throws CmClientException for anything else.
 */
using Codice.CM.Common;
using static Codice.CM.Common.AttributeChecker;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands.Find
{
    internal class FindSpecGenerator : ISpecGenerator
    {
        internal FindSpecGenerator(RepositoryInfo repInfo)
        {
            mSpecGen = new SpecGenerator(repInfo);
        }

        /// <summary>
        /// Members are explicit interface implementations, so they can be reached only through an
        /// ISpecGenerator reference.
        /// </summary>
        AttributeSpec ISpecGenerator.GenAttributeSpec(string spec)
        {
            AttributeSpec result = mSpecGen.GenAttributeSpec(
                false, spec);

            if (result == null)
                mSpecGen.ExceptIncorrectSpec(spec);

            return result;
        }

        BranchSpec ISpecGenerator.GenBranchSpec(string spec)
        {
            BranchSpec result = mSpecGen.GenBranchSpec(
                false, spec);

            if (result == null)
                mSpecGen.ExceptIncorrectSpec(spec);

            return result;
        }

        ItemSpec ISpecGenerator.GenItemSpec(string spec)
        {
            ItemSpec result = mSpecGen.GenItemSpec(
                false, spec);

            if (result == null)
                mSpecGen.ExceptIncorrectSpec(spec);

            return result;
        }

        LinkEntitySpec ISpecGenerator.GenLinkEntitySpec(string spec)
        {
            LinkEntitySpec result = mSpecGen.GenLinkEntitySpec(
                false, spec);

            if (result == null)
                mSpecGen.ExceptIncorrectSpec(spec);

            return result;
        }

        BaseRevSpec ISpecGenerator.GenRevSpec(string spec)
        {
            BaseRevSpec result = mSpecGen.GenRevSpec(
                false, spec);

            if (result == null)
                mSpecGen.ExceptIncorrectSpec(spec);

            return result;
        }

        ObjectSpec ISpecGenerator.GetObjectSpec(string spec)
        {
            ObjectSpec result = mSpecGen.GetObjectSpec(spec);

            // The is test is also false for null, so spec text that produces no object spec is
            // rejected here as well.
            if (!(result is RepObjectSpec))
                throw new CmClientException("INCORRECTSPEC", spec);

            return result;
        }

        readonly SpecGenerator mSpecGen;
    }
}
