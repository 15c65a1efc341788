/*
 * Distinguishes the two GUI flavors, Plastic with value zero and Gluon.
 */
namespace PlasticGui
{
    public enum PlasticFlavor
    {
        Plastic,
        Gluon
    }
}
