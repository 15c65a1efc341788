// Stand-in for the audio middleware's asset that keeps the project's object lists; the parts only name the type.
using UnityEngine;

public class AkWwiseProjectData : ScriptableObject
{
}
