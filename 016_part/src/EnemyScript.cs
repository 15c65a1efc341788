/*
 * Holds an enemy's tuning values and a five-state machine whose Enter methods set the state and a
 * matching gizmoColor. UpdateRotation turns the enemy to face target, so target must be set first,
 * either in the inspector or through SetPlayerReference.
 */
using UnityEngine;


public class EnemyScript : MonoBehaviour
{
    public Vector2 dir;
    public Vector3 rotDir;
    public float angle;
    public float thrust;
    public Rigidbody2D rb;

    public GameObject target;
    public float aimDistance;
    public float chaseDistance;
    public State state;

    public float aimDuration;
    public float waitDuration;
    public float attackDuration;
    public Color gizmoColor;
    public enum State
    {
        Idle,
        Chase,
        Aim,
        Wait,
        Attack
    }

    public void UpdateRotation()
    {
        Vector2 pl = transform.position;
        Vector2 targetPosition = target.transform.position;
        rotDir = (targetPosition - pl).normalized;
        // Atan2(x, y) measures the angle clockwise from up, and negating it gives Unity's
        // counterclockwise z rotation. For a target directly to the right, rotDir is (1,0) and
        // angle is 90, so z becomes -90 and the up axis points right.
        angle = Mathf.Atan2(rotDir.x, rotDir.y) * Mathf.Rad2Deg;
        transform.rotation = Quaternion.Euler(new Vector3(0, 0, -angle));
    }
    public void EnterIdle()
    {
        state = State.Idle;
        gizmoColor = Color.yellow;
    }
    public void EnterChase()
    {
        state = State.Chase;
        gizmoColor = Color.green;
    }

    public void EnterAim()
    {
        state = State.Aim;
        gizmoColor = Color.blue;
    }
    public void EnterWait()
    {
        state = State.Wait;
        gizmoColor = Color.red;
    }

    public void EnterAttack()
    {
        state = State.Attack;
        gizmoColor = Color.magenta;
    }

    public void SetPlayerReference()
    {
        // FindGameObjectWithTag returns null when no active object carries the Player tag.
        target = GameObject.FindGameObjectWithTag("Player");
    }
}
