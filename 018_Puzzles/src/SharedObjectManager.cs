/*
 * Registers each listed shared draggable with DragGroupRegistry on Awake, so the groups are filled
 * before drags happen.
 */
using System.Collections.Generic;
using UnityEngine;

public class SharedObjectManager : MonoBehaviour
{
    [SerializeField]
    private List<SharedObjectsDraggable> sharedObjects = new List<SharedObjectsDraggable>();
    private void Awake()
    {
        foreach (var obj in sharedObjects)
        {
            obj.ForceRegiser();
        }
    }
}
