using UnityEngine;

public class Cube : MonoBehaviour
{
    // Update is called once per frame
    void Update()
    {

        // Holding U adds no further torque.
        if (Input.GetKeyDown(KeyCode.U))
        { GetComponent<Rigidbody>().AddTorque(0f, 5f, 0f); }

        else if (Input.GetKeyDown(KeyCode.I))
        {
            GetComponent<Rigidbody>().AddTorque(0f, -5f, 0f);
        }
    }
}
