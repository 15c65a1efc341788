/*
 * Mask that is dragged onto the shared face point. A drop within snapDistance takes the face,
 * sends back any mask already there, and sets the room state to this mask's RoomState; any other
 * drop returns it to its starting pose. The FaceSnapPoint records which mask holds it, and onFace
 * tracks this mask's own side.
 */
using UnityEngine;

public class MaskDraggable : DraggableBase
{
    [SerializeField]
    private RoomState roomState;
    
    [SerializeField]
    private float snapDistance = 1.2f;

    private Vector3 basePosition;
    private Quaternion baseRotation;

    private BoxCollider2D collider;

    private bool onFace = false;

    public RoomState RoomState => roomState;

    private FaceSnapPoint FacePoint => RoomManager.Instance.FacePoint;

    void Start()
    {
        basePosition = transform.position;
        baseRotation = transform.rotation;
        collider = GetComponent<BoxCollider2D>();
    }

    public override void OnDragEnd()
    {
        if (IsNearFace())
        {
            TrySnapToFace();
        }
        else
        {
            ReturnToBase();
        }
    }

    private bool IsNearFace()
    {
        return Vector2.Distance(transform.position, FacePoint.transform.position) <= snapDistance;
    }

    private void TrySnapToFace()
    {
        if (!FacePoint.IsEmpty())
        {
            // The evicted mask clears the face itself before this one is assigned.
            FacePoint.currentMaskDraggable.ReturnToBase();
        }

        SnapToFace();
    }

    private void SnapToFace()
    {
        ClearFaceIfNeeded();

        transform.position = FacePoint.transform.position;
        transform.rotation = FacePoint.transform.rotation;

        FacePoint.Assign(this);
        onFace = true;
        // With its collider off, a mask on the face can't be picked up until another mask
        // displaces it.
        collider.enabled = false;
        OnPlacedOnFace();
    }

    private void ReturnToBase()
    {
        ClearFaceIfNeeded();

        transform.position = basePosition;
        transform.rotation = baseRotation;
        collider.enabled = true;
        
        onFace = false;
    }

    private void ClearFaceIfNeeded()
    {
        // The owner check keeps a mask from clearing a face that another mask has since taken.
        if (onFace && FacePoint.currentMaskDraggable == this)
        {
            FacePoint.Clear();
        }
    }

    private void OnPlacedOnFace()
    {
        RoomManager.Instance.CurrentRoomState = roomState;
    }
}
