using UnityEngine;
using UnityEngine.Events;
/// <summary>
/// Actions are wired in the inspector; with none attached, clicking does nothing.
/// </summary>
public class Reaccionarconobjetos : MonoBehaviour
{
    public UnityEvent onClickEvent;

    public void OnClick()
    {
        onClickEvent?.Invoke(); // Ejecuta todas las funciones vinculadas
    }

}
