using HutongGames.PlayMaker;

namespace CrazyMinnow.SALSA.PlayMaker
{
    /// <summary>
    /// Sends the event paired with the first compareTo entry equal to lookPosition. The arrays are
    /// paired by index as a compound array.
    /// </summary>
    [ActionCategory("SALSA with RandomEyes")]
    [Tooltip("Sends events based on the value of a RandomEyes look position.")]
    public class RandomEyesLookSwitch : FsmStateAction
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
        /// Compare Look Position to each position value.
        /// </summary>
        [CompoundArray("LookPosition Switches", "Compare Look Position", "Send Event")]
        public RandomEyesLook.Position[] compareTo;
        /// <summary>
        /// Event to send if the look position matches.
        /// </summary>        
        [Tooltip("Event to send if the look position matches.")]
        public FsmEvent[] eventName;
        /// <summary>
        /// Keep checking after the first match.
        /// </summary>
        public bool everyFrame;

        public override void Reset()
        {
            gameObject = null;
            lookPosition = null;

            // Starts with one empty pair so the inspector shows a single switch row.
            compareTo = new RandomEyesLook.Position[1];
            eventName = new FsmEvent[1];
            everyFrame = false;
        }

        public override void OnEnter()
        {
            DoAction();

            // With everyFrame set, the action stays active and may send its event on every frame
            // the value matches.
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

            // The first match wins and later duplicates are never reached. When nothing matches,
            // no event is sent.
            for (int i = 0; i < compareTo.Length; i++)
            {
                if (lookPosition.Value == (int) compareTo[i])
                {
                    // eventName must be at least as long as compareTo, because index i is read
                    // from both.
                    Fsm.Event( eventName[i] );
                    return;
                }
            }
        }
    }
}
