/*
 * Puzzle calendar component with one public call that takes a flag to show or hide its tearable
 * papers.
 */
using System;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

namespace Puzzles
{
    public class Calendar : MonoBehaviour
    {
        // vars are referenced in inspector

        public void SetTearablePapersVisible(bool on)
        {
        }
    }
}
