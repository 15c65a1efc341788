/*
 * Turns mouse drags into pull and swipe input. While the left button is held, the first frame
 * records the start position and later frames measure the drag, passing its length to DGN_Object
 * whenever the pointer has dropped far enough. Any frame without the button resets this and can
 * fire one swipe event.
 */
using UnityEngine;

public class DGN_Pull : MonoBehaviour
{
    public static DGN_Pull Instance;

    [SerializeField] Vector2 _pointerPos;
    [SerializeField] Vector2 _pointerInPos;
    [SerializeField] int _direction = 0;

    public float _pullPower;
    bool _inputOn;
    bool _swiping;

    DGN_Object _object;

    public UnityEngine.Events.UnityEvent _SwipeLeft, _SwipeRight;

    void Awake() => Instance = this;

    void Start(){
        _object = DGN_Object.Instance;
    }

    void Update(){
        if (Input.GetMouseButton(0)){
            InputIN();
            _pointerPos = CalculatePointerPos();
        }
        else InputOUT();
    }


    Vector2 CalculatePointerPos(){
        Vector2 pos = Vector2.zero;
        // Dividing by three quarters of the screen size means 600 on an 800-pixel-wide screen
        // gives 1.0, and the right edge gives about 1.33.
        pos.x = Input.mousePosition.x/(Screen.width*0.75f);
        pos.y = Input.mousePosition.y/(Screen.height*0.75f);


        return pos;
    }

    void InputIN(){
        if (!_inputOn){
            _pointerInPos = CalculatePointerPos();
            _inputOn = true;
        }

        else{
            Vector2 pull = CalculatePointerPos() - _pointerInPos; 
            _pullPower = pull.magnitude; 
            
            // Pull happens only while the pointer stays at least 0.2 units below where the press
            // began.
            if (_pointerInPos.y >= CalculatePointerPos().y + 0.2f){
                _direction = 1;
                _object.PullObject(_pullPower);
            }
            if (Mathf.Abs(_pointerInPos.x - CalculatePointerPos().x) > 0.5){
                if(!_swiping){
                    _swiping = true;
                }
            }
        }
    }

    void InputOUT(){
        _inputOn = false;
        _direction = 0;
        // This is sent on every frame without the button, not only on release.
        _object.PullObject(-1f);
        if(_swiping){
            // The swipe direction compares the release point with the press point, not the widest
            // point of the drag.
            if (_pointerInPos.x - CalculatePointerPos().x > 0f) _SwipeLeft.Invoke();
            else _SwipeRight.Invoke();
            _swiping = false;
        }
    }


}
