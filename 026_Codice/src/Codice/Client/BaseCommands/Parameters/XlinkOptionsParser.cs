/*
 * Turns xlink command-line input into an XlinkUserOptions, or into null when the input is
 * unusable. GetUserOptions first settles a single action from the flags. It then reads a
 * positional path, followed by the positionals that action needs: a root path and target for
 * create, one or two values for edit, and nothing more for show. Every argument left after that
 * becomes a rule. Arguments are consumed in sequence by ReadArgument, so the order of these reads
 * fixes the positional layout.
 */
using System.Collections.Generic;

using Codice.Client.Common;

namespace Codice.Client.BaseCommands.Parameters
{
    internal class XlinkParameters
    {
        internal XlinkUserOptions GetUserOptions(CommandLineArguments cla)
        {
            XlinkUserOptions options = new XlinkUserOptions();

            // The action is resolved first because it decides how many positionals follow;
            // conflicting action flags give Invalid and the method returns null.
            options.Action = GetActionToPerfom(cla);

            if (options.Action == XlinkAction.Invalid)
                return null;

            options.Path = cla.ReadArgument();

            if (string.IsNullOrEmpty(options.Path))
                return null;

            // Show needs only the path, so no further arguments are read and Rules stays unset.
            if (options.Action == XlinkAction.Show)
                return options;

            if (options.Action == XlinkAction.Create)
            {
                options.RootPath = cla.ReadArgument();
                options.BranchOrCsetOrLabel = cla.ReadArgument();
                // Flags are looked up by name rather than read positionally, so they can appear
                // anywhere without shifting the positional values.
                FillFlagsUserOptions(cla, options);
                if (AreAnyMandatoryParametersEmpty(options))
                    return null;
            }

            if (options.Action == XlinkAction.Edit)
            {
                if (!ProcessEditParameters(cla, options))
                    return null;
            }

            // Every argument left after the action-specific ones counts as a rule, for every
            // action except show.
            options.Rules = new List<string>();
            string arg;
            while ((arg = cla.ReadArgument()) != null)
                options.Rules.Add(arg);

            if (options.Rules.Count > 0)
                return options;
            // Rules stays null rather than empty when no rule was given. Add-rules and
            // delete-rules need at least one rule and fail here; the other actions accept none.
            options.Rules = null;

            if (options.Action == XlinkAction.AddRules || options.Action == XlinkAction.DeleteRules)
                return null;
            return options;
        }

        void FillFlagsUserOptions(CommandLineArguments cla, XlinkUserOptions options)
        {
            options.bWritable = cla["-w"] != null || cla["--writable"] != null;
            options.bRelativeRepository = cla["--relativerepository"] != null || cla["-rr"] != null;
            options.bRelativeServer = cla["--relativeserver"] != null || cla["-rs"] != null;
        }

        bool HasBeenAnyFlagSpecified(XlinkUserOptions options)
        {
            return options.bWritable || options.bRelativeRepository || options.bRelativeServer;
        }

        /// <summary>
        /// Create is the default when no action flag is given. Edit, show, add-rules and
        /// delete-rules exclude each other: once any of them has changed the action, a later one
        /// returns Invalid. For example, -e together with -ar yields Invalid.
        /// </summary>
        XlinkAction GetActionToPerfom(CommandLineArguments cla)
        {
            XlinkAction action = XlinkAction.Create;
            if (cla["-e"] != null || cla["--edit"] != null)
                action = XlinkAction.Edit;
            if (cla["-s"] != null || cla["--show"] != null)
            {
                if (action != XlinkAction.Create)
                    return XlinkAction.Invalid;
                action = XlinkAction.Show;
            }
            if (cla["-ar"] != null || cla["--addrules"] != null)
            {
                if (action != XlinkAction.Create)
                    return XlinkAction.Invalid;
                action = XlinkAction.AddRules;
            }
            if (cla["-dr"] != null || cla["--deleterules"] != null)
            {
                if (action != XlinkAction.Create)
                    return XlinkAction.Invalid;
                action = XlinkAction.DeleteRules;
            }
            return action;
        }

        bool ProcessEditParameters(CommandLineArguments cla, XlinkUserOptions options)
        {
            FillFlagsUserOptions(cla, options);
            string param1 = cla.ReadArgument();
            if (param1 == null)
                return false;

            string param2 = cla.ReadArgument();
            // A lone value with no writable or relative flags is taken as a changeset edit that
            // only retargets the xlink. Two values, or any flag, mean a full edit, which needs
            // both a root path and a target.
            if (param2 == null && !HasBeenAnyFlagSpecified(options))
            {
                options.Action = XlinkAction.CsetEdit;
                options.BranchOrCsetOrLabel = param1;
                return true;
            }

            options.RootPath = param1;
            options.BranchOrCsetOrLabel = param2;

            return !AreAnyMandatoryParametersEmpty(options);
        }

        bool AreAnyMandatoryParametersEmpty(XlinkUserOptions options)
        {
            return string.IsNullOrEmpty(options.RootPath) || string.IsNullOrEmpty(options.BranchOrCsetOrLabel);
        }
    }

    internal class XlinkUserOptions
    {
        internal XlinkAction Action;
        internal string Path;
        internal string RootPath;
        internal string BranchOrCsetOrLabel;
        internal bool bWritable;
        internal bool bRelativeRepository;
        internal bool bRelativeServer;
        internal IList<string> Rules;
    }
}
