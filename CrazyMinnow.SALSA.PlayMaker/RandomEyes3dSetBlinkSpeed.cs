/*
 * PlayMaker action that, on entering its state, sets how fast the blink shape is delivered on the
 * target's RandomEyes3D components, then finishes in the same step. A lone component is always
 * updated. With several, the loop updates only the components that are not set to custom shapes
 * only.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using CrazyMinnow.SALSA.SamplesActions;

namespace CrazyMinnow.SALSA.PlayMaker
{
    /// <summary>
    /// Sets the blink shape delivery speed.
    /// </summary>
    [ActionCategory("SALSA with RandomEyes")]
    [Tooltip("Set RandomEyes3D blink speed.")]
    public class RandomEyes3dSetBlinkSpeed : FsmStateAction
    {
        [RequiredField]
        [Tooltip("A GameObject with a RandomEyes3D component.")]
        [CheckForComponent(typeof(RandomEyes3D))]
        public FsmOwnerDefault gameObject;
        /// <summary>
        /// Passed to SetBlinkSpeed unchanged; this action neither clamps nor scales it.
        /// </summary>
        public FsmFloat blinkSpeed;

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
            
            if (randomEyes != null) {
                if (randomEyes.Length == 1) {
                    // Applied even when the only component is set to custom shapes only.
                    randomEyes[0].SetBlinkSpeed(blinkSpeed.Value);
                }
                else if (randomEyes.Length > 1) {
                    for (int i = 0; i < randomEyes.Length; i++) {
                        // Custom-shapes-only instances keep their blink speed; only eye instances
                        // change.
                        if (!randomEyes[i].useCustomShapesOnly) {
                            randomEyes[i].SetBlinkSpeed(blinkSpeed.Value);
                        }
                    }
                }
            }
        }

    }

}
