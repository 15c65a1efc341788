/*
 * Component offering a public parameterless Attack method for other scripts or UI events.
 */
using UnityEngine;

public class EntityAttack : MonoBehaviour
{
    public void Attack()
    {
    }
}
