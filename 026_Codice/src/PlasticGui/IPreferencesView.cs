/*
 * Contract for a preferences view whose SavePreferences answers with a bool.
 */
namespace PlasticGui
{
    public interface IPreferencesView
    {
        bool SavePreferences();
    }
}
