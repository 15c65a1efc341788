using UnityEngine;

/// <summary>
/// Both handlers throw if options is not assigned.
/// </summary>
public class OptionsScript : MonoBehaviour
{
    public GameObject options;

    // This is the function to activate the panel
    public void OnOptionsButtonClicked()
    {
        options.SetActive(true);
    }

    // This is the function to deactivate the panel
    public void OnCloseButtonClicked()
    {
        options.SetActive(false);
    }
}
