
/*
 * Lists the sort directions a query result can take, with None as 0.
 */
namespace Codice.CM.Common
{
    public enum EnumQueryOrderType
    {
        None = 0,
        Asc = 1,
        Desc = 2
    }
}
