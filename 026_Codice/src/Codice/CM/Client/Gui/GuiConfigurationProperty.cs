/*
 * GUI setting identifiers, plus a delegate that receives the changed property and its new value as
 * an object.
 */
namespace Codice.CM.Client.Gui
{
    public delegate void GuiConfigurationPropertyChangedDelegate(
        GuiConfigurationProperty property, object newValue);

    public enum GuiConfigurationProperty
    {
        ShowCurrentUser
    }
}
