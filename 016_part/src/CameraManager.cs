using UnityEngine;

public class CameraManager : MonoBehaviour
{
    private static CameraManager instance;
    public CameraMode cameraMode;
    public enum CameraMode
    {
        Follow,
        Static
    }
    public GameObject player;
    public Camera cam;
    public GameObject background;
    public Vector3 pos;

    //We do the camera as a singleton because we need to access it from multiple scripts, it is unique
    public static CameraManager Instance
    {
        // Lazily finds the scene instance on first use and caches it.
        get
        {
            if (instance == null)
            {
                instance = GameObject.FindObjectOfType<CameraManager>();
                // Returns null when no CameraManager exists, so callers dereferencing it will
                // throw.
                if (instance == null)
                {
                    Debug.LogError("CameraManager not found in scene");
                    return null;
                }
            }
            return instance;
        }
    }

    public void ResetCamReference() //Because we are creating the camera as we spawn the player,
    {                               //we need to get the main camera again
        cam = Camera.main;
    }
}
