/*
 * Drop target whose Execute can hide it, then raises OnItemSpotExecuted so puzzles such as
 * DisplayCase can react.
 */
using System;
using UnityEngine;

public class ItemSpot : MonoBehaviour, IItemSpot
{
    [SerializeField]
    private bool disableWhenExecuted = false;
    public event Action OnItemSpotExecuted;

    public void Execute()
    {
        Debug.Log("Item spot executed");

        if (disableWhenExecuted)
        {
            gameObject.SetActive(false);
        }

        OnItemSpotExecuted?.Invoke();
    }
}
