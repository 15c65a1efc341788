// Stand-in for the audio middleware's runtime manager (FMODUnity.RuntimeManager): no sound bank is loaded and nothing
// is heard; each one-shot is kept in OneShots (event path and position), in the order played, for the host to read.
using System.Collections.Generic;
using UnityEngine;

namespace FMODUnity
{
    public partial class RuntimeManager
    {
        public struct OneShot
        {
            public string path;
            public Vector3 position;
            public override string ToString() { return path + " at " + position; }
        }

        public static readonly List<OneShot> OneShots = new List<OneShot>();

        public static void PlayOneShot(string path, Vector3 position = new Vector3())
        {
            OneShots.Add(new OneShot { path = path, position = position });
        }
    }
}
