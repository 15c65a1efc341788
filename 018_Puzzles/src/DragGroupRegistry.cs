/*
 * Keeps lists of draggables keyed by group ID so that one object's drop can move its partners.
 * SharedObjectsDraggable both registers here and reads groups back.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Static, so groups outlive scene loads; destroyed entries are dropped on register and lookup.
/// </summary>
public static class DragGroupRegistry
{
    private static Dictionary<string, List<SharedObjectsDraggable>> groups = new();

    public static void Register(string groupID, SharedObjectsDraggable sharedObjectsDraggable)
    {
        if (!groups.ContainsKey(groupID))
            groups[groupID] = new List<SharedObjectsDraggable>();
        // Pruning here relies on Unity's overloaded == treating destroyed components as null.
        groups[groupID].RemoveAll(d => d == null);

        if (!groups[groupID].Contains(sharedObjectsDraggable))
            groups[groupID].Add(sharedObjectsDraggable);
    }

    public static List<SharedObjectsDraggable> GetGroup(string groupID)
    {
        if (!groups.ContainsKey(groupID)) 
            return new List<SharedObjectsDraggable >();
        
        groups[groupID].RemoveAll(d => d == null);
        return groups[groupID];
    }
}
