/*
 * Three states an ls item is displayed with: Controlled, Private or NotLoaded, valued 0 to 2.
 */
namespace Codice.Client.BaseCommands.Ls
{
    public enum LsDisplayItemStatus
    {
        Controlled,
        Private,
        NotLoaded
    }
}
