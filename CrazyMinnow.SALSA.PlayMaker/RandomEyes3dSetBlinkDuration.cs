/*
 * PlayMaker action that, when its state is entered, sets the blink duration on the RandomEyes3D
 * components of the target GameObject and finishes at once. A single component is always updated.
 * Among several, only those not set to custom shapes only receive the duration.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using CrazyMinnow.SALSA.SamplesActions;

namespace CrazyMinnow.SALSA.PlayMaker
{
    /// <summary>
    /// Set blink duration.
    /// </summary>
    [ActionCategory("SALSA with RandomEyes")]
    [Tooltip("Set RandomEyes3D blink duration.")]
    public class RandomEyes3dSetBlinkDuration : FsmStateAction
    {
        [RequiredField]
        [Tooltip("A GameObject with a RandomEyes3D component.")]
        [CheckForComponent(typeof(RandomEyes3D))]
        public FsmOwnerDefault gameObject;
        /// <summary>
        /// Handed to SetBlinkDuration without a range check in this action.
        /// </summary>
        public FsmFloat blinkDuration;

        // cache
        private GameObject randomEyesObj;
        private RandomEyes3D[] randomEyes;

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

        private void DoAction()
        {
            randomEyesObj =  Fsm.GetOwnerDefaultTarget(gameObject);
            randomEyes = randomEyesObj.GetComponents<RandomEyes3D>();
            
            // An empty component array skips both branches, leaving durations unchanged.
            if (randomEyes != null) {
                if (randomEyes.Length == 1) {
                    randomEyes[0].SetBlinkDuration(blinkDuration.Value);
                }
                else if (randomEyes.Length > 1) {
                    for (int i = 0; i < randomEyes.Length; i++) {
                        // For example, an eye instance next to a custom-shapes-only instance means
                        // that only the eye instance gets the duration.
                        if (!randomEyes[i].useCustomShapesOnly) {
                            randomEyes[i].SetBlinkDuration(blinkDuration.Value);
                        }
                    }
                }
            }
        }

    }

}
