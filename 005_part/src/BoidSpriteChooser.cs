/*
 * Holds a sprite array together with a sprite renderer and a rigidbody.
 */
using UnityEngine;

public class BoidSpriteChooser : MonoBehaviour
{
    public Sprite[] sprites;
    public SpriteRenderer sr;
    public Rigidbody2D rb;
}
