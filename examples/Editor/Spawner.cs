// What a scene would hold for the tag selector drawer: an object with a string field marked TagSelector.
using UnityEngine;

class Spawner : ScriptableObject
{
    [TagSelector] public string targetTag = "Player";
}
