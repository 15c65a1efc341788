/*
 * Sets the alpha of each listed renderer's material from a UI slider, once at start and then on
 * every change.
 */
using UnityEngine;
using UnityEngine.UI;

public class OpacityController : MonoBehaviour
{
    public Renderer[] targetQuads;
    public Slider opacitySlider;

    void Start()
    {
        opacitySlider.onValueChanged.AddListener(SetOpacity);
        SetOpacity(opacitySlider.value); // Init
    }

    void SetOpacity(float value)
    {
        foreach (Renderer quad in targetQuads)
        {
            // Reading material gives this renderer its own material instance.
            Color color = quad.material.color;
            color.a = value;
            quad.material.color = color;
        }
    }
}
