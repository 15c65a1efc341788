/*
 * Base class whose TakeDamage the subclasses override; by default it does nothing.
 */
using UnityEngine;

public class Health : MonoBehaviour
{
    public virtual void TakeDamage()
    {

    }

}
