/*
 * An Interactable that runs a coroutine when interacted with. The object floats up by
 * floatUpDistance over animationDuration, then the subclass's OnPickup runs and the GameObject is
 * destroyed.
 */
using System.Collections;
using UnityEngine;

public abstract class Pickup : Interactable
{
    [Header("Pickup Animation")]
    public float floatUpDistance = 0.5f;
    public float animationDuration = 0.3f;

    protected abstract void OnPickup();

    public override void Interact()
    {
        StartCoroutine(PickupRoutine());
    }

    IEnumerator PickupRoutine()
    {
        Vector3 startPos = transform.position;
        Vector3 endPos = startPos + Vector3.up * floatUpDistance;

        float time = 0f;

        while (time < animationDuration)
        {
            time += Time.deltaTime;
            float t = time / animationDuration;

            transform.position = Vector3.Lerp(startPos, endPos, t);

            yield return null;
        }

        // OnPickup runs before Destroy, so subclasses act while the object still exists. Unity
        // removes it at the end of the frame.
        OnPickup();
        Destroy(gameObject);
    }
}
