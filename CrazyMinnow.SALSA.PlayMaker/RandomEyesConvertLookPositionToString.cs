/*
 * PlayMaker action that turns an integer look position into the name of the matching
 * RandomEyesLook.Position value and stores it in a string variable. DoAction casts lookPosition to
 * the enum and writes the result of ToString. With everyFrame off, the conversion runs once and
 * the action finishes. With it on, OnUpdate repeats the conversion every frame while the state is
 * active.
 */
using HutongGames.PlayMaker;

namespace CrazyMinnow.SALSA.PlayMaker
{
    [ActionCategory("SALSA with RandomEyes")]
    [Tooltip("Converts a RandomEyes LookPosition value to a String value.")]
    public class RandomEyesConvertLookPositionToString : FsmStateAction
    {
        /// <summary>
        /// Look position to convert.
        /// </summary>
        [RequiredField]
        [UIHint(UIHint.Variable)]
        [Tooltip("The LookPosition variable to convert.")]
        public FsmInt lookPosition;

        /// <summary>
        /// The converted variable.
        /// </summary>        
        [RequiredField]
        [UIHint(UIHint.Variable)]
        [Tooltip("A string variable to store the converted value.")]        
        public FsmString stringVariable;

        /// <summary>
        /// Set to TRUE to update this every frame.
        /// </summary>
        [Tooltip("Repeat every frame. Useful if the float variable is changing.")]        
        public bool everyFrame;
        
        // Looking direction
        private RandomEyesLook.Position pos;


        public override void Reset()
        {
            // Only the output variable and the repeat flag are cleared; lookPosition is left as it
            // is.
            stringVariable = null;
            everyFrame = false;
        }

        public override void OnEnter()
        {       
            DoAction();

            // Leaving the action unfinished keeps OnUpdate running every frame.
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
            // The cast does no range check. An int that matches no named member keeps its value,
            // and ToString then yields its digits instead of a name.
            pos = (RandomEyesLook.Position) lookPosition.Value;
            stringVariable.Value = pos.ToString();
        }	
    }
}
