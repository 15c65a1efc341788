/*
 * Builds the two help conditions for the configuration view: whether the workspace's repository is
 * empty, and whether the workspace has controlled contents. Both values are passed as delegates to
 * SecureCondition.Add.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using PlasticGui.Help;
using PlasticGui.Help.Conditions;
using Condition = PlasticGui.Help.Condition;

namespace PlasticGui.Gluon.Help.Conditions
{
    public static class WorkspaceConfigurationConditions
    {
        public static List<Condition> Get(WorkspaceInfo wkInfo, IPlasticAPI api)
        {
            List<Condition> result = new List<Condition>();

            SecureCondition.Add("repository-empty",
                () => IsEmptyRepositoryCondition.Evaluate(wkInfo, api.GetRepositorySpec(wkInfo), api),
                result);

            SecureCondition.Add("gluon-workspace-is-configured",
                () => WorkspaceHasControlledContentsCondition.Evaluate(wkInfo, api),
                result);

            return result;
        }
    }
}
