/*
 * Each frame, places an overlap sphere on each of the six SteamVR skeleton bones listed in
 * bones_indexes and queries colliders on layerMask. When a bone first overlaps an object carrying
 * Dravavik_Haptic_Material, its touch effect fires. While that contact lasts, the stroke effect
 * fires again whenever the object moves far enough relative to the bone or the material's interval
 * passes. Start must run before Update because it allocates the per-bone state arrays.
 */
using UnityEngine;


namespace Valve.VR.InteractionSystem
{
    public class Dravavik_Haptics : MonoBehaviour
    {
        public LayerMask layerMask;
        public bool ShowColliders = false;

        public float SizeColliderFingers = 0.02f;

        public float SizeColliderWrist = 0.05f;


        /// <summary>
        /// The order must match n_bones, and Start gives the last entry the wrist radius instead of
        /// the finger radius.
        /// </summary>
        private int[] bones_indexes = { 5, 10, 15, 20, 25, 1 };

        Hand hand;

        const int n_bones = 6;

        /// <summary>
        /// Stores the object position minus the bone position as recorded at that bone's last
        /// pulse, which serves as the baseline for detecting sliding.
        /// </summary>
        Vector3[] touch_offset;

        GameObject[] spheres;
        float[] start_time;
        bool[] touch_state;
        private Vector3[] collider_spheres;
        private float[] check_radius;

        void Start()
        {
            start_time = new float[n_bones];
            touch_state = new bool[n_bones];
            touch_offset = new Vector3[n_bones];
            collider_spheres = new Vector3[n_bones];

            if (ShowColliders)
                spheres = new GameObject[n_bones];


            check_radius = new float[n_bones];

            for (int i = 0; i < n_bones; i++)
            {
                // The value is stored as a radius, so the default 0.02 becomes 0.01; for the last
                // bone, the wrist default 0.05 becomes 0.025.
                check_radius[i] = SizeColliderFingers / 2f;

                if (i == n_bones - 1)
                {
                    check_radius[i] = SizeColliderWrist / 2f;
                }


                start_time[i] = 0;
                touch_state[i] = false;

         

                if (ShowColliders)
                {
                    spheres[i] = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                    spheres[i].transform.localScale = new Vector3(check_radius[i] * 2, check_radius[i] * 2, check_radius[i] * 2);

                    // Removing the primitive's collider keeps the debug marker out of physics and
                    // out of the overlap queries.
                    Destroy(spheres[i].GetComponent<Collider>());
                    Renderer rr = spheres[i].GetComponent<Renderer>();
                    rr.material = new Material(Shader.Find("Standard"));
                    rr.material.color = Color.red;
                }
            }


        }

        void Update()
        {
            // The Hand is looked up every frame, and tracking pauses while it or its skeleton is
            // missing.
            hand = GetComponent<Hand>();

            if (hand == null || hand.skeleton == null)
                return;

            float curr_time = Time.time;

            for (int i = 0; i < n_bones; i++)
            {
                collider_spheres[i] = hand.skeleton.GetBonePosition(bones_indexes[i], false);

                Collider[] hitColliders = Physics.OverlapSphere(collider_spheres[i], check_radius[i], layerMask);
                int numColliders = hitColliders.Length;


                if (ShowColliders && collider_spheres != null)
                {
                    // The spheres array exists only when ShowColliders was set at Start.
                    spheres[i].transform.position = collider_spheres[i];

                }

                if (numColliders > 0)
                {

                    

                    // touch_state, touch_offset and start_time are kept per bone, not per object,
                    // so every material object overlapping one bone shares the same baseline and
                    // timer.
                    foreach (Collider c in hitColliders)
                    {
                        GameObject GO = c.gameObject;

                        Dravavik_Haptic_Material dravavikHaptic = GO.GetComponent<Dravavik_Haptic_Material>();

                        if (dravavikHaptic != null)
                        {
                            if (touch_state[i] == false)
                            {
                                touch_state[i] = true;

                                // A first contact records the baseline and start time before the
                                // touch pulse fires.
                                touch_offset[i] = GO.transform.position - collider_spheres[i];

                                start_time[i] = curr_time;

                                if (dravavikHaptic.VibrationWhenTouch != Dravavik_Haptic_Material.Vibro_Effect.VibroNone)
                                    hand.TriggerHapticPulse(10000 + i, 0, (int)dravavikHaptic.VibrationWhenTouch); // initialtouch
                            }
                            else
                            {
                                // Example: with a distance threshold of 0.02, a 0.03 shift against
                                // the baseline fires the stroke. With an interval of 0.5 and the
                                // last pulse at 2.0, the stroke fires on the first frame after
                                // 2.5. Either way, the baseline and timer are then reset.
                                if ((GO.transform.position - collider_spheres[i] - touch_offset[i]).magnitude > dravavikHaptic.DistanceToRepeatStrokeEffect
                                    ||
                                    (dravavikHaptic.TimeIntervalToRepeatStrokeEffect > 0 && start_time[i] + dravavikHaptic.TimeIntervalToRepeatStrokeEffect < curr_time)
                                    )
                                {
                                    touch_offset[i] = GO.transform.position - collider_spheres[i];

                                    start_time[i] = curr_time;

                                    if (dravavikHaptic.VibrationWhenStroke != Dravavik_Haptic_Material.Vibro_Effect.VibroNone)
                                        hand.TriggerHapticPulse(10000 + i, 0, (int)dravavikHaptic.VibrationWhenStroke); // stroke
                                }
                            }




                        }
                          
                        
                        

                        
                    }
                }
                else
                    touch_state[i] = false;


            }
        }


    }
}
