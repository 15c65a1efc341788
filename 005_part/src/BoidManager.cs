/*
 * Dispatches the effector update compute shader once per frame and relays push-effector start
 * events to subscribers.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class BoidManager : MonoBehaviour
{
    [SerializeField] private ComputeShader EffectorUpdateShader = null;

    public static BoidManager Instance { get; private set; }

    public delegate void PushEffectorStartedAction(ref EffectData effect);
    public static event PushEffectorStartedAction OnPushEffectorStarted;

    //Effectors

    private int EffectorCount = 0;
    private int KernelENUpdate;


    private void Awake()
    {
        Instance = this;
    }


    private void LateUpdate()
    {
        EffectorUpdateShader.SetFloat("DeltaTime", Time.deltaTime);
        // One thread group per 64 effectors, rounded up: 130 effectors give 3 groups, and zero
        // gives 0.
        EffectorUpdateShader.Dispatch(KernelENUpdate, Mathf.CeilToInt((float)EffectorCount / 64.0f), 1, 1);
    }

    public static void PushEffectorStarted(ref EffectData effect)
    {
        // The ref passes through, so subscribers may edit the caller's EffectData.
        OnPushEffectorStarted?.Invoke(ref effect);
    }
}
