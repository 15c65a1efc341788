/*
 * Creates one named attribute with a comment. Execute validates options, takes the first
 * positional argument as the attribute spec, and returns 1 with the usage text when it is absent.
 * CreateAttribute turns the spec into an AttributeSpec, resolves its repository relative to the
 * current one and creates the attribute there under its bare name.
 */
using Codice.CM.Common;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands
{
    public class AttributeCreateCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_ATTRIBUTE_CREATE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_ATTRIBUTE_CREATE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_ATTRIBUTE_CREATE");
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
            if (attributeName == null)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            // The comment comes from the base class GetComment, taken from the same argument
            // reader after the name has been consumed.
            CreateAttribute(attributeName, GetComment(cla));
            return 0;
        }

        static void CreateAttribute(string attributeName, string comment)
        {
            SpecGenerator specGenerator = new SpecGenerator();
            AttributeSpec spec = specGenerator.GenAttributeSpec(false, attributeName);
            if (spec == null)
                specGenerator.ExceptIncorrectSpec(attributeName);

            SpecResolver specResolver = new SpecResolver(GetCurrentRepository());
            // Resolves the repository part of the spec with the current repository as context;
            // when nothing is found, a CmException keyed NO_REP_FOR_CLIENT_SPEC is thrown carrying
            // the given name and a sample spec.
            RepositoryInfo repInfo = specResolver.GetRepInfo(spec.repSpec);

            if (repInfo == null)
            {
                throw new CmException("NO_REP_FOR_CLIENT_SPEC",
                    attributeName, "att:status@rep:default@localhost:8084");
            }

            Attribute.Create(repInfo, spec.Name, comment);
        }
    }
}
