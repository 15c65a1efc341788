using UnityEngine;

public partial class EffectData
{
    /// <summary>
    /// Where the effect acts from; taken from ParentObject when that is set.
    /// </summary>
    public Vector2 Position;
}
