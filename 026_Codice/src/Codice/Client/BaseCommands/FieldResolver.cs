namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Gives the text of one field of a result object.
    /// </summary>
    public delegate string FieldResolver(object obj);
}
