/*
 * Spins the attached rigidbody about its Z axis when A or S is pressed.
 */
using UnityEngine;

public class Capsule : MonoBehaviour
{
    // Update is called once per frame
    void Update()
    {
        // GetKeyDown fires once per press, and A wins over S.
        if (Input.GetKeyDown(KeyCode.A))
        {
            GetComponent<Rigidbody>().AddTorque(0f, 0f, 5f);
        }
        else if (Input.GetKeyDown(KeyCode.S))
        {
            GetComponent<Rigidbody>().AddTorque(0f, 0f, -5f);
        }
    }
}
