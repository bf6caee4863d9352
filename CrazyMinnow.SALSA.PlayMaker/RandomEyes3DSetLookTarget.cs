/*
 * PlayMaker action that points RandomEyes3D eye tracking at a GameObject once per state entry and
 * then finishes. DoAction gathers the RandomEyes3D components on the owner target and passes the
 * value of lookTarget to SetLookTarget. Unlike the custom-shape actions, the filter for several
 * components is inverted: only components without useCustomShapesOnly get the target.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace CrazyMinnow.SALSA.PlayMaker
{
    [ActionCategory("SALSA with RandomEyes")]
    [Tooltip("Set RandomEyes3D look target (for eye tracking).")]
    public class RandomEyes3dSetLookTarget : FsmStateAction
    {
        /// <summary>
        /// A GameObject with a RandomEyes3D component.
        /// </summary>
        [RequiredField]
        [CheckForComponent(typeof(RandomEyes3D))]
        [Tooltip("A GameObject with a RandomEyes3D component.")]
        public FsmOwnerDefault gameObject;
        /// <summary>
        /// RandomEyes3D gazing target.
        /// </summary>
        public FsmGameObject lookTarget;

        /// <summary>
        /// Refilled by each DoAction.
        /// </summary>
        private GameObject randomEyesObj;
        private RandomEyes3D[] randomEyes;

        public override void Reset()
        {
            gameObject = null;
            randomEyesObj = null;
            randomEyes = null;
            // Reset also clears lookTarget, so a fresh action starts with no target assigned.
            lookTarget = null;
        }

        public override void OnEnter()
        {
            DoAction();
            Finish();
        }

        private void DoAction()
        {
            randomEyesObj = Fsm.GetOwnerDefaultTarget(gameObject);
            randomEyes = randomEyesObj.GetComponents<RandomEyes3D>();

            if (randomEyes != null)
            {
                if (randomEyes.Length == 1)
                {
                    // With one component the target is set regardless of its flag. Whatever
                    // lookTarget holds, including no object, is passed straight to SetLookTarget.
                    randomEyes[0].SetLookTarget(lookTarget.Value);
                }
                else if (randomEyes.Length > 1)
                {
                    for (int i = 0; i < randomEyes.Length; i++)
                    {
                        // The negation selects components whose useCustomShapesOnly is false, the
                        // opposite of the custom-shape actions.
                        if (!randomEyes[i].useCustomShapesOnly)
                        {
                            randomEyes[i].SetLookTarget(lookTarget.Value);
                        }
                    }
                }
            }
        }
    }
}
