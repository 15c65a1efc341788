namespace Codice.Client.Commands.WkTree
{
    /// <summary>
    /// Turns the parameter of a query function, as written, into the value sent to the server.
    /// </summary>
    public delegate string SolveParameterDelegate(string parameter);
}
