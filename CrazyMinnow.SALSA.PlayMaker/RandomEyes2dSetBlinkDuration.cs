/*
 * PlayMaker action that sets the blink duration of the RandomEyes2D component on the target
 * GameObject when its state is entered, then finishes immediately. The component is fetched anew
 * on each entry.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using CrazyMinnow.SALSA.SamplesActions;

namespace CrazyMinnow.SALSA.PlayMaker
{
    /// <summary>
    /// Sets the blink duration (sec).
    /// </summary>
    [ActionCategory("SALSA with RandomEyes")]
    [Tooltip("Set RandomEyes2D blink duration.")]
    public class RandomEyes2dSetBlinkDuration : FsmStateAction
    {
        [RequiredField]
        [Tooltip("A GameObject with a RandomEyes2D component.")]
        [CheckForComponent(typeof(RandomEyes2D))]
        public FsmOwnerDefault gameObject;
        /// <summary>
        /// Handed straight to SetBlinkDuration; this action does no range check on it.
        /// </summary>
        public FsmFloat blinkDuration;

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
            // Finish follows the single call, so the action never stays active across frames.
            Finish();
        }

        private void DoAction() {
            randomEyesObj = Fsm.GetOwnerDefaultTarget(gameObject);
            randomEyes = randomEyesObj.GetComponent<RandomEyes2D>();
           
            if (randomEyes) {
                randomEyes.SetBlinkDuration(blinkDuration.Value);
            }
        }

    }
}
