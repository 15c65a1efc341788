namespace Codice.Client.Commands.TransformerRule
{
    /// <summary>
    /// Enumeration with the types of Transform changes
    /// that affect to csets
    /// </summary>
    public enum Transformations : byte {
        /// <summary>
        /// The values start at 1, so 0 is not a valid transformation.
        /// </summary>
        Delete = 1,
        Move,
        MakeRoot
    }
}
