using UnityEngine;

public class LockToParent : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
        // Re-pinned every frame, so the child stays at this offset from its parent.
        transform.localPosition = new Vector2(.25f, 0.3f);
    }
}
