using UnityEngine;

/// <summary>
/// The object that DGN_Pull drags: a pull lowers it from its resting place by the pull's length,
/// and a release (a negative pull) lets it glide back.
/// </summary>
public class DGN_Object : MonoBehaviour
{
    public static DGN_Object Instance;

    [SerializeField] float _maxPull = 1f;
    [SerializeField] float _returnSpeed = 5f;

    Vector3 _restPos;

    void Awake(){
        Instance = this;
        _restPos = transform.localPosition;
    }

    public void PullObject(float power){
        if (power < 0f){
            transform.localPosition = Vector3.MoveTowards(transform.localPosition, _restPos, _returnSpeed * Time.deltaTime);
            return;
        }
        transform.localPosition = _restPos + Vector3.down * Mathf.Min(power, 1f) * _maxPull;
    }
}
