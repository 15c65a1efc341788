/*
 * Static entry points for registering SharedObjectsDraggable objects under a string group ID and
 * fetching a group by that ID.
 */
using System.Collections.Generic;
using UnityEngine;

public static class DragGroupRegistry
{
    
    #region Registration
    
    public static void Register(string groupID, SharedObjectsDraggable sharedObjectsDraggable)
    {
        
    }

    #endregion
    
    
    #region Utitlities
    
    public static List<SharedObjectsDraggable> GetGroup(string groupID)
    {
        // Null for any ID, so callers must check before iterating.
        return null;
    }

    #endregion
}
