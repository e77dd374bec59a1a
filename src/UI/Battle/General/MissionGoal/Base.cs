/*
 * Base for one mission-goal entry in the battle UI. It shows the goal's state as one of three
 * sprites and stays in sync through the goal's OnStateChanged event. Init subscribes and applies
 * the current state, and Destroy unsubscribes before destroying the object. A left click on a goal
 * with a position animates the camera to it.
 */
using System;
using MissionGoal;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UI.Battle.General.MissionGoal
{
    public abstract class Base : MonoBehaviour, IPointerDownHandler
    {
        [SerializeField]
        private Sprite complete;
        [SerializeField]
        private Sprite current;
        [SerializeField]
        private Sprite failed;

        [SerializeField]
        private UnityEngine.UI.Image stateImage;

        protected global::MissionGoal.Base goal;
        private EState state;

        public virtual void Init(global::MissionGoal.Base goal)
        {
            this.goal = goal;
            goal.OnStateChanged += OnStateChanged;
            // Applies the goal's current state at once instead of waiting for the next change.
            OnStateChanged(goal.State);
        }

        private void OnStateChanged(EState state)
        {
            State = state;
        }

        public EState State
        {
            get { return state; }
            set
            {
                // Unchanged states return early, so the sprite is only written on a real change.
                if (state == value) return;
                switch (value)
                {
                    case EState.Complete:
                        stateImage.sprite = complete;
                        break;
                    case EState.Current:
                        stateImage.sprite = current;
                        break;
                    case EState.Failed:
                        stateImage.sprite = failed;
                        break;
                    default:
                        // An unknown state throws before state is stored, so the last valid state
                        // is kept.
                        throw new Exception("Unknown state " + value);
                }
                state = value;
            }
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            // Position is nullable; goals without one ignore clicks, and only the left button
            // focuses.
            if (eventData.button == PointerEventData.InputButton.Left && goal.Position != null)
            {
                CameraController.instance.FocusAnimate((Vector2) goal.Position, 0.3f);
            }
        }

        public virtual void Destroy()
        {
            // Unsubscribing before clearing goal keeps the goal from calling into a destroyed
            // object.
            goal.OnStateChanged -= OnStateChanged;
            goal = null;
            Destroy(gameObject);
        }

        public static GameObject Load(string prefabName)
        {
            // Prefab names are resolved under the GUI/Prefabs/MissionGoal/ resources folder.
            return Resources.Load<GameObject>(string.Concat("GUI/Prefabs/MissionGoal/", prefabName));
        }
    }
}
