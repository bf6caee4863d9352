/*
 * PlayMaker action that turns RandomEyes3D random eye movement on or off once per state entry and
 * then finishes. DoAction finds the owner target, collects its RandomEyes3D components and passes
 * status to SetRandomEyes. A single component is always updated. Among several, only those whose
 * useCustomShapesOnly is false are updated, and custom-shape components stay unchanged.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace CrazyMinnow.SALSA.PlayMaker
{
    [ActionCategory("SALSA with RandomEyes")]
    [Tooltip("Enable or disable RandomEyes3D random eye movement.")]
    public class RandomEyes3dSetRandomEyes : FsmStateAction
    {
        /// <summary>
        /// A GameObject with a RandomEyes3D component.
        /// </summary>
        [RequiredField]
        [CheckForComponent(typeof(RandomEyes3D))]
        [Tooltip("A GameObject with a RandomEyes3D component.")]
        public FsmOwnerDefault gameObject;
        /// <summary>
        /// Random eyes status; true=on, false=off.
        /// </summary>
        public FsmBool status;

        /// <summary>
        /// Set by DoAction each time and cleared by Reset.
        /// </summary>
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
            // Because Finish follows straight after DoAction, a new status is applied only when
            // the state is entered again.
            Finish();
        }

        private void DoAction()
        {
            randomEyesObj = Fsm.GetOwnerDefaultTarget(gameObject);
            randomEyes = randomEyesObj.GetComponents<RandomEyes3D>();

            if (randomEyes != null)
            {
                // An empty component array falls through both branches with no effect.
                if (randomEyes.Length == 1)
                {
                    randomEyes[0].SetRandomEyes(status.Value);
                }
                else if (randomEyes.Length > 1)
                {
                    for (int i = 0; i < randomEyes.Length; i++)
                    {
                        // Example: with two RandomEyes3D components, one with the flag clear and
                        // one with it set, only the first is toggled.
                        if (!randomEyes[i].useCustomShapesOnly)
                        {
                            randomEyes[i].SetRandomEyes(status.Value);
                        }
                    }
                }
            }
        }
    }
}
