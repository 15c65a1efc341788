/*
 * Holds image frames, a UI Image, timing fields and the next scene index.
 */
using UnityEngine;

public class PassThrough : MonoBehaviour
{
    public Sprite[] images;

    public UnityEngine.UI.Image im;

    public float timer;
    public int index;

    public float waitTime;

    public int nextScene;
}
