using UnityEngine;

public class cameracontroller : MonoBehaviour
{
    //camera must follow the ball untill and gameover
    public Transform target;

    private Vector3 distance;

    public float followspeed;

    void Start()
    {
        //difference between camera pos and target pos
        distance = target.position - transform.position;
    }


    void Update()
    {
        follow();
    }

    private void follow()
    {
        Vector3 pos1 = transform.position;
        // Keeps the same offset that was measured in Start, so the camera stays at its starting
        // distance from the target.
        Vector3 pos2 = target.position - distance;
        // Moves only a fraction of the gap each frame, so the camera trails behind and catches up
        // smoothly.
        transform.position = Vector3.Lerp(pos1, pos2, followspeed*Time.deltaTime);
    }
}
