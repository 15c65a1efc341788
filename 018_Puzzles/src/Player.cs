/*
 * Drives a 2D character through its Rigidbody2D. The first space press starts play and gives a
 * slight upward drift, each later press pushes it downward, and a quick second press pushes
 * harder. Arrow keys steer, and shift with an arrow key dashes for a set time.
 */
using UnityEngine;

public class Player : MonoBehaviour
    {
    Rigidbody2D _rb;

    [SerializeField] float moveSpeed =2f; 

    [SerializeField] float jumpForce = 1f; 

    /// <summary>
    /// Static, so it is shared by every Player; nothing here sets it back to false.
    /// </summary>
    public static bool isStart = false; 

    [SerializeField] float doubleTapTime = 0.5f;

    float lastTapTime = 0f;                    

    int tapCount;                              
    public float dashSpeed = 10f;       
    public float dashDuration = 0.2f;  
    private bool isDashing = false;
    private float dashTimeLeft = 0f;
    private Vector2 dashDirection;
    [SerializeField] AudioSource audioSource;
    [SerializeField] AudioClip clip;
    void Start()
    {
        //設定剛體
        _rb = GetComponent<Rigidbody2D>(); 
        // Zero gravity holds the body still until the first space press.
        _rb.gravityScale = 0; 
    }

    void Update()
    {   
        //遊玩前按空白鍵開始。
        if (Input.GetKeyDown(KeyCode.Space))
        {
            if (audioSource != null)
            {
                audioSource.clip = clip;
                audioSource.Play();
            }
            isStart = true;
            // Negative scale makes the body drift upward; since isStart is now true, the space
            // block below also runs in this same frame.
            _rb.gravityScale = -0.15f;
        }

        //開始移動和dash。
        if (isStart && !isDashing)
        {
            float moveInput = Input.GetAxisRaw("Horizontal"); 
            // Only x is replaced, so vertical speed from gravity or space presses is kept.
            _rb.velocity = new Vector2(moveInput * moveSpeed, _rb.velocity.y); 

          if (Input.GetKeyDown(KeyCode.LeftShift) || Input.GetKeyDown(KeyCode.RightShift))
            {
                if (Input.GetKey(KeyCode.LeftArrow))
                {
                    dashDirection = Vector2.left;
                    StartDash();
                }
                else if (Input.GetKey(KeyCode.RightArrow))
                {
                    dashDirection = Vector2.right;
                    StartDash();
                }
            }
        }

        //計算dash剩餘時間。
        if (isDashing)
        {
            // With dashDuration at 0.2 the dash lasts about 0.2 seconds of frame time.
            dashTimeLeft -= Time.deltaTime;
            if (dashTimeLeft <= 0f)
            {
                EndDash();
            }
        }
        //按空白鍵加速下降。
        if (Input.GetKeyDown(KeyCode.Space) && isStart)
        {
            if (audioSource != null)
            {
                audioSource.clip = clip;
                audioSource.Play();
            }
            float currentTime = Time.time;

            // 判斷是否在 doubleTapTime 內
            if (currentTime - lastTapTime <= doubleTapTime)
            {
                // Taps at 1.0 s and 1.3 s differ by 0.3, which is within 0.5, so the count reaches
                // 2 and the push doubles; a third quick tap leaves the force at 2.
                tapCount++;  // 使用者有按過一次後，若第二次在 doubleTapTime 內按 → tapCount = 2
                if (tapCount == 2)
                {
                    jumpForce = 2f; // 雙擊時增加跳躍力道
                }
            }
            else
            {
                // 如果超過時間，就當作第一次按
                tapCount = 1;
                jumpForce = 1f; 
            }
            lastTapTime = currentTime;  // 更新上一次按下空白鍵的時間
            
            // 讓角色往下加速
            _rb.velocity = new Vector2(_rb.velocity.x,(-jumpForce));
        }
    }
    private void StartDash() //Dash開始
    {
        isDashing = true;
        dashTimeLeft = dashDuration;
        // Dash velocity has zero y and is kept while normal steering is skipped.
        _rb.velocity = dashDirection * dashSpeed;
    }

    private void EndDash()//Dash結束
    {
        isDashing = false;
        // 重新啟動左右移動
        _rb.velocity = new Vector2(Input.GetAxisRaw("Horizontal") * moveSpeed, _rb.velocity.y);
    }
}
