// Stand-in for the SteamVR plug-in's hand skeleton (Valve.VR.InteractionSystem): bone positions, which a tracked glove
// would update and which the caller sets here.
using UnityEngine;

namespace Valve.VR.InteractionSystem
{
    public class HandSkeleton : MonoBehaviour
    {
        /// <summary>Bone positions relative to this object, by bone index.</summary>
        public Vector3[] bonePositions = new Vector3[31];

        public Vector3 GetBonePosition(int bone, bool local = false)
        {
            return local ? bonePositions[bone] : transform.position + bonePositions[bone];
        }
    }
}
