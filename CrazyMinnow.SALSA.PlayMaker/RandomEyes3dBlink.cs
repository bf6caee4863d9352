/*
 * PlayMaker action that, when its state is entered, triggers one blink of the given duration on
 * the RandomEyes3D components of the target GameObject, then finishes. A single component always
 * blinks. With several, only those not set to custom shapes only blink, so custom-shape instances
 * are skipped.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using CrazyMinnow.SALSA.SamplesActions;

namespace CrazyMinnow.SALSA.PlayMaker
{
    /// <summary>
    /// Initiates a blink for the specified duration (sec).
    /// </summary>
    [ActionCategory("SALSA with RandomEyes")]
    [Tooltip("Blink RandomEyes3D eyes for a specified duration.")]
    public class RandomEyes3dBlink : FsmStateAction
    {
        [RequiredField]
        [Tooltip("A GameObject with a RandomEyes3D component.")]
        [CheckForComponent(typeof(RandomEyes3D))]
        public FsmOwnerDefault gameObject;
        /// <summary>
        /// Passed to Blink unchanged; the summary gives its unit as seconds.
        /// </summary>
        public FsmFloat duration;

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
            
            // GetComponents returns an empty array when the object has no RandomEyes3D, and then
            // neither branch runs.
            if (randomEyes != null) {
                if (randomEyes.Length == 1) {
                    randomEyes[0].Blink(duration.Value);
                }
                else if (randomEyes.Length > 1) {
                    // For example, with an eye instance and a custom-shapes-only instance, only
                    // the eye instance blinks.
                    for (int i = 0; i < randomEyes.Length; i++) {
                        if (!randomEyes[i].useCustomShapesOnly) {
                            randomEyes[i].Blink(duration.Value);
                        }
                    }
                }
            }
        }

    }

}
