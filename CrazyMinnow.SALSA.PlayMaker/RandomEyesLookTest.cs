using HutongGames.PlayMaker;
using UnityEngine;

namespace CrazyMinnow.SALSA.PlayMaker
{
    /// <summary>
    /// Sends one event when lookPosition equals a single compareTo value.
    /// </summary>
    [ActionCategory("SALSA with RandomEyes")]
    [Tooltip("Sends events based on the value of a RandomEyes look position.")]
    public class RandomEyesLookTest : FsmStateAction
    {
        /// <summary>
        /// A GameObject with a RandomEyes3D component.
        /// </summary>
        [RequiredField]
        [CheckForComponent(typeof(RandomEyes3D))]
        [Tooltip("A GameObject with a RandomEyes3D component.")]
        public FsmOwnerDefault gameObject;
        /// <summary>
        /// Look position to test.
        /// </summary>
        [RequiredField]
        [UIHint(UIHint.Variable)]
        [Tooltip("The look position variable to test.")]
        public FsmInt lookPosition;
        /// <summary>
        /// Compare Look Position to this position value.
        /// </summary>
        [CompoundArray("LookPosition Switches", "Compare Look Position", "Send Event")]
        public RandomEyesLook.Position compareTo;
        /// <summary>
        /// Event to send if the look position matches.
        /// </summary>        
        [Tooltip("Event to send if the look position matches.")]
        public FsmEvent eventName;

        /// <summary>
        /// When true, the check repeats every frame, so the event fires on each frame the value
        /// still matches.
        /// </summary>
        public bool everyFrame;

        public override void Reset()
        {
            gameObject = null;
            lookPosition = null;

            compareTo = default(RandomEyesLook.Position);
            // The event has an empty name until one is assigned in the inspector.
            eventName = new FsmEvent(string.Empty);
            everyFrame = false;
        }

        public override void OnEnter()
        {
            DoAction();

            if (!everyFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            DoAction();
        }

        void DoAction()
        {
            if (lookPosition.IsNone) return; // exit if no position set

            // Compared as an int against the enum's underlying value. A mismatch sends nothing.
            if (lookPosition.Value == (int) compareTo)
            {
                Fsm.Event( eventName );
            }
        }
    }
}
