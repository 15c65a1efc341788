/*
 * Keeps the calendar sprite in step with the room state and runs the paper-tearing step that
 * unlocks the elder-hood mask. Awake indexes sprites by room state, subscribes to RoomManager
 * changes and applies the current state at once. Each paper that reports OnCleared nudges the
 * calendar and leaves the pending list, and the mask is enabled once that list is empty.
 */
using System;
using System.Collections.Generic;
using DefaultNamespace;
using DefaultNamespace.Animations;
using Interection.Draggables;
using Puzzles;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Puzzles
{
    public class Calendar : MonoBehaviour
    {
        [SerializeField]
        private CalendarPair[] calendarPairs;

        [SerializeField]
        private RoomManager roomManager;

        [SerializeField]
        private List<GameObject> calendarPapers = new List<GameObject>();

        [SerializeField]
        private SpriteRenderer calendarRenderer;

        [SerializeField]
        private MasksManager masksManager;
        
        [SerializeField]
        private GameObject tearablePapersGroup;
        
        [SerializeField]
        private List<PaperDraggable> paperDraggables = new List<PaperDraggable>();

        [SerializeField]
        private RotationNudgeTween nudgeTween;
        
        
        Dictionary<RoomState, CalendarPair> calendarDictionary = new Dictionary<RoomState, CalendarPair>();
        
        private void Awake()
        {
            // Dictionary.Add throws on a repeated key, so each CalendarPair needs its own room
            // state.
            foreach (var calendarPair in calendarPairs)
                calendarDictionary.Add(calendarPair.roomState, calendarPair);
            
            tearablePapersGroup.SetActive(false);
            roomManager.OnRoomStateUpdated += OnRoomStateUpdated;
            OnRoomStateUpdated(roomManager.CurrentRoomState);

            foreach (GameObject paper in calendarPapers)
            {
                PaperDraggable paperDraggable = paper.GetComponent<PaperDraggable>();
                // Added after any entries set in the inspector, so those entries must also be
                // cleared before the mask unlocks.
                paperDraggables.Add(paperDraggable);
                paperDraggable.OnCleared += OnClearedPaper;
            }
            
            // Stays disabled until every pending paper is cleared.
            masksManager.SetMaskEnabled(RoomState.ElderHoodRoom, false);
        }

        public void SetTearablePapersVisible(bool on) => tearablePapersGroup.SetActive(on);
        
        
        private void OnClearedPaper(PaperDraggable draggable)
        {
            nudgeTween.StartAnimation();
            paperDraggables.Remove(draggable);
            
            if(paperDraggables.Count > 0) 
                    return;
                
            masksManager.SetMaskEnabled(RoomState.ElderHoodRoom, true);
        }
        
        private void OnRoomStateUpdated(RoomState state)
        {
            // A state with no pair throws, so every state RoomManager can enter needs an entry.
            if(!calendarDictionary.TryGetValue(state, out CalendarPair calendarPair))
                    throw new Exception($"Could not find calendar with state {state}");

            calendarRenderer.sprite = calendarPair.sprite;
        }
    }
}
