/*
 * Two-stage lock. The case starts closed, with a dim keypad that takes no input and faded contents
 * that can't be clicked. Slotting the battery powers the keypad. A correct code opens the case and
 * makes the contents clickable at full opacity; a wrong code only plays a sound.
 */
using UnityEngine;

namespace Puzzles
{
    public class DisplayCase : MonoBehaviour
    {
        [SerializeField]
        private ItemSpot batterySlot;

        [SerializeField]
        private Keypad keypad;


        [SerializeField]
        private SpriteRenderer[] objectRenderers;
        
        [SerializeField]
        private Collider2D[] objectColliders; 
        
        [SerializeField]
        private SpriteRenderer caseRenderer;
        
        [SerializeField]
        private SpriteRenderer batteryRenderer;
        
        [SerializeField]
        private Sprite opened;
        
        [SerializeField]
        private Sprite closed;
        
        [SerializeField]
        private Sprite batteryOff;
        
        [SerializeField]
        private Sprite batteryOn;

        private void Awake()
        {
            caseRenderer.sprite = closed;
            batteryRenderer.sprite = batteryOff;
            // Buttons show at 0.2 alpha and ignore input until the battery is slotted.
            keypad.SetButtonsAlpha(0.2f);
            keypad.SetCanInput(false);
            SetObjectsAlpha(0.44705883f);
            
            
            batterySlot.OnItemSpotExecuted += OnBatterySlotted;
            keypad.OnKeypadUpdated += OnKeyUpdated;
            
            
            // The contents can't be clicked until the case opens.
            foreach (Collider2D c in objectColliders)
                c.enabled = false;
        }

        private void OnKeyUpdated(bool isCorrect)
        {
            if (!isCorrect)
            {
                AudioManager.instance.PlayNotAhaSound();
                return;
            }

            // Nothing here unsubscribes, so each later correct entry plays the sound and applies
            // the open state again.
            AudioManager.instance.PlayAhaSound();
            caseRenderer.sprite = opened;
            
            foreach (Collider2D c in objectColliders)
                c.enabled = true;

            SetObjectsAlpha(1);
        }

        private void OnBatterySlotted()
        {
            batteryRenderer.sprite = batteryOn;
            keypad.SetCanInput(true);
            keypad.SetButtonsAlpha(1);
        }

        private void SetObjectsAlpha(float alpha)
        {
            foreach (var renderer in objectRenderers)
            {
                Color color = renderer.color;
                color.a = alpha;
                renderer.color = color;
            }
        }
    }
}
