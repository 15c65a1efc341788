/*
 * Replaces the comment of an existing attribute. Execute requires two positional arguments in
 * order, the attribute spec and then the new comment, and returns 1 with the usage text if either
 * is missing. EditAttributeComment parses the spec, resolves its repository against the current
 * one and passes the bare name to Attribute.EditComment.
 */
using Codice.CM.Common;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands
{
    public class AttributeEditCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_ATTRIBUTE_EDIT");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_ATTRIBUTE_EDIT");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_ATTRIBUTE_EDIT");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;
            string error;
            if (!CheckCommandOptions.Check(cla, null, out error))
            {
                notifier.NotifyError(error);
                return 1;
            }

            string attributeName = cla.ReadArgument();
            // Unlike create, the comment is read as the second positional argument rather than
            // through GetComment.
            string comment = cla.ReadArgument();
            if (attributeName == null || comment == null)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            EditAttributeComment(attributeName, comment);
            return 0;
        }

        static void EditAttributeComment(string attributeName, string comment)
        {
            SpecGenerator specGenerator = new SpecGenerator();
            AttributeSpec spec = specGenerator.GenAttributeSpec(false, attributeName);
            if (spec == null)
                specGenerator.ExceptIncorrectSpec(attributeName);

            SpecResolver specResolver = new SpecResolver(GetCurrentRepository());
            // Same resolution as create: the repository part of the spec is looked up with the
            // current repository as context, and a null result throws NO_REP_FOR_CLIENT_SPEC.
            RepositoryInfo repInfo = specResolver.GetRepInfo(spec.repSpec);
            if (repInfo == null)
            {
                throw new CmException("NO_REP_FOR_CLIENT_SPEC",
                    attributeName, "att:status@rep:default@localhost:8084");
            }

            Attribute.EditComment(repInfo, spec.Name, comment);
        }
    }
}
