/*
 * Holds movement speed, jump force and ground-check settings (foot point, radius, ground layers)
 * as inspector fields.
 */
using JetBrains.Annotations;
using UnityEngine;

public class PlayerController : MonoBehaviour
{
    [Header("Configurações")]
    public float velocidade = 5f;
    public float forcaPulo = 10f;

    [Header("Verificação de Chão")]
    public Transform verificadorPe;
    public float raioVerificacao = 0.2f;
    public LayerMask camadaChao;
}
