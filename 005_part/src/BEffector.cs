/*
 * Defines the effect data a BEffector carries and the component that forwards Trigger and Stop to
 * it. EffectData's Start, Stop and Update have empty bodies, IsAlive returns false and
 * GetInfluence returns zero.
 */
using UnityEngine;

[System.Serializable]
public partial class EffectData
{
    public Transform ParentObject 
    {
        get => _parentObject; 
        // Setting the parent also copies its current position into Position, so the value must not
        // be null.
        set 
        {
            Position = value.position;
            _parentObject = value; 
        } 
    }
    private Transform _parentObject;
    public float radius;

    public void Start()
    {

    }

    public void Stop()
    {

    }

    public EffectData Copy(EffectData b)
    {
        var copy = new EffectData();

        return copy;
    }

    public void SetEffectDirection(Vector2 dir)
    {

    }

    public bool IsAlive()
    {
        return false;
    }

    public Vector2 GetInfluence(Vector2 boidPos)
    {
        return Vector2.zero;
    }

    public void Update(float dt)
    {

    }
}

[System.Serializable]
public class BEffector : MonoBehaviour
{
    public EffectData effectData;
    public bool justDontDieSTupid;

    public void Start()
    {

    }

    public void Trigger()
    {
        effectData.Start();
    }

    public void Stop()
    {

        effectData.Stop();

    }

    public void Update()
    {
    }

}
