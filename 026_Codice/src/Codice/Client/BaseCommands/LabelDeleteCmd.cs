/*
 * Deletes one or more labels, named by the remaining arguments, from the repository that
 * GetCurrentRepository returns. With no label names, it reports the usage text and returns 1.
 */
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class LabelDeleteCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_LABEL_DELETE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_LABEL_DELETE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_LABEL_DELETE");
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

            RepositoryInfo repository = GetCurrentRepository();

            string label;
            int nLabelsDeleted = 0;
            // Labels are deleted one at a time in argument order, and each name is passed to
            // Labeler.DeleteLabel as given.
            while ((label = cla.ReadArgument()) != null)
            {
                Labeler.DeleteLabel(repository, label);
                nLabelsDeleted++;
            }

            if (nLabelsDeleted > 0)
                return 0;

            notifier.NotifyError(GetUsage(cla));
            return 1;
        }
    }
}
