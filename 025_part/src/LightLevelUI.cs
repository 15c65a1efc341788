/*
 * Animates this object onto a target transform over animDuration. Position moves linearly and
 * rotation turns by Slerp, while scale pops up to popScale and then settles to the target's own
 * scale.
 */
using System.Collections;
using UnityEngine;

public class LightLevelUI : MonoBehaviour
{
    [Header("Mask Pieces (Order Matters)")]
    public GameObject[] maskPieces;

    [Header("Animation")]
    public float animDuration = 0.4f;
    public float popScale = 1.3f;

    IEnumerator AnimateAttach(Transform target)
    {
        Vector3 startPos = transform.position;
        Quaternion startRot = transform.rotation;

        Vector3 endPos = target.position;
        Quaternion endRot = target.rotation;

        Vector3 startScale = transform.localScale;
        Vector3 overshootScale = Vector3.one * popScale;

        float time = 0f;

        while (time < animDuration)
        {
            // deltaTime is added before dividing, so t can pass 1 on the last frame. Both Lerp and
            // Slerp clamp it, and the assignments after the loop snap to the exact end values.
            time += Time.deltaTime;
            float t = time / animDuration;

            transform.position = Vector3.Lerp(startPos, endPos, t);
            transform.rotation = Quaternion.Slerp(startRot, endRot, t);

            // Scale changes in two phases. For the first 70% of the time it grows toward the
            // overshoot, and for the last 30% it shrinks to the target's scale. For example, t =
            // 0.85 gives (0.85 - 0.7) / 0.3 = 0.5, which is halfway back.
            if (t < 0.7f)
                transform.localScale =
                    Vector3.Lerp(startScale, overshootScale, t / 0.7f);
            else
                transform.localScale =
                    Vector3.Lerp(overshootScale, target.localScale, (t - 0.7f) / 0.3f);

            yield return null;
        }

        transform.position = endPos;
        transform.rotation = endRot;
        transform.localScale = target.localScale;
    }
}
