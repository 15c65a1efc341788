/*
 * Runs a configured external tool: placeholders in the command are expanded, the result is split
 * into program and arguments, and a merge tool accepted by CheckMerge goes to the supplied
 * launcher while everything else starts as a process.
 */
namespace Codice.Client.BaseCommands
{
    public static class ExternalToolExec
    {
        internal static bool ExecuteTool(
            string tool, string fileExtensions, ToolVariables vars, bool bWait, bool bNoWindow,
            Commands.IToolLauncher toolLauncher)
        {
            string execString = tool;
            if (vars != null)
                execString = vars.ReplaceVars(execString);

            ArgsParser parser = new ArgsParser(execString, bNoWindow);

            if (toolLauncher != null &&
                IsPlasticTool.CheckMerge(parser.Program, parser.Args))
            {
                return toolLauncher.Launch(parser.Program, parser.Args, fileExtensions);
            }

            return ProcessExecutor.Execute(parser.Program, parser.Args, bWait, parser.NoWindow);
        }
    }
}
