/*
 * Destroys the assigned win UI object at startup, in the scene that uses this script.
 */
using UnityEngine;

public class disablekilljelly : MonoBehaviour
{
    [SerializeField] private GameObject gamewinui;
    private void Start()
    {
        Destroy(gamewinui);
    }
    private void Update()
    {
        
    }
}
