using UnityEngine;
using Sirenix.OdinInspector;
/// <summary>
/// Player Interacting with the spot to take interact or perform some logic
/// </summary>
public class ItemSpot : MonoBehaviour, IItemSpot
{
    // vars are referenced in inspector

    #region Actions

    public event System.Action OnItemSpotExecuted;

    #endregion

    #region Logic

    /// <summary>
    /// The null-conditional call means executing with no subscribers does nothing.
    /// </summary>
    public void Execute()
    {
        OnItemSpotExecuted?.Invoke();
    }

    #endregion
}
