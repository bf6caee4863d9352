/*
 * PlayMaker action that, when its state is entered, sets the maximum eye closure amount on the
 * target GameObject's RandomEyes3D components, then finishes immediately. One component is always
 * updated. With several, only those not set to custom shapes only are updated.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using CrazyMinnow.SALSA.SamplesActions;

namespace CrazyMinnow.SALSA.PlayMaker
{
    /// <summary>
    /// Sets the maximum closure amount.
    /// </summary>
    [ActionCategory("SALSA with RandomEyes")]
    [Tooltip("Set RandomEyes3D max eye close size (100=max).")]
    public class RandomEyes3dSetCloseMax : FsmStateAction
    {
        [RequiredField]
        [Tooltip("A GameObject with a RandomEyes3D component.")]
        [CheckForComponent(typeof(RandomEyes3D))]
        public FsmOwnerDefault gameObject;
        /// <summary>
        /// Starts at 100 when the action is created, which the tooltip gives as the maximum
        /// closure; a value of 50 would be passed on as 50.
        /// </summary>
        public FsmFloat amount = 100f;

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

            // When the object has no RandomEyes3D, the array is empty and neither branch runs.
            if (randomEyes != null) {
                if (randomEyes.Length == 1) {
                    randomEyes[0].SetCloseMax(amount.Value);
                }
                else if (randomEyes.Length > 1) {
                    for (int i = 0; i < randomEyes.Length; i++) {
                        // For example, with an eye instance and a custom-shapes-only instance,
                        // only the eye instance's closure limit changes.
                        if (!randomEyes[i].useCustomShapesOnly) {
                            randomEyes[i].SetCloseMax(amount.Value);
                        }
                    }
                }
            }
        }

    }

}
