/*
 * Marks the point a mask snaps onto and records which MaskDraggable occupies it. MaskDraggable
 * assigns and clears it, and the editor gizmo draws green when it is empty and red when it is
 * occupied.
 */
using UnityEngine;

public class FaceSnapPoint : MonoBehaviour
{
    [Header("Gizmo")]
    public float gizmoRadius = 0.3f;
    
    public Color emptyColor = Color.green;
    public Color occupiedColor = Color.red;

    public MaskDraggable currentMaskDraggable;

    public bool IsEmpty()
    {
        return currentMaskDraggable == null;
    }

    public void Assign(MaskDraggable maskDraggable)
    {
        currentMaskDraggable = maskDraggable;
    }

    public void Clear()
    {
        currentMaskDraggable = null;
    }

    void OnDrawGizmos()
    {
        Gizmos.color = IsEmpty() ? emptyColor : occupiedColor;
        Gizmos.DrawWireSphere(transform.position, gizmoRadius);
    }
}
