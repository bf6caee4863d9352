/*
 * PlayMaker action that, on entering its state, sets the eye movement blend speed on the
 * RandomEyes3D components of the target GameObject, then finishes immediately. A single component
 * is always updated. When there are several, the loop updates only those not set to custom shapes
 * only.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using CrazyMinnow.SALSA.SamplesActions;

namespace CrazyMinnow.SALSA.PlayMaker
{
    /// <summary>
    /// Sets the speed delivery of eye movement between looks
    /// (speed of blend, when the eyes are moving).
    /// </summary>
    [ActionCategory("SALSA with RandomEyes")]
    [Tooltip("Set RandomEyes3D eye movement speed.")]
    public class RandomEyes3dSetBlendSpeed : FsmStateAction
    {
        [RequiredField]
        [Tooltip("A GameObject with a RandomEyes3D component.")]
        [CheckForComponent(typeof(RandomEyes3D))]
        public FsmOwnerDefault gameObject;
        /// <summary>
        /// Passed to SetBlendSpeed as it stands; this action neither clamps nor scales it.
        /// </summary>
        public FsmFloat speed;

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

        private void DoAction() {
            randomEyesObj = Fsm.GetOwnerDefaultTarget(gameObject);
            randomEyes = randomEyesObj.GetComponents<RandomEyes3D>();
           
            if (randomEyes != null) {
                // A lone component gets the speed even if it is set to custom shapes only.
                if (randomEyes.Length == 1) {
                    randomEyes[0].SetBlendSpeed(speed.Value);
                }
                else if (randomEyes.Length > 1) {
                    for (int i = 0; i < randomEyes.Length; i++) {
                        // For example, with an eye instance and a custom-shapes-only instance,
                        // only the eye instance gets the new speed.
                        if (!randomEyes[i].useCustomShapesOnly) {
                            randomEyes[i].SetBlendSpeed(speed.Value);
                        }
                    }
                }
            }
        }

    }

}
