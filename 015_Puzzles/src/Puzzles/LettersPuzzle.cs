/*
 * Letters puzzle with events for each evaluation result and for solving, plus calls to evaluate,
 * read the current combination, set a solution and reset.
 */
using System;
using UnityEngine;
using UnityEngine.Assertions;

namespace Puzzles
{
    public partial class LettersPuzzle : MonoBehaviour
    {
        // vars are referenced in inspector

        public event Action<bool> OnEvaluated;
        public event Action OnSolved;


        /// <summary>
        /// True only once an evaluation has happened and the current combination is among the
        /// solutions.
        /// </summary>
        public bool IsSolved => evaluated && solutions.Contains(GetCurrentCombination());

        #region Utilities

        public void Evaluate()
        {
        }

        public string GetCurrentCombination()
        {
            return "";
        }

        public void SetSolution(string newSolution)
        {
        }

        public void Reset()
        {
        }

        #endregion
    }
}
