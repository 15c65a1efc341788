using UnityEngine;
using UnityEngine.SceneManagement;

public class Movimiento : MonoBehaviour
{
    
    private bool isDead;
    private Animator anima;
    private SpriteRenderer giro;
    public AudioSource Camina;

    // Start is called before the first frame update
    void Start()
    {   

        anima = GetComponent<Animator>();//para los metodos de animator
        giro = GetComponent<SpriteRenderer>();//para los métodos de spriterender

    }

    // Update is called once per frame
    void Update()
    {
      if (!isDead)  //si el perosnaje no esta muerto
        {
            // Left is checked first, and only its else branch clears "caminar". Holding right
            // alone still walks because the right branch sets it back to true.
            if (Input.GetKey(KeyCode.LeftArrow) || Input.GetKey(KeyCode.A))//ir a la izquierda
            {
                // Moves 3 units per second regardless of frame rate, e.g. 0.05 per frame at 60
                // fps.
                transform.Translate(-3f * Time.deltaTime, 0f, 0f);
                anima.SetBool("caminar", true);
                giro.flipX = false;
                // Plays only when stopped, so the footstep clip is not restarted every frame.
                if (!Camina.isPlaying)
                    Camina.Play();
            }
            else
            {
                anima.SetBool("caminar", false);
            } 

            if (Input.GetKey(KeyCode.RightArrow) || Input.GetKey(KeyCode.D))//ir a la derecha
            {
                transform.Translate(3f * Time.deltaTime, 0f, 0f);
                anima.SetBool("caminar", true);
                giro.flipX = true;
                if (!Camina.isPlaying)
                    Camina.Play();
            }

        }
    }
    /// <summary>
    /// These loads happen immediately on first contact, unlike the delayed wall handlers.
    /// </summary>
    void OnCollisionEnter2D(Collision2D col){
          if (col.gameObject.name == "Puerta1"){
            SceneManager.LoadScene(4);
        }
        if (col.gameObject.name == "Balcon Box"){
            SceneManager.LoadScene(7);
        }
        if (col.gameObject.name == "Puerta Balcon"){
            SceneManager.LoadScene(9);
        }

    }

    /// <summary>
    /// Runs on every physics step while inside any trigger, so a held key fires repeatedly.
    /// </summary>
    void OnTriggerStay2D(Collider2D other){
        if(Input.GetKey(KeyCode.L))
        { 
        Debug.Log("Funciona2:");
        SceneManager.LoadScene(10); 
        }
        if(Input.GetKey(KeyCode.E))
        { 
        Debug.Log("Funciona2:");
        anima.SetTrigger("Corte espada"); 
        }

        Debug.Log("Funciona:");
    }

}
