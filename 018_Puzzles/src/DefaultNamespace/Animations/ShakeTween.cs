/*
 * A MonoBehaviour component with no fields or logic of its own.
 */
using UnityEngine;

namespace DefaultNamespace.Animations
{
    public class ShakeTween : MonoBehaviour
    {
    }
}
