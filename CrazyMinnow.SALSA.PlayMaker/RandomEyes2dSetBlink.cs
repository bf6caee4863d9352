/*
 * PlayMaker action that, on entering its state, looks up RandomEyes2D on the target GameObject,
 * turns its random blink on or off from the status flag, and then finishes in the same step.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using CrazyMinnow.SALSA.SamplesActions;

namespace CrazyMinnow.SALSA.PlayMaker
{
    /// <summary>
    /// Toggles eye blink control on and off.
    /// </summary>
    [ActionCategory("SALSA with RandomEyes")]
    [Tooltip("Enable or disable RandomEyes2D random blink.")]
    public class RandomEyes2dSetBlink : FsmStateAction
    {
        [RequiredField]
        [Tooltip("A GameObject with a RandomEyes2D component.")]
        [CheckForComponent(typeof(RandomEyes2D))]
        public FsmOwnerDefault gameObject;
        /// <summary>
        /// Passed unchanged to SetBlink; per the tooltip, true enables random blink and false
        /// disables it.
        /// </summary>
        public FsmBool status;

        // cache
        private GameObject randomEyesObj;
        private RandomEyes2D randomEyes;

        public override void Reset()
        {
            gameObject = null;
            randomEyesObj = null;
            randomEyes = null;
        }

        public override void OnEnter()
        {
            DoAction();
            Finish();
        }

        private void DoAction() {
            randomEyesObj = Fsm.GetOwnerDefaultTarget(gameObject);
            randomEyes = randomEyesObj.GetComponent<RandomEyes2D>();
           
            // If the object has no RandomEyes2D, nothing is set, but Finish still runs after this.
            if (randomEyes) {
                randomEyes.SetBlink(status.Value);
            }
        }

    }
}
