/*
 * PlayMaker action that switches random blinking on or off for the target GameObject's
 * RandomEyes3D components when its state is entered, then finishes in the same step. One component
 * is always switched. With several, only those not set to custom shapes only are switched.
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
    [Tooltip("Enable or disable RandomEyes3D random blink.")]
    public class RandomEyes3dSetBlink : FsmStateAction
    {
        [RequiredField]
        [Tooltip("A GameObject with a RandomEyes3D component.")]
        [CheckForComponent(typeof(RandomEyes3D))]
        public FsmOwnerDefault gameObject;
        /// <summary>
        /// Passed unchanged to SetBlink; per the tooltip, true enables random blink and false
        /// disables it.
        /// </summary>
        public FsmBool status;

        // cache
        private GameObject randomEyesObj;
        private RandomEyes3D[] randomEyes;

        public override void Reset()
        {
            gameObject = null;
            randomEyesObj = null;
            randomEyes = null;
        }

        public override void OnEnter() {
            DoAction();
            Finish();
        }

        private void DoAction()
        {
            randomEyesObj =  Fsm.GetOwnerDefaultTarget(gameObject);
            randomEyes = randomEyesObj.GetComponents<RandomEyes3D>();
            
            // No components means an empty array, so neither branch runs and nothing is switched.
            if (randomEyes != null) {
                if (randomEyes.Length == 1) {
                    randomEyes[0].SetBlink(status.Value);
                }
                else if (randomEyes.Length > 1) {
                    for (int i = 0; i < randomEyes.Length; i++) {
                        // Custom-shapes-only instances are skipped and keep their current blink
                        // setting.
                        if (!randomEyes[i].useCustomShapesOnly) {
                            randomEyes[i].SetBlink(status.Value);
                        }
                    }
                }
            }
        }

    }

}
