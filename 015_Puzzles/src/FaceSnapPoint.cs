using DefaultNamespace;
using UnityEngine;

/// <summary>
/// Point on the face that holds at most one MaskDraggable through currentMaskDraggable.
/// </summary>
public class FaceSnapPoint : MonoBehaviour
{
    // vars are referenced in inspector
    
    public MaskDraggable currentMaskDraggable;

    /// <summary>
    /// Gizmo colours show in the editor whether the point is empty or occupied.
    /// </summary>
    [Header("Gizmo")]
    public float gizmoRadius;
    public Color emptyColor;
    public Color occupiedColor;
    
    public bool IsEmpty()
    {
        return true;
    }

    public void Assign(MaskDraggable maskDraggable)
    {
    }

    public void Clear()
    {
    }
}
