/*
 * Keypad controller with an OnKeypadUpdated event carrying a bool, plus calls to set the buttons'
 * alpha and to turn input on or off.
 */
using System;
using DG.Tweening;

using UnityEngine;

namespace Puzzles
{
    public class Keypad : MonoBehaviour
    {
        // vars are referenced in inspector

        public event Action<bool> OnKeypadUpdated;

        #region Utilities

        public void SetButtonsAlpha(float alpha)
        {
        }

        public void SetCanInput(bool on)
        {
        }
        #endregion
    }
}
